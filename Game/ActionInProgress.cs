/*
 * Shows a short status popup: a localized message with either a loading animation or a check or
 * error sprite. Message popups hide themselves after a delay through a coroutine that clears the
 * visuals and deactivates the whole object. The loading state has no timer and stays until the
 * caller replaces it with another init call.
 */
using System.Collections;
using UnityEngine;

public class ActionInProgress:MonoBehaviour
{
	public enum Type
	{
		LOADING,
		JOINING_REQUEST,
		INVITING_REQUEST,
		ERROR
	}
	public UILabel message;
	public GameObject loadingAnim;
	public GameObject checkSprite;
	public GameObject errorSprite;
	
	void Awake()
	{
		deactivateGameObjects();
	}
	
	/// <summary>
	/// Each call clears all visuals first so states never stack. ERROR stays three seconds instead
	/// of the default 1.5.
	/// </summary>
	public void init(Type type)
	{
		deactivateGameObjects();
		switch (type) {
			case Type.LOADING:
				showLoading();
				break;
			
			case Type.JOINING_REQUEST:
				show ("TID_CLAN_CONFIRM_REQUEST_SENT");
				break;
			
			case Type.INVITING_REQUEST:
				show("TID_CLAN_CONFIRM_INVITE_SENT");
				break;
			
			case Type.ERROR:
				show("TID_CLAN_ERROR_GENERIC", 3, true);
				break;
			
			default:
				break;
		}
	}

	public void init(string TID, float time = 1.5f, bool error = false){
		deactivateGameObjects();
		show(TID, time, error);
	}
	
	void showLoading ()
	{
		message.text = InGame.Utils.LocUtils.Localize("TID_LOADING");
		loadingAnim.SetActive(true);
	}
	
	void show(string text, float time = 1.5f ,bool error = false)
	{
		message.text = InGame.Utils.LocUtils.Localize(text);
		if(checkSprite)
			checkSprite.SetActive(!error);
		if(errorSprite)
			errorSprite.SetActive(error);
		StartCoroutine(closeThis(time));
	}
	
	IEnumerator closeThis(float time)
	{
		yield return new WaitForSeconds(time);
		deactivateGameObjects();
		gameObject.SetActive(false);
	}
	
	public void deactivateGameObjects()
	{
		// loadingAnim is used without a null check, so it must be assigned; the two sprites are
		// optional.
		loadingAnim.SetActive(false);
		if(checkSprite)
			checkSprite.SetActive(false);
		if(errorSprite)
			errorSprite.SetActive(false);
	}
}
