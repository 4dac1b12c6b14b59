/*
 * Rebuilds a grid of CurrencyInfo rows that describe what a box contains. Each init clears the
 * grid, adds one row per non-empty field in a fixed order, and flags the grid for repositioning.
 * The tokens row can carry "at least" entries. For regular boxes these depend on hasAtLeast, which
 * checks the player's unit collection. For guaranteed boxes a single entry carries the box token.
 */
using UnityEngine;
using System;
using System.Linq;



public class BoxGenericContent : MonoBehaviour 
{
    public UIGrid grid;
    public GameObject currency_info_prefab;
	
	void OnEnable () {
	    
	}
    
    public void init (Lanes.Box.Info info)
    {
        // Clearing first means a second init call replaces the earlier rows instead of appending
        // to them.
        NGUITools.DestroyChildren(grid.transform);

        if (! String.IsNullOrEmpty(info.gems))
        {
            GameObject obj = NGUITools.AddChild(grid.gameObject, currency_info_prefab);
            obj.GetComponent<CurrencyInfo>().init(info.gems, CurrencyInfo.Type.Gems, string.Empty);
        }

        if (! String.IsNullOrEmpty(info.materials))
        {
            GameObject obj = NGUITools.AddChild(grid.gameObject, currency_info_prefab);
            obj.GetComponent<CurrencyInfo>().init(info.materials, CurrencyInfo.Type.Materials, string.Empty);
        }

        if (! String.IsNullOrEmpty(info.coinEpic))
        {
            GameObject obj = NGUITools.AddChild(grid.gameObject, currency_info_prefab);
            obj.GetComponent<CurrencyInfo>().init(info.coinEpic, CurrencyInfo.Type.CoinEpic, string.Empty);
        }

        if (! String.IsNullOrEmpty(info.tokens))
        {
            GameObject obj = NGUITools.AddChild(grid.gameObject, currency_info_prefab);
            obj.GetComponent<CurrencyInfo>().init(info.tokens, CurrencyInfo.Type.Tokens, string.Empty);
            int at_least_added = 0;

            // The at-least slot is added whenever the box lists epic or rare, even if hasAtLeast
            // filters both out afterwards. at_least_added then tells ShowAtLeast how many entries
            // were filled, from 0 to 2. Example: epic "1", rare empty and a qualifying epic unit
            // owned gives one entry and ShowAtLeast(1).
            if (!string.IsNullOrEmpty(info.epic) || !string.IsNullOrEmpty(info.rare))
            {
                obj.GetComponent<CurrencyInfo>().AddAtLeastPrefab();
            }

            if (! String.IsNullOrEmpty(info.epic) && hasAtLeast(Common.Rarity.Epic))
            {
                obj.GetComponent<CurrencyInfo>().initAtLeast(info.epic, CurrencyInfo.Type.Epic, string.Empty);
                at_least_added++;
            }

            if (! String.IsNullOrEmpty(info.rare) && hasAtLeast(Common.Rarity.Rare))
            {
                obj.GetComponent<CurrencyInfo>().initAtLeast(info.rare, CurrencyInfo.Type.Rare, string.Empty);
                at_least_added++;
            }

            obj.GetComponent<CurrencyInfo>().ShowAtLeast(at_least_added);
        }
        
        // Set after the children are added, so the UIGrid lays out the rows just created.
        grid.repositionNow = true;
    }

    public void init (Lanes.GuaranteedBox.Info info, string token)
    {
        NGUITools.DestroyChildren(grid.transform);
        
        if (! String.IsNullOrEmpty(info.materials))
        {
            GameObject obj = NGUITools.AddChild(grid.gameObject, currency_info_prefab);
            obj.GetComponent<CurrencyInfo>().init(info.materials, CurrencyInfo.Type.Materials, string.Empty);
        }
        
        if (! String.IsNullOrEmpty(info.tokens))
        {
            GameObject obj = NGUITools.AddChild(grid.gameObject, currency_info_prefab);
            obj.GetComponent<CurrencyInfo>().init(info.tokens, CurrencyInfo.Type.Tokens, string.Empty);
            int at_least_added = 0;
            
            // This version makes no AddAtLeastPrefab call before the entry, and the count passed
            // to ShowAtLeast can only be 0 or 1.
            if (! String.IsNullOrEmpty(info.guaranteed))
            {
                obj.GetComponent<CurrencyInfo>().initAtLeast(info.guaranteed, CurrencyInfo.Type.Guaranteed, token);
                at_least_added++;
            }
            
            obj.GetComponent<CurrencyInfo>().ShowAtLeast(at_least_added);
        }
        
        grid.repositionNow = true;
    }
    
    private bool hasAtLeast (Common.Rarity rarity)
    {
        // Keeps catalogue units whose id matches the name of a player unit with a level above 0
        // and below that unit's max level. The result is true if any kept unit has the requested
        // rarity and a rank at or above the player's public rank.
        var unitdata = Lanes.Content.Parser.unitsData.Values.
            Join(PlayerProfile.Instance.data.units.
                    Where(unit => unit.level>0 && unit.level < Model.Unit.MaxLevel(unit.name, Lanes.Content.Parser)),
                u => u.id, p => p.name,
                (u, p) => u);
        var containAtLeast = unitdata.
            Where(u => u.rarity == rarity && u.rank >= PlayerProfile.Instance.data.pub.rank);

        return containAtLeast.Any();
    }
}
