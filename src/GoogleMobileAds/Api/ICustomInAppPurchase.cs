namespace GoogleMobileAds.Api
{
    using UnityEngine;

    // delegate to know if a purchase with the given id is allowed or not.
    public interface ICustomInAppPurchase
    {
        /// <summary>
        /// Id of the product this purchase refers to; RecordResolution reports how it ended.
        /// </summary>
        string ProductId { get; }

        // Tells the ad a new purchase has been produced and that it can be use to resolve a custom in app purchase.
        void RecordResolution(PurchaseResolutionType resolution);
    }
}
