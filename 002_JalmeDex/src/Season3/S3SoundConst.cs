/*
 * Sound event paths for the Season 3 UI, one per use: endless mode selection, clicks on each boss
 * tier, the door appearing, and the space switch, ticket drop, light-up and background music.
 */
namespace Season3
{
    public class S3SoundConst
    {
        public const string ENDLESS_MODE_CLICK = "event:/UI/ui_endless_chooseAffix";

        public const string BOSS_CLICK_LOW = "event:/void/ui_clickBoss_low";
        
        public const string BOSS_CLICK_MID = "event:/void/ui_clickBoss_mid";
        
        public const string BOSS_CLICK_HIGH = "event:/void/ui_clickBoss_high";
        
        public const string BOSS_CLICK_HIGH2 = "event:/void/ui_clickBoss_high2";
        
        public const string BOSS_CLICK_FINAL = "event:/void/ui_clickBoss_final";

        public const string DOOR_SHOW = "event:/void/voidDoor_show";
        
        
        public const string SPACE_SWITCH = "event:/void/void_switch";
        public const string DROP_TICKET= "event:/void/void_finish";
        public const string LIGHT_UP= "event:/void/void_lightUp";
        public const string BGM="event:/void/void_bgm";
        
        

    }
}
