/*
 * Previous and next page buttons for the friends list. The owner assigns OnPrevPage and
 * OnNextPage, and the setters show or hide each button. Click wiring waits in Update until
 * PanelFriendsManager.Instance exists, then turns off Update; OnDisable turns it back on for the
 * next enable.
 */
using UnityEngine;

public class FriendSlotMore : MonoBehaviour
{
    public UIButton ButtonPrevPage;
    public UIButton ButtonNextPage;

    public PageCallback OnPrevPage;
    public PageCallback OnNextPage;
	
    public bool PrevPageEnabled
    {
        set
        {
            if (ButtonPrevPage)
            {
                ButtonPrevPage.gameObject.SetActive(value);
            }
        }
    }

    public bool NextPageEnabled
    {
        set
        {
            if (ButtonNextPage)
            {
                ButtonNextPage.gameObject.SetActive(value);
            }
        }
    }

    private bool isInitialized = false;

    void Update()
    {
        if (!isInitialized && PanelFriendsManager.Instance != null)
        {
            isInitialized = true;
            enabled = false;

            if (ButtonPrevPage)
            {
                EventDelegate.Add(ButtonPrevPage.onClick, OnButtonPrevClick);
            }

            if (ButtonNextPage)
            {
                EventDelegate.Add(ButtonNextPage.onClick, OnButtonNextClick);
            }
        }
    }

    void OnDisable()
    {
        isInitialized = false;
        enabled = true;
    }

    /// <summary>
    /// Callbacks are null-checked, so a page button whose owner set no callback does nothing.
    /// </summary>
    public void OnButtonPrevClick()
    {
        if (OnPrevPage != null)
        {
            OnPrevPage();
        }
    }

    public void OnButtonNextClick()
    {
        if (OnNextPage != null)
        {
            OnNextPage();
        }
    }

    public delegate void PageCallback();
}
