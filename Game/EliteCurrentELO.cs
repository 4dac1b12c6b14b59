/*
 * Writes the post-game rating from GameManager's GameResult into the attached UILabel once, on
 * Awake.
 */
using Messages;
using UnityEngine;

public class EliteCurrentELO : MonoBehaviour 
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
		int new_elo = result.profile.pub.elo;
        label.text = new_elo.ToString();
    }
}
