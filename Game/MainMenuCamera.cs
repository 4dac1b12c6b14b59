/*
 * Drives the main-menu camera and spawns the 3D character models shown in the menus. Callers pick
 * a view with SetCameraPosition or one of the Load methods, each of which sets a target pose from
 * a dummy transform, and Update eases the camera toward that pose every frame. Switching views
 * destroys the models of views not shown: the profile hero, the lobby slots, or both. The static
 * LoadPrefab and SetupPrefab build a model from Resources, strip it to a fixed set of components,
 * apply a skin and animator controller, and add effects for the load context.
 */
using InGame.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class MainMenuCamera : MonoBehaviour {

	public enum CameraPositions {
		HERO_PROFILE,
		WAR_LOBBY,
		GATCHA,
		NULL
	}

	public enum PrefabLoadContext {
		Lobby,
		HeroProfile,
		GachaUnlock,
		BattleUnlock,
		Custom,
		ClanUnlock,
	}

	public static MainMenuCamera instance;

	public Transform dummyHeroProfile;
	public Transform dummyWarLobby;
	public Transform dummyGatcha;
	public Transform dummyNull;

	public Transform placeHolderHero;
    public Transform[] warLobbyHeroPositions;
    public MapCameraController mapCameraController;

    public CameraPositions cameraPosition;
	private GameObject heroProfile;
	private GameObject AltarHeroUnlocked;
	private Vector3 targetPosition;
	private Vector3 targetRotation;
    /// <summary>
    /// Velocities carried between frames by SmoothDamp and SmoothDampAngle; velRot keeps one value
    /// per Euler axis.
    /// </summary>
    private Vector3 velPos = Vector3.zero;
    private Vector3 velRot = Vector3.zero;
    /// <summary>
    /// SetCameraPosition zeroes both smoothing times so a new view is reached almost at once;
    /// ChangePosSpeed sets the position time to 0.3 seconds on UNIT_CHANGED so the following
    /// position move glides instead.
    /// </summary>
    float smoothTimePos;


    float smoothTimeRot;

	/// <summary>
	/// Five lobby slots indexed like warLobbyHeroPositions and the current army's hero list;
	/// units_list holds the hero name loaded in each slot so unchanged slots are not reloaded.
	/// </summary>
	List<GameObject> warLobbyObjs;
	public ProfileHeroController currentProfileHeroController;

	public GameObject upgradeFxPrefab;
	public GameObject skinFxPrefab;
    private List<string> units_list;


	/// <summary>
	/// Starting the targets at the current pose keeps the camera still until a view is chosen. Both
	/// slot lists get five entries because LoadWarLobbyHeroes indexes them directly by hero
	/// position.
	/// </summary>
	void Awake() {
		instance = this;
        targetPosition = transform.position;
        targetRotation = transform.eulerAngles;
        warLobbyObjs = new List<GameObject>() { null, null, null, null, null };
        units_list = new List<string>() { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        GetRotationAngleOffset();
	}


    /// <summary>
    /// OnDisable removes the same two handlers, so the camera only hears these messages while
    /// enabled.
    /// </summary>
    void OnEnable(){
        Messenger.AddListener(MessengerEventsEnum.UNIT_CHANGED,      ChangePosSpeed);
        Messenger.AddListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
    }


    void OnDisable(){
        Messenger.RemoveListener(MessengerEventsEnum.UNIT_CHANGED,   ChangePosSpeed);
        Messenger.RemoveListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
    }


    void ChangePosSpeed() {
        smoothTimePos = 0.3f;
    }

    
    /// <summary>
    /// Maps screen aspect to a yaw offset between 12 and 16 degrees for the profile view.
    /// InverseLerp clamps, so 4:3 (1.333) or narrower gives 12, 16:9 (1.777) or wider gives 16, and
    /// 1.555 gives about 14. It runs only from Awake.
    /// </summary>
    void GetRotationAngleOffset() {
        float aspect_ratio        = (float)Screen.width / (float)Screen.height;
        float lerp                = Mathf.InverseLerp(1.333f, 1.777f, aspect_ratio);
        rotation_angle_offset     = Mathf.Lerp(12, 16, lerp);
    }


	/// <summary>
	/// Each Euler angle eases with SmoothDampAngle, which takes the shorter way round: a move from
	/// 350 to 10 degrees turns 20 degrees, not 340.
	/// </summary>
	void Update() {
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velPos, smoothTimePos);
        var eulerAngles = transform.rotation.eulerAngles;
        eulerAngles.x = Mathf.SmoothDampAngle(eulerAngles.x, targetRotation.x, ref velRot.x, smoothTimeRot);
        eulerAngles.y = Mathf.SmoothDampAngle(eulerAngles.y, targetRotation.y, ref velRot.y, smoothTimeRot);
        eulerAngles.z = Mathf.SmoothDampAngle(eulerAngles.z, targetRotation.z, ref velRot.z, smoothTimeRot);
        transform.rotation = Quaternion.Euler(eulerAngles);
		
	}


    private float rotation_angle_offset;
    /// <summary>
    /// Raised by SetupPrefab whenever a model is instantiated and cleared in LateUpdate, so other
    /// code can tell during Update whether a menu model was spawned this frame.
    /// </summary>
    public  static bool instantiatedThisFrame;


    void LateUpdate()
    {
        instantiatedThisFrame = false;
    }


    /// <summary>
    /// Sets the target pose for a view and destroys models that view does not show; the camera
    /// itself moves in Update. y and radius are used only for HERO_PROFILE: the camera sits at
    /// height y over the dummy's x and z, pulled back along its forward by radius times 2.5.
    /// Example: dummy at the origin facing +z, y 1.5, radius 2 gives (0, 1.5, -5).
    /// </summary>
    public void SetCameraPosition(CameraPositions m_cam_pos, float y = 2f, float radius = 7f) {
		if(m_cam_pos == CameraPositions.HERO_PROFILE) {
			targetPosition = new Vector3(dummyHeroProfile.position.x, y, dummyHeroProfile.position.z) 
                          - dummyHeroProfile.forward * radius * 2.5f;
            targetRotation    = dummyHeroProfile.eulerAngles;

            // Outside full screen the profile view is yawed by rotation_angle_offset; the
            // full-screen handlers remove and restore that same amount, so bFullScreen and the
            // current target must stay in step.
            if (!bFullScreen) {
                targetRotation = new Vector3(targetRotation.x, targetRotation.y + rotation_angle_offset, targetRotation.z);
            }

			DestroyWarLobbyHeroes();
		}
		else if(m_cam_pos == CameraPositions.WAR_LOBBY) {
			targetPosition = dummyWarLobby.position;
			targetRotation = dummyWarLobby.eulerAngles;
            // As a coroutine this only starts here; the lobby models appear at the end of the
            // frame.
            StartCoroutine(LoadWarLobbyHeroes());
			DestroyHero(heroProfile);
		}
		else if(m_cam_pos == CameraPositions.GATCHA) {
			targetPosition = dummyGatcha.position;
			targetRotation = ShortAngles(dummyGatcha.eulerAngles);
			DestroyWarLobbyHeroes();
			DestroyHero(heroProfile);
		}
		else {
			targetPosition = dummyNull.position;
			targetRotation = dummyNull.eulerAngles;
			DestroyWarLobbyHeroes();
			DestroyHero(heroProfile);
		}

        smoothTimeRot   = 0f;
        smoothTimePos   = 0f;
    }


    /// <summary>
    /// Rewrites each angle from the 0..360 form into -180..180: 350 becomes -10, while 90 stays 90.
    /// </summary>
    Vector3 ShortAngles(Vector3 angles) {
		Vector3 anglesShort = Vector3.zero;
		anglesShort.x = angles.x < 180 ? angles.x : -(360-angles.x);
		anglesShort.y = angles.y < 180 ? angles.y : -(360-angles.y);
		anglesShort.z = angles.z < 180 ? angles.z : -(360-angles.z);
		return anglesShort;
	}


    Vector3 LargeAngles(Vector3 angles) {
		Vector3 anglesShort = Vector3.zero;
		anglesShort.x = angles.x > 180 ? angles.x : -(360-angles.x);
		anglesShort.y = angles.y > 180 ? angles.y : -(360-angles.y);
		anglesShort.z = angles.z > 180 ? angles.z : -(360-angles.z);
		return anglesShort;
	}


    void DestroyHero(GameObject obj) {
        if (obj != null) {
            Destroy(obj);
            obj = null;
        }
    }


    /// <summary>
    /// Replaces the profile hero and frames it. Height is the first skinned mesh's bounds centre
    /// plus the anchor height, and radius is the bounds half-height times the model's local y
    /// scale. Example: centre 1.0, anchor 0.5, half-height 1.2, scale 1 gives y 1.5 and radius 1.2,
    /// so the camera stands 3 units back. The model needs a SkinnedMeshRenderer in its children.
    /// </summary>
    public void LoadProfileHeroObj(string heroName)	{
		DestroyHero(heroProfile);
		heroProfile = LoadPrefab(heroName, PrefabLoadContext.HeroProfile, placeHolderHero);
        heroProfile.SetLayerRecursively(LayerMask.NameToLayer("warlobby_light_team"));
        currentProfileHeroController = heroProfile.GetComponent<ProfileHeroController>();

        float y, radius;
        y = heroProfile.GetComponentInChildren<SkinnedMeshRenderer>().bounds.center.y;
        y = y + placeHolderHero.position.y;
        radius = heroProfile.GetComponentInChildren<SkinnedMeshRenderer>().bounds.extents.y;
        radius *= heroProfile.transform.localScale.y;
        SetCameraPosition(CameraPositions.HERO_PROFILE, y, radius);
	}


    /// <summary>
    /// Same framing as LoadProfileHeroObj for the altar, with skins off (allowSkin false) unless a
    /// FORCE_SKIN global re-enables them; the model is returned so the caller can drive it.
    /// </summary>
    public GameObject LoadNewUnlockedHeroAltarObj(string heroName, Transform anchor) {
        DestroyHero(AltarHeroUnlocked);
        AltarHeroUnlocked = LoadPrefab(heroName, PrefabLoadContext.GachaUnlock, anchor, false, null, false);
        AltarHeroUnlocked.SetLayerRecursively(LayerMask.NameToLayer("warlobby_light_gatcha"));

        float y, radius;
        y = AltarHeroUnlocked.GetComponentInChildren<SkinnedMeshRenderer>().bounds.center.y;
        y = y + anchor.position.y;
        radius = AltarHeroUnlocked.GetComponentInChildren<SkinnedMeshRenderer>().bounds.extents.y;
        radius = radius * AltarHeroUnlocked.transform.localScale.y;
        SetCameraPosition(CameraPositions.GATCHA, y, radius);

        return AltarHeroUnlocked;
    }


    /// <summary>
    /// Team switches and sponsor changes reload the lobby; only slots whose hero name changed get
    /// new models.
    /// </summary>
    public void OnNextTeamPressed()
    {
        StartCoroutine(LoadWarLobbyHeroes());
    }


    public void OnPrevTeamPressed()
    {
        StartCoroutine(LoadWarLobbyHeroes());
    }


    public void sponsoredChanged() {
        StartCoroutine(LoadWarLobbyHeroes());
    }

    bool bFullScreen;

    public void OnFullScreenProfilePressed() {
        targetRotation = new Vector3(targetRotation.x, targetRotation.y - rotation_angle_offset, targetRotation.z);
        bFullScreen    = true;
        smoothTimeRot  = 0f;
    }


    public void OnExitFullScreenProfilePressed() {
        targetRotation = new Vector3(targetRotation.x, targetRotation.y + rotation_angle_offset, targetRotation.z);
        bFullScreen    = false;
        smoothTimeRot  = 0f;
    }


    /// <summary>
    /// Destroys the slot models, hides each position's neon marker, and clears the name cache so
    /// the next LoadWarLobbyHeroes rebuilds every slot.
    /// </summary>
    void DestroyWarLobbyHeroes() {
        foreach (GameObject obj in warLobbyObjs) {
            Destroy(obj);
        }
        foreach (Transform heroPosition in warLobbyHeroPositions) {
            heroPosition.FindChild("neon_char_profile").gameObject.SetActive(false);
        }

        units_list = new List<string>() { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
    }


    /// <summary>
    /// After the end of the frame, walks the current army's heroes by index. A slot is rebuilt only
    /// when its cached name differs, spawning the new model before destroying the old one. The army
    /// must not hold more heroes than there are slots and positions.
    /// </summary>
    public IEnumerator LoadWarLobbyHeroes() {
        yield return new WaitForEndOfFrame();

        int i = 0;
		foreach(string heroName in PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes) {
            if (units_list[i] != null && units_list[i] != heroName) {
                GameObject warLobbyHero = LoadPrefab(heroName, PrefabLoadContext.Lobby, warLobbyHeroPositions[i]);
                warLobbyHero.SetLayerRecursively(LayerMask.NameToLayer("warlobby_light_team"));
                units_list[i] = heroName;

                if (warLobbyObjs[i] != null)
                    Destroy(warLobbyObjs[i]);

                warLobbyObjs[i] = warLobbyHero;

                // Any rebuilt slot turns the neon markers back on at every position.
                foreach (Transform heroPosition in warLobbyHeroPositions) {
                    heroPosition.FindChild("neon_char_profile").gameObject.SetActive(true);
                }
            }
            i++;
        }
    }


    /// <summary>
    /// Loads the prefab from Resources under Characters/ plus the name and passes it on to
    /// SetupPrefab with the same options.
    /// </summary>
    public static GameObject LoadPrefab(string prefabName, PrefabLoadContext context, Transform transform, bool resetScale = false, string customSetup = null, bool allowSkin = true, string forceSkin = null) {

        var original = Resources.Load("Characters/" + prefabName) as GameObject;

        return SetupPrefab(original, prefabName, context, transform, resetScale, customSetup, allowSkin, forceSkin);
        
    }


    /// <summary>
    /// Order matters: the copy spawns at (-200,0,0) out of view, gets its effect data swapped, is
    /// stripped, skinned and given a controller, and only then moves under the anchor for context
    /// setup. forceSkin overrides the player's skin; allowSkin false shows the default skin unless
    /// a FORCE_SKIN global applies; in the Custom context any non-empty customSetup gives
    /// result-screen effects.
    /// </summary>
    public static GameObject SetupPrefab(GameObject resource, string prefabName, PrefabLoadContext context, Transform transform, bool resetScale = false, string customSetup = null, bool allowSkin = true, string forceSkin = null)
    {

        instantiatedThisFrame = true;
        GameObject heroCharacterAsset = Instantiate(resource, new Vector3(-200f, 0f, 0f), Quaternion.identity) as GameObject;

        heroCharacterAsset.SetActive(true);
        // Drops the suffix Instantiate adds, so a prefab named Knight yields an object named
        // Knight.
        heroCharacterAsset.name = heroCharacterAsset.name.Replace("(Clone)", string.Empty);


        //HACK: Add the component for view effects, and delete the scripted behaviour. We are transitioning to the prefab setup approach. Just want to change the underlying data holder first.
        var unitData = Lanes.Content.UnitsData[prefabName];
        var scriptedEffects = heroCharacterAsset.GetComponent<CharacterEffects>();
        var viewFxData = heroCharacterAsset.AddComponent<UseViewEffectsData>();
        viewFxData.CopyFrom(scriptedEffects);
        DestroyImmediate(scriptedEffects);

        //Dirty hack to make menu minions work
        var mv = heroCharacterAsset.GetComponent<MinionView>();
        // Read now because the cull below destroys MinionView; models without one fall back to
        // PowerUp.
        var powerupParam = mv == null ? MinionView.PowerUpParam.PowerUp : mv.powerupParam;
        FakeModel model = heroCharacterAsset.AddComponent<FakeModel>();
        model.model.team = Common.PlayerTeam.Red;
        switch (unitData.category)
        {
            case Common.UnitCategory.Invoker:
                model.model.type = Common.GameObjectType.Invoker;
                break;
            case Common.UnitCategory.Minion:
                model.model.type = Common.GameObjectType.Minion;
                break;
            case Common.UnitCategory.Tower:
                model.model.type = Common.GameObjectType.Tower;
                break;
            case Common.UnitCategory.TitanDps:
            case Common.UnitCategory.TitanSupport:
            case Common.UnitCategory.TitanTank:
            case Common.UnitCategory.TitanHealer:
                model.model.type = Common.GameObjectType.Unit;
                break;
            default:
                model.model.type = Common.GameObjectType.Unit;
                break;
        }

        // Types kept on the root; every other root component is destroyed immediately.
        var componentCull = LinqEx.Sequence(new[] { typeof(Transform), typeof(CapsuleCollider), typeof(Animator), typeof(AnimBridge), typeof(ProfileHeroController), typeof(UseViewEffectsData), typeof(SkinManager) });

        foreach (var component in heroCharacterAsset.GetComponents(typeof(Component)).Where(c => !componentCull.Contains(c.GetType())))
        {
            DestroyImmediate(component);
        }

        // Null when the player does not own the unit; the skin lookup and the FORCE_SKIN check
        // below use prefabName, which matches the unit name, and handle a null model.
        var newUnitModel = PlayerProfile.Instance.data.units.FirstOrDefault(u => u.name == prefabName);

        // Content skins are loaded first, then a default skin with an empty id is appended; it
        // takes materials from Materials/ plus the unit name and applies them to all skinned
        // meshes, inactive ones included, except those tagged MeshEffect.Overlay.
        var skinManager = heroCharacterAsset.AddMissingComponent<SkinManager>();
        skinManager.FillFromContent(prefabName);

        var defaultSkin = new SkinManager.Skin();
        var matBundle = new SkinManager.MaterialBundle();
        matBundle.bundleInGame = "Materials/" + prefabName;
        matBundle.assetInGame = prefabName;
        matBundle.bundleInMenus = "Materials/" + prefabName;
        matBundle.assetInMenus = prefabName;
        matBundle.renderers = heroCharacterAsset.GetComponentsInChildren<SkinnedMeshRenderer>(true).Where(o => o.GetComponent<Tags>() == null || !o.GetComponent<Tags>().Check("MeshEffect.Overlay")).ToArray();

        defaultSkin.id = string.Empty;
        defaultSkin.materialsFromBundle.Add(matBundle);
        skinManager.skins.Add(defaultSkin);


        // Precedence: the forceSkin argument, else the player's owned skin, else empty for the
        // default skin.
        var heroSkin = forceSkin != null ? forceSkin : (newUnitModel != null ? newUnitModel.skin : string.Empty);

        //HACK END

        //Yes, this is a switch in a configuration. This is just to wean off. We'll create the configuration as the core of these units is on the servers.
        if (Lanes.Content.Globals.ContainsKey("FORCE_SKIN_" + prefabName) && Lanes.Content.Skins.ContainsKey(prefabName))
        {
            var forceSkinConfig = Lanes.Content.Globals.GetString("FORCE_SKIN_" + prefabName);
            if (!string.IsNullOrEmpty(forceSkinConfig) &&
                Lanes.Content.Skins[prefabName].ContainsKey(forceSkinConfig))
            {
                allowSkin = true;
                heroSkin = forceSkinConfig;
            }
        }

        // An empty id selects the default skin added above.
        skinManager.Apply(!allowSkin ? string.Empty : heroSkin, prefabName);


        var characterAnimator = heroCharacterAsset.GetComponent<Animator>();

        string ctrlName = prefabName;

        // A trailing B or C is dropped so variants share a controller: KnightB loads
        // Characters_Menus/Controllers/Knight_profile. A missing controller is logged and the
        // animator keeps its current one.
        if (ctrlName.EndsWith("B") || ctrlName.EndsWith("C"))
        {
            ctrlName = ctrlName.Substring(0, ctrlName.Length - 1);
        }

        string animCtrlPath = "Characters_Menus/Controllers/" + ctrlName + "_profile";
        UnityEngine.Object animCtrl = Resources.Load(animCtrlPath);
        if (animCtrl != null)
            characterAnimator.runtimeAnimatorController = animCtrl as RuntimeAnimatorController;
        else
            Debug.LogError(string.Format("Controller {0} not found", animCtrlPath));

        

		// World position is set before parenting so the model lands on the anchor; rotation is
		// then copied from the anchor.
		heroCharacterAsset.transform.position = transform.position;
        heroCharacterAsset.transform.parent = transform;
        if (resetScale) heroCharacterAsset.transform.localScale = Vector3.one;

        heroCharacterAsset.transform.eulerAngles = transform.transform.eulerAngles;
        switch(context) {
		case PrefabLoadContext.HeroProfile:
			ProfileHeroController profileController = heroCharacterAsset.AddComponent<ProfileHeroController>();
            profileController.ChangeAnimation(powerupParam);

            var isSponsored = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, prefabName);

            // Unowned or level-0 units show sponsored or locked effects, owned units flagged new
            // show unlock effects, and other owned units get no menu setup.
            if (newUnitModel == null || newUnitModel.level == 0)
            {
                if (isSponsored)
                {
                    viewFxData.SetupMenu("Sponsored");
                }
                else
                {
                    viewFxData.SetupMenu("Locked");
                }

                viewFxData.UpdateEffects(0);
            }
            else if (newUnitModel != null && newUnitModel.isNew)
            {
                viewFxData.SetupMenu("Unlock");
                viewFxData.UpdateEffects(0);
            }
			break;

		case PrefabLoadContext.GachaUnlock:
            viewFxData.SetupMenu("Altar");
            viewFxData.UpdateEffects(0);
			break;

        case PrefabLoadContext.BattleUnlock:
            viewFxData.SetupMenu("ResultScreen");
            viewFxData.UpdateEffects(0);
            break;

        case PrefabLoadContext.Custom:
            if (!string.IsNullOrEmpty(customSetup))
            {
                viewFxData.SetupMenu("ResultScreen");
                viewFxData.UpdateEffects(0);
            }
            break;

        case PrefabLoadContext.Lobby:
            heroCharacterAsset.AddComponent<AnimateOnClick>();
            break;

        case PrefabLoadContext.ClanUnlock:
                profileController = heroCharacterAsset.AddComponent<ProfileHeroController>();
                profileController.ChangeAnimation(powerupParam);
                viewFxData.SetupMenu("Unlock");
                viewFxData.UpdateEffects(0);
                break;
        }



        // Broadcast for every context once the model is fully set up.
        Messenger<string>.Broadcast(MessengerEventsEnum.HERO_PROFILE_LOADED, prefabName);
		return heroCharacterAsset;
    }


    /// <summary>
    /// Fires the trigger on whichever of the profile and altar heroes is loaded; each needs an
    /// Animator on its root.
    /// </summary>
    public void SetTrigger(string trigger) {
		if(heroProfile != null) {
            heroProfile.GetComponent<Animator>().SetTrigger(trigger);
		}
		if(AltarHeroUnlocked != null) {
            AltarHeroUnlocked.GetComponent<Animator>().SetTrigger(trigger);
		}
	}
}
