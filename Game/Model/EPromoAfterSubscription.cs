namespace Model
{
    /// <summary>
    /// What happens to the promo price when a subscription lapses (global
    /// GEMS_SUBSCRIPTION_PROMO_RENEW): nothing, or a new promo window opens.
    /// </summary>
    public enum EPromoAfterSubscription
    {
        none = 0,
        resetPromo = 1
    }
}
