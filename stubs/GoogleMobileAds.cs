// Stand-in for the ad plugin's types that the client interfaces in src/GoogleMobileAds/Common name.
// The ad service is not rebuilt and no game code shows ads: these are empty.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
    }

    public class AdSize
    {
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }
}
