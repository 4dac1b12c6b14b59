/*
 * Component that owns a ViewEffect for its GameObject and routes effect requests to it. Awake
 * creates the ViewEffect and sets any unassigned anchor to this transform. Several methods call
 * Awake themselves when it has not run yet, so they work before Unity calls it. Update feeds frame
 * time to the ViewEffect. Start launches a coroutine that applies permanentEffect as permanent
 * once ViewEffectsData.Instance exists. Setting EffectName or calling SetupMenu applies other
 * effects as non-permanent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
public class UseViewEffectsData : MonoBehaviour
{
    /// <summary>
    /// One menu presentation, chosen when its name matches the context passed to SetupMenu.
    /// </summary>
    [Serializable]
    public class MenuSetup
    {
        public string name;
        public string animTrigger;
        public string fx;
        public Vector3 offset = Vector3.zero;
        public Vector3 scale = Vector3.one;
        public MenuSetup() {}

        public MenuSetup(string name, string animTrigger, string fx, Vector3 offset, Vector3 scale)
        {
            this.name = name;
            this.animTrigger = animTrigger;
            this.fx = fx;
            this.offset = offset;
            this.scale = scale;
        }

        /// <summary>
        /// Uses zero offset and unit scale.
        /// </summary>
        public MenuSetup(string name, string animTrigger, string fx) : this(name, animTrigger, fx, Vector3.zero, Vector3.one) {}

    }
    public Transform anchorTargetHit;
    public Transform anchorViewFX;
    public Transform anchorHead;
    public Transform anchorExtra;

    [Tooltip("Loaded when the unit is deployed")]
    public string permanentEffect;

    protected ViewEffect viewEffect;

    private string _effectName;

    private bool awoken;
    public int maxOverlays = 1;

    /// <summary>
    /// Starts with the same entries as defaultMenuSetups and can be edited per object. ResultScreen
    /// has an empty fx, so it only fires the Altar trigger.
    /// </summary>
    public List<MenuSetup> menuSetups = new List<MenuSetup>()
    {
        new MenuSetup("Locked", "Locked", "locked"),
        new MenuSetup("Unlock", "Unlock", "unlock"),
        new MenuSetup("Sponsored", "Unlock", "unlock"),
        new MenuSetup("Altar", "Altar", "altar", Vector3.zero, new Vector3(1.2f, 1.2f, 1.2f)),
        new MenuSetup ("ResultScreen", "Altar", string.Empty)
    };

    /// <summary>
    /// Static fallback shared by all instances, searched when menuSetups has no entry for a
    /// context.
    /// </summary>
    private static readonly List<MenuSetup> defaultMenuSetups = new List<MenuSetup>()
    {
        new MenuSetup("Locked", "Locked", "locked"),
        new MenuSetup("Unlock", "Unlock", "unlock"),
        new MenuSetup("Sponsored", "Unlock", "unlock"),
        new MenuSetup("Altar", "Altar", "altar", Vector3.zero, new Vector3(1.2f, 1.2f, 1.2f)),
        new MenuSetup ("ResultScreen", "Altar", string.Empty)
    };

    public void ResetFx()
    {
        // viewEffect is only null before Awake, so this does nothing then.
        if (viewEffect != null)
        {
            viewEffect.Reset();
        }
    }

    void Awake()
    {
        // The flag stops a second ViewEffect from being created when Unity calls Awake after an
        // earlier manual call.
        if (!awoken) 
        {
            awoken = true;
            viewEffect = new ViewEffect(this);
            // Unity's bool conversion treats a missing or destroyed anchor as false, so it falls
            // back to this transform.
            anchorViewFX = !anchorViewFX ? transform : anchorViewFX;
            anchorTargetHit = !anchorTargetHit ? transform : anchorTargetHit;
            anchorHead = !anchorHead ? transform : anchorHead;
            anchorExtra = !anchorExtra ? transform : anchorExtra;
        }
    }

    protected void Start()
    {
        StartPermanentEffect();
    }

    protected IEnumerator SetPermanentEffect()
    {
        if (!awoken)
        {
            Awake();
        }

        // Yields one frame at a time until a ViewEffectsData has run its Start.
        while(ViewEffectsData.Instance == null) // wait for effectData to be loaded
        {
            yield return null;
        }

        // true marks the effect as permanent, which StopPermanentEffect later removes through
        // KillPermanent.
        viewEffect.ApplyEffects(this.permanentEffect, true );
    }

    protected void StartPermanentEffect()
    {
        if (!string.IsNullOrEmpty(permanentEffect))
        {
            StartCoroutine(SetPermanentEffect());
        }
    }

    protected void StopPermanentEffect()
    {
        if (!string.IsNullOrEmpty(permanentEffect))
        {
            viewEffect.KillPermanent();
        }
    }

    public void Update()
    {
        UpdateEffects(Time.deltaTime);
    }

    /// <summary>
    /// Public so a caller can advance effects with its own delta. Update passes Time.deltaTime.
    /// </summary>
    public void UpdateEffects(float deltaTime)
    {
        if (!awoken)
        {
            Awake();
        }
        if (viewEffect != null)
        {
            viewEffect.Update(deltaTime);
        }
    }

    public string EffectName
    {
        get
        {
            return _effectName;
        }

        set
        {
            if (!awoken)
            {
                Awake();
            }
            // Assigning the same name again still calls ApplyEffects.
            _effectName = value;
            viewEffect.ApplyEffects( _effectName, false );
        }
    }

    internal Transform GetAnchor(AttackData.HitAnchor hitAnchor)
    {
        switch (hitAnchor)
        {
            case AttackData.HitAnchor.AnchorHit:
                return anchorTargetHit;
            case AttackData.HitAnchor.AnchorFX:
                return anchorViewFX;
            case AttackData.HitAnchor.AnchorHead:
                return anchorHead;
            case AttackData.HitAnchor.AnchorExtra:
                return anchorExtra;
            default:
                // Any other enum value uses this object's own transform.
                return transform;
        }
    }

    public void ResetOriginalMaterials()
    {
        if (!awoken)
        {
            Awake();
        }
        viewEffect.ResetOriginalMaterials();
    }

    /// <summary>
    /// Anchors point at the source's transforms. menuSetups is a new list holding the same
    /// MenuSetup objects. _effectName is copied without calling ApplyEffects, and viewEffect and
    /// awoken are left untouched.
    /// </summary>
    internal void CopyFrom(UseViewEffectsData copy)
    {
        anchorTargetHit = copy.anchorTargetHit;
        anchorViewFX = copy.anchorViewFX;
        anchorHead = copy.anchorHead;
        anchorExtra = copy.anchorExtra;
        permanentEffect  = copy.permanentEffect;
        maxOverlays = copy.maxOverlays;
        menuSetups = new List<MenuSetup>();
        menuSetups.AddRange(copy.menuSetups);
        _effectName = copy._effectName;
    }

    public void SetupMenu(string context)
    {
        // A Sponsored request with no Sponsored entry in this list is treated as Unlock, which
        // then resolves to this list's Unlock entry or the default one with fx "unlock".
        if (context == "Sponsored" && !menuSetups.Any(s => s.name == context)) { context = "Unlock"; }
        // An unknown context yields null, and the method then changes nothing.
        var menuSetup = menuSetups.FirstOrDefault(s => s.name == context) ?? defaultMenuSetups.FirstOrDefault(s => s.name == context);
        if(menuSetup != null)
        {
            if (!string.IsNullOrEmpty(menuSetup.fx))
            {
                EffectName = menuSetup.fx;
            }

            if (!string.IsNullOrEmpty(menuSetup.animTrigger))
            {
                // Expects an Animator on this GameObject.
                GetComponent<Animator>().SetTrigger(menuSetup.animTrigger);
            }

            // The offset is added to the current position, so repeated calls accumulate. The scale
            // is assigned, so calling Altar twice still gives 1.2, not 1.44.
            transform.localPosition += menuSetup.offset;
            transform.localScale = menuSetup.scale;
        }
    }

    /// <summary>
    /// Uses viewEffect without the Awake guard, so Awake must already have run.
    /// </summary>
    internal Material GetOriginalMaterial(Renderer renderer)
    {
        return viewEffect.GetOriginalMaterial(renderer);
    }

    internal void ReApplyMaterials()
    {
        viewEffect.ReApplyMaterials();
    }
}
