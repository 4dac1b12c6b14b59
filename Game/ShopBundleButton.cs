/*
 * Shop bundle tile button: Initialize stores the bundle, fills the ShopBundleData on the same
 * object and remembers one of two confirmation views; a click opens each view that is set, only
 * while the bundle is available.
 */
using UnityEngine;
using ServiceMessages;


/// <summary>
/// Guarantees that GetComponent&lt;ShopBundleData&gt; in both Initialize overloads finds a
/// component.
/// </summary>
[RequireComponent(typeof(ShopBundleData))]
public class ShopBundleButton : MonoBehaviour {

    ServiceMessages.ShopBundle bundle;
    ShopBundlePanel confirmationPanel;
    ShopBundleConfirmation confirmationBundle;

    public void Initialize(ServiceMessages.ShopBundle bundle, ShopBundlePanel panel)
    {
        this.bundle = bundle;
        confirmationPanel = panel;

        var bundleData = GetComponent<ShopBundleData>();
        bundleData.Initialize(bundle);
    }

    public void Initialize(ServiceMessages.ShopBundle bundle, ShopBundleConfirmation panel)
    {
        this.bundle = bundle;
        confirmationBundle = panel;

        var bundleData = GetComponent<ShopBundleData>();
        bundleData.Initialize(bundle);
    }

    /// <summary>
    /// If both overloads were called, both views are initialized and opened.
    /// </summary>
    void OnClick()
    {
        if (bundle.is_available)
        {
            if (confirmationPanel)
            {
                confirmationPanel.Initialize(bundle);
                confirmationPanel.gameObject.SetActive(true);
            }
            if (confirmationBundle)
            {
                confirmationBundle.Initialize(bundle);
                confirmationBundle.gameObject.SetActive(true);
            }
        }
            
    }
}
