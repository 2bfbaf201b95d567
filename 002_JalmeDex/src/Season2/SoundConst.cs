/*
 * FMOD event paths for season two sounds, collected as string constants so callers share one
 * spelling of each path.
 */
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using Season;

namespace Season2 {
    public class SoundConst {
        /// <summary>
        /// Each value is an FMOD event path; the identifiers may be renamed freely, but each string
        /// must stay equal to its event's path.
        /// </summary>
        public const string BOSS_DIE = "event:/node/boss_die";
        public const string CLIKC_GHOST = "event:/ghost/click_ghost";
        public const string CLIKC_DEPT = "event:/ghost/click_dept";
        public const string DRAG_DEPT_LIST = "event:/ghost/drag_dept_list";
        public const string DEPT_CREATE = "event:/ghost/dept_create";
  
       
        public const string DEPT_DELETE = "event:/ghost/dept_delete";
        public const string GHOST_LEAVE = "event:/ghost/ghost_leave";
        public const string GHOST_PLACED = "event:/ghost/ghost_placed";
        public const string GHOST_PLACED_LEADER = "event:/ghost/ghost_placed_leader";
        public const string DEPT_EFFECT_CONFIRMED = "event:/ghost/dept_effect_confirmed";
        public const string CLICK_CAGE = "event:/ghost/click_cage";

        /// <summary>
        /// The save-ghost events come as a start, a lose and a win path; the win constant is
        /// declared further down.
        /// </summary>
        public const string SAVE_GHOST_START = "event:/ghost/save_ghost_start";
        public const string TOTME_RISE = "event:/ghost/totem_rise";
        public const string SUM_ENEMY_HINT_START = "event:/ghost/sum_enemy_hint_start";
        public const string SUM_ENEMY_HINT_LOOP = "event:/ghost/sum_enemy_hint_loop";
        public const string SAVE_GHOST_LOSE = "event:/ghost/save_ghost_lose";
        public const string TOTEM_DISAPPEAR = "event:/ghost/totem_disappear";
        public const string DUNGEON_COUNTDOWN_HEARTBEAT = "event:/other/dungeon_countDown_heartBeat";
        public const string SAVE_GHOST_WIN = "event:/ghost/save_ghost_win";
        public const string COLLECT_GHOST = "event:/ghost/collect_ghost";
    }
}
