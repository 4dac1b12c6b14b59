/*
 * Fills the optional name, role, banner and banner-button widgets from a player's clan and skips
 * any widget that is not assigned; a null clan clears all of them.
 */
using ServiceMessages;
using Model;
using static Lanes.Content;
using InGame.Utils;
using UnityEngine;

/// <summary>
/// Simple script to display clan specific info with player, like name, tag, avatar, etc.
/// 
/// 
/// </summary>
public class PlayerClanDisplayer : MonoBehaviour
{
    public UILabel clanName;
    public UILabel clanRole;
    public ClanBanner clanBanner;
    public ClanBannerButton clanBannerButton;

    /// <summary>
    /// Turns credentials into a role key through Model.Clans.Role, then localises that key.
    /// </summary>
    public static string GetLocalizedRole(Model.Clans.Credentials credentials)
    {
        return LocUtils.Localize(Model.Clans.Role(credentials));
    }

    public void Display(PlayerClan clan)
    {
        if (clan != null)
        {
            if (clanName)
            {
                clanName.text = clan.name;
            }

            if (clanBanner)
            {
                clanBanner.init(clan.banner);
            }

            if (clanBannerButton)
            {
                // The button is set to load this clan by its id.
                clanBannerButton.init(clan.banner, ClanBannerButton.Action.LOAD_CLAN, clan.id);
            }

            if (clanRole)
            {
                clanRole.text = GetLocalizedRole(clan.credentials);
            }
        }
        else
        {
            Clear();
        }
    }

    public void Clear()
    {
        if (clanName)
        {
            clanName.text = string.Empty;
        }

        if (clanBanner)
        {
            // Clear gives both banner widgets the value "0-0-0", and gives the button Action.NONE
            // with an empty id.
            clanBanner.init("0-0-0");
        }

        if (clanBannerButton)
        {
            clanBannerButton.init("0-0-0", ClanBannerButton.Action.NONE, string.Empty);
        }

        if (clanRole)
        {
            clanRole.text = string.Empty;
        }
    }
}
