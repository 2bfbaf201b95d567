/*
 * Sound event paths for season six, all under event:/s6/, covering digging, mine and placement
 * clicks, smelting and upgrade crafting, and dig battle start, ore pickup and win.
 */
namespace Season6
{
    public class S6SoundConst
    {
        public const string DIG_START = "event:/s6/dig_start";
        public const string DIG_RESULT_MINE = "event:/s6/dig_result_mine";
        public const string CLICK_MINE = "event:/s6/click_mine";
        public const string CLICK_PLACE = "event:/s6/click_place";
        public const string CRAFT_SMELT = "event:/s6/craft_smelt";
        public const string CRAFT_UPGRADE = "event:/s6/craft_upgrade";
        public const string DIG_BATTLE_START = "event:/s6/dig_battle_start";
        public const string DIG_BATTLE_ORE_COLLECT = "event:/s6/dig_battle_ore_collect";
        public const string DIG_BATTLE_WIN = "event:/s6/dig_battle_win";

    }
}
