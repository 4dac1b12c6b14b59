/*
 * Runs a friend-search panel. A friend-code query or a list of Facebook friend ids goes to the
 * server session, and the answers become FriendSlot rows in a grid. Start waits for the session to
 * connect before it subscribes to messages, and OnDestroy removes that subscription. OnEnable
 * clears earlier results and listens for friend refreshes while the panel is shown. The rows list
 * tracks the grid's children and is cleared whenever they are destroyed, and help-panel states are
 * broadcast as strings rather than set directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;

public class PanelSearchFriendsManager : MonoBehaviour {

	public GameObject grid;
	public GameObject rowPrefab;
	public UIScrollView scrollView;
	public UILabel labelFriendCode;
	public UILabel labelFacebookSearch;
	public UILabel labelFacebookConnect;
	public UIButton buttonUsernameSearch;
	public GameObject panelSearching;
	public GameObject panelResults;
	public GameObject panelInvite;
	public GameObject backButton;

	private List<GameObject> rows = new List<GameObject>();

	IEnumerator Start() {

		// Polls once per frame until the session reports that it is connected.
		while(Lanes.ClientSession.IsConnected == false) {
			yield return null;
		}

		this.panelSearching.SetActive(false);
		Lanes.ClientSession.instance.OnMessage += new ClientSession.Callback(this.OnMessage);

	}

	void OnEnable() {

		this.Reset();

		int i;
		if(rows!=null) {
			for(i=0;i<this.rows.Count;i++) {
				if(rows[i].GetComponent<FriendSlot>().FriendRequestSent) {
					Destroy(rows[i]);
					rows.RemoveAt(i);
				}
			}}

		string helpPanelAction = rows.Count == 0? "instructions" : "disable_panel";
		this.showHelpPanel(helpPanelAction);

		grid.GetComponent<UIGrid>().repositionNow = true;

		backButton.GetComponent<ButtonBackAndroid>().enabled = true;

		Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH,OnFriendsRefresh);
	}

	void OnDisable() {

		backButton.GetComponent<ButtonBackAndroid>().enabled = false;

		Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH,OnFriendsRefresh);
	}

	void OnDestroy() {
		if(Lanes.ClientSession.instance != null) {
			// A new delegate over the same target and method compares equal, so this removes the
			// handler added in Start.
			Lanes.ClientSession.instance.OnMessage -= new ClientSession.Callback(this.OnMessage);
		}
	}

	private void Reset() {
		this.rows.Clear();
		NGUITools.DestroyChildren(grid.transform);
		this.buttonUsernameSearch.isEnabled = false;
		this.labelFriendCode.text = string.Empty;
		this.panelInvite.SetActive(true);
		this.panelResults.SetActive(false);
		this.panelSearching.SetActive(false);

		this.showHelpPanel("instructions");
	}

	private void OnFriendsRefresh() {
		// Turns search-result mode back on for each row whose profile is not blocked; blocked rows
		// keep their current mode.
		foreach(GameObject go in this.rows) {
			FriendSlot fs = go.GetComponent<FriendSlot>();
			if(!FriendsManager.Instance.IsBlocked(fs.profile.id)) {
				fs.EnableMode(FriendSlot.PanelMode.SearchResult);
			}
		}
	}

	private void OnMessage(ServiceMessages.Message m) {

		// Every incoming message hides the searching panel, including message types the switch
		// ignores.
		this.panelSearching.SetActive(false);
		
		switch(m.Type){
		case "FriendsSearchAnswer":
			NGUITools.DestroyChildren(grid.transform);
			this.rows.Clear();

			// Statuses 1 and 3 carry a profile, and 3 also puts the row in blocked mode. Statuses
			// 2 and 4 only pick a help message, and any other value means no players were found.
			int status = m.GetInt(0);
			if(status == 1 || status == 3){
				UIGrid uigrid = this.grid.GetComponent<UIGrid>();
				GameObject go = NGUITools.AddChild(grid, rowPrefab);
				PublicProfile profile = new PublicProfile();
				// Profile fields are parsed from index 1, after the status value at index 0.
				uint offset = (uint)1;
				profile.ParseFromMessage(m, ref offset);
				go.gameObject.name = profile.id;
				go.GetComponent<FriendSlot>().InitWithSearchResult(profile,"friendcode");
				// if user is blocked, provide an extra ubloack option to retrieve profile data
				if (status == 3) {
					go.GetComponent<FriendSlot>().EnableMode(FriendSlot.PanelMode.Blocked);
				}
				this.rows.Add(go.gameObject);
				uigrid.Reposition();
				this.panelResults.SetActive(true);
				this.panelInvite.SetActive(true);
			} else if(status == 2){
				this.showHelpPanel("already_a_friend");
			} else if(status == 4) {
				this.showHelpPanel("blocked_by_user");
			} else{
				this.showHelpPanel("no_players_found");
			}
			break;
		case "FriendsSearchFacebookAnswer":
			NGUITools.DestroyChildren(grid.transform);
			this.rows.Clear();
			PublicProfileList list = new PublicProfileList();
			list.ParseFromMessage(m);
			if(list.profiles.Count>0) {
				UIGrid uigrid2 = this.grid.GetComponent<UIGrid>();
				foreach(PublicProfile profile2 in list.profiles) {
					// Profiles already counted as friends get no row, so a non-empty answer can
					// still leave the grid empty.
					if(!FriendsManager.Instance.IsFriend(profile2.id)) {
						GameObject go2 = NGUITools.AddChild(grid, rowPrefab);
						go2.GetComponent<FriendSlot>().InitWithSearchResult(profile2,"facebook");
						this.rows.Add(go2.gameObject);
					}
				}
				uigrid2.Reposition();

				this.panelResults.SetActive(true);
				this.panelInvite.SetActive(false);
			} else {
				this.showHelpPanel("no_players_found");
			}
			break;
		case "FriendsRefresh":
			this.Reset();
			break;
		default:
			break;
		}
	}

	public void OnInputSearchChange(){
		this.buttonUsernameSearch.isEnabled = !string.IsNullOrEmpty(this.labelFriendCode.text);
	}

	public void OnButtonSearchClick(){
		string query = this.labelFriendCode.text;
		if(!string.IsNullOrEmpty(query)) {
			Lanes.ClientSession.instance.Send("FriendsSearch",query);
			this.panelResults.SetActive(false);
			this.panelSearching.SetActive(true);
			this.showHelpPanel("disable_panel");
			FriendsController.TrackSearchFriend(query, "friendcode");
		}
	}

	public void OnButtonFacebookClick() {
		// Without a Facebook session this only starts login, so the user has to press the button
		// again to search.
		if(SocialManager.Instance.IsFacebookLoggedIn) {
			SocialManager.Instance.FacebookGetFriends(OnFacebookGetFriends);
			this.panelResults.SetActive(false);
			this.panelSearching.SetActive(true);
			this.showHelpPanel("disable_panel");
			FriendsController.TrackSearchFriend(string.Empty, "facebook");
		} else {
			SocialManager.Instance.FacebookLogin();
		}
	}

	private void OnFacebookGetFriends(object response) {
		// A response that is not a list is treated as empty, which sends an empty id string.
		List<object> friends = response as List<object> ?? new List<object>();
		List<string> list = new List<string>();
		foreach(object e in friends) {
			Dictionary<string, object> friend = e as Dictionary<string, object>;
			list.Add(friend["id"].ToString());	
		}
		// Ids are joined with commas; for example, two friends with ids 12 and 34 give "12,34".
		string ids = string.Join(",",list.ToArray());
		Lanes.ClientSession.instance.Send("FriendsSearchFacebook",ids);
	}

	private void showHelpPanel(string action) {
		Messenger<string>.Broadcast(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, action);
	}
}
