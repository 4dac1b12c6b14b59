/*
 * When HERO_IS_NEW fires, clears the hero's "new" flag on the server and in the local profile
 * right away. It then shows the unlock popup three seconds later with its tweens replayed.
 */
using UnityEngine;
using System.Collections;

public class HeroIsNew : MonoBehaviour
{

	public GameObject popup_hero_unlocked;
	
	void OnEnable()
	{
		// The popup starts hidden each time the object is enabled.
		popup_hero_unlocked.SetActive(false);
		Messenger.AddListener(MessengerEventsEnum.HERO_IS_NEW, action);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.HERO_IS_NEW, action);
	}
	
	void action()
	{
		StartCoroutine(showPopup(popup_hero_unlocked, 3f));
		// The flag is cleared at once, before the delayed popup appears.
		Lanes.ClientSession.instance.Send("UnitIsNotNew", CurrentHero.id);
		
		Model.Unit.UnitIsNotNew(CurrentHero.id, PlayerProfile.Instance.data);
	}
	
	IEnumerator showPopup(GameObject popup, float wait)
	{
		yield return new WaitForSeconds(wait);
		ShowPanelAndTweens(popup);
	}
	
	void ShowPanelAndTweens(GameObject go)
	{
		go.SetActive(true);
		UITweener[] tweens = go.GetComponentsInChildren<UITweener>(true);
		foreach (var i in tweens)
		{
			// Each tween is reset before it plays, so the popup animates from the start on every
			// show.
			i.ResetToBeginning();
			i.PlayForward();
		}
	}
}
