namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;
    using System;

    // Defines the client interface for the C#-wrapper to the Google Mobile Ads Unity
    // plugin platform-specific AdLoader objects. Handles native events and relays to
    // the wrapper object as necessary.
    internal interface IAdLoaderClient
    {
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        /// <summary>
        /// Success is reported only through the custom native template event, matching the single
        /// CustomTemplate value of NativeAdType.
        /// </summary>
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        void LoadAd(AdRequest request);
    }
}
