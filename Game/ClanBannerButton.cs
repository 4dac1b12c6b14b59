/*
 * Wraps a ClanBanner as a clickable button. Depending on the action given to init, a click either
 * broadcasts this banner's id for selection or asks for a clan to be loaded by ClanID.
 */
using UnityEngine;

public class ClanBannerButton : MonoBehaviour
{
    public enum Action
    {
        NONE,
        SELECT_BANNER,
        LOAD_CLAN
    }

    public ClanBanner banner;
    public GameObject selected;

    string id;
    string ClanID;

    Action action;

    void OnEnable()
    {
        selected.SetActive(false);
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_BANNER_SELECTED, bannerSelected);
    }

    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_BANNER_SELECTED, bannerSelected);
    }

    public void init(string bannerID, Action action = Action.NONE, string ClanID = "")
    {
        this.action = action;
        this.ClanID = ClanID;
        id = bannerID;
        banner.init(bannerID);
    }

    void bannerSelected(string id)
    {
        // Every enabled button hears the broadcast, and only the SELECT_BANNER one whose id
        // matches shows its marker, so one selection clears the others.
        if (action == Action.SELECT_BANNER)
            selected.SetActive(this.id == id);
    }

    void OnClick()
    {
        switch (action)
        {
            case Action.SELECT_BANNER:
                Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_BANNER_SELECTED, id);
                break;
            case Action.LOAD_CLAN:
                // An empty ClanID, which is the init default, makes a LOAD_CLAN click do nothing.
                if (!string.IsNullOrEmpty(ClanID))
                Messenger<string>.Broadcast(MessengerEventsEnum.LOAD_FRIENDS_CLAN, ClanID);
                break;
        }
    }
}
