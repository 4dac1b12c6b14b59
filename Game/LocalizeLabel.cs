/*
 * Keeps a UILabel on the same object showing the localized text for its tid, optionally with
 * placeholder parameters. Setup happens on enable and takes over the term of any I2 Localize
 * component on the object. Start subscribes to the content-loaded and language-changed messages,
 * both of which re-run LocalizeText. When a TypewriterEffect is present, it stays off until text
 * is set and is then restarted so the new text types out again.
 */
using InGame.Utils;
using UnityEngine;

public class LocalizeLabel : MonoBehaviour
{
    public string tid;
    public bool convertNewLines;

    TypewriterEffect effect;

    bool isStarted = false;

    string[] tidParams;

    public UILabel label
    {
        get; private set;
    }

    void OnEnable()
    {
        // Setup runs only on enables before Start, so later re-enables keep the existing label and
        // text.
        if (isStarted)
            return;
        
        label = GetComponent<UILabel>();
        if (label == null)
        {
            Destroy(this);
            return;
        }

        effect = GetComponent<TypewriterEffect>();
        if (effect)
        {
            effect.enabled = false;
        }

        // take over the term of an I2 localizer on this object and disable it
        I2.Loc.Localize locTxt = GetComponent<I2.Loc.Localize>();
        if(locTxt)
        {
            if(!string.IsNullOrEmpty(locTxt.Term))
            {
                tid = locTxt.Term;
                locTxt.enabled = false;
            }
        }

        // Until content is downloaded the label is blanked, and the CONTENT_LOADED message fills
        // it in later.
        if (LocUtils.Downloaded)
        {
            LocalizeText();
        }
        else
        {
            label.text = string.Empty;
        }
    }

    void Start()
    {
        isStarted = true;
        Messenger.AddListener(MessengerEventsEnum.CONTENT_LOADED, LocalizeText);
        Messenger<string>.AddListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);
    }

    void OnDestroy()
    {
        // Listeners are added in Start, so they are removed only if Start ran.
        if (isStarted)
        {
            Messenger.RemoveListener(MessengerEventsEnum.CONTENT_LOADED, LocalizeText);
            Messenger<string>.RemoveListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);    
        }
    }

    void LanguageChanged(string lang)
    {
        LocalizeText();
    }

    public void SetText(string tid)
    {
        // Re-localizes only when the ID changes, and any earlier parameters stay in place.
        if (this.tid != tid)
        {
            this.tid = tid;
            LocalizeText();
        }
    }

    public void SetText(string tid, string tidParam)
    {
        this.tid = tid;
        tidParams = new string[]{tidParam};
        LocalizeText();
    }

    public void SetText(string tid, string tidParam1, string tidParam2)
    {
        this.tid = tid;
        tidParams = new string[]{tidParam1, tidParam2};
        LocalizeText();
    }

    void LocalizeText()
    {
        if (label)
        {
            string localized = string.Empty;
            if(tidParams != null)
            {
                // The parameter path calls the array overload without newline conversion, so
                // convertNewLines applies only when there are no parameters.
                localized = LocUtils.Localize(tid, tidParams);
            }
            else
            {
                localized = LocUtils.Localize(tid, convertNewLines);
            }

            if (effect)
            {
                effect.enabled = true;
                label.text = localized;
                effect.ResetToBeginning();
            }
            else
            {
                label.text = localized;
            }
        }
    }
}
