namespace Model
{
    /// <summary>
    /// Where the gem subscription is sold (global GEMS_SUBSCRIPTION_SHOP): with the gem packs
    /// (normal), or in place of a shop item (substitute).
    /// </summary>
    public enum ESubscriptionType
    {
        normal = 0,
        substitute = 1
    }
}
