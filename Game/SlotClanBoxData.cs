/*
 * Shows a short summary of the clan box: the box the clan has reached, its reward stats and the
 * time left. FillData runs on enable and on each CLAN_BOX_REFRESH; it switches between a box
 * description while the box is open and a general description otherwise, and changes nothing when
 * there is no clan or clan box. UpdateTime and UpdateRemainingTime refresh the end-time label
 * every half second once the box has started.
 */
using System.Collections;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class SlotClanBoxData : MonoBehaviour
{
	public UILabel labelTimeFinished;
	public UISprite spriteCurrentBox;
	public UILabel labelBoxCounter;

	public UILabel labelBoxTokens;
	public UILabel labelBoxCoins;
	public UILabel labelBoxMaterials;

	public GameObject containerDescription;
	public GameObject containerBoxDescription;

	private bool isEnabled;

	private void OnEnable()
	{
		FillData();
		this.isEnabled = true;
		Messenger.AddListener(MessengerEventsEnum.CLAN_BOX_REFRESH, FillData);
	}

	private void OnDisable()
	{
		if (this.isEnabled)
		{
			this.isEnabled = false;
			Messenger.RemoveListener(MessengerEventsEnum.CLAN_BOX_REFRESH, FillData);
		}
	}

	private void FillData()
	{
		MetaContentParser content = Content.Parser;
		Clan clan = ClanManager.Instance.clan;
		ClanBox clanBox = (clan == null ? null : clan.clanBox);
		if (clanBox != null)
		{
			bool boxOpen = Model.Clans.IsClanBoxOpen(clanBox, CurrentServerTime.Instance.now());
			if (boxOpen) 
			{
				// As in SlotClanBox, the box shown is the reward one index below the current box
				// index. E.g. index 2 shows the reward at index 1 and the counter reads 3 of
				// ClanBoxRewardCount.
				int boxIndex = Model.Clans.FindCurrentBoxIndex(content, clanBox.skulls);
				if (labelBoxCounter)
					labelBoxCounter.GetComponent<LocalizeLabel>().SetText("TID_CLAN_BOX_CURRENT", (boxIndex + 1).ToString(), Model.Clans.ClanBoxRewardCount.ToString());

				if (boxIndex > 0) 
				{
					Bundle rewardBoxPrev = Model.Clans.GetClanBoxReward (content, boxIndex - 1);
					if (rewardBoxPrev.gachas.Count > 0) 
					{
						Box _boxPrevReward = content.boxes [rewardBoxPrev.gachas [0].type];

						if (spriteCurrentBox) 
						{
							spriteCurrentBox.spriteName = _boxPrevReward.image;
						}

						if (labelBoxTokens)
							labelBoxTokens.text = SlotClanBox.GetAdjustedTokens(_boxPrevReward.box_info.tokens);
						if (labelBoxMaterials)
							labelBoxMaterials.text = _boxPrevReward.box_info.materials;
						if (labelBoxCoins)
							labelBoxCoins.text = _boxPrevReward.box_info.coinEpic;
					}
					else
					{
						Debug.LogWarning("SlotClanBox.FillData : no boxes in reward bundle id=" + rewardBoxPrev.id);
					}
				}
				else
				{
					// At index 0 no box has been reached yet, so all three stats read zero.
					if (labelBoxTokens)
						labelBoxTokens.text = "0";
					if (labelBoxMaterials)
						labelBoxMaterials.text = "0";
					if (labelBoxCoins)
						labelBoxCoins.text = "0";
				}
			}

			containerBoxDescription.SetActive(boxOpen);
			containerDescription.SetActive(!boxOpen);
		}
	}

	private IEnumerator UpdateTime()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.5f);
			UpdateRemainingTime();
		}
	}

	private void UpdateRemainingTime()
	{
		if (ClanManager.Instance.clan != null)
		{
			Clan clan = ClanManager.Instance.clan;
			ClanBox box = clan.clanBox;

			if (box != null && CurrentServerTime.Instance.now() > box.started)
			{
				string remaining = UtilsTimeString.GetRemainingTimeString(box.finished);

				if (labelTimeFinished != null)
				{
					LocalizeLabel label = labelTimeFinished.gameObject.AddMissingComponent<LocalizeLabel>();
					label.SetText("TID_CLAN_BOX_ENDS", remaining);
				}
			}
		}
	}
}
