/*
 * Shows a bundle through the required ShopBundleData component; on a buy click it starts the
 * in-app purchase for the stored sku and hides the panel.
 */
using UnityEngine;

[RequireComponent(typeof(ShopBundleData))]
public class ShopBundlePanel : MonoBehaviour
{
    private string sku;

    public void Initialize(ServiceMessages.ShopBundle bundle)
    {
        sku = bundle.sku;
        GetComponent<ShopBundleData>().Initialize(bundle);
    }

    public void OnBuyBundleClick()
    {
        IAPManager.instance.OnPurchaseClicked(sku, string.Empty);
        gameObject.SetActive(false);
    }
}
