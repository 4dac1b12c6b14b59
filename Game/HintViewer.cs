/*
 * Draws on-field hints for one unit's power: lane-area overlays, ground quads on the unit, its
 * targets or its destination, links stretched between two points, and arrow states on the targeted
 * units' views. Init binds the simulation unit, keeps the component enabled only for the teams its
 * show behavior allows, and builds each hint's meshes once before calling Activate (except for
 * AllySelected, which waits for an outside Activate). Activate clones one material per mesh and
 * resets quads. For AllySelected it also makes this viewer the single static selection and
 * deactivates the previous one. Each Update gets real or predicted targets from the powerup
 * component, picks a color from targets, cooldown and mana, marks which meshes should show and
 * places them. It then fades every material's alpha through MeshData and hides objects that reach
 * zero alpha.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using Lanes;

using InGame.Utils;

using Common;
using Messages;
using CoreGame;

using GameObject = UnityEngine.GameObject;
using GameUtils = CoreGame.GameUtils;

public class HintViewer : MonoBehaviour {
	/// <summary>
	/// Pairs a hint mesh with its renderer and a fade timer. The timer counts toward the fade time
	/// of the direction currently applied, so alpha is transition divided by that time.
	/// </summary>
	public class MeshData {
		public GameObject gameObject;
		public Renderer renderer;
		
		/// <summary>
		/// State the timer is currently scaled for. Callers only write targetState, and
		/// CommitTargetState adopts it at the next UpdateTransition.
		/// </summary>
		private bool currentTargetState;
		public bool targetState;
		private float transition;

		public MeshData(GameObject go, Renderer re) {
			gameObject = go;
			renderer = re;
		}
		
		public float Transition {
			get { return transition; }
		}
		
		/// <summary>
		/// On a switch, rescales transition by new time over old time so the visible alpha does not
		/// jump. Example: fadeIn 0.5 and fadeOut 1.0, fully shown at transition 0.5, then hidden:
		/// 1.0 * 0.5 / 0.5 = 1.0, so alpha stays 1 and then falls over one second.
		/// </summary>
		private void CommitTargetState(
			float fadeIn,
			float fadeOut
		) {
			if (currentTargetState != targetState) {
				// A zero timer stays zero under scaling, so the switch only needs to record the
				// new state.
				if (transition != 0.0f) {
					float tu = !currentTargetState ? fadeOut : fadeIn;
					float td = !targetState ? fadeOut : fadeIn;
					transition = td * transition / tu;
				}
				currentTargetState = targetState;
			}
		}
		
		public float UpdateTransition(
			float deltaTime,
			float fadeIn,
			float fadeOut
		) {
			CommitTargetState(fadeIn, fadeOut);
			float tu = !currentTargetState ? fadeOut : fadeIn;
			// Counts up while shown and down while hidden, held within zero and the current
			// direction's fade time.
			this.transition = Mathf.Clamp(
				transition + (!currentTargetState ? -deltaTime : deltaTime),
				0.0f,
				tu
			);
			return transition / tu;
		}
	}
	
	[Serializable]
	public class HintData {
		public enum Type {
			LaneArea, LaneAreaWithHead, LaneDestinationArea, LaneDestinationAreaWithHead,
			LaneProjectileArea, LaneProjectileAreaWithHead, LaneSummonedAutoArea, LaneSummonedAutoAreaWithHead,
			QuadOnSelf, QuadOnBestTarget, QuadsOnAllTargets, QuadLink, QuadLinkWithHead, QuadOnDestination,
			LaneRegularAttackRange, QuadLinkToRideEnd,
		}
		
		public enum ShowCondition {
			Always, IfTargets, IfNoTargets,
		}
		
		public enum IfNoTarget {
			Hide, PlaceOnCloseRange, PlaceOnMidRange, PlaceOnFarRange,
		}
		
		/// <summary>
		/// State built by Init, Activate and CreateQuadIfNeeded, not by the inspector. materials[i]
		/// belongs to meshes[i].
		/// </summary>
		internal class RuntimeData {
			internal bool inited;
			internal MeshData[] meshes = new MeshData[0];
			internal Material[] materials;
			/// <summary>
			/// Set in Init from the material's UVS_01 keyword. When true, link quads pass their
			/// world length instead of 1 as the texture span.
			/// </summary>
			public bool normalizedUs;
			/// <summary>
			/// Material color captured in Init and written back to each clone in ActivateMaterials.
			/// </summary>
			internal Color originalColor = Color.white;
		}
		
		public bool mute;
		public Type type;
		public ShowCondition condition;
		public bool muteDuringPowerup;
		public Material material;
		/// <summary>
		/// Zero means quads scale by the unit's radius (or 1 without a unit) and links use the
		/// level's hint layer width.
		/// </summary>
		[ShowByEnum("type", "QuadOnSelf|QuadOnBestTarget|QuadsOnAllTargets|QuadOnDestination|QuadLink|QuadLinkWithHead|QuadLinkToRideEnd", false)]
		public float fixedScale;
		[ShowByEnum("type", "QuadOnSelf|QuadOnBestTarget|QuadsOnAllTargets|QuadOnDestination", false)]
		public float rotateSpeed;
		/// <summary>
		/// Index of the first target used, so earlier targets get no quad or link.
		/// </summary>
		[ShowByEnum("type", "QuadOnBestTarget|QuadsOnAllTargets|QuadLink|QuadLinkWithHead", false)]
		public int skipTargets;
		/// <summary>
		/// Quad count for QuadsOnAllTargets. When it is zero, Init uses the active power's
		/// influence count, and 10 if that is also zero.
		/// </summary>
		[ShowByEnum("type", "QuadsOnAllTargets", false)]
		public int numTargets;
		/// <summary>
		/// Multiplies every quad scale and link width. Init replaces zero with 1.
		/// </summary>
		[ShowByEnum("type", "QuadOnSelf|QuadOnBestTarget|QuadsOnAllTargets|QuadOnDestination", false)]
		public float scaleFactor = 1.0f;
		[ShowByEnum("type", "QuadOnBestTarget|QuadsOnAllTargets|QuadLink|QuadLinkWithHead", false)]
		public IfNoTarget ifNoTarget = IfNoTarget.PlaceOnFarRange;
		/// <summary>
		/// Keeps this unit's own z for placed quads. QuadOnDestination applies it only when the
		/// destination is on the unit's lane.
		/// </summary>
		[ShowByEnum("type", "QuadOnBestTarget|QuadsOnAllTargets|QuadOnDestination|QuadLink|QuadLinkWithHead|QuadLinkToRideEnd", false)]
		public bool preserveZ;
		/// <summary>
		/// When true, Update overwrites the material color each frame with CurrentColor's result
		/// before applying alpha.
		/// </summary>
		public bool useManaColor = true;
		
		internal RuntimeData runtime = new RuntimeData();
	}
	
	/// <summary>
	/// Init uses this to decide whether the component stays enabled for the unit's team, and Update
	/// uses it to decide whether hints show. AllySelected shows only while this viewer is the
	/// current selection.
	/// </summary>
	public enum ShowBehavior {
		AllySelected, AllyAlways, EnemyAlways, Always, Hidden,
	}
	
	/// <summary>
	/// Chooses which units receive arrow states. UpdateTargetArrows applies it only while this
	/// viewer is the current selection and ShowTargets is set.
	/// </summary>
	public enum HintTargetBehavior {
		None,
		Targets,
		ProjectileTargets,
		Self,
		TargetsOnDestination,
		BestTarget,
		WorstTarget,
	}
		
	public ShowBehavior hintBehavior;
	public HintData[] hints;
	public HintTargetBehavior hintTargetBehavior = HintTargetBehavior.Targets;
	
	/// <summary>
	/// Simulation unit bound in Init. Update does nothing while it is null.
	/// </summary>
	Common.GameObject model;
	/// <summary>
	/// Chain depth used for every powerup lookup. Init takes it from ModelConnection, using the
	/// auto chain number for automatic powers.
	/// </summary>
	int powerupChainNumber;
	/// <summary>
	/// Set by Activate once a non-null hint is processed, and cleared by Deactivate. No hint shows
	/// while it is false.
	/// </summary>
	bool active;
	
	/// <summary>
	/// Units that currently hold an arrow state, kept so they can be disabled when dropped or on
	/// Deactivate.
	/// </summary>
	List<Common.GameObject> curTargets = new List<Common.GameObject>();
	
	/// <summary>
	/// Shared by every HintViewer, so at most one is the selected viewer at a time.
	/// </summary>
	static HintViewer currentSelected;

	public bool ShowTargets { get; set; }
	
	internal static HintViewer Current {
		get { return currentSelected; }
	}
	
	Common.PowerType mainPowerType;

	/// <summary>
	/// Applies selection rules, then prepares each hint's materials and meshes. Calling it again
	/// re-clones the materials and resets quads to zero scale.
	/// </summary>
	public void Activate() {
		if (
			hintBehavior == ShowBehavior.AllySelected
			&& model != null
			&& GameManager.Instance
			&& model.team == GameManager.Instance.GetPlayerTeam()
		) {
			// Replacing the selection deactivates the old viewer so its hints fade out and its
			// target arrows are cleared.
			if (currentSelected && currentSelected != this)
				currentSelected.Deactivate();
			currentSelected = this;
		}
		
		foreach (var hint in hints.Where(hint => hint != null)) {
			// A runtime lost to serialization is replaced by an empty one, which has no meshes to
			// set up.
			if (hint.runtime == null)
				hint.runtime = new HintData.RuntimeData();
			
			if (hint.material)
				ActivateMaterials(hint);
			
			switch (hint.type) {
				case HintData.Type.LaneArea:
				case HintData.Type.LaneAreaWithHead:
				case HintData.Type.LaneDestinationArea:
				case HintData.Type.LaneDestinationAreaWithHead:
				case HintData.Type.LaneProjectileArea:
				case HintData.Type.LaneProjectileAreaWithHead:
				case HintData.Type.LaneSummonedAutoArea:
				case HintData.Type.LaneSummonedAutoAreaWithHead:
				case HintData.Type.LaneRegularAttackRange: {
					SetupLaneLayerHint(hint);
				} break;
					
				default: {
					SetupQuadHint(hint);
				} break;
			}
				
			// Set inside the loop, so an array with no non-null hints leaves the viewer inactive.
			active = true;
		}
	}

	/// <summary>
	/// Zero scale lets UpdateQuad spring quads outward from nothing instead of popping in.
	/// </summary>
	static void SetupQuadHint(HintData hint) {
		foreach (var mesh in hint.runtime.meshes.Where(mesh => mesh.gameObject)) {
			mesh.gameObject.transform.position = Vector3.zero;
			mesh.gameObject.transform.localScale = Vector3.zero;
			mesh.gameObject.transform.rotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Gives the lane shader the level's layer length and aspect ratio. SetLaneArea then writes
	/// lMap and rMap in those same units.
	/// </summary>
	static void SetupLaneLayerHint(HintData hint) {
		if (hint.material) {
			foreach (var mesh in hint.runtime.meshes.Where(mesh => mesh.renderer && mesh.renderer.sharedMaterial)) {
				mesh.renderer.sharedMaterial.SetFloat("laneLength", LevelData.Instance.hintLayerLength);
				mesh.renderer.sharedMaterial.SetFloat("aspectRatio", LevelData.Instance.hintLayerAspectRatio);
			}
		}
	}

	/// <summary>
	/// When no material array exists or it is not longer than the mesh list, each mesh gets a fresh
	/// clone of the hint material, so the two arrays end up the same length. Meshes without a
	/// renderer keep their slot but get no material assigned.
	/// </summary>
	static void ActivateMaterials(HintData hint) {
		var meshesToProcess = hint.runtime.meshes == null
			? Enumerable.Empty<MeshData>()
			: hint.runtime.meshes.Where(o => o.renderer);
		int meshCount = hint.runtime.meshes == null ? 0 : hint.runtime.meshes.Length;
		
		if (
			hint.runtime.materials == null ||
			hint.runtime.materials.Length <= meshCount
		) {
			hint.runtime.materials = Enumerable.Range(0, meshCount).Select(
				n => Material.Instantiate(hint.material)
			).ToArray();
		}
		
		foreach (var o in meshesToProcess) {
			// Index i is the mesh's own position, so materials[i] and meshes[i] refer to the same
			// mesh even when some meshes lack a renderer. Update indexes both arrays by the same i.
			int i = Array.IndexOf(hint.runtime.meshes, o);
			o.renderer.sharedMaterial = hint.runtime.materials[i];
			o.renderer.sharedMaterial.color = hint.runtime.originalColor;
		}
	}
	
	/// <summary>
	/// Only clears targetState. Update keeps running and fades the meshes out over the fade-out
	/// time rather than hiding them at once.
	/// </summary>
	public void Deactivate() {
		foreach (var hint in hints) {
			for (int i = 0; i < hint.runtime.meshes.Length; ++i) {
				var m = hint.runtime.meshes[i];
				m.targetState = false;
			}
		}	
		
		if (
			hintBehavior == ShowBehavior.AllySelected
			&& currentSelected == this
			&& model.team == GameManager.Instance.GetPlayerTeam()
		)
			currentSelected = null;

		active = false;

		RestoreTargets();
	}
	
	bool started;
	
	/// <summary>
	/// Records that the listener was added, so OnDestroy removes it only in that case.
	/// </summary>
	void Start() {
		started = true;
		
		Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, Deactivate);
	}
	
	/// <summary>
	/// Destroys every mesh object these hints hold, including cloned lane layers and quads.
	/// </summary>
	void OnDestroy() {
		if (started) Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, Deactivate);
		
		foreach (var o in hints.SelectMany(hint => hint.runtime.meshes).Where(o => o.gameObject))
			Destroy(o.gameObject);
	}
	
	void Update() {
		GameManager gameManager = GameManager.Instance;
		
		if (gameManager == null || model == null)
			return;
		
		var simulation = gameManager.GetSimulation();
		
		if (simulation == null)
			return;
		
		if (simulation.Finished() && active)
			Deactivate();
		
		var powerupComp = model.PowerupComponent;
		
		if (powerupComp == null)
			return;
		
		Messages.UnitPower power = powerupComp.GetPowerup(mainPowerType, powerupChainNumber);
		
		// While this chain's powerup is launching, the real deploy targets are used. Otherwise
		// targets are predicted from the unit's position, lane and speed. Without a powerup the
		// list is empty.
		Common.GameObject[] targets = power == null
			? new Common.GameObject[0]
			: (powerupComp.Launching && powerupComp.Depth == powerupChainNumber
				? powerupComp.GetDeployTargets()
				: powerupComp.PredictDeployTargets(mainPowerType, powerupChainNumber, model.posx, model.lane, model.Stats.speed, false)
			).ToArray();
		
		Color color = CurrentColor(targets, powerupComp);
		
		// Only the selected viewer drives target arrows, so two viewers never fight over the same
		// units' states.
		if (currentSelected == this) UpdateTargetArrows(gameManager, targets, powerupComp, power, color);
		
		var playerTeam = gameManager.GetPlayerTeam();
		
		bool show = false;
		switch (hintBehavior) {
			case ShowBehavior.AllySelected: {
				show = currentSelected == this;
			} break;
			case ShowBehavior.EnemyAlways: {
				show = model.team != playerTeam;
			} break;
			case ShowBehavior.AllyAlways: {
				show = model.team == playerTeam;
			} break;
			case ShowBehavior.Always: {
				show = true;
			} break;
			default: {
				show = false;
			} break;
		}
		
		for (int j = 0; j < hints.Length; ++j) {
			var hint = hints[j];
			
			bool showHint = active && hint.mute == false && show;
			
			switch (hint.condition) {
				case HintData.ShowCondition.Always: break;
				case HintData.ShowCondition.IfTargets: showHint &= targets.Length > 0; break;
				case HintData.ShowCondition.IfNoTargets: showHint &= targets.Length == 0; break;
			}
			
			if (hint.muteDuringPowerup)
				showHint &= powerupComp.Attacking == false;
			
			// Every mesh starts the frame hidden. The case below marks the meshes it places this
			// frame, and any mesh left unmarked fades out.
			for (int i = 0; i < hint.runtime.meshes.Length; ++i)
				hint.runtime.meshes[i].targetState = false;
			
			// A hint is skipped only when it is hidden and every mesh has fully faded. Otherwise
			// it must still run to finish fading out.
			if (showHint == false && hint.runtime.meshes.Any(m => m.Transition > 0.0f) == false)
				continue;
			
			switch (hint.type) {
				case HintData.Type.LaneRegularAttackRange: {
					SetActiveLanes(hint, model.lane);
					SetLaneArea(gameManager, RegularAttackInfluence, hint, false);
				} break;
				case HintData.Type.LaneArea: case HintData.Type.LaneAreaWithHead: {
					// Without a UnitPower the lanes are not marked, so the meshes keep targetState
					// false and fade.
					if (!(power is UnitPower unitPower))
						break;
				
					ActivateLane(hint, unitPower);
					SetLaneArea(gameManager, unitPower.influence, hint, hint.type == HintData.Type.LaneAreaWithHead);
				} break;
				case HintData.Type.LaneDestinationArea: case HintData.Type.LaneDestinationAreaWithHead: {
					if (!(power is UnitPower unitPower))
						break;

					var destination = GetDestination(gameManager, unitPower);
					
					ActivateLane(hint, unitPower, destination.lane);
					SetLaneArea(gameManager, unitPower.influence, destination.posx, hint, hint.type == HintData.Type.LaneDestinationAreaWithHead);
				} break;
				case HintData.Type.LaneProjectileArea: case HintData.Type.LaneProjectileAreaWithHead: {
					if (!(power is UnitPower unitPower))
						break;
				
					ActivateLane(hint, unitPower);
					SetLaneArea(gameManager, unitPower.projectile_influence, hint, hint.type == HintData.Type.LaneProjectileAreaWithHead);
				} break;
				case HintData.Type.LaneSummonedAutoArea: case HintData.Type.LaneSummonedAutoAreaWithHead: {
					// The summoned unit's area uses the first unit parameter's automatic power,
					// placed at the power's destination instead of at this unit.
					if (!(power is UnitPower unitPower) || unitPower.unitParameter.Count <= 0)
						break;
				
					var unitParameter = unitPower.unitParameter[0];

					if (unitParameter == null || unitParameter.automatic == null)
						break;

					var destination = GetDestination(gameManager, unitPower);
					
					ActivateLane(hint, unitParameter.automatic, destination.lane);
					SetLaneArea(
						gameManager,
						unitParameter.automatic.influence,
						destination.posx,
						hint,
						hint.type == HintData.Type.LaneSummonedAutoAreaWithHead
					);
				} break;
				case HintData.Type.QuadOnSelf: {
					UpdateQuad(gameManager, hint, transform.position, model);
				} break;
				case HintData.Type.QuadOnBestTarget: {
					if (!(power is UnitPower unitPower))
						break;

					// With no targets, the quad falls back to the IfNoTarget placement, which Hide
					// turns into no quad at all.
					if (targets.Length == 0) {
						UpdateQuadForNoTarget(gameManager, hint, unitPower, model);
						break;
					}
					
					// When skipping leaves no target, nothing is placed and the quad fades out.
					if (targets.Length <= hint.skipTargets)
						break;
					
					var target = targets[hint.skipTargets];
					var targetGO = GameUtils.FindUnityGameObject(target.gameObjectId);
					
					if (targetGO)
						UpdateQuad(gameManager, hint, targetGO.transform.position, target);
				} break;
				case HintData.Type.QuadsOnAllTargets: {
					if (!(power is UnitPower unitPower))
						break;

					if (targets.Length == 0) {
						UpdateQuadForNoTarget(gameManager, hint, unitPower, model);
						break;
					}
					
					// Walks from the last target down to skipTargets, so the first call asks for
					// the highest quad index and CreateQuadIfNeeded grows the array once. Example:
					// 5 targets, skip 1, 2 quads: i = 4 maps to index 3 and adds 2 quads.
					for (int i = targets.Length - 1; i >= hint.skipTargets && i >= 0; --i) {
						var t = targets[i];
						var tgo = GameUtils.FindUnityGameObject(t.gameObjectId);
						
						if (tgo)
							UpdateQuad(gameManager, hint, tgo.transform.position, t, i - hint.skipTargets);
					}
				} break;
				case HintData.Type.QuadOnDestination: {
					if (!(power is UnitPower unitPower) || hint.runtime.meshes.Length <= 0)
						break;

					var destination = GetDestination(gameManager, unitPower);
					// Destination position offset by SpeedFactor(model) times the influence
					// distance, then turned into a world point on the destination lane.
					var pos = destination.posx + Common.GameUtils.SpeedFactor(model) * unitPower.influence.distance;
					var position = GameUtils.GetPosition(gameManager.Globals, pos, destination.lane);
					
					if (hint.preserveZ && destination.lane == model.lane)
						position = position.WithZ(transform.position.z);
					
					UpdateQuad(gameManager, hint, position);
				} break;
				case HintData.Type.QuadLink: case HintData.Type.QuadLinkWithHead: {
					if (!(power is UnitPower unitPower))
						break;

					// With no targets the link runs from the unit to the IfNoTarget point, unless
					// that setting is Hide.
					if (targets.Length == 0) {
						if (hint.ifNoTarget != HintData.IfNoTarget.Hide)
							SetupLinkQuad(
								gameManager, hint, unitPower.influence, transform.position,
								GetNoTargetPosition(gameManager, hint, unitPower),
								hint.type == HintData.Type.QuadLinkWithHead
							);
						break;
					}
					
					if (targets.Length <= hint.skipTargets)
						break;
					
					var target = targets[hint.skipTargets];
					var targetGO = GameUtils.FindUnityGameObject(target.gameObjectId);
						
					if (targetGO)
						SetupLinkQuad(gameManager, hint, unitPower.influence, transform.position, targetGO.transform.position, hint.type == HintData.Type.QuadLinkWithHead);
				} break;
				case HintData.Type.QuadLinkToRideEnd: {
					if (!(power is UnitPower unitPower))
						break;

					// Distance plus radius gives the far edge of the influence, so the link
					// reaches the end of the ride.
					var pos = model.posx + Common.GameUtils.SpeedFactor(model) * (unitPower.influence.distance + unitPower.influence.radius);
					var position = GameUtils.GetPosition(gameManager.Globals, pos, model.lane);
					
					if (hint.preserveZ)
						position = position.WithZ(transform.position.z);

					SetupLinkQuad(gameManager, hint, unitPower.influence, transform.position, position, false);
				} break;
			}

			// Each material index also indexes the meshes array. The mesh is hidden whenever
			// showHint is false, even if a case above marked it.
			if (hint.runtime.materials != null) for (int i = 0; i < hint.runtime.materials.Length; ++i) {
				var mat = hint.runtime.materials[i];
				var q = hint.runtime.meshes[i];
				
				q.targetState &= showHint;
				
				switch (hint.type) {
					case HintData.Type.QuadOnSelf:
					case HintData.Type.QuadOnBestTarget:
					case HintData.Type.QuadsOnAllTargets:
					case HintData.Type.QuadOnDestination:
					{
						// Hidden quad types spring their scale toward zero while they fade.
						if (q.gameObject && !q.targetState)
							q.gameObject.transform.localScale = NGUIMath.SpringLerp(
								q.gameObject.transform.localScale,
								Vector3.zero,
								ViewEffectsData.Instance.HintScaleOutStrength,
								RealTime.deltaTime
							);
					} break;
				}
				
				if (hint.useManaColor)
					mat.color = color;
				
				var alpha = mat.color;
				
				// Alpha comes from the mesh's fade timer, so it ramps over HintFadeInTime or
				// HintFadeOutTime using real time.
				alpha.a = q.UpdateTransition(
					RealTime.deltaTime,
					ViewEffectsData.Instance.HintFadeInTime,
					ViewEffectsData.Instance.HintFadeOutTime
				);
				
				mat.color = alpha;
				// Turns the object off once fully transparent and back on as soon as alpha rises.
				if (q.gameObject)
					q.gameObject.SetActive(alpha.a != 0f);
			}
		}
	}

	/// <summary>
	/// Hide places nothing, so the quad is left unmarked and fades.
	/// </summary>
	void UpdateQuadForNoTarget(GameManager gameManager, HintData hint, UnitPower power, Common.GameObject model = null) {
		if (hint.ifNoTarget != HintData.IfNoTarget.Hide)
			UpdateQuad(gameManager, hint, GetNoTargetPosition(gameManager, hint, power));
	}
	
	/// <summary>
	/// off of -1, 0 or 1 selects the near edge, centre or far edge of the influence. Example: posx
	/// 0, SpeedFactor 1, distance 4, radius 1 gives 3, 4 or 5 respectively.
	/// </summary>
	Vector3 GetNoTargetPosition(GameManager gameManager, HintData hint, UnitPower power) {
		var off = 0.0f;
		switch (hint.ifNoTarget) {
			case HintData.IfNoTarget.PlaceOnCloseRange: off = -1.0f; break;
			case HintData.IfNoTarget.PlaceOnMidRange: off = 0.0f; break;
			case HintData.IfNoTarget.PlaceOnFarRange: off = 1.0f; break;
		}
		var pos = model.posx + Common.GameUtils.SpeedFactor(model) * (power.influence.distance + off * power.influence.radius);
		var position = GameUtils.GetPosition(gameManager.Globals, pos, model.lane);
		if (hint.preserveZ)
			position = position.WithZ(transform.position.z);
		return position;
	}

	/// <summary>
	/// Only minion and tower views accept arrow states. Other units and units without a Unity
	/// object are ignored.
	/// </summary>
	void SetTargetArrowState(Common.GameObject target, HintTarget.TargetState state, Color? hintColor = default) {
		var targetGO = GameUtils.FindUnityGameObject(target.gameObjectId);

		if (!targetGO) return;

		HintTargetView view = targetGO.GetComponent<MinionView>() ;

		if (view == null) view = targetGO.GetComponent<TowerView>();

		if (view == null) return;

		view.SetHintState(state, hintColor);
	}

	/// <summary>
	/// More than one target shows the Multiple state, exactly one shows Single. Targets dropped
	/// since the last frame and dead targets are disabled. Only living targets are remembered, so
	/// RestoreTargets can clear them later.
	/// </summary>
	void UpdateCurrentTargets(IEnumerable<Common.GameObject> targets, Color hintColor) {
		// Every living target in one call shares the same state, chosen from the count: none, one,
		// or many.
		var state =
			targets.Count() == 0 ? HintTarget.TargetState.Disabled
			: targets.Count() == 1 ? HintTarget.TargetState.Single
			: HintTarget.TargetState.Multiple;

		// Units held last frame but absent now are disabled before the list is rebuilt.
		foreach (var old in curTargets.Except(targets))
			SetTargetArrowState(old, HintTarget.TargetState.Disabled, hintColor);
		curTargets.Clear();

		foreach (var target in targets) {
			// Dead targets are disabled and not remembered, so they are not touched again.
			if (target.health > 0) {
				SetTargetArrowState(target, state, hintColor);
				curTargets.Add(target);
			}
			else {
				SetTargetArrowState(target, HintTarget.TargetState.Disabled, hintColor);
			}
		}
	}

	/// <summary>
	/// Disables every remembered unit and forgets them.
	/// </summary>
	void RestoreTargets(Color? hintColor = default) {
		foreach (var target in curTargets)
			SetTargetArrowState(target, HintTarget.TargetState.Disabled, hintColor);

		curTargets?.Clear();
	}

	void UpdateTargetArrows(GameManager gameManager, Common.GameObject[] targets, Common.PowerupComponent powerupComp, Messages.UnitPower power, Color hintColor) {
		if (!ShowTargets) {
			RestoreTargets(hintColor);
			return;
		}

		switch (hintTargetBehavior) {
			case HintTargetBehavior.None: {
				RestoreTargets(hintColor);
				break;
			}
			case HintTargetBehavior.Targets: {
				UpdateCurrentTargets(targets, hintColor);
				break;
			}
			case HintTargetBehavior.ProjectileTargets: {
				// The first target acts as the impact point. Targets are predicted from there,
				// with speed signed toward the impact point's side relative to the unit.
				if (targets.Length > 0) {
					var proc = targets[0];
					var newT = powerupComp.PredictDeployTargets(
						Common.PowerType.Active,
						powerupChainNumber,
						proc.posx,
						proc.lane,
						Math.Sign(proc.posx - model.posx) * model.Stats.speed,
						true
					);
					UpdateCurrentTargets(newT, hintColor);
				} else {
					RestoreTargets(hintColor);
				}
				break;
			}
			case HintTargetBehavior.Self: {
				UpdateCurrentTargets(model.AsSingleElement(), hintColor);
				break;
			}
			case HintTargetBehavior.TargetsOnDestination: {
				// Without a power, an empty parameter list is parsed, so the destination comes
				// from defaults for the unit.
				var destination = Common.DestinationUtils.CalculateDestination(gameManager.Globals, Common.ContentParser.ParseDestinationParameters(power != null ? power.parameters : new List<string>()), model);
				var newT = powerupComp.PredictDeployTargets(
					Common.PowerType.Active,
					powerupChainNumber,
					destination.posx,
					destination.lane,
					model.Stats.speed,
					false
				);
				UpdateCurrentTargets(newT, hintColor);
				break;
			}
			case HintTargetBehavior.BestTarget: {
				UpdateCurrentTargets(targets.Length > 0 ? targets[0].AsSingleElement() : Enumerable.Empty<Common.GameObject>(), hintColor);
				break;
			}
			case HintTargetBehavior.WorstTarget: {
				UpdateCurrentTargets(targets.Length > 0 ? targets[targets.Length - 1].AsSingleElement() : Enumerable.Empty<Common.GameObject>(), hintColor);
				break;
			}
		}
	}

	/// <summary>
	/// Parses the power's destination parameters and resolves them against this unit.
	/// </summary>
	Messages.Destination GetDestination(GameManager gameManager, UnitPower power) {
		var destinationParameters = Common.ContentParser.ParseDestinationParameters(power.parameters);
		var destination = Common.DestinationUtils.CalculateDestination(
			gameManager.Globals,
			destinationParameters,
			model
		);
		return destination;
	}

	/// <summary>
	/// Ensures a quad exists at index, marks it shown, spins it, springs its scale toward Scale,
	/// and sets it at the level's hint height.
	/// </summary>
	void UpdateQuad(GameManager gameManager, HintData hint, Vector3 position, Common.GameObject model = null, int index = 0) {
		CreateQuadIfNeeded(gameManager, hint, index);
		
		// NewQuad can fail, leaving the array short, in which case nothing is placed.
		if (index >= hint.runtime.meshes.Length)
			return;

		var data = hint.runtime.meshes[index];
		
		data.targetState = true;
		
		var q = data.gameObject;
		
		if (hint.rotateSpeed != 0.0f)
			q.transform.Rotate(Vector3.up, hint.rotateSpeed * RealTime.deltaTime);
		
		q.transform.localScale = NGUIMath.SpringLerp(
			q.transform.localScale,
			Vector3.one * Scale(hint, model),
			ViewEffectsData.Instance.HintScaleInStrength,
			RealTime.deltaTime
		);
		q.transform.position = position.WithY(LevelData.Instance.hintY);
	}

	/// <summary>
	/// Example: scaleFactor 1.5, fixedScale 0, unit radius 2 gives 3. With fixedScale 2 it gives 3
	/// regardless of radius.
	/// </summary>
	float Scale(HintData hint, Common.GameObject model) {
		return hint.scaleFactor * (hint.fixedScale == 0f ? (model == null ? 1.0f : model.Stats.radius) : hint.fixedScale);
	}

	void SetLaneArea(GameManager gameManager, Influence influence, HintData hint, bool head = false) {
		SetLaneArea(gameManager, influence, model.posx, hint, head);
	}
	
	/// <summary>
	/// Created once and shared. Its RegularAttackRange flag makes SetLaneArea size the area from
	/// the unit's range.
	/// </summary>
	static Influence RegularAttackInfluence {
		get {
			return regularAttackInfluence ?? (regularAttackInfluence = new Influence {
				type = InfluenceType.Area,
				side = InfluenceSide.Enemy,
				flags = InfluenceFlags.RegularAttackRange,
			});
		}
	}
	
	static Influence regularAttackInfluence;
	
	/// <summary>
	/// Computes the area's left and right bounds in lane coordinates, clamps them to the lane,
	/// converts them to world x, shifts by half the lane and scales into layer units, then writes
	/// them to every material. Example: laneLength 20, posx 2, SpeedFactor 1, distance 3, radius 1
	/// gives l = 4 and r = 6 before the conversion.
	/// </summary>
	void SetLaneArea(GameManager gameManager, Influence influence, float posx, HintData hint, bool head = false) {
		if (!hint.material) return;
			
		var globals = gameManager.Globals;
		var hl = globals.laneLength * 0.5f;
		
		var deltaPos = Common.GameUtils.SpeedFactor(model);
		
		// For regular attacks, half the range serves as both radius and distance, so the area runs
		// from posx to posx plus range times SpeedFactor.
		var s = (influence.flags & InfluenceFlags.RegularAttackRange) == 0 ? influence.radius : model.Stats.range * 0.5f;
		var d = (influence.flags & InfluenceFlags.RegularAttackRange) == 0 ? influence.distance : model.Stats.range * 0.5f;
		
		// An influence with any All flag covers the whole lane, from -hl to hl times SpeedFactor.
		var l = (influence.flags & InfluenceFlags.All) == 0 ? (posx + deltaPos * (d - s)) : (hl * -deltaPos);
		var r = (influence.flags & InfluenceFlags.All) == 0 ? (l + s * 2.0f * deltaPos) : (hl * deltaPos);
		
		l = Mathf.Clamp(l, -hl, hl);
		r = Mathf.Clamp(r, -hl, hl);
		
		float f = LevelData.Instance.hintLayerLength / globals.laneLength;
		
		var p1 = GameUtils.GetPosition(globals, l, 0);
		l = (p1.x + hl) * f;
		
		var p2 = GameUtils.GetPosition(globals, r, 0);
		r = (p2.x + hl) * f;
		
		float lhm;

		// With a head, lMap moves to the unit's own position while lHeadMapTile keeps the area's
		// start.
		if (head) {
			var v = (GameUtils.GetPosition(globals, model.posx, 0).x + hl) * f;
			lhm = l;
			l = v;
		} else {
			lhm = l;
		}
		
		foreach (var mat in hint.runtime.materials) {
			mat.SetFloat("lMap", l);
			mat.SetFloat("lHeadMapTile", lhm);
			mat.SetFloat("rMap", r);
		}
	}

	/// <summary>
	/// Places a quad at the midpoint of origin and end. Its x scale is half the length, its z scale
	/// half the width, and it is turned so its local x axis follows the horizontal direction from
	/// origin to end.
	/// </summary>
	void SetupLinkQuad(
		GameManager gameManager,
		HintData hint,
		Influence influence,
		Vector3 originPos,
		Vector3 endPos,
		bool head = false,
		int index = 0
	) {
		CreateQuadIfNeeded(gameManager, hint, index);
		
		if (index >= hint.runtime.meshes.Length)
			return;
		
		var globals = gameManager.Globals;
		var data = hint.runtime.meshes[index];

		data.targetState = true;
			
		var quad = data.gameObject;
		quad.transform.position = ((endPos + originPos) * 0.5f).WithY(LevelData.Instance.hintY);

		var diff = endPos - originPos;
		float length = diff.magnitude;
		
		float width = hint.scaleFactor * (hint.fixedScale != 0.0f ? hint.fixedScale : LevelData.Instance.hintLayerWidth);
		
		quad.transform.localScale = new Vector3(length * 0.5f, 1.0f, width * 0.5f);
		
		quad.transform.rotation = Quaternion.LookRotation(
			Vector3.Cross(diff, Vector3.up), Vector3.up
		);

		// Texture span is 1 unless the material uses normalized UVs, in which case it is the link
		// length.
		float texelLength = hint.runtime.normalizedUs ? length : 1.0f;

		if (hint.material) {
			float mapStart = 0.0f, mapEnd = 0.0f;

			if (head) {
				var hl = globals.laneLength * 0.5f;
				
				var deltaPos = Common.GameUtils.SpeedFactor(model);
				
				var usesAttackRange = (influence.flags & InfluenceFlags.RegularAttackRange) != 0;

				var s = !usesAttackRange ? influence.radius : model.Stats.range * 0.5f;
				var d = !usesAttackRange ? influence.distance : model.Stats.range * 0.5f;
				
				var p = model.posx + deltaPos * (d - s);
				
				p = Mathf.Clamp(p, -hl, hl);

				p = GameUtils.GetPosition(globals, p, 0).x;

				var l = MathUtils.XZ(originPos);
				var r = MathUtils.XZ(endPos);

				// Crosses the vertical line at the area start with the link line in the XZ plane.
				// A parallel link uses the origin, giving a mapStart of 0.
				var imp = MathUtils.LineIntersectionPoint(new Vector2(p, 0), new Vector2(p, 1), l, r, out bool parallel);
				
				if (parallel)
					imp = l;
				
				Debug.DrawRay(new Vector3(imp.x, 0f, imp.y), Vector3.forward * 10.0f);

				var lLen = imp - l;
				// mapStart is the fraction of the link length from origin to the crossing.
				// Example: origin x 0, end x 10, start 4 gives 0.4.
				mapStart = Vector2.Dot(lLen, r) >= 0 ? (lLen.magnitude / length) : 0f;
			}

			foreach (var mat in hint.runtime.materials) {
				mat.SetFloat("lHeadMapTile", mapStart);
				mat.SetFloat("lMap", 0f);
				mat.SetFloat("rMap", texelLength);
				mat.SetFloat("laneLength", texelLength);
				// Width over length, recomputed for each material from this frame's link.
				var aspectRatio = width / length;
				mat.SetFloat("aspectRatio", aspectRatio);
			}
		}
	}

	void ActivateLane(HintData hint, UnitPower power) {
		ActivateLane(hint, power, model.lane);
	}

	/// <summary>
	/// Wave powers mark lanes from their wave parameters, and other wave lane values mark none.
	/// BothLanesArea marks both lanes, and every other influence marks only the deploy lane.
	/// </summary>
	void ActivateLane(HintData hint, UnitPower power, int deployLane) {
		if (power.action == ActionType.Wave) {
			var waveParameters = Common.ContentParser.ParseWaveParameters(power.parameters);

			switch (waveParameters.lanes) {
				case Common.WavePowerup.Parameters.Lanes.Same:
					SetActiveLanes(hint, deployLane);
					break;
				case Common.WavePowerup.Parameters.Lanes.Other:
					SetActiveLanes(hint, Common.GameUtils.OtherLane(deployLane));
					break;
			}
		} else {
			switch (power.influence.type) {
				case InfluenceType.BothLanesArea: {
					SetActiveLanes(hint, deployLane, Common.GameUtils.OtherLane(deployLane));
				} break;
				
				default: {
					SetActiveLanes(hint, deployLane);
				} break;
			}
		}
	}
	
	/// <summary>
	/// Mesh index i stands for lane i, because GetLaneLayer orders the layers to match the lane
	/// direction.
	/// </summary>
	static void SetActiveLanes(HintData hint, params int[] deployLanes) {
		for (int i = 0; i < hint.runtime.meshes.Length; ++i)
			hint.runtime.meshes[i].targetState = deployLanes.Contains(i);
	}
	
	/// <summary>
	/// Order: no targets, then cooldown, then charged. While charging, the gradient is sampled at
	/// the mana ratio, so 3 of 6 mana samples 0.5.
	/// </summary>
	Color CurrentColor(IEnumerable<Common.GameObject> targets, Common.PowerupComponent powerupComp) {
		var gameManager = GameManager.Instance;

		var pplMana = gameManager.GetPlayerMana();
		var pwpMana = gameManager.GetPowerupMana(model.unitType);

		return !targets.Any()
			? ViewEffectsData.ColorData.HintNoTargetsColor
			: powerupComp.GetCooldown() > 0 ? ViewEffectsData.ColorData.HintCooldownColor : pplMana >= pwpMana
				? ViewEffectsData.ColorData.HintChargedColor
				: ViewEffectsData.ColorData.HintChargingColor.Evaluate(pplMana / pwpMana);
	}
	
	/// <summary>
	/// Must run before Update does anything. Later calls rebind the unit but rebuild only hints not
	/// yet inited.
	/// </summary>
	internal void Init(Common.GameObject newModel) {
		model = newModel;
		
		var gameManager = GameManager.Instance;
		
		var connection = GetComponent<ModelConnection>();
		if (connection) {
			mainPowerType = connection.mainPowerType;
			powerupChainNumber = connection.mainPowerType != PowerType.Automatic ? connection.powerupChainNumber : connection.autoChainNumber;
		}
		
		var playerTeam = gameManager.GetPlayerTeam();

		switch (hintBehavior) {
			case ShowBehavior.Hidden: {
				enabled = false;
			} break;
			case ShowBehavior.EnemyAlways: {
				enabled = model.team != playerTeam;
			} break;
			case ShowBehavior.AllySelected: case ShowBehavior.AllyAlways: {
				enabled = model.team == playerTeam;
			} break;
			case ShowBehavior.Always: {
				enabled = true;
			} break;
		}
		
		if (!enabled)
			return;
		
		foreach (var hint in hints) {
			if (hint.scaleFactor == 0)
				hint.scaleFactor = 1.0f;
			
			// Meshes are built once per HintData, so repeated Init calls do not create duplicate
			// objects.
			if (hint.runtime.inited)
				continue;
			
			if (hint.material) {
				hint.runtime.originalColor = hint.material.color;
				hint.runtime.normalizedUs = hint.material.IsKeywordEnabled("UVS_01");
			}
			
			switch (hint.type) {
				default: {
					Debug.LogError("Not implemented! HintViewer setup for type " + hint.type + ".");
				} break;
				case HintData.Type.LaneArea: case HintData.Type.LaneAreaWithHead:
				case HintData.Type.LaneDestinationArea: case HintData.Type.LaneDestinationAreaWithHead:
				case HintData.Type.LaneProjectileArea: case HintData.Type.LaneProjectileAreaWithHead:
				case HintData.Type.LaneSummonedAutoArea: case HintData.Type.LaneSummonedAutoAreaWithHead:
				case HintData.Type.LaneRegularAttackRange: {
					hint.runtime.meshes = GetLaneLayer(gameManager, true, name + "_" + hint.type);
				} break;
				case HintData.Type.QuadOnSelf: case HintData.Type.QuadOnBestTarget:
				case HintData.Type.QuadLink: case HintData.Type.QuadLinkWithHead:
				case HintData.Type.QuadOnDestination: case HintData.Type.QuadLinkToRideEnd: {
					SetQuads(gameManager, hint, 1);
				} break;
				case HintData.Type.QuadsOnAllTargets: {
					// Uses numTargets, then the active power's influence count, then 10. An early
					// continue leaves inited false, so a later Init retries.
					int nQuad = hint.numTargets;
					
					if (nQuad == 0) {
						if (model == null)
							continue;
						
						var powerupComp = model.PowerupComponent;
						if (powerupComp == null)
							continue;
						
						var power = powerupComp.GetPowerup(PowerType.Active, powerupChainNumber);
						
						if (power == null)
							continue;
						
						nQuad = power.influence.count;
					}
					
					if (nQuad == 0)
						nQuad = 10;
					
					SetQuads(gameManager, hint, nQuad);
				} break;
			}
			
			hint.runtime.inited = true;
		}

		if (hintBehavior != ShowBehavior.AllySelected)
			Activate();
	}
	
	/// <summary>
	/// Takes the level's lane layers, reversed when lanes do not increase, optionally clones them
	/// with the same parent and transform, turns them off, and wraps them. Null layers become empty
	/// MeshData. ToArray makes the clones once, because a lazy Select would instantiate again on
	/// each enumeration.
	/// </summary>
	private MeshData[] GetLaneLayer(GameManager gameManager, bool instantiate, string name = null) {
		IEnumerable<GameObject> layers = LevelData.Instance.LaneHintLayers;
		
		if (!gameManager.IncreasingLanes)
			layers = layers.Reverse();
		
		if (instantiate)
			layers = layers.Select(
				g => {
					var go = GameObject.Instantiate(g);
					go.transform.parent = g.transform.parent;
					go.transform.position = g.transform.position;
					go.transform.rotation = g.transform.rotation;
					go.transform.localScale = g.transform.localScale;
					if (name != null) go.name = g.name + " (" + name + ")";
					return go;
				}
			).ToArray();
		
		foreach (var o in layers.Where(o => o))
			o.SetActive(false);
		
		return layers.Select(g => g ? new MeshData(g, g.GetComponentInChildren<Renderer>()) : new MeshData(null, null)).ToArray();
	}
	
	/// <summary>
	/// Appends layer sets to the manager's list until index nLaneLayer exists. Set 0 wraps the
	/// level's own layers, and later sets are clones.
	/// </summary>
	private bool GuaranteeNLaneLayer(GameManager gameManager, int nLaneLayer) {
		while (gameManager.laneHintLayers.Count <= nLaneLayer)
			gameManager.laneHintLayers.Add(GetLaneLayer(gameManager, nLaneLayer > 0));
		return nLaneLayer < gameManager.laneHintLayers.Count;
	}
	
	private void SetQuads(GameManager gameManager, HintData hint, int n) {
		hint.runtime.meshes = NewQuads(gameManager, n, name + "_" + hint.type);
	}
	
	/// <summary>
	/// Takes n shared quads starting at nQuad and drops those whose object is gone. List.GetRange
	/// throws when the range runs past the list.
	/// </summary>
	private static MeshData[] GetQuadRange(GameManager gameManager, int nQuad, int n) {
		var range = gameManager.quadHints.GetRange(nQuad, n);
		return range.Where(g => g.gameObject).ToArray();
	}
	
	/// <summary>
	/// Every quad gets the same name suffix, built from the count. Failed quads are dropped, so the
	/// result can be shorter than n.
	/// </summary>
	private MeshData[] NewQuads(GameManager gameManager, int n, string name = null) {
		var items = Enumerable.Range(0, n).Select(i => NewQuad(gameManager, name + "_" + n));
		return items.Where(q => q != null).ToArray();
	}
	
	/// <summary>
	/// Adds shared quads until index nQuad exists, stopping early if a quad cannot be made. The
	/// result tells whether the index exists.
	/// </summary>
	private static bool GuaranteeNQuad(GameManager gameManager, int nQuad) {
		while (gameManager.quadHints.Count <= nQuad)
			if (!AddQuad(gameManager)) break;
		return nQuad < gameManager.quadHints.Count;
	}
	
	/// <summary>
	/// Clones the hint quad prefab under the level object, inactive and at unit scale. Returns null
	/// without a prefab or a renderer.
	/// </summary>
	private static MeshData NewQuad(GameManager gameManager, string name = null) {
		var gameObject = ViewEffectsData.Instance.hintQuadPrefab;
		if (gameObject) {
			var newQuad = GameObject.Instantiate(gameObject);
			if (newQuad) {
				if (name != null) newQuad.name = gameObject.name + " (" + name + ")";
				newQuad.transform.parent = LevelData.Instance.gameObject.transform;
				newQuad.transform.position = Vector3.zero;
				newQuad.transform.localScale = Vector3.one;
				newQuad.transform.rotation = Quaternion.identity;
				newQuad.SetActive(false);
				var newQuadRenderer = newQuad.GetComponentInChildren<Renderer>();
				if (newQuadRenderer) {
					return new MeshData(newQuad, newQuadRenderer);
				}
			}
		}
		
		return null;
	}
	
	private static bool AddQuad(GameManager gameManager) {
		var md = NewQuad(gameManager);
		if (md != null) {
			gameManager.quadHints.Add(md);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Appends enough quads to make index valid. Example: 1 quad and index 3 adds 3. Materials are
	/// then rebuilt so the new meshes get clones too.
	/// </summary>
	private void CreateQuadIfNeeded(GameManager gameManager, HintData hint, int index) {
		if (index >= hint.runtime.meshes.Length) {
			hint.runtime.meshes = hint.runtime.meshes.Concat(NewQuads(gameManager, index - hint.runtime.meshes.Length + 1, name + hint.type)).ToArray();
			if (hint.material)
				ActivateMaterials(hint);
		}
	}
}
