/*
 * Casts a falling projectile via the base cast event. `Awake` adds " totem" to the keys it reacts
 * to, and `fire` ignores "divide" keys. When the flight ends, only the end sound plays.
 */
using System;
using UnityEngine;
using CommonCode;

namespace JalmeDex {
    /// <summary>
    /// 召唤落地陨石
    /// </summary>
    public class Game_RoleSkillEvt_CastFall : Game_RoleSkillEvt_Cast {

        void Awake() {
            _onKey += " totem";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            if (key.Equals("divide"))
                return;
            base.fire(key, role, target, skill, exData);
        }

        protected override void flyEnd(string key, Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX, Vector3 castPos, Vector3 disVec) {
            _sndObjEnd.fmod_play(_role);
        }
    }
}
