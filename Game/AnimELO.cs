/*
 * Shows the player's numeric rank, or, for unranked elite players (rank 0), the rating counting
 * from the stored profile value to the post-game value in GameResult.
 */
using System.Collections;
using Messages;
using UnityEngine;

public class AnimELO : MonoBehaviour
{
    public GameObject rank;
    public GameObject elite;
    
    UILabel label;
    int from;
    int to;
    int current;

    public float smoothTime = 2f;

    void OnEnable()
    {
		label = GetComponent<UILabel> ();
		PlayerProfile pp = PlayerProfile.Instance;
		int user_rank = pp.data.pub.rank;

		if (user_rank == 0)
		{
			from = pp.data.pub.elo;
			to = GameManager.Instance.GameResult.profile.pub.elo;
			current = from;

			StartCoroutine (UpdateValue ());
		}
		else
		{
			label.text = user_rank.ToString ();
		}

        NGUITools.SetActive(rank, user_rank > 0);
        NGUITools.SetActive(elite, user_rank == 0);
    }

    IEnumerator UpdateValue()
    {
        label.text = current.ToString();
        if (current == to)
            yield break;

        // Moves one point toward the target every 0.03 s. For example, 1500 to 1497 shows 1500,
        // 1499, 1498 and 1497, then stops.
        current = (from >= to) ? current - 1 : current + 1;
        
        yield return new WaitForSeconds(0.03f);

        StartCoroutine(UpdateValue());
    }
}
