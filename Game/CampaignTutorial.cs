using UnityEngine;

/// <summary>
/// Starts a campaign battle's mini tutorial: the tutorial named in the battle's campaign row runs
/// on the Tutorial object, as GameFlow starts the first battles' tutorials, unless the player has
/// completed it already.
/// </summary>
public class CampaignTutorial : MonoBehaviour
{
	public void LoadCampaign(string campaign)
	{
		if (Tutorial.Instance == null)
		{
			Debug.LogWarning("CampaignTutorial: Tutorial object not found, campaign tutorial '" + campaign + "' is skipped");
			return;
		}
		// Completion flags must come from the loaded profile before they are checked.
		Tutorial.Instance.RefreshFromProfile();
		if (Tutorial.Instance.IsTutorialCompleted(campaign))
		{
			return;
		}
		// Clears state left by an earlier tutorial before the new id is set.
		Tutorial.Instance.Reset();
		Tutorial.Instance.tutorialId = campaign;
		Debug.Log(string.Format("Starting campaign tutorial '{0}'", campaign));
	}
}
