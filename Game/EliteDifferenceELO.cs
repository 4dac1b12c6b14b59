/*
 * Shows the rating change between the stored profile and the post-game result on the attached
 * label.
 */
using Messages;
using UnityEngine;
using ServiceMessages;

public class EliteDifferenceELO : MonoBehaviour 
{
    UILabel label;

    void Awake()
	{
		label = GetComponent<UILabel> ();
        SetValue();
    }

	void SetValue() 
	{
		GameResult result = GameManager.Instance.GameResult;
		PlayerProfileData profile = PlayerProfile.Instance.data.Copy();

        int diff = result.profile.pub.elo - profile.pub.elo;

        Debug.Log("current: " + profile.pub.elo + ", new:" + result.profile.pub.elo);
        // Zero counts as a loss: 1500 to 1485 shows a red -15, and no change shows a red -0.
        string sign = (diff <= 0) ? "-" : "+";

        label.text = sign + Mathf.Abs(diff).ToString();
        label.color = diff <= 0 ? Color.red : Color.white;
    }
}
