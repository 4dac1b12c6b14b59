// Stand-in for UIButtonActivate (NGUI, Tasharen): a click sets its target object's active state.
using UnityEngine;

public class UIButtonActivate : MonoBehaviour
{
	public GameObject target;
	public bool state = true;

	void OnClick()
	{
		if (target != null) NGUITools.SetActive(target, state);
	}
}
