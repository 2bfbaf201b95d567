/*
 * Chooses the ad provider: either none or AdMob, none being default.
 */
namespace JalmeDex.Ads
{
    public enum eAdsType
    {
        Ads_None,
        Ads_AdMob
    }
}
