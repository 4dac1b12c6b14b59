/*
 * Lists the player's clan coins in a grid. The grid is rebuilt on enable and on each coin-update
 * broadcast, and only coin types named in the allowed-currencies global are shown.
 */
using UnityEngine;
using ServiceMessages;
using System.Collections.Generic;
using Common;
using GameObject = UnityEngine.GameObject;
using Lanes;
using Model;

public class ClanCoinsInfo : MonoBehaviour {

	public UIGrid gridCoins;
	public GameObject clanCoin;

	void OnEnable(){
		Messenger.AddListener (MessengerEventsEnum.CLAN_COINS_UPDATE, init);
		init ();
	}

	void OnDisable(){
		Messenger.RemoveListener (MessengerEventsEnum.CLAN_COINS_UPDATE, init);
	}

	void init(){
		
		// Without coin data the grid is not cleared, so whatever it showed before stays.
		if (PlayerProfile.Instance.data.clanCoins == null) {
			return;
		}

		NGUITools.DestroyChildren(gridCoins.transform);

		// The global is split into type names; when it is absent, "coinEpic" is the only allowed
		// type.
		List<string> coinsAllowed = Parameter.Split (Content.Globals.GetString ("CLAN_CURRENCIES_ALLOWED", "coinEpic"));

		foreach (ClanCoins coin in PlayerProfile.Instance.data.clanCoins) {
			if (coinsAllowed.Contains (coin.type)) {
				AddCoin (coin);
			}
		}

		// Asks the grid to lay out the newly added children.
		gridCoins.repositionNow = true;
	}

	void AddCoin(ClanCoins coin){
		GameObject item = NGUITools.AddChild(this.gridCoins.gameObject, this.clanCoin);
		ShopItemInfo info = item.GetComponent<ShopItemInfo> ();
		info.init (coin.value.ToString(), coin.type);
		item.name = coin.type;
	}
}
