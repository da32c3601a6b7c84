/// <summary>
/// Ad kinds, named in SDK messages by their integer value.
/// </summary>
public enum AdType
{
    AdTypeInterstitialAds,
    AdTypeBannerAds,
    AdTypeRewardedAds
}
