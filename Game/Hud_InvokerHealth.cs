/*
 * Waits until the game manager exists, then binds whichever health and shield bars are assigned to
 * the player's or the enemy's invoker model, as chosen by isPlayer.
 */
using System.Collections;
using System.Collections.Generic;
using CoreGame;
using InGame;
using Lanes;
using UnityEngine;
using Common;
using Messages;

public class Hud_InvokerHealth : MonoBehaviour
{
        
	#region Fields

		
	public HealthBar healthBar;
	public ShieldBar shieldBar;
	public bool isPlayer = true;

	#endregion



	#region Unity Functions

		
	private void Start()
	{
		StartCoroutine(SetModel());
	}

	private IEnumerator SetModel()
    {
		// Checks again each frame because the manager may not exist yet when Start runs; binding
		// is delayed rather than skipped.
		while(GameManager.Instance == null)
		    yield return null;
        var model = isPlayer ? GameManager.Instance.GetPlayerInvoker() : GameManager.Instance.GetEnemyInvoker();
	    if (healthBar)
	    {
	        healthBar.Initialize(model);
	    }
	    if (shieldBar)
	    {
	        shieldBar.Initialize(model);
	    }
    }

	#endregion
    
}
