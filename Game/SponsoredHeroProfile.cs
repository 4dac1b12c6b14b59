/*
 * On each enable, fills the sponsored hero's profile view for the current hero: its stats grid,
 * sponsored level, and the active powerup's stats, icon, title and description.
 */
using UnityEngine;
using InGame.Utils;
using Lanes;
using Messages;
using ServiceMessages;

public class SponsoredHeroProfile : MonoBehaviour 
{
	public UILabel current_level;
	public UIGrid grid_stats;

	public GameObject stats_prefab;
	public UITexture powerup_icon;
	public UILabel title_powerup;
	public UILabel desc_powerup;
	public UIGrid grid_powerup;

	void OnEnable()
	{
        initialize();
    }
    
    public void initialize(){
		HeroData();
		HeroPowerup ();
    }
    
    private void HeroData()
    {
		ShowStats.unit(CurrentHero.id, grid_stats, stats_prefab, true);
        
		current_level.text = Model.Sponsored.GetLevel(PlayerProfile.Instance.data, CurrentHero.id).ToString();
    }
    
    private void HeroPowerup()
    {
		ShowStats.ability(Lanes.CoreContent.Units[CurrentHero.id].active, Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false).power_level, grid_powerup, stats_prefab, true);
        // The icon path is Powerups/<prefab>_powerup_icon, and a missing or non-texture asset
        // leaves mainTexture null.
        powerup_icon.mainTexture = Resources.Load("Powerups/" + Content.UnitsData [CurrentHero.id].prefab + "_powerup_icon") as Texture;

		desc_powerup.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].powerup_desc); 
		title_powerup.text = LocUtils.Localize(Content.UnitsData[CurrentHero.id].powerup_title);
	}
}
