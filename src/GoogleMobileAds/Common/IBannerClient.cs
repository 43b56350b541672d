namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;
    using System;

    // Defines a client interface for the C#-wrapper to the Google Mobile Ads
    // Unity plugin platform-specific ad objects. Handles native events and relays
    // to the wrapper object as necessary.
    internal interface IBannerClient
    {
        /// <summary>
        /// Load results come only through these events: failure carries AdFailedToLoadEventArgs,
        /// the others plain EventArgs.
        /// </summary>
        event EventHandler<EventArgs> OnAdLoaded;
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<EventArgs> OnAdOpening;
        event EventHandler<EventArgs> OnAdClosed;
        event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// Two overloads place the banner either at a preset AdPosition or at explicit x, y
        /// coordinates.
        /// </summary>
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);
        void CreateBannerView(string adUnitId, AdSize adSize, int x, int y);
        void LoadAd(AdRequest request);
        void ShowBannerView();
        void HideBannerView();
        void DestroyBannerView();
    }
}
