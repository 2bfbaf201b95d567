/*
 * Holds per-skin visibility switches for the skin shop, loaded from the Vals_ShopSkin resource and
 * replaced by shopSkin.txt on first access through Inst. Each ShopSkinSwitch decides through
 * IsShow whether its skin is listed. Disabled entries are hidden and always-shown entries are
 * listed. The rest are listed only while server time lies within their start and end times.
 */
using System;
using System.Globalization;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 皮肤商店配置
    /// </summary>
    public class Vals_ShopSkin : MonoBehaviour
    {
        [Serializable]
        public class ShopSkinData
        {
            public ShopSkinSwitch[] _shopSkinSwitch;
        }

        [Serializable]
        public class ShopSkinSwitch
        {
            public string _skinId;
            public bool _switch;
            public string _showStartTime;
            public string _showEndTime;
            public bool _isOftenShow = true;

            public bool IsShow()
            {
                if(!_switch){
                    return false;
                }

                if(_isOftenShow){
                    return true;
                }

                // Both time bounds are inclusive. A null or unparsable time string makes
                // DateTime.Parse throw, so every timed entry needs valid strings.
                var startTime = DateTime.Parse(_showStartTime, CultureInfo.InvariantCulture);
                var endTime = DateTime.Parse(_showEndTime, CultureInfo.InvariantCulture);
                // rTimeOnServer is taken as ticks; the parsed strings use the invariant culture and
                // no time zone conversion.
                var nowTime = new DateTime(Game_SaveLoad.rTimeOnServer);

                return startTime <= nowTime && nowTime <= endTime;
            }
        }

        private static Vals_ShopSkin _inst;
        public static Vals_ShopSkin Inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = ResLoader.Load<Vals_ShopSkin>("Vals_ShopSkin");
                    _inst.HotFixUpCfg();
                }
                return _inst;
            }
        }

        public ShopSkinData _data;

        /// <summary>
        /// 热更新文件
        /// </summary>
        public void HotFixUpCfg()
        {
            var str = SingletonUnity<SG_HotFix>.Instance.SynRead("shopSkin.txt");
            if (Ex.isNotNull(str))
            {
                // A null parse result keeps the previous _data.
                var cfg = JsonRW.loadStr<ShopSkinData>(str, false);
                if(cfg != null){
                    _data = cfg;
                }
            }
        }
    }
}
