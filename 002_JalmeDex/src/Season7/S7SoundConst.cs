/*
 * Sound event paths of the form event:/group/name, for a battle bgm and UI click sounds. As const
 * values, they are copied into each call site that uses them.
 */
namespace Season7
{
    public class S7SoundConst
    {
        //出战公会的战斗bgm
        public const string BATTLE_BGM = "event:/bgm/bgm_Union";
        //「加入」「创建」按钮点击时的关键设计音效
        public const string JOIN_OR_CREATE_BTT_CLICK = "event:/UI/ui_Union_Set";
        public const string SELECT_MEMBER = "event:/UI/ui_Select_Member";
        public const string CLICK_STRONG_HOLD = "event:/UI/click_Stronghold";
    }
}
