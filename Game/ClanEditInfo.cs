using UnityEngine;
using ServiceMessages;
using Lanes;

/// <summary>
/// The panel that founds a clan or edits the player's clan: name, description, banner (picked
/// with the banner buttons, which broadcast CLAN_BANNER_SELECTED) and who may join. Accepting
/// sends the ClanInfo to the lobby, "ClanCreate" for a new clan or "ClanUpdateInfo" with the
/// Model.Clans.UpdateInfo flags of what changed before it; the lobby answers through ClanManager.
/// Cancelling a new clan broadcasts CLAN_CANCEL_EDIT with the name typed so far.
/// </summary>
public class ClanEditInfo : MonoBehaviour
{
	public UIInput clanName;
	public UIInput description;
	public ClanBanner banner;
	[Lanes.Comment("On: anyone may join; off: players ask to join")]
	public UIToggle publicAccess;
	public GameObject[] createOnly;
	public GameObject[] editOnly;

	ClanInfo original;
	ClanInfo edited;
	bool creating;

	void OnEnable()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_BANNER_SELECTED, BannerSelected);
	}

	void OnDisable()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_BANNER_SELECTED, BannerSelected);
	}

	public void initCreateClan(string name)
	{
		creating = true;
		original = null;
		edited = new ClanInfo();
		edited.name = name;
		edited.banner = Model.Clans.NO_BANNER;
		edited.access = Model.Clans.Access.PUBLIC;
		if (PlayerProfile.IsLoaded)
		{
			edited.countryflag = PlayerProfile.Instance.data.pub.flag;
		}
		Show();
	}

	public void initEditClan(Clan clan)
	{
		creating = false;
		original = clan.info;
		edited = clan.info.Copy();
		Show();
	}

	void Show()
	{
		SetActive(createOnly, creating);
		SetActive(editOnly, !creating);
		if (clanName) clanName.value = edited.name;
		if (description) description.value = edited.desc;
		if (publicAccess) publicAccess.value = edited.access == Model.Clans.Access.PUBLIC;
		if (banner) banner.init(edited.banner);
	}

	static void SetActive(GameObject[] objects, bool on)
	{
		if (objects == null) return;
		foreach (GameObject go in objects)
		{
			if (go) go.SetActive(on);
		}
	}

	void BannerSelected(string id)
	{
		if (edited == null) return;
		edited.banner = id;
		if (banner) banner.init(id);
	}

	public void OnAccept()
	{
		if (clanName) edited.name = clanName.value.Trim();
		if (description) edited.desc = description.value;
		if (publicAccess) edited.access = publicAccess.value ? Model.Clans.Access.PUBLIC : Model.Clans.Access.PRIVATE;

		if (string.IsNullOrEmpty(edited.name))
			return;

		if (creating)
		{
			ClientSession.instance.Send(Message.Build(Model.Clans.CREATE_CLAN, edited));
		}
		else
		{
			Model.Clans.UpdateInfo changes = Model.Clans.UpdateInfo.Nothing;
			if (edited.name != original.name) changes |= Model.Clans.UpdateInfo.Name;
			if (edited.banner != original.banner) changes |= Model.Clans.UpdateInfo.Banner;
			if (edited.desc != original.desc) changes |= Model.Clans.UpdateInfo.Description;
			if (edited.access != original.access) changes |= Model.Clans.UpdateInfo.Visibility;
			if (edited.countryflag != original.countryflag) changes |= Model.Clans.UpdateInfo.Flag;

			if (changes != Model.Clans.UpdateInfo.Nothing)
			{
				Message m = Message.Create(Model.Clans.UPDATE_INFO, (int)changes);
				edited.Serialize(m);
				ClientSession.instance.Send(m);
			}
		}
		Close();
	}

	public void OnCancel()
	{
		if (creating)
		{
			Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_CANCEL_EDIT, clanName ? clanName.value : edited.name, MessengerMode.DONT_REQUIRE_LISTENER);
		}
		Close();
	}

	void Close()
	{
		if (DynamicPanelsController.Instance)
		{
			DynamicPanelsController.Instance.remove(gameObject);
		}
		gameObject.SetActive(false);
	}
}
