/*
 * On enable, shows the suggested container and hides the created one; ClickCreate shows the
 * created container, and a CLAN_CREATE_NAME event with a non-empty name hides it again.
 */
using UnityEngine;

public class PanelFirstLook : MonoBehaviour
{
    public GameObject containerSuggested;
    public GameObject containerCreated;

    void OnEnable()
    {
        containerSuggested.SetActive(true);
        containerCreated.SetActive(false);
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_CREATE_NAME, closethis);
    }

    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_CREATE_NAME, closethis);
    }

    public void ClickCreate()
    {
        containerCreated.SetActive(true);
    }

    private void closethis(string t)
    {
        if (!string.IsNullOrEmpty(t))
        {
            containerCreated.SetActive(false);
        }
    }
}
