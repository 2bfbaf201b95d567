using CommonCode;
using JalmeDex;


namespace SBox
{
    /// <summary>
    /// 转数据给UI显示
    /// </summary>
    public class SBoxRewardShowSetting
    {
        /* 
         * 在 UI 展示前，要将 reward抽奖数据 转化成对应信息，
         * 如 具体造物+isSuper 的 转物品类型对应资源，
         * reward抽奖数据 来自 SBox下的定义
         */
        public SBoxRewardDomain reward; // 抽奖产生的数据类，初始化得到
        /// <summary>
        /// Draw result converted into display data before the reward UI shows it.
        /// </summary>
        public Game_Item item; 
        public string extraStr;
        /// <summary>
        /// Selects the rare presentation: larger animation, camera shake and louder sound.
        /// </summary>
        public bool isSuper;
        public int totalCount;

    }
}
