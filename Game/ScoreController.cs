/*
 * Displays one side's score and refreshes it from that invoker's score component every refreshRate
 * seconds. Start adds the instance to a static list exposed as Instances, and OnDestroy removes
 * it. Unless afterBattle is set, Start waits frame by frame until GameManager exists and Refresh
 * finds an invoker, then starts the periodic refresh. StopRefresh and StartRefresh nest through a
 * counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScoreController : MonoBehaviour
{
	#region Reference

    public UILabel starCount;
    public bool afterBattle = false;
    internal bool afterBattleInited = false;

	#endregion

	#region Public Field

    public float refreshRate = 2.0f;
	public Side side;
	#endregion

	#region Enum

	public enum Side
	{
		Player,
		Opponent
	}
	#endregion

    #region Properties

    public int Score {
		get {
			return score;
		}
	}

	#endregion

    #region Private Field

    int score = 0;
	Coroutine refreshPeriodicallyCO;
    Common.GameObject invoker;
    /// <summary>
    /// Counts StopRefresh calls not yet matched by StartRefresh. Two stops followed by one start
    /// stay stopped, and the second start resumes refreshing.
    /// </summary>
    int stops;
    #endregion

    #region Public Method

    public bool Refresh()
    {
		invoker = side == Side.Player?GameManager.Instance.GetPlayerInvoker():GameManager.Instance.GetEnemyInvoker();

        if (invoker != null)
        {
            score = invoker.ScoreComponent.GetScore();
            if (starCount)
            {
                starCount.text = score.ToString();
            }
            return true;
        } 
        return false;
    }


    /// <summary>
    /// Changes only the local score. The next Refresh overwrites it with the invoker's value.
    /// </summary>
    public void IncreaseScore(int points)
    {
        score += points;
        if (starCount)
        {
            starCount.text = score.ToString();
        }
    }

	#endregion

	#region Private Method

	IEnumerator Start()
    {
        cache.Add(this);

        if (!afterBattle)
        {
            while (GameManager.Instance == null || !Refresh())
            {
                yield return null;
            }

            // A StopRefresh made while waiting for the invoker keeps the periodic refresh from
            // starting here.
            if (stops == 0 && refreshPeriodicallyCO == null)
            {
                refreshPeriodicallyCO = StartCoroutine(RefreshPeriodically());   
            }
        }

    }

    IEnumerator RefreshPeriodically()
    {
		// refreshRate is checked on every pass, so setting it to 0 or below ends the loop after
		// the current wait.
		while (refreshRate > 0) {
			yield return new WaitForSeconds (refreshRate);
			Refresh ();
		}
    }

	void OnDestroy()
    {
        cache.Remove(this);
    }

    static List<ScoreController> cache = new List<ScoreController>();

	public static IEnumerable<ScoreController> Instances {
		get {
			return cache;
		}
	}

	#endregion

	#region Stop/Resume

	public void StopRefresh()
    {
        if (!afterBattle )
        {
            if (refreshPeriodicallyCO != null)
            {
                StopCoroutine(refreshPeriodicallyCO);
            }
            refreshPeriodicallyCO = null;
            stops += 1;
        }
    }

    public void StartRefresh ()
    {
        if(!afterBattle )
		{
	        stops -= 1;
	        // Clamping to 0 absorbs extra StartRefresh calls. Any running coroutine is replaced so
	        // that only one refresh loop runs.
	        if (stops <= 0)
	        {
	            stops = 0;
	            if (refreshPeriodicallyCO != null)
	            {
	                StopCoroutine(refreshPeriodicallyCO);
	            }
	            refreshPeriodicallyCO = StartCoroutine(RefreshPeriodically());   
	        }
		}
    }

    #endregion
}
