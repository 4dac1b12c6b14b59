/*
 * Shows a clan's description and header slot. While enabled, it refills from ClanManager's current
 * clan whenever clan info updates, and it hides itself when the player leaves the clan.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;

public class ClanShowInfo : MonoBehaviour {

    public UILabel clan_Description;
    public SlotHeaderClanInfo clanInfo;


	void OnEnable () {

        Messenger.AddListener(MessengerEventsEnum.CLAN_YOU_LEFT, close);
        Messenger.AddListener(MessengerEventsEnum.CLAN_INFO_UPDATED, InfoUpdated);
	}

	void OnDisable () {

        Messenger.RemoveListener(MessengerEventsEnum.CLAN_YOU_LEFT,close);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_INFO_UPDATED, InfoUpdated);
    }

    public void init(Clan clan)
    {
        clan_Description.text = clan.info.desc;
        clanInfo.init(clan);
    }

    private void close()
    {
        gameObject.SetActive(false);
    }

    private void InfoUpdated()
    {
        // Uses ClanManager's stored clan, not the clan last passed to init, so the panel always
        // shows the player's own clan after an update.
        init(ClanManager.Instance.clan);
    }

}
