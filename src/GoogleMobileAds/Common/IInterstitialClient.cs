namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;
    using System;

    // Defines a client interface for the C#-wrapper to the Google Mobile Ads
    // Unity plugin platform-specific ad objects. Handles native events and relays
    // to the wrapper object as necessary.
    internal interface IInterstitialClient
    {
        event EventHandler<EventArgs> OnAdLoaded;
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<EventArgs> OnAdOpening;
        event EventHandler<EventArgs> OnAdClosed;
        event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// Creates the ad for one unit id; LoadAd, IsLoaded and ShowInterstitial then act on that
        /// ad.
        /// </summary>
        void CreateInterstitialAd(string adUnitId);
        void LoadAd(AdRequest request);
        /// <summary>
        /// Lets callers check that an ad has loaded before calling ShowInterstitial.
        /// </summary>
        bool IsLoaded();
        void ShowInterstitial();
        void DestroyInterstitial();
    }
}
