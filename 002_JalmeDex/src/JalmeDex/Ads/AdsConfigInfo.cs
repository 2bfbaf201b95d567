/*
 * Serialized ad settings asset, loaded as a singleton config from AdsConfig/AdsConfigInfo;
 * AdsManager reads _adsType to pick its implementation, and the other fields hold a debug flag, ad
 * unit IDs and test device IDs.
 */
using CommonCode;
using UnityEngine;

/// <summary>
/// 广告事件中心客户使用的配置
/// </summary>

namespace JalmeDex.Ads
{
    [ConfigPath("AdsConfig/AdsConfigInfo"), CreateAssetMenu(fileName = "AdsConfigInfo", menuName = "AdsConfig/AdsConfigInfo")]
    public class AdsConfigInfo : SingletonConfig<AdsConfigInfo>
    {
        [Header("广告类型")]
        public eAdsType _adsType;
        [Header("Debug模式")]
        public bool _isDebug;
        
        [Header("广告单元")]
        [SerializeField]
        public string[] _adsUnitIdList;//广告单元 个人维护的，按字符串调用

        [Header("测试设备ID")]
        [SerializeField]
        public string[] _testDeviceId;


    }
}
