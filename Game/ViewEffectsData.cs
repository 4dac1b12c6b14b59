/*
 * Global store for effect data. It holds HUD colors, hint prefabs, hint animation tuning, power
 * bar timings and the EffectMaterial table searched by Find. The first instance to run Start
 * becomes the static instance and survives scene loads. Any later instance destroys its own
 * GameObject. The static accessors return defaults while no instance exists.
 */
using UnityEngine;

public class ViewEffectsData : MonoBehaviour
{
	public HUDColorData hudColorData;

	[Header("Hint Data")]	
	public GameObject hintQuadPrefab;
	public GameObject selectedFXPrefab;


	[Header("FX")]
    public EffectMaterial[] effectMaterials;


	public float chargedPowerBarTime = 0.5f;
	public float chargedPowerBarLongAttackTime = 2.0f;

	#region ChargeHint: 
	public float HintFadeInTime = 0.15f;
	public float HintFadeOutTime = 0.15f;
    public float HintScaleInStrength = 30f;
	public float HintScaleOutStrength = 1.25f;
    public float HintIpolStrength = 20f;
    public float HintIpolStrengthLink = 40f;
	#endregion Animations

    private static ViewEffectsData instance;
    public static ViewEffectsData Instance { get { return instance; } }

    private static HUDColorData _hudColorData;
    public static HUDColorData ColorData
    {
        get
        {
            if (_hudColorData == null)
            {
                // Cached on first read. A read before any instance starts caches a default
                // HUDColorData, which stays even after an instance appears.
                _hudColorData = instance ? instance.hudColorData : new HUDColorData();
            }
            return _hudColorData;
        }
    }

	/// <summary>
	/// Zero when no instance exists.
	/// </summary>
	public static float ChargedPowerBarTime { get { return instance ? instance.chargedPowerBarTime : 0f; } }
	public static float ChargedPowerBarLongAttackTime { get { return instance ? instance.chargedPowerBarLongAttackTime : 0f; } }

	void Start ()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(instance);
        }
        else 
        {
            Destroy(gameObject);
        }
  	}

	void OnDestroy()
	{
        // The check stops a destroyed duplicate from clearing the registered instance.
        if (instance == this)
        {
            instance = null;
        }
	}

	#region data accessors
    /// <summary>
    /// Linear search returning the first entry whose name matches exactly, or null when none does.
    /// </summary>
    public EffectMaterial Find(string name)
	{
		foreach ( EffectMaterial effectMaterial in effectMaterials )
		{
            if ( effectMaterial.name == name ) { return effectMaterial; }
		}
		return null;
	}

	#endregion data accessors
}
