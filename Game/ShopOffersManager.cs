/*
 * While enabled, it waits until the downloader reports available offers. It then adds one offer
 * prefab to the grid for each valid offer not yet bought, and passes each one the shared
 * confirmation popup. On disable it stops the wait and destroys the created items, so every enable
 * rebuilds the list.
 */
using System.Collections.Generic;
using ServiceMessages;
using UnityEngine;

public class ShopOffersManager : MonoBehaviour
{
    public UIGrid grid;
    public GameObject shop_offer_prefab;
    public ShopOfferConfirmation confirmationPopup;

    List<GameObject> offers;
    Coroutine startOffers;

    void OnEnable()
    {
        startOffers = StartCoroutine(StartOffers());
    }

    void OnDisable()
    {
        if (startOffers != null) StopCoroutine(startOffers);
        if(offers == null) return;
        int count = offers.Count;
        if(count == 0) return;
        for (int i = 0; i < count; i++)
            Destroy(offers[i]);   
    }

    System.Collections.IEnumerator StartOffers()
    {
        // If the download failed, this loop never ends until the object is disabled.
        while (!ShopOffersDownloader.Instance.offersAvailable)
            yield return null;

        ShowOffers();
    }


    private void ShowOffers()
    {
        offers = new List<GameObject>();

        var f = ShopOffersDownloader.Instance.validOffers;

        foreach (var o in f)
        {
            if (Model.ShopOffers.IsBought(PlayerProfile.Instance.data, o.offer_id))
            {
                continue; // do not show already bought
            }

            GameObject go = NGUITools.AddChild(grid.gameObject, shop_offer_prefab);
            offers.Add(go);
            go.GetComponent<ShopOfferBundle>().Init(o, this.confirmationPopup);
        }
        
        grid.repositionNow = true;
    }
}
