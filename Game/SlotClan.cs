/*
 * Fills one clan entry in a clan list from a ServiceMessages.ClanInfo and handles its buttons.
 * init must run first: it stores the ClanInfo that clickJoin, clickRequest and OnClick read later,
 * and it picks which of the join and request buttons to show. The handlers pass the work on as
 * Messenger broadcasts, or open a confirmation popup when the player already belongs to a clan.
 */
using UnityEngine;

public class SlotClan : MonoBehaviour
{
	public ClanBanner clanBanner;
	public UILabel clanName;
	public CountryFlag clanFlag;
	public UILabel members;
	public UIButton join;
	public UIButton request;
	public UILabel trophies;

	private ServiceMessages.ClanInfo clanInfo;

	public void init(ServiceMessages.ClanInfo clanInfo)
	{
		this.clanInfo = clanInfo;

		clanBanner.init(clanInfo.banner);
		clanName.text = clanInfo.name;
		clanFlag.init(clanInfo.countryflag, false, CountryFlag.textPos.Down);
		members.text = clanInfo.currentCapacity + "/" + clanInfo.maxCapacity;
		trophies.text = clanInfo.points.ToString();

		// A clan whose current capacity equals its maximum, e.g. 50/50, counts as full, so neither
		// button appears.
		bool capacityLeft = clanInfo.currentCapacity < clanInfo.maxCapacity;
		bool myClan = Model.Clans.isMyClan(clanInfo.id, PlayerProfile.Instance.data.pub);

		// At most one of the two buttons shows: public clans get join, private clans get request,
		// and the player's own clan gets neither.
		join.gameObject.SetActive(clanInfo.access == Model.Clans.Access.PUBLIC && capacityLeft && !myClan);
		request.gameObject.SetActive(clanInfo.access == Model.Clans.Access.PRIVATE && capacityLeft && !myClan);
		request.isEnabled = !ClanManager.Instance.recentActivity("joinrequest" + clanInfo.id);
	}

	public void clickJoin()
	{
		if (ClanManager.Instance.clan != null)
		{
			DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_JOIN, claninfo: clanInfo);
		}
		else 
		{
			join.isEnabled = false;
			Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_JOIN, clanInfo.id);

            // The tracked member count is the one the clan will have after this player joins,
            // hence the +1.
            TrackingClient.trackClans("clan_join", clanInfo.id, clanInfo.access, clanInfo.currentCapacity + 1, clanInfo.maxCapacity, string.Empty);
		}
	}

	public void clickRequest()
	{
		if (!ClanManager.Instance.recentActivity("joinrequest" + clanInfo.id))
		{
			if (ClanManager.Instance.clan != null)
			{
				DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_JOIN_REQUEST, claninfo:clanInfo);
			}
			else
			{			
				request.isEnabled = false;
				Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_JOIN_REQUEST, clanInfo.id);

                TrackingClient.trackClans("clan_join_request", clanInfo.id, clanInfo.access, clanInfo.currentCapacity + 1, clanInfo.maxCapacity, string.Empty);
			}
		}
	}

	private void OnClick()
	{
		Messenger<string>.Broadcast(MessengerEventsEnum.LOAD_FRIENDS_CLAN, clanInfo.id);
		Debug.Log("showing clan profile...");
	}
}
