/*
 * Each frame outside the tutorial, disables this button while the gacha plays.
 */
using UnityEngine;

public class DisableDuringGatcha : MonoBehaviour
{
	private UIButton uibutton;

	void Awake()
	{
		uibutton = GetComponent<UIButton>();

	}

	void Update()
	{
		if(Tutorial.Running)
			return;
		uibutton.isEnabled = !GachaController.isPlaying;
	}
}
