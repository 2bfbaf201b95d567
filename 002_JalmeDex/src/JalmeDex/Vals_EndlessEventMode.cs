using CodeStage.AntiCheat.ObscuredTypes;

namespace JalmeDex
{
    /// <summary>
    /// 无尽活动配置
    /// </summary>
	[System.Serializable]
    public class Vals_EndlessEventMode
    {
        public EndlessEventMod mode; //模式
        public ObscuredFloat baseRate; //基础概率
        /// <summary>
        /// Compared per mode by GetRate; the setting itself does no normalising across modes.
        /// </summary>
        public ObscuredFloat rate; //出现概率
        public ObscuredInt minLevel; //最小楼层
        public ObscuredInt gold; //金币奖励
        public ObscuredInt gem; //钻石奖励
    }
}
