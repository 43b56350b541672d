namespace GoogleMobileAds.Common
{
    using System.Collections.Generic;

    // Defines a client interface for the C#-wrapper to the Google Mobile Ads
    // Unity plugin platform-specific ad objects. Handles native events and relays
    // to the wrapper object as necessary.
    internal interface ICustomNativeTemplateClient
    {
        string GetTemplateId();
        /// <summary>
        /// Images come back as raw bytes keyed by asset name; turning them into a texture is left
        /// to the caller.
        /// </summary>
        byte[] GetImageByteArray(string key);
        List<string> GetAvailableAssetNames();
        string GetText(string key);
        void PerformClick(string assetName);
        void RecordImpression();
    }
}
