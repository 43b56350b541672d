namespace GoogleMobileAds.Api
{
    using GoogleMobileAds.Common;
    using UnityEngine;
}
