/*
 * Shows a help panel in the friends list, with title and description chosen by string commands
 * that arrive as FRIENDS_LIST_HELP_PANEL messages. Awake subscribes and OnDestroy unsubscribes, so
 * the listener lives as long as the component. processInfo maps each command to a method that
 * fills both labels with localized text and then shows the container, while disable_panel and
 * OnDisable hide it.
 */
using UnityEngine;
using InGame.Utils;

public class FriendsContainerHelp : MonoBehaviour {

	public GameObject container;
	public UILabel title;
	public UILabel desc;

    /// <summary>
    /// Subscribing in Awake rather than OnEnable keeps the listener registered while this object is
    /// disabled, so commands still update the labels and container then.
    /// </summary>
    private void Awake() {
        Messenger<string>.AddListener(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, processInfo);
    }

    private void OnDestroy() {
        Messenger<string>.RemoveListener(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, processInfo);
    }

    void OnDisable() {
        container.SetActive(false);
    }

    void processInfo(string action) {
        // Any command not listed here does nothing, and the panel stays as it was.
        switch (action) {
            case "show_nofriends":
                showNoFriends();
                break;
            case "disable_panel":
                container.SetActive(false);
                break;
            case "instructions":
                instructionsToSearch();
                break;
            case "no_players_found":
                noPlayersFound();
                break;
            case "already_a_friend":
                alreadyAFriend();
                break;
            case "blocked_by_user":
                blockedByUser();
                break;
        }
    }

    void showNoFriends() {
        // The player's own user code is passed as an argument to the localized title, so the
        // empty-list message can show it.
        title.text = LocUtils.Localize("TID_NO_FRIENDS_ON_THE_LIST_TITLE", PlayerProfile.Instance.data.pub.usercode);
        desc.text = LocUtils.Localize("TID_NO_FRIENDS_ON_THE_LIST_DESCRIPTION");
        container.SetActive(true);
    }

    void instructionsToSearch() {
        title.text = LocUtils.Localize("TID_ID_NUMBER", PlayerProfile.Instance.data.pub.usercode);
        desc.text = LocUtils.Localize("TID_SEARCH_FRIENDS_WELCOME");
        container.SetActive(true);
    }

    void noPlayersFound() {
        title.text = LocUtils.Localize("TID_SEARCH_NO_RESULTS_TITLE");
        desc.text = LocUtils.Localize("TID_SEARCH_NO_RESULTS_BODY");
        container.SetActive(true);
    }

    void alreadyAFriend() {
        title.text = LocUtils.Localize("TID_ALREADY_FRIEND");
        desc.text = LocUtils.Localize("TID_SEARCH_NO_RESULTS_BODY");
        container.SetActive(true);
    }

    void blockedByUser() {
        title.text = LocUtils.Localize("TID_ALREADY_FRIEND");
        desc.text = LocUtils.Localize("TID_SEARCH_NO_RESULTS_BODY");
        container.SetActive(true);
    }
}
