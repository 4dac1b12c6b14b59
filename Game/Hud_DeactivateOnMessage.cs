/*
 * Hides this GameObject when the inherited OnMessage trigger fires, either at once or after fading
 * its alpha to zero over tweenDuration seconds.
 */
using UnityEngine;

public class Hud_DeactivateOnMessage : OnMessage 
{
	public bool withAlphaTween = false;
	public float tweenDuration = 0.5f;
	
	protected override void Trigger()
	{
		if (withAlphaTween)
		{
			TweenAlpha tween = TweenAlpha.Begin(gameObject, tweenDuration, 0);
			tween.onFinished.Add(new EventDelegate(()=>{
				gameObject.SetActive(false);
			}));
		}
		else
			gameObject.SetActive(false);
	}	
}
