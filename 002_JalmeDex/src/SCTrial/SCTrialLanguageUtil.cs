/*
 * Holds the text keys used by the trial screens. Several screens in this set pass the same
 * literals directly, such as "scTrail_label_target" and "scTrial_rewardBox_floor", so any changed
 * value must also be changed there. The keys mix the prefixes scTrail and scTrial, and each must
 * be used exactly as written.
 */
namespace SCTrial
{
    public class SCTrialLanguageUtil
    {
        /// <summary>
        /// 是否退出战斗
        /// </summary>
        public const string EXIT_BATTLE_SURE = "scTrial_exitBattleSure";

        /// <summary>
        /// 提示刷新词条标题
        /// </summary>
        public const string REFRESH_AFFIX_TITLE = "scTrail_refreshAffixTitle";
    
        /// <summary>
        /// 提示刷新词条内容
        /// </summary>
        public const string REFRESH_AFFIX_SURE = "scTrial_refreshAffixSure";

        /// <summary>
        /// The value of TASK_LABEL_TARGET is the key whose text SCTTaskPop puts in front of the
        /// task description.
        /// </summary>
        public const string TASK_LABEL_TARGET = "scTrail_label_target";
        public const string TASK_LABEL_REWARD = "scTrail_label_reward";
        public const string TASK_LABEL_CONTINUE_KILL = "scTrail_label_continueKill";
        public const string TASK_LABEL_TOTAL_KILL = "scTrail_label_totalKill";
        public const string TASK_LABEL_HURT = "scTrail_label_hurt";
        public const string TASK_LABEL_KILL_BOSS = "scTrail_label_killBoss";
    
        /// <summary>
        /// 战奖品显示界面的表现,{0}品质 {1}装备等级 {2}符文等级
        /// 装备，符文，原矿
        /// </summary>
        public const string RESULT_REWARD_DES = "scTrial_result_rewardDes";
    
        /// <summary>
        /// 宝箱处 层数描述
        /// </summary>
        public const string REWARD_BOX_FLOOR = "scTrial_rewardBox_floor";
        /// <summary>
        /// Used for the last reward box, which has no upper floor; its format takes only the
        /// starting floor as {0}.
        /// </summary>
        public const string REWARD_BOX_END_FLOOR = "scTrial_rewardBox_endFloor";

        /// <summary>
        /// 宝箱处 层数详情描述
        /// </summary>
        public const string REWARD_FLOOR_des = "scTrial_reward_floorDes";
    
        /// <summary>
        /// BOSS战斗无法主动结算， 点击后的提示
        /// </summary>
        public const string BOSS_BATTLE_CANT_ACTIVE_TASK = "scTrial_bossBattleCantActiveTask";

    }
}
