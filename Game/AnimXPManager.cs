/*
 * Animates an XP bar and level label. initXP waits until everything is loaded, then places the bar
 * at the XP held before the pending gain, which is profile xp minus delta_xp. AddXP waits for a
 * delay, caps the gain at the current level's threshold and hands off to animAddingXP. That method
 * moves the white bar in timed steps, rolls into the next level with any remainder, and then
 * either replays gains queued by StackXP or broadcasts completion.
 */
using System.Collections;
using System.Linq;
using Lanes;
using UnityEngine;

public class AnimXPManager : MonoBehaviour
{
	public UILabel xp_level;
	public UISprite bar_fill;
	public UISprite bar_fill_white;
	
	private int prev_level_max_points;
	private int current_level_max_points;	
	private int current_points;	
	private int current_level;
    /// <summary>
    /// Holds XP that arrives while an animation runs. It is cleared on enable and disable, so it
    /// never carries over to a new showing.
    /// </summary>
    private int stacked_xp;
	
	private void OnEnable()
	{
        stacked_xp = 0;
		StartCoroutine(initXP());	
	}

    private void OnDisable()
    {
        stacked_xp = 0;
    }

    private IEnumerator initXP(){
     
        while (!Lanes.ClientSession.IsConnected || PlayerProfile.Instance.data == null || !Lanes.Content.Downloaded){
                   yield return null;
		}

        while (!XPController.Instance.bUpdate)
        {
            yield return null;
        }

		PlayTweens.ResetAndPlay(gameObject,(int)TweenID.normal);
        PlayTweens.ResetTweens(gameObject, (int)TweenID.fill);

        current_points = PlayerProfile.Instance.data.pub.xp - XPController.Instance.delta_xp;
		// The level is the first XP table entry whose threshold is above the current points; this
		// assumes the table is in ascending order. At or past the last threshold the last entry is used.
		string s_current_level = Content.Parser.xp.ToList().SkipWhile(p => p.Value.xp <= current_points).DefaultIfEmpty(Content.Parser.xp.Last()).First().Key;
		xp_level.text = s_current_level;
		current_level = int.Parse(s_current_level);
		int prev_level = current_level - 1;
		calculateMaxPoints(current_level, prev_level);

		// The fill is the fraction of the level's span that has been covered: 150 points between
		// thresholds 100 and 200 gives 0.5.
		bar_fill.fillAmount = (float)(current_points - prev_level_max_points)/(float)(current_level_max_points - prev_level_max_points);
		bar_fill_white.fillAmount = (float)(current_points - prev_level_max_points)/(float)(current_level_max_points - prev_level_max_points);
    }
	private void calculateMaxPoints(int current_level, int prev_level)
	{
		current_level_max_points = Content.Parser.xp[current_level.ToString()].xp;
		// Level 1 has no previous entry, so its bar starts from 0 XP.
		prev_level_max_points = prev_level <= 0 ? 0 : Content.Parser.xp[prev_level.ToString()].xp;
	}
	
    public void StackXP(int xp){

        stacked_xp += xp;
        Debug.Log("stacking xp: " + xp);
    }

	public IEnumerator AddXP(int delta, float delay = 3)
	{
        yield return new WaitForSeconds(delay);

        Debug.Log("init addxp con : " + delta);
		
		// A gain that reaches the threshold is split in two. With 120 points, a threshold of 200
		// and a delta of 100, this level animates 80 and 20 is kept for the next level. Landing
		// exactly on 200 keeps 0, which still triggers the level-up.
		int new_points = current_points + delta;
		int nextLevel_points = -1;
		if(new_points >= current_level_max_points)
		{
			delta = current_level_max_points - current_points;
			nextLevel_points = new_points - current_level_max_points;
		}
		
        // The step is a fifth of the gain, so 80 animates in five steps of 16; gains under 5 step
        // by 1.
        StartCoroutine(animAddingXP(delta/5 > 0 ? delta/5 : 1, delta, nextLevel_points));
	}
	
	/// <summary>
	/// Each call advances one step and then schedules the next. Only the white bar moves here; the
	/// main bar catches up when the animation finishes.
	/// </summary>
	private IEnumerator animAddingXP(int q, int delta, int nextLevel_points)
	{	
		yield return new WaitForSeconds(0.1f);
		current_points += q;			
		delta -= q;
		bar_fill_white.fillAmount = (float)(current_points - prev_level_max_points)/(float)(current_level_max_points - prev_level_max_points);

        if (delta <= 0)
        {
            // A value of -1 means no level-up is pending.
            if (nextLevel_points >= 0)
            {
                current_level++;
                calculateMaxPoints(current_level, current_level - 1);
                current_points = prev_level_max_points;
                xp_level.text = current_level.ToString();

                bar_fill.fillAmount = 0;
                bar_fill_white.fillAmount = 0;
                // A remainder of 0 passes a step of 0, so the next call finishes at once without
                // moving the bar.
                StartCoroutine(animAddingXP(nextLevel_points > 0 ? q : 0, nextLevel_points, -1));
            }
            else
            {
                bar_fill.fillAmount = bar_fill_white.fillAmount;

                if (stacked_xp != 0)
                {
                    // Queued XP is replayed with no delay through AddXP, which recomputes the
                    // split against the new level.
                    StartCoroutine(AddXP(stacked_xp, 0));
                    stacked_xp = 0;
                }
                else
                {
                    Messenger.Broadcast(MessengerEventsEnum.XP_COLLECTED_ARRIVED);
                    Messenger.Broadcast(MessengerEventsEnum.UPDATE_XP_BAR);
                    PlayTweens.ResetAndPlay(gameObject, (int)TweenID.fill);
                }
            }
        }
        else
        {
            StartCoroutine(animAddingXP(q, delta, nextLevel_points));
        }
	}
	
}
