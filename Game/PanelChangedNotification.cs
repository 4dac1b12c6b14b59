/*
 * On click, broadcasts MENU_PANEL_CHANGED with a "name" parameter set to panel_name.
 */
using UnityEngine;

public class PanelChangedNotification : MonoBehaviour
{
    public string panel_name;

    private void OnClick()
    {
        var parameters = new Common.Parameters();
        parameters.Add("name", panel_name);
        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.MENU_PANEL_CHANGED, parameters);
    }
}
