/*
 * Shows either the regular or the clan-boss score panel at start, and hides the loading panel once
 * the data-loaded message arrives.
 */
using UnityEngine;

public class LoadingPanelController : MonoBehaviour
{
    /// <summary>
    /// Static copy of the fight launcher's clan boss flag, refreshed on each Start and readable by
    /// other code without an instance.
    /// </summary>
    public static bool isClanBoss;

    public GameObject loadingPanel;
    public GameObject coundownPanel;
    public GameObject coundownPanelBoss;
    public GameObject scorePanel;
    public GameObject scorePanelBoss;

    private void Start()
    {
        isClanBoss = FightLauncher.IsClanBossBattle;
        if (scorePanel) scorePanel.SetActive(!isClanBoss);
        if (scorePanelBoss) scorePanelBoss.SetActive(isClanBoss);

        Messenger.AddListener(MessengerEventsEnum.DATA_LOADED, RemoveLoadingPanel);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.DATA_LOADED, RemoveLoadingPanel);
    }

    private void RemoveLoadingPanel()
    {
        if (loadingPanel) loadingPanel.SetActive(false);
    }
}
