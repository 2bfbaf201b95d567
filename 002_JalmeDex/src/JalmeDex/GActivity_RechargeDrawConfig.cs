/*
 * Lazily loads the recharge-draw activity asset and merges hot-update JSON into it. Only the draw
 * data and the base activity settings come from the file; other fields, such as the animation
 * data, keep the asset's values. rData and rAniData are shortcuts into the same instance's data.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "GActivity_RechargeDrawConfig", menuName = "GameActivity/GActivity_RechargeDrawConfig")]
    public class GActivity_RechargeDrawConfig : ScriptableObject
    {
        private static GActivity_RechargeDrawConfig _instance;

        public static GActivity_RechargeDrawConfig instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ResLoader.Load<GActivity_RechargeDrawConfig>("Config/GameActivity/GActivity_RechargeDrawConfig");
                    _instance.Init();
                }

                return _instance;
            }
        }

        [SerializeField]
        private Game_ActivityRechargeDraw _info;

        private void Init()
        {
            try
            {
                HotReadData();
            }
            catch
            {
            }
        }

        private void HotReadData()
        {
            string data = SG_HotFix.Instance.SynRead("rechargeDraw.txt");
            if (data.isNotNull())
            {
                var cfg = JsonRW.loadStr<Game_ActivityRechargeDraw>(data, false);
                if (cfg == null)
                {
                    return;
                }
                //只对数据赋值
                _info._data = cfg._data;
                //父类赋值
                _info.LoadBaseCfg(cfg);
            }
        }

        public static Game_ActivityRechargeDraw rInfo { get { return instance._info; } }

        public static RechargeDrawDataCfg rData { get { return instance._info._data; } }

        public static RechargeDrawAniData rAniData { get { return instance._info._aniData; } }
    }
}
