/*
 * Places a box at a given local position, hides its guaranteed-token icon, caches every child
 * UITweener and rewinds the ALL group. PlayTweens marks the box busy and plays that group, and the
 * ready flag stays false until setReady is called. initialize must run first, because the tween
 * methods loop over the array it fills.
 */
using UnityEngine;

public class GachaBoxPrefab : MonoBehaviour {
	
	public UISprite box_icon;
	public GameObject [] sparks;
	public UISprite box_icon_guaranteed_token;
	public UISprite box_icon_guaranteed_token_frame;
	
	private bool boxReady;
	private UITweener[] mTweens;
	
	public void initialize(Vector3 position){
		transform.localPosition = position;
		
		box_icon_guaranteed_token.gameObject.SetActive(false);
		
		boxReady = true;
		
		mTweens = transform.GetComponentsInChildren<UITweener>();
		resetTweens((int)TweenTypes.EnumTweens.ALL);
	}
	
	public void setReady(){
		boxReady = true;
	}
	
	public bool isReady(){
		return boxReady;
	}
	
	public void resetTweens(int i){
		foreach(UITweener t in mTweens){
			if(t.tweenGroup == i)
				t.ResetToBeginning();
		}
	}
	
	public void PlayTweens(){
		boxReady = false;
		playingTweens((int)TweenTypes.EnumTweens.ALL);
	}
	
	public void playingTweens(int i){
		foreach(UITweener t in mTweens){
			if(t.tweenGroup == i)
				t.PlayForward();
		}
	}
	
	public void changeTweensDelay(int i, float delay){
		foreach(UITweener t in mTweens){
			if(t.tweenGroup == i)
				t.delay = delay;
		}
	}

	/// <summary>
	/// At most one of the first two sparks is shown, chosen by its name; any other name hides both.
	/// </summary>
	public void ShowSparks(string spark, bool show = true){
		sparks[0].SetActive((spark == "sparks_1")? show : false);
		sparks[1].SetActive((spark == "sparks_2")? show : false);
	}
}
