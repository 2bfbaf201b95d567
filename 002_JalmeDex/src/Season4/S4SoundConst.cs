/*
 * Lists the FMOD event paths used for Season 4 sounds, grouped by the folder of the event tree
 * they sit in.
 */
namespace Season4
{
    /// <summary>
    /// FMOD event paths passed to JalmeDex.Ex.fmod_play. Each string must match an event in the FMOD
    /// project exactly, so keep the string unchanged when renaming a constant.
    /// </summary>
    public  class S4SoundConst
    {
        public const string CLICK_PLACE_NORMAL = "event:/s4/click_place_normal";
        public const string CLICK_PLACE_LOW = "event:/s4/click_place_low";
        public const string CLICK_PLACE_MID = "event:/s4/click_place_mid";
        public const string CLICK_PLACE_HIGH = "event:/s4/click_place_high";
        /// <summary>
        /// Copy the path exactly when reusing it; only the constant's name is free to change.
        /// </summary>
        public const string COLLECT_TOKEN = "event:/s4/collcet_token";
        public const string EXCHANGE_ITEM = "event:/s4/exchange_item";
        /// <summary>
        /// Played at the start and on the win of a fight at a map place.
        /// </summary>
        public const string PLACE_FIGHT_START = "event:/s4/place_fight_start";
        /// <summary>
        /// TempleCanvas plays PROTECT_TEMPLE_SHOW when it opens and PROTECT_TEMPLE_ACTIVE when the
        /// player confirms with OnOk.
        /// </summary>
        public const string PROTECT_TEMPLE_SHOW = "event:/s4/protect_temple_show";
        public const string PROTECT_TEMPLE_ACTIVE = "event:/s4/protect_temple_active";
        public const string PLACE_FIGHT_WIN = "event:/s4/place_fight_win";
        /// <summary>
        /// These four sounds cover marking a place: placing a mark, cancelling it, reaching a new
        /// area and confirming.
        /// </summary>
        public const string SIGN_PLACE = "event:/s4/sign_place";
        public const string SIGN_CANCEL = "event:/s4/sign_cancel";
        public const string SIGN_NEWAREA = "event:/s4/sign_newArea";
        public const string SIGN_CONFIRM = "event:/s4/sign_confirm";
        public const string GHOST_GENERATE = "event:/s4/ghost_generate";
        public const string GHOST_TRANSFORM = "event:/s4/ghost_transform";
        /// <summary>
        /// These two point into the node and voice folders rather than the s4 folder.
        /// </summary>
        public const string BOSS_DIE = "event:/node/boss_die";
        public const string GHOST_ATTACK_RAGE = "event:/voice/s4_ghost_attack_rage";
        public const string PLACE_FINISHED = "event:/s4/place_finished";
        public const string PLACE_FINISHED_REWARD = "event:/s4/place_finished_reward";
        /// <summary>
        /// S4UITaskItem.Receive plays this same path as a literal string rather than through this
        /// constant, so changing the value here alone would not change that sound.
        /// </summary>
        public const string TASK_CLAIM_REWARD = "event:/s4/task_claim_reward";
        public const string EVENT_REWARD = "event:/s4/event_reward";
    }
}
