/*
 * Guards spending with a confirmation tooltip. Update keeps the clickable collider enabled only
 * while the value label parses to a number above a threshold from content globals. A click shows
 * the content for five seconds, after which Init hides it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Lanes;

public class TooltipConfirmationSpending : MonoBehaviour
{
	public GameObject content;
	public UILabel value;

	private BoxCollider tooltip_collider;
	private int threshold;
	private bool clicked;

	void OnEnable()
	{
		tooltip_collider = gameObject.GetComponent<BoxCollider>();
		threshold = Content.Parser.Globals.GetInt("SPENDING_CONFIRMATION_THRESHOLD", 0);
		Init();
	}
	private void Init()
	{
		content.SetActive(false);
		tooltip_collider.enabled = true;
		clicked = false;
	}
	void OnDisable()
	{
		StopCoroutine(ResetTooltip());
	}
	void Update()
	{
		bool done = false;
		int num = 0;
		if( !string.IsNullOrEmpty(value.text) ){
			done = int.TryParse(value.text,out num);
		}
		if( !clicked ){
			if( done ){
				// Empty or non-numeric text leaves the collider as it was; with the default
				// threshold of 0, any positive amount enables it.
				tooltip_collider.enabled = num > threshold;
			}
		}
	}
	void OnClick()
	{
		tooltip_collider.enabled = false;
		content.SetActive(true);
		clicked = true;
		PlayTweens.ResetAndPlay(content, 5);
		StartCoroutine(ResetTooltip());
	}
	IEnumerator ResetTooltip()
	{
		yield return new WaitForSeconds(5.0f);
		Init();
	}
}
