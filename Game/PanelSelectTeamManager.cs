/*
 * Shows the current army's heroes in the slots and totals their dps, hp and mana. It refreshes on
 * enable and on TEAM_CHANGED. That listener lives from Awake to OnDestroy, so broadcasts also
 * update the panel while it is disabled.
 */
using Lanes;
using ServiceMessages;
using UnityEngine;

public class PanelSelectTeamManager : MonoBehaviour
{
	/// <summary>
	/// The summed mana reload rate is multiplied by this value and truncated. Three heroes at 0.012
	/// sum to 0.036, which gives 18.
	/// </summary>
	private const float MANA_RELOAD_FACTOR = 500f;
	
    public WarLobbySlotController[] slots;
    public UILabel mana_value;
    public UILabel dps_value;
    public UILabel hp_value;

    void Awake() {
        Messenger.AddListener(MessengerEventsEnum.TEAM_CHANGED, InvokerChanged);
    }

    void OnDestroy() {
        Messenger.RemoveListener(MessengerEventsEnum.TEAM_CHANGED, InvokerChanged);
    }

    void OnEnable() {

        SetHeroImages();
        UpdateStats();

    }
    private void SetHeroImages()
    {
        int slot = 0;

        PlayerProfile playerProfile = PlayerProfile.Instance;
        Army army = playerProfile.data.armies[playerProfile.data.currentArmy];
        // Slots are filled in hero order, so slots needs at least as many entries as the army has
        // heroes.
        foreach (string hero_name in army.heroes)
        {
            Unit unit = Model.Unit.FindUnit(hero_name, playerProfile.data);

            int tier = unit.GetTier();
            int level = unit.level;

            slots[slot].SetHeroIconWarLobby(hero_name, tier, level);
            slot++;
        }
    }

    void InvokerChanged() {
        SetHeroImages();
        UpdateStats();
    }

    void UpdateStats() {

        int dps = 0;
        int hp = 0;
        float mana = 0;
        PlayerProfile playerProfile = PlayerProfile.Instance;
        // Returns before touching the labels if the profile is not loaded or has no armies, so the
        // previous text stays.
        if (playerProfile == null || playerProfile.data == null || playerProfile.data.armies.Count < 1)
            return;
        Army army = playerProfile.data.armies[playerProfile.data.currentArmy];
        foreach (string hero_name in army.heroes)
        {
            dps += CoreContent.Units[hero_name].stats.dps;
            hp += CoreContent.Units[hero_name].stats.hp;
            mana += CoreContent.Units[hero_name].stats.mana_reload_rate * MANA_RELOAD_FACTOR;
        }

        dps_value.text = dps.ToString();
        hp_value.text = hp.ToString();
        mana_value.text = ((int)mana).ToString();
    }
}
