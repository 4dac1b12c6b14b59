using UnityEngine;

/// <summary>
/// The no-clan panel's create button: hands the name typed in the panel's name input to the clan
/// screens (CLAN_CREATE_NAME), which open the new clan's editor with it. A blank name does nothing.
/// </summary>
public class ClanCreateButton : MonoBehaviour {

    public UIInput clanName;

    public void createClan()
    {
        string name = clanName.value.Trim();
        if (!string.IsNullOrEmpty(name))
        {
            Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_CREATE_NAME, name);
        }
    }

}
