/*
 * Shows one country's flag sprite and, if asked, its localized name either below or beside it. It
 * also marks the flag as chosen when a flag-selected message carries its id. init stores the id,
 * the name choice and the position so that the language-changed listener can run it again. A click
 * on a Clickable flag broadcasts its id, and every enabled flag hears it through flagSelected, so
 * only flags with that id show their selected overlay.
 */
using UnityEngine;
using InGame.Utils;

public class CountryFlag : MonoBehaviour
{
    public UISprite flagIcon;
    public UILabel  countryName;
    public UILabel  countryNameSide;
    public GameObject selected; 
    public UILabel  countryName_selected;
    public UILabel  countryNameSide_selected;
    public bool     Clickable;

    public enum textPos {
        Down,
        Side,
        Default
    }

    public textPos textpos = textPos.Default;

    string  id;
    bool    showName;
    textPos pos;

    void Start()
    {
        // This listener is added in Start and removed in OnDestroy, so a disabled flag still
        // relabels when the language changes; the selection listener below follows enable and
        // disable instead.
        Messenger<string>.AddListener( MessengerEventsEnum.LANGUAGE_CHANGED, refresh );
    }
    
    void OnDestroy()
    {
        Messenger<string>.RemoveListener( MessengerEventsEnum.LANGUAGE_CHANGED, refresh );
    }
    
    void OnEnable()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.COUNTRY_FLAG_SELECTED, flagSelected);
    }
    
    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.COUNTRY_FLAG_SELECTED, flagSelected);
    }

    private void refresh( string language )
    {
        this.init( id, showName, pos );
    }

    /// <summary>
    /// An id that is not in the content table falls back to the NO_FLAG entry, so that key must
    /// exist. The textpos inspector field overrides the pos argument: Default forces Down, Side
    /// forces Side, and only Down keeps the argument. For example, textpos Default with pos Side
    /// still fills the lower labels.
    /// </summary>
    public void init( string id, bool showName = true, textPos pos = textPos.Down  )
    {
        if(!Lanes.Content.CountryFlags.ContainsKey(id))
        {
            id = "NO_FLAG";
        }

        this.id = id ;
        this.showName = showName;
        this.pos  = pos;
        
        Lanes.CountryFlag flag = Lanes.Content.CountryFlags[id];
        this.flagIcon.spriteName = flag.id.ToLower();
        string countryNameString = (showName) ? LocUtils.Localize(flag.name) : string.Empty;
        if (textpos == textPos.Default)
            pos = textPos.Down;
        if (textpos == textPos.Side)
            pos = textPos.Side;
        
        if (pos == textPos.Down) {
            this.countryName.text               = countryNameString;
            this.countryName_selected.text      = countryNameString;
        } else {
            this.countryNameSide.text           = countryNameString;
            this.countryNameSide_selected.text  = countryNameString;
        }

        this.countryName.gameObject.SetActive(pos==textPos.Down);
        this.countryName_selected.gameObject.SetActive(pos==textPos.Down);
        this.countryNameSide.gameObject.SetActive(pos==textPos.Side);
        this.countryNameSide_selected.gameObject.SetActive(pos==textPos.Side);
        // Every init clears the selected overlay; it reappears only on the next selection
        // broadcast that matches this id.
        this.selected.SetActive(false);

    }

    private void flagSelected(string icon)
    {
        this.selected.SetActive( this.id == icon );
    }

    private void OnClick()
    { 
        if( Clickable )
            Messenger< string >.Broadcast( MessengerEventsEnum.COUNTRY_FLAG_SELECTED, id );
    }

}
