// Stand-in for UICenterOnChild (NGUI, Tasharen): centres its scroll view on a chosen child (by a SpringPanel, or at once) and remembers it as centeredObject.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	UIScrollView mScrollView;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	void OnEnable()
	{
		FindScrollView();
	}

	void FindScrollView()
	{
		if (mScrollView == null) mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (mScrollView != null) mScrollView.centerOnChild = this;
	}

	/// <summary>Springs the view so that the target sits at the centre of the panel.</summary>
	public void CenterOn(Transform target) { CenterOn(target, false); }

	/// <summary>Moves the view at once so that the target sits at the centre of the panel.</summary>
	public void CenterOnImmediate(Transform target) { CenterOn(target, true); }

	void CenterOn(Transform target, bool immediate)
	{
		FindScrollView();
		UIPanel panel = mScrollView != null ? mScrollView.panel : null;
		if (target != null && panel != null)
		{
			Transform panelTrans = panel.transform;
			Vector3[] corners = panel.worldCorners;
			Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;

			mCenteredObject = target.gameObject;
			Vector3 cp = panelTrans.InverseTransformPoint(target.position);
			Vector3 cc = panelTrans.InverseTransformPoint(panelCenter);
			Vector3 localOffset = cp - cc;
			if (!mScrollView.canMoveHorizontally) localOffset.x = 0f;
			if (!mScrollView.canMoveVertically) localOffset.y = 0f;
			localOffset.z = 0f;

			if (immediate)
			{
				SpringPanel sp = panel.GetComponent<SpringPanel>();
				if (sp != null) sp.enabled = false;
				mScrollView.MoveRelative(-localOffset);
				if (onFinished != null) onFinished();
			}
			else
			{
				SpringPanel.Begin(panel.gameObject, panelTrans.localPosition - localOffset, springStrength).onFinished = onFinished;
			}
		}
		else mCenteredObject = null;

		if (onCenter != null) onCenter(mCenteredObject);
	}
}
