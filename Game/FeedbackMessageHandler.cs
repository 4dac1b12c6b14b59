/*
 * Gives visual feedback for lane clicks. A click outside any lane, or on a lane while no unit is
 * selected or the selected one already exists, spawns the failed-click prefab at the last UI event
 * position. Otherwise it spawns the spawn feedback when the unit's tier is active and its cooldown
 * is over, or replays the not-ready tweens. With the USE_BUTTONS_MESSAGE global set to "1", a
 * failed click also shows the heroes or powerup hint.
 */
using UnityEngine;
using Lanes;
using Common;
using GameObject = UnityEngine.GameObject;
using InGame.Utils;

public class FeedbackMessageHandler : MonoBehaviour {
	
	public GameObject HeroesHint;
	public GameObject PowerupHint; 
	public GameObject heroSpawnFeedbackPrefab;
	public GameObject failedClickPrefab;
	public GameObject unitNotReady;

	Camera uiCam;
	
	void Awake() {
		uiCam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
	}

	void OnEnable() {
		Messenger<int>.AddListener(MessengerEventsEnum.LANE_CLICK, OnClickLane);
		Messenger.AddListener(MessengerEventsEnum.NO_LANE_CLICK, OnClickOutsideLane);
	}

	void OnDisable() {
		Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_CLICK, OnClickLane);
		Messenger.RemoveListener(MessengerEventsEnum.NO_LANE_CLICK, OnClickOutsideLane);
	}

	void OnClickOutsideLane() {
		SpawnClickFeedback(failedClickPrefab);
	}

	void SpawnClickFeedback(GameObject prefab) {
		if(prefab) {
			Vector2 screenPos = UICamera.lastEventPosition; //Input.mousePosition is not constant on mobile
			GameObject go = NGUITools.AddChild(gameObject, prefab);
			go.transform.position = uiCam.ScreenToWorldPoint(screenPos);
			// The Vector2 has z 0, so ScreenToWorldPoint yields a point at the camera's own depth;
			// subtracting the camera's z shifts it by that offset.
			go.transform.position = go.transform.position.WithZ(go.transform.position.z - uiCam.transform.position.z);
		}
	}
	
	void OnClickLane(int laneId) {
		if(Hud_HeroDeploy.UnitSelected != UnitType.None && GameManager.Instance.FindGameObject(Hud_HeroDeploy.UnitSelected) == null) {
			GameManager gm = GameManager.Instance;
			if(SummonerComponent.TierActive(gm.GetPlayerTier(), Hud_HeroDeploy.UnitSelected) && gm.GetPlayerCooldown(Hud_HeroDeploy.UnitSelected) <= 0f) {
				SpawnClickFeedback(heroSpawnFeedbackPrefab);
			}
			else if(unitNotReady) {
				unitNotReady.SetActive(true);
				PlayTweens.ResetAndPlay(unitNotReady);
			}
		}
		else{
			SpawnClickFeedback(failedClickPrefab);
			if(Content.Globals.GetString("USE_BUTTONS_MESSAGE", string.Empty) == "1") {
				if(Hud_HeroDeploy.UnitSelected == UnitType.None) {
					// Deactivating before activating restarts the hint, so its enable-time
					// behaviour runs again even if it was already showing.
					if(HeroesHint) {
						HeroesHint.SetActive(false);
					}
					if(HeroesHint) {
						HeroesHint.SetActive(true);
					}
				}
				else{
					if(PowerupHint) {
						PowerupHint.SetActive(false);
					}
					if(PowerupHint) {
						PowerupHint.SetActive(true);
					}
				}
			}
		}
	}
}
