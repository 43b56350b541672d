namespace GoogleMobileAds.Api
{
    public enum NativeAdType
    {
        CustomTemplate,
    }

    /// <summary>
    /// Outcome passed to RecordResolution; ordinals start at Failure = 0, so reordering changes
    /// stored values.
    /// </summary>
    public enum PurchaseResolutionType
    {
        Failure,
        Success,
        Cancelled,
        InvalidProduct
    }

        // Defines possible positions for an ad in an app.
    public enum AdPosition
    {
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    };

    // The set of genders on an AdMob user profile.
    public enum Gender
    {
        Unknown,
        Male,
        Female
    };
}
