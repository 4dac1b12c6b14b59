/*
 * Click toggles a surrender confirmation popup. Opening it activates panelPopUps, creates the
 * prefab under it, fades it in, localizes header and body, and wires accept and cancel. Clicking
 * again while it is open acts as cancel. Accept calls GameManager.Surrender, and both buttons
 * close the popup by destroying every child of panelPopUps, including any other popup there.
 */
using UnityEngine;
using InGame.Utils;

public class SurrenderButton : MonoBehaviour
{

    #region Reference

    public GameObject panelSurrenderPrefab;
    public GameObject panelPopUps;

    #endregion

    #region Public field

    public string text_header;
    public string text_body;

    #endregion

    #region Private field

    GameObject panelSurrender;

    #endregion

    #region UI Callback

    void OnClick()
    {

        // Once destroyed, panelSurrender compares equal to null through Unity's overloaded
        // equality, so the next click opens a fresh popup.
        if (panelSurrender != null && panelSurrender.activeSelf)
        {
            OnCancelClicked(null);
            return;
        }

        NGUITools.SetActive(panelPopUps, true);
        panelSurrender = NGUITools.AddChild(panelPopUps, panelSurrenderPrefab);
        panelSurrender.name = "popup - surrender";

        Popup popup = panelSurrender.GetComponent<Popup>();
        if (popup)
        {

            if (popup.panel)
            {
                // Starts fully transparent, then fades to opaque over 0.25 seconds.
                popup.panel.alpha = 0;
                popup.panel.SetAnchor(NGUITools.GetRoot(gameObject));

                TweenAlpha.Begin(popup.panel.gameObject, 0.25f, 1f);
            }

            if (popup.header)
            {
                popup.header.text = LocUtils.Localize(text_header);
            }
            if (popup.body)
            {
                popup.body.text = LocUtils.Localize(text_body);
            }

            if (popup.accept)
            {
                UIEventListener.Get(popup.accept.gameObject).onClick += OnAcceptClicked;
            }

            if (popup.cancel)
            {
                UIEventListener.Get(popup.cancel.gameObject).onClick += OnCancelClicked;
            }
        }

    }

    void OnAcceptClicked(GameObject sender)
    {
        GameManager.Instance.Surrender();
        if (panelPopUps)
        {
            NGUITools.DestroyChildren(panelPopUps.transform);            
        }
    }

    void OnCancelClicked(GameObject sender)
    {

        if (panelPopUps)
        {
            NGUITools.DestroyChildren(panelPopUps.transform);
        }

    }

    #endregion
    
}
