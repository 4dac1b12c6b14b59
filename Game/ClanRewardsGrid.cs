/*
 * Builds a grid of clan coin rewards from a Bundle and, after a pause, sends each shown coin
 * flying to its slot in the player's balance grid. Init clears the grid, adds one item per coin
 * type whose total is positive, plays the panel tweens and starts AddBalance. AddCoin names each
 * item after its coin type, and AddBalance relies on that name to find the balance slot with the
 * same name. AddBalance then configures each item's CollectableItem, and moveCoin activates the
 * items one after another, half a second apart.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using UnityEngine;
using Model;
using ClanShop = Model.ClanShop;

public class ClanRewardsGrid : MonoBehaviour
{

    public UIGrid grid;
    public GameObject coins_prefab;
    public UIGrid gridYourBalance;

    public void Init(Bundle reward)
    {
        NGUITools.DestroyChildren(grid.transform);

        // Only the first three entries of type_of_clan_coins are shown, with entrance delays of 1,
        // 1.5 and 2 seconds so the items pop in one after another.
        AddCoin(reward, ClanShop.type_of_clan_coins[0], 1f);
        AddCoin(reward, ClanShop.type_of_clan_coins[1], 1.5f);
        AddCoin(reward, ClanShop.type_of_clan_coins[2], 2f);

        grid.repositionNow = true;

        PlayTweens.ResetAndPlay(gameObject, 0);

        StartCoroutine(AddBalance());
    }

    private void AddCoin(Bundle reward, string type, float tweenDelay)
    {
        int quantity = GetQuantity(reward, type);

        // A type whose total is zero or less gets no item, so the grid can hold anywhere from zero
        // to three children.
        if (quantity <= 0)
            return;

        GameObject go = NGUITools.AddChild(grid.gameObject, coins_prefab);
        go.GetComponent<ShopItemInfo>().init(quantity.ToString(), type, string.Empty, "×");

        // The name must equal the coin type because AddBalance pairs each reward item with a
        // balance slot only by matching GameObject names.
        go.name = type;

        go.GetComponent<TweenAlpha>().delay = tweenDelay;
        go.GetComponent<TweenScale>().delay = tweenDelay;
    }

    private int GetQuantity(Bundle reward, string type)
    {
        // Adds up every entry of the given type, e.g. two entries of 3 and 4 give 7; with no
        // entries of that type the sum is 0.
        return reward.clanCoins.Where(x => x.type == type).Sum(u => u.value);
    }

    private IEnumerator AddBalance()
    {
        //- Timer of 5 sec. before displaying the added balance
        yield return new WaitForSeconds(5f);

        // Both child lists are read only after the wait, so they reflect the grids as they are
        // five seconds after Init.
        List<Transform> destine = gridYourBalance.GetChildList();
        List<Transform> origin = grid.GetChildList();

        // Each coin launches 0.5 s after the one before it: the first at 0 s, the second at 0.5 s,
        // the third at 1.0 s. Skipped coins do not advance the delay because the continue comes
        // before the increment.
        float delay = 0f;

        foreach (var coin in origin)
        {
            // If no balance slot has the same name, dest is null and the coin is skipped.
            var dest = destine.Where(u => u.gameObject.name == coin.gameObject.name).FirstOrDefault();
            if (dest == null)
                continue;
            // The collectable is given a custom target, the matching balance slot and the
            // CLAN_COINS_UPDATE message before it is activated in moveCoin.
            coin.FindChild("Collectable_Item").GetComponent<CollectableItem>().init(GetWorldPosition.Objects.Custom, CollectableItem.Type.None, string.Empty, string.Empty);
            coin.FindChild("Collectable_Item").GetComponent<CollectableItem>().SetDestination(dest.gameObject);
            coin.FindChild("Collectable_Item").GetComponent<CollectableItem>().SetCustomMsg(MessengerEventsEnum.CLAN_COINS_UPDATE);

            StartCoroutine(moveCoin(delay, coin));

            delay += 0.5f;
        }
    }

    private IEnumerator moveCoin(float delay, Transform go)
    {
        yield return new WaitForSeconds(delay);
        // The collectable object is only activated here, after its per-coin delay, once AddBalance
        // has already configured it.
        go.FindChild("Collectable_Item").GetComponent<CollectableItem>().gameObject.SetActive(true);
    }
}
