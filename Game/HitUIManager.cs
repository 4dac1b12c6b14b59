/*
 * Shows floating heal, damage, SP and critical-hit popups over world objects, drawn under the UI
 * camera. Health changes reported through AddDisplayHealthDelta are summed per anchor Transform
 * during a frame, and Update turns each sum into at most one HP popup and one SP popup. Every
 * popup comes from a per-kind pool of prefab instances created in Start under one parent object;
 * an instance counts as free whenever it is inactive, and a pool grows when none is free. SpawnUI
 * gives each instance a StayOnWorldPosition tied to its anchor, and CheckCriticals decides from a
 * stored health history whether a critical popup is due.
 */
using System.Collections.Generic;
using System.Linq;
using CoreGame;
using InGame.Utils;
using UnityEngine;

public class HitUIManager : MonoBehaviour
{
    public enum Criterion { Percentage, Absolute }

    /// <summary>
    /// Maps the size of a value to a popup scale, set per popup kind in the inspector.
    /// </summary>
    [System.Serializable]
    public class SizeData
    {
        public bool use = true;
        public float min = 25;
        public float minScale = 1;
        public float max = 300;
        public float maxScale = 2;
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        /// <summary>
        /// Uses the magnitude only, so -162.5 and 162.5 scale alike; with the defaults, 162.5 gives
        /// InverseLerp 0.5, the linear curve keeps 0.5, and the scale is Lerp(1, 2, 0.5) = 1.5.
        /// Values at or below min give minScale, at or above max give maxScale, and use false
        /// always gives 1.
        /// </summary>
        internal float Scale(float value)
        {
            return use ? Mathf.Lerp(minScale, maxScale, curve.Evaluate(Mathf.Clamp01(Mathf.InverseLerp(min, max, Mathf.Abs(value)))))
                       : 1;
        }
    }

    /// <summary>
    /// Parent of every pooled popup; it is created in Start beside the UI camera and must exist
    /// before any pool is filled.
    /// </summary>
    private GameObject popupParent;

    [Header("Damage and heal")]
    public GameObject hpUpPrefab;
    public GameObject hpDownPrefab;
    public GameObject spUpPrefab;
    public GameObject spDownPrefab;
    public int hpUpPoolSize = 50;
    public int hpDownPoolSize = 50;
    public int spUpPoolSize = 50;
    public int spDownPoolSize = 50;
    /// <summary>
    /// Passed as xNoise to SpawnUI for HP and SP popups; a value of 0 or less turns the horizontal
    /// offset off.
    /// </summary>
    public float popupXNoiseStdDev = 5.0f;
    /// <summary>
    /// When true, negative deltas are shown without their minus sign.
    /// </summary>
    public bool useAbsoluteValue = true;

    [Header("Damage and heal popup scaling")]
    public SizeData hpUpSize;
    public SizeData hpDownSize;
    public SizeData spUpSize;
    public SizeData spDownSize;

    [Header("Critical")]
    public GameObject criticalPrefab;
    public int criticalPoolSize = 5;
    /// <summary>
    /// How far back, in seconds, CheckCriticals looks in the health history; criticalValue is a
    /// fraction of max HP under Percentage (0.25 means 25%) and raw HP under Absolute.
    /// </summary>
    public float criticalTime;
    public Criterion criticalCriteria;
    public float criticalValue;

    private Camera mGameCamera;
    private Camera mUICamera;

    private List<GameObject> hpUpPool;
    private List<GameObject> hpDownPool;
    private List<GameObject> spUpPool;
    private List<GameObject> spDownPool;
    private List<GameObject> criticalPool;

    /// <summary>
    /// Set in Start, so it is null until the first Start has run.
    /// </summary>
    public static HitUIManager Instance { get; private set; }

    /// <summary>
    /// The Where skips instances Unity has already destroyed, since those compare as false; the
    /// list itself is then dropped.
    /// </summary>
    void DestroyPool(ref List<GameObject> pool)
    {
        foreach (var o in pool.Where(o => o))
        {
            Destroy(o);
        }
        pool = null;
    }

    /// <summary>
    /// Creates exactly poolSize instances: the list's capacity is poolSize and the loop fills until
    /// Count reaches it, so a size of 0 gives an empty pool that grows on first use.
    /// </summary>
    void InitPool(ref List<GameObject> pool, int poolSize, GameObject prefab)
    {
        pool = new List<GameObject>(poolSize);
        while (pool.Count < pool.Capacity)
        {
            AddObjectToPool(pool, prefab);
        }
    }

    private GameObject AddObjectToPool(List<GameObject> pool, GameObject prefab)
    {
        var result = NGUITools.AddChild(popupParent, prefab);
        pool.Add(result);
        result.SetActive(false);
        result.transform.localPosition = new Vector3();
        return result;
    }

    /// <summary>
    /// Returns the first inactive instance, or adds a new one and logs a warning when all are in
    /// use, so pool sizes are soft limits that only grow. Tweens are reset and played here, before
    /// the caller activates the instance.
    /// </summary>
    GameObject GetObjectFromPool(List<GameObject> pool, GameObject prefab)
    {
        var result = pool.FirstOrDefault(o => !o.activeSelf);
        if (!result)
        {
            result = AddObjectToPool(pool, prefab);
            Debug.LogWarningFormat("Added a new object to {0} pool - current count: {1}", prefab.name, pool.Count);
        }

        PlayTweens.ResetAndPlay(result);
        return result;
    }

    /// <summary>
    /// Cameras are found by layer name; popupParent has to be created before the InitPool calls
    /// because AddObjectToPool parents each instance under it.
    /// </summary>
    private void Start()
    {
        Instance = this;
        mGameCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui scenario"));
        mUICamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
        popupParent = NGUITools.AddChild(mUICamera.transform.parent.gameObject);
        popupParent.name = "Hit popup parent";
        InitPool(ref hpUpPool, hpUpPoolSize, hpUpPrefab);
        InitPool(ref spUpPool, spUpPoolSize, spUpPrefab);
        InitPool(ref hpDownPool, hpDownPoolSize, hpDownPrefab);
        InitPool(ref spDownPool, spDownPoolSize, spDownPrefab);
        InitPool(ref criticalPool, criticalPoolSize, criticalPrefab);
    }

    private void OnDestroy()
    {
        DestroyPool(ref hpUpPool);
        DestroyPool(ref spUpPool);
        DestroyPool(ref hpDownPool);
        DestroyPool(ref spDownPool);
        DestroyPool(ref criticalPool);
    }

    /// <summary>
    /// Returns true only for an Invoker or Unit outside the player's team whose HP loss over the
    /// last criticalTime seconds exceeds criticalValue. memory holds HP as a fraction of max HP and
    /// is read criticalTime / fixedDeltaTime entries back from Size.
    /// </summary>
    public bool CheckCriticals(Common.GameObject model, FixedSizeQueue<float> memory)
    {
        if (model.team == GameManager.Instance.GetPlayerTeam())
        {
            return false;
        }

        switch (model.type)
        {
            case Common.GameObjectType.Invoker:
            case Common.GameObjectType.Unit:

                // Example: criticalTime 0.5 and fixedDeltaTime 0.02 give 25 entries back. An index
                // not below Size (criticalTime 0 gives exactly Size) falls back to a fraction of
                // 1, full health.
                var memIndex = memory.Size - (uint)(criticalTime / Time.fixedDeltaTime);
                var hpInCriticalTime = (memIndex >= memory.Size ? 1 : memory[memIndex]) * model.Stats.hp;
                // Example: a stored fraction 0.8 with max HP 1000 gives 800; with current health
                // 500 the damage is 300, which counts as 0.3 under Percentage and 300 under
                // Absolute.
                var damage = hpInCriticalTime - model.health;

                var hit = false;

                switch (criticalCriteria)
                {
                    case Criterion.Percentage:
                        hit = (damage / model.Stats.hp) > criticalValue;
                        break;
                    case Criterion.Absolute:
                        hit = damage > criticalValue;
                        break;
                }

                return hit;
        }

        return false;
    }

    /// <summary>
    /// Lifts the critical popup 10 depth units above what SpawnUI gives, so it draws over HP and SP
    /// popups at the same anchor.
    /// </summary>
    internal void SpawnCritical(Transform anchor)
    {
        var o = SpawnUI(anchor, criticalPool, criticalPrefab);
        var uiWidget = o ? o.GetComponentInChildren<UIWidget>() : null;
        if (uiWidget)
        {
            uiWidget.depth += 10;
        }
    }

    /// <summary>
    /// Returns null and spawns nothing when the prefab is unset; every caller checks for that.
    /// </summary>
    internal GameObject SpawnUI(Transform anchor, List<GameObject> pool, GameObject prefab, float xNoise = 0)
    {
        if (prefab)
        {
            var inst = GetObjectFromPool(pool, prefab);
            inst.SetActive(true);

            // The component is added only on an instance's first use and reused afterwards; it is
            // given the anchor's world position and both cameras.
            var stayOnPosition = NGUITools.AddMissingComponent<StayOnWorldPosition>(inst.gameObject);
            stayOnPosition.position = anchor.position;
            stayOnPosition.camera3D = mGameCamera;
            stayOnPosition.cameraUI = mUICamera;

            var uiWidget = inst.GetComponentInChildren<UIWidget>();
            if (uiWidget)
            {
                // Depth follows world z: z 10 gives 450 + 50 = 500, so popups further along z draw
                // on top.
                uiWidget.depth = 450 + (int)(anchor.position.z * 5);
            }

            if (xNoise > 0)
            {
                stayOnPosition.delta2DPosition = Vector3.right * Mathf.Clamp(-xNoise, InGame.Utils.UnityUtils.RandomNormal(xNoise * 0.5f), xNoise);
            }

            // Applied right away so the new position is set before the popup is returned.
            stayOnPosition.UpdatePosition();

            return inst;
        }

        return null;
    }

    /// <summary>
    /// Deltas for the same anchor add up until the next Update: hits of -30 and -20 in one frame
    /// become one popup reading 50. HealthDelta is a class, so changing metadata updates the stored
    /// entry in place.
    /// </summary>
    public void AddDisplayHealthDelta(Transform anchor, float hpDelta, float spDelta)
    {
        if (healthDeltas.ContainsKey(anchor))
        {
            var metadata = healthDeltas[anchor];
            metadata.hpDelta += hpDelta;
            metadata.spDelta += spDelta;
        }
        else
        {
            healthDeltas.Add(anchor, new HealthDelta(hpDelta, spDelta));
        }
    }

    private IDictionary<Transform, HealthDelta> healthDeltas = new Dictionary<Transform, HealthDelta>();

    /// <summary>
    /// Shows every pending sum and then clears the map, so each anchor gets at most one HP and one
    /// SP popup per frame.
    /// </summary>
    void Update()
    {
        foreach (var kvp in healthDeltas)
        {
            DisplayHealthDelta(kvp.Key, kvp.Value);
        }
        healthDeltas.Clear();
    }

    /// <summary>
    /// HP and SP are handled independently, and a delta of exactly 0 shows nothing; labels show
    /// rounded values, with a leading plus for gains.
    /// </summary>
    void DisplayHealthDelta(Transform anchor, HealthDelta delta)
    {
        if (delta.hpDelta > 0) //Heal
        {
            var healUp = SpawnUI(anchor, hpUpPool, hpUpPrefab, popupXNoiseStdDev);
            if (healUp) healUp.transform.localScale = Vector3.one * hpUpSize.Scale(delta.hpDelta);
            var label = healUp ? healUp.GetComponentInChildren<UILabel>() : null;
            if (label)
            {
                label.text = "+" + Mathf.Round(delta.hpDelta);
            }
        }
        else if (delta.hpDelta < 0) // Damage
        {
            var dmgDown = SpawnUI(anchor, hpDownPool, hpDownPrefab, popupXNoiseStdDev);
            if (dmgDown) dmgDown.transform.localScale = Vector3.one * hpDownSize.Scale(delta.hpDelta);
            var label = dmgDown ? dmgDown.GetComponentInChildren<UILabel>() : null;
            if (label)
            {
                // With useAbsoluteValue false, a delta of -50 reads "-50".
                label.text = Mathf.Round(useAbsoluteValue ? Mathf.Abs(delta.hpDelta) : delta.hpDelta).ToString();
            }
        }

        if (delta.spDelta > 0) // SP up
        {
            var spUp = SpawnUI(anchor, spUpPool, spUpPrefab, popupXNoiseStdDev);
            if (spUp) spUp.transform.localScale = Vector3.one * spUpSize.Scale(delta.spDelta);
            var label = spUp ? spUp.GetComponentInChildren<UILabel>() : null;
            if (label)
            {
                label.text = "+" + Mathf.Round(delta.spDelta);
            }
        }
        else if (delta.spDelta < 0) // SP Down
        {
            var spDown = SpawnUI(anchor, spDownPool, spDownPrefab, popupXNoiseStdDev);
            if (spDown) spDown.transform.localScale = Vector3.one * spDownSize.Scale(delta.spDelta);
            var label = spDown ? spDown.GetComponentInChildren<UILabel>() : null;
            if (label)
            {
                label.text = Mathf.Round(useAbsoluteValue ? Mathf.Abs(delta.spDelta) : delta.spDelta).ToString();
            }
        }

    }

    /// <summary>
    /// Pending per-anchor sums of HP and SP change, kept mutable so new deltas can be added in
    /// place.
    /// </summary>
    internal class HealthDelta
    {
        internal float hpDelta;
        internal float spDelta;

        internal HealthDelta(float hpDelta, float spDelta)
        {
            this.hpDelta = hpDelta;
            this.spDelta = spDelta;
        }
    }
}
