/*
 * Displays one clan's ranking entry as a row in a scrolling list owned by ClanTopRanking. A slot
 * is either cleared or bound. Cleared means ranking is -1, the loading indicator is on and the
 * content is hidden. InitWithProfile binds a slot: it fills the labels, banner and flag, then
 * wires the button. For the player's own clan the button goes to the player-ranks view; for other
 * clans it broadcasts a clan-profile request. While bound, Update watches panel visibility and
 * calls the controller's OnHidden with the ranking when the row leaves the visible area.
 */
using UnityEngine;

public class ClanRankingSlot : MonoBehaviour
{
    public UILabel position;
    public UILabel prevPosition;
    public GameObject highlight;
    public GameObject loading;
    public GameObject[] hideOnLoading;
    public UIButton button;
    /// <summary>
    /// RankVariation Sprites
    /// </summary>
    public GameObject rankUp;
    public GameObject rankSame;
    public GameObject rankDown;
    /// <summary>
    /// ClanInfo components
    /// </summary>
    public ClanBanner clanBanner;
    public UILabel clanName;
    public CountryFlag clanFlag;
    public UILabel members;
    public UILabel trophies;

    /// <summary>
    /// This holds the visibility seen on the last bound Update. A hide is reported only on a change
    /// from true to false.
    /// </summary>
    private bool prevVisible;

    internal UIWidget widget;
    private ServiceMessages.ClanInfo clanInfo;
    internal ClanTopRanking mainController;

    public bool myClan { get; private set; }
    internal long ranking;

    /// <summary>
    /// True if this component is not currently bound to a clan ranking entry
    /// </summary>
    public bool Cleared { get { return ranking < 0; } }

    /// <summary>
    /// True if we're visible in the scrollview panel, e.g. on the rendering area
    /// </summary>
    internal bool Visible { get { return mainController != null && mainController.scroll.panel.IsVisible(widget); } }

    private void Awake()
    {
        // Falls back to a child widget, including an inactive one, and Visible tests this widget
        // against the scroll panel.
        widget = GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>(true);

        // Starting cleared sets ranking to -1, so Update does nothing until InitWithProfile binds
        // an entry.
        Clear();
    }

    private void Update()
    {
        if (ranking >= 0 && mainController)
        {
            var newlyVisible = Visible;
            // For example, if the row was visible last frame and is not visible now, OnHidden runs
            // once. After that, prevVisible is false, so nothing repeats until the row is seen
            // again.
            if (prevVisible && !newlyVisible)
                mainController.OnHidden(ranking);

            prevVisible = newlyVisible;
        }
    }
    
    internal void InitWithProfile(ServiceMessages.ClanRankingEntry entry, bool myClan)
    {
        this.myClan = myClan;

        clanInfo = entry.clan;
        ranking = entry.ranking;

        // Reverses what Clear did: the content comes back and the loading indicator goes away.
        foreach (var gameObject in hideOnLoading)
            gameObject.SetActive(true);
        if (loading) loading.SetActive(false);

        FillClanInfo(entry.clan);

        if (position) position.text = entry.ranking.ToString();
        if (prevPosition) prevPosition.text = entry.last_season_ranking.ToString();

        if (highlight)
            highlight.SetActive(myClan);

        // This branch reads mainController.playerRankVariation, so mainController must already be
        // set. Only GoToPlayerRanks enables the button; every other variation disables it.
        if (myClan)
        {
            switch (mainController.playerRankVariation)
            {
                case ClanTopRanking.PlayerRankVariation.DisableButton:
                    if (button)
                        button.isEnabled = false;
                    break;
                case ClanTopRanking.PlayerRankVariation.GoToPlayerRanks:
                    if (button)
                    {
                        button.isEnabled = true;
                        // A reused slot may still hold GoToProfile from an earlier binding, so it
                        // is removed before this one is added.
                        EventDelegate.Remove(button.onClick, GoToProfile);
                        EventDelegate.Add(button.onClick, mainController.GoToPlayerRanks);  
                    }
                    break;
                default:
                    if (button)
                        button.isEnabled = false;
                    break;
            }
        }
        else
        {
            if (button)
            {
                button.isEnabled = true;
                // Removes the own-clan handler that an earlier binding of this reused slot may
                // have added.
                if (mainController != null)
                    EventDelegate.Remove(button.onClick, mainController.GoToPlayerRanks);
                EventDelegate.Add(button.onClick, GoToProfile);  
            }
        }
    }

    /// <summary>
    /// Sets ranking to -1, which makes Cleared true and stops the visibility checks in Update. The
    /// prevPosition, clan labels and button click delegates are left as they were.
    /// </summary>
    internal void Clear()
    {
        myClan = false;
        ranking = -1;

        foreach (var gameObject in hideOnLoading)
            gameObject.SetActive(false);

        if (button) button.isEnabled = false;
        if (position) position.text = string.Empty;
        if (highlight) highlight.SetActive(false);
        if (rankUp) rankUp.SetActive (false);
        if (rankSame) rankSame.SetActive (false);
        if (rankDown) rankDown.SetActive (false); 
        if (loading) loading.SetActive(true);
    }

    public void GoToProfile()
    {
        // Nothing is broadcast when the bound clan has no id.
        if (!string.IsNullOrEmpty(clanInfo.id))
            Messenger<string>.Broadcast(MessengerEventsEnum.LOAD_FRIENDS_CLAN, clanInfo.id);
    }

    private void FillClanInfo(ServiceMessages.ClanInfo clanInfo)
    {
        clanBanner.init(clanInfo.banner);
        clanName.text = clanInfo.name;
        clanFlag.init(clanInfo.countryflag, false, CountryFlag.textPos.Down);
        // Shown as current over maximum, for example 12/30.
        members.text = clanInfo.currentCapacity.ToString() + "/" + clanInfo.maxCapacity.ToString();
        // For the player's own clan, the score is computed from ClanManager's clan instead of the
        // entry's points.
        trophies.text = Model.Clans.isMyClan(clanInfo.id, PlayerProfile.Instance.data.pub) ? Model.Clans.getClanScore(ClanManager.Instance.clan,Lanes.Content.Parser).ToString() : clanInfo.points.ToString();
    }
}
