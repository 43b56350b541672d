namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;
    using System;

    // Defines a client interface for the C#-wrapper to the Google Mobile Ads
    // Unity plugin platform-specific ad objects. Handles native events and relays
    // to the wrapper object as necessary.
    internal interface INativeExpressAdClient
    {
        /// <summary>
        /// Same event set as the banner client; only the failure event carries
        /// AdFailedToLoadEventArgs.
        /// </summary>
        event EventHandler<EventArgs> OnAdLoaded;
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<EventArgs> OnAdOpening;
        event EventHandler<EventArgs> OnAdClosed;
        event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// Two overloads place the view either at a preset AdPosition or at explicit x, y
        /// coordinates.
        /// </summary>
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize, AdPosition position);
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize, int x, int y);
        void LoadAd(AdRequest request);
        void ShowNativeExpressAdView();
        void HideNativeExpressAdView();
        void DestroyNativeExpressAdView();
    }
}
