/*
 * Shows the altar object only when the loaded hero profile belongs to the Invoker category.
 */
using UnityEngine;

public class HeroAltarController : MonoBehaviour {

	public GameObject altar;

	/// <summary>
	/// It subscribes in Awake and unsubscribes in OnDestroy, so it keeps listening while the object
	/// is inactive.
	/// </summary>
	void Awake () {
		Messenger<string>.AddListener (MessengerEventsEnum.HERO_PROFILE_LOADED, OnHeroProfileLoaded);
	}

	void OnDestroy () {
		Messenger<string>.RemoveListener (MessengerEventsEnum.HERO_PROFILE_LOADED, OnHeroProfileLoaded);
	}

	void OnHeroProfileLoaded (string prefabName) {
		Lanes.UnitData config = Lanes.Content.UnitsData[prefabName];
		altar.SetActive(config.category == Common.UnitCategory.Invoker);
	}
}
