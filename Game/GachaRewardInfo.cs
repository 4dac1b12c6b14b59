using UnityEngine;

/// <summary>
/// The info card of one reward of an opened box: it shows the amount won, the kind of reward, its
/// name, a description and the total now held, and stays over its 3D reward (rewardObject) on
/// screen. Holding a finger on the card shows the description as a tooltip; DisableTooltip turns
/// that off for rewards that have nothing to tell (gems).
/// </summary>
public class GachaRewardInfo : MonoBehaviour
{
	public GameObject rewardObject;
	public GameObject newNotification;
	public UILabel amount;
	public UILabel rewardType;
	public UILabel rewardName;
	public UILabel description;
	public UILabel totalAmount;
	public UI2DSprite sprite;

	private bool tooltipEnabled = true;

	public void DisableTooltip()
	{
		tooltipEnabled = false;
	}

	void OnTooltip(bool show)
	{
		if (!tooltipEnabled || description == null)
			return;

		if (show)
			UITooltip.Show(description.text);
		else
			UITooltip.Hide();
	}

	/// <summary>
	/// The reward's screen position, through the camera that draws its layer, brought back into
	/// the card's UI through the camera that draws the card.
	/// </summary>
	void LateUpdate()
	{
		if (!rewardObject)
			return;

		Camera worldCamera = NGUITools.FindCameraForLayer(rewardObject.layer);
		Camera uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		if (worldCamera == null || uiCamera == null)
			return;

		Vector3 screen = worldCamera.WorldToScreenPoint(rewardObject.transform.position);
		Vector3 position = uiCamera.ScreenToWorldPoint(screen);
		position.z = transform.position.z;
		transform.position = position;
	}
}
