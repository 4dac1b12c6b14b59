using UnityEngine;

/// <summary>
/// Whenever the object is enabled, resets all child tweeners, including inactive ones, to their
/// start and disables them, so no tween resumes partway through.
/// </summary>
public class DisableTweensOnEnable : MonoBehaviour
{
	private void OnEnable()
	{
		UITweener[] componentsInChildren = base.gameObject.GetComponentsInChildren<UITweener>(true);
		foreach (UITweener uiTweener in componentsInChildren)
		{
			uiTweener.ResetToBeginning();
			uiTweener.enabled = false;
		}
	}

	public void DisableTweens()
	{
		UITweener[] componentsInChildren = base.gameObject.GetComponentsInChildren<UITweener>(true);
		foreach (UITweener uiTweener in componentsInChildren)
		{
			uiTweener.ResetToBeginning();
			uiTweener.enabled = false;
		}
	}
}
