/*
 * Shows the pickup modifier active on one side's invoker as a widget with an icon, a label and a
 * draining fill. Start hides the widget and picks the player or enemy invoker according to team.
 * Each FixedUpdate reads the largest remaining modifier time. When that time first turns positive,
 * it shows the widget, sets icon and label, and records the time as the full amount. The widget is
 * hidden again once the time reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;
using Messages;
using System.Linq;

public class PickupController : MonoBehaviour {

	#region Reference

	public UISprite sprite;
	public UISprite icon;
	public UILabel label;
	[Tooltip("The game object that will be enabled/disabled according to the pickup state")]
	public UnityEngine.GameObject widget;
	public Team team;

	#endregion

	#region Enum

	public enum Team
	{
		Player,
		Enemy
	}
	#endregion

	#region Setup

	Common.GameObject invoker;

	void Start()
	{
		widget.SetActive(false);
        if(team == Team.Enemy)
        {
            invoker = GameManager.Instance.GetEnemyInvoker();
        }
        else
        {
            invoker = GameManager.Instance.GetPlayerInvoker();
        }
    }


    /// <summary>
    /// Holds the time seen when the widget appeared. If that was 10 and 4 remains, the fill is 0.4.
    /// </summary>
    float maxValue;

	void FixedUpdate()
	{
		float time = PickupTime();

		if(time <= 0 && widget.activeSelf)
		{
			widget.SetActive(false);
		}

		if(time > 0)
		{
			if(!widget.activeSelf)
			{
				widget.SetActive(true);

				SetIcon();

				SetLabel();

				maxValue = time;

			}

			sprite.fillAmount = time / maxValue;

			

		
		}

	}

	#endregion


	float PickupTime()
    {
        if (invoker == null)
        {
            return 0;
        }

        // DefaultIfEmpty(0) keeps Max from throwing on an empty list. A missing invoker or no
        // modifiers gives 0, which hides the widget.
        return invoker.SummonerComponent.Modifiers.Select(o => o.time).DefaultIfEmpty(0).Max();
    }

	#region Icon

	void SetIcon()
    {
        if (invoker.SummonerComponent.Modifiers.Count == 0)
        {
            return;
        }

        // Icon and label come from the first modifier, which need not be the one with the largest
        // time.
        string powerId = invoker.SummonerComponent.Modifiers[0].powerId;

		Dictionary<string, string> idToName = new Dictionary<string, string>()
		{
			{"Pickup_Mana", "icon_pickup_mana"},
			{"Pickup_Invincible", "icon_pickup_shield"},
			{"Pickup_Damage", "icon_pickup_damage"},
		};

		// An unknown powerId leaves the previous icon in place.
		if (idToName.ContainsKey(powerId))
		{
			icon.spriteName = idToName[powerId];
		}
			
	}

	#endregion



	#region Label

	void SetLabel()
    {
        if (invoker.SummonerComponent.Modifiers.Count == 0)
        {
            return;
        }

        string powerId = invoker.SummonerComponent.Modifiers[0].powerId;

        Dictionary<string, string> idToName = new Dictionary<string, string>()
        {
            { "Pickup_Mana", "Double Mana" },
            { "Pickup_Invincible", "Invincibility" },
            { "Pickup_Damage", "Double Damage" },
        };

        if (idToName.ContainsKey(powerId))
        {
            label.text = idToName[powerId];
        }

        
    }

	#endregion
    
}
