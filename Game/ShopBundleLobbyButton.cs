/*
 * Lobby button that appears only while the player's starter pack is active at the current server
 * time and still available; clicking it opens the starter pack shop. Start waits for the profile
 * to load. During the tutorial the button hides itself and lets the tutorial-ended message run
 * Refresh. While the pack was found active, Update rechecks it every frame and hides the button
 * once it lapses.
 */
using System.Collections;
using UnityEngine;
using Lanes;
using ServiceMessages;
using Utils = InGame.Utils;
using Model;

public class ShopBundleLobbyButton : MonoBehaviour
{
    public UISprite spriteIcon;

    public UILabel labelName;

    /// <summary>
    /// Set only when the tutorial listener was added, so OnDestroy removes exactly what Start
    /// registered.
    /// </summary>
    private bool isTutorialActive;
    private bool isPackActive;

    private IEnumerator Start()
    {
        while (!PlayerProfile.IsLoaded)
        {
            yield return null;
        }

        if (Tutorial.Running)
        {
            Messenger.AddListener(MessengerEventsEnum.TUTORIAL_ENDED, Refresh);
            gameObject.SetActive(false);
            isTutorialActive = true;
            yield break;
        }

        Refresh();
    }

    private void OnDestroy()
    {
        if (isTutorialActive)
        {
            Messenger.RemoveListener(MessengerEventsEnum.TUTORIAL_ENDED, Refresh);
        }
    }

    private void Refresh()
    {
        PlayerProfileData p = PlayerProfile.Instance.data;

        isPackActive = Shop.IsBundleActive(p.starter_pack, CurrentServerTime.Instance.now(), Content.Parser) && Shop.IsBundleAvailable(p.starter_pack);

        if (isPackActive)
        {
            gameObject.SetActive(true);

            //Name
            if (labelName)
            {
                labelName.text = Utils.LocUtils.Localize(Content.SKUs[p.starter_pack.sku].name_TID);
            }

            //Icon
            if (spriteIcon)
            {
                spriteIcon.spriteName = p.starter_pack.unlock_hero + "_token2d";
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (isPackActive)
        {
            PlayerProfileData p = PlayerProfile.Instance.data;

            // Deactivating the object also stops Unity from calling Update, so this per-frame
            // check ends once the pack lapses.
            if (!(Shop.IsBundleActive(p.starter_pack, CurrentServerTime.Instance.now(), Content.Parser) && Shop.IsBundleAvailable(p.starter_pack)))
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnClick()
    {
        PanelHeaderManager.instance.openShopStarterPack();
    }
}
