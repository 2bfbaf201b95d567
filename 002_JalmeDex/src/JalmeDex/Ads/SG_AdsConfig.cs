/*
 * Holds the rewarded-ad settings as a config asset: the per-placement data plus the prefab
 * references for the three player buff visuals. On init the asset data can be replaced by a
 * hot-update JSON file, and lookups then return the placement entry or buff reference for an
 * eAdsRewardedIdType.
 */
using CommonCode;
using JalmeDex.Ads;
using UnityEngine;

namespace JalmeDex.Ads
{
    [ConfigPath("Config/SG_AdsConfig")]
    [CreateAssetMenu(fileName = nameof(SG_AdsConfig), menuName = "AdsConfig/" + nameof(SG_AdsConfig))]
    public class SG_AdsConfig : SingletonConfig<SG_AdsConfig>
    {
        /// <summary>
        /// 广告key对应数据
        /// </summary>
        public SG_AdsConfigInfo _data;

        /// <summary>
        /// 广告buffUI1
        /// </summary>
        public RefGameObject _refAdsRoleBuff1;
        /// <summary>
        /// 广告buffUI2
        /// </summary>
        public RefGameObject _refAdsRoleBuff2;
        /// <summary>
        /// 广告buffUI3
        /// </summary>
        public RefGameObject _refAdsRoleBuff3;

        /// <summary>
        /// 触发广告buff特效
        /// </summary>
        public RefGameObject _refEffAddBuff;

        /// <summary>
        /// Editor-only setting for the ad load state, exposed in the inspector.
        /// </summary>
        [Header("Editor下 广告加载状态")]
        public bool _editorAdsLoadState = true;

        /// <summary>
        /// Runs the hot-update read so that the file data, when present, takes the place of the
        /// data serialized in the asset.
        /// </summary>
        protected override void OnInit()
        {
            // 热更新 数据
            HotReadData();
        }

        private void HotReadData()
        {
            // If the file is missing or empty the asset's own _data stays; a failed parse returns
            // null and also keeps it.
            var str = SingletonUnity<SG_HotFix>.Instance.SynRead("adsConfig.txt");
            if (Ex.isNotNull(str))
            {
                var newData = JsonRW.loadStr<SG_AdsConfigInfo>(str, false);
                if (newData == null) return;
                _data = newData;
            }
        }

        /// <summary>
        /// 获得激励广告配置数据
        /// </summary>
        public SG_RewardedAdInfo GetRewardedAdConfig(eAdsRewardedIdType type)
        {
            // Compares each entry's rType, which parses the _type string on every access; callers
            // such as dailyReset check the result for null.
            return Ex.find(_data._rewardedInfo, val => val.rType == type);
        }

        /// <summary>
        /// 获得激励广告对应的玩家buff
        /// </summary>
        public RefGameObject GetRoleBuff(eAdsRewardedIdType type)
        {
            // Only the three addRoleBuff types have a visual; every other type returns null, and
            // the callers in SG_AdsManager treat null as "no buff to apply or remove".
            if (type == eAdsRewardedIdType.addRoleBuff1)
            {
                return _refAdsRoleBuff1;
            }
            else if (type == eAdsRewardedIdType.addRoleBuff2)
            {
                return _refAdsRoleBuff2;
            }
            else if (type == eAdsRewardedIdType.addRoleBuff3)
            {
                return _refAdsRoleBuff3;
            }
            return null;
        }
    }

    /// <summary>
    /// 广告配置数据
    /// </summary>
    [System.Serializable]
    public class SG_AdsConfigInfo
    { 
      /// <summary>
      /// 激励广告
      /// </summary>
      public SG_RewardedAdInfo[] _rewardedInfo;
    }
}
