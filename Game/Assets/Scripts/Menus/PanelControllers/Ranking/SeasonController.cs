/*
 * Shows the player's season as an abbreviated month name and a year, both worked out from the
 * season number when the component starts.
 */
using ServiceMessages;
using System;
using System.Globalization;
using UnityEngine;
using Object = System.Object;


namespace Assets.Scripts.Menus.PanelControllers.Ranking
{
    public class SeasonController : MonoBehaviour
    {
        public UILabel month;
        public UILabel year;
        
        public void Start()
        {
            PlayerProfileData playerData = PlayerProfile.Instance.data;
            DateTime now = new DateTime(1, 1, 1);
            // Season 13 maps to January of year 1 and season 14 to February; a season below 13
            // gives a negative offset, and DateTime throws.
            now = now.AddMonths(playerData.pub.season - 12 - 1);
            year.text = now.Year.ToString();
            month.text = now.ToString("MMM", CultureInfo.InvariantCulture);
        }
    }
}
