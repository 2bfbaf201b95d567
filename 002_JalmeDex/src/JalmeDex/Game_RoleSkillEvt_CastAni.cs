/*
 * Plays a Spine clip on the caster or target when the event fires, and when that track completes
 * switches the same role to _endClip, looping. Nothing happens if the chosen role is null or _clip
 * is empty.
 */
using System;
using FMODUnity;
using Spine;
using UnityEngine;
using Spine.Unity;
using Shimmer;
using CommonCode;
using AnimationState = Spine.AnimationState;
using Object = UnityEngine.Object;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_CastAni : Game_RoleSkillEvt
    {
        [SerializeField] private eRoleCheck _roleCheck;
        [SerializeField] private string _clip;
        [SerializeField] private bool _isLoop;
        [SerializeField] private string _endClip = "";


        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            // caster_is_self picks the caster and any other value picks the target.
            Game_Role role = _roleCheck == eRoleCheck.caster_is_self ? caster : target;
            if (role == null)
                return;
            if (_clip.isNotNull()) {
                var track = role.changeAni(_clip, _isLoop);
                // Spine raises Complete at the end of every loop pass, so with _isLoop set this
                // runs after the first pass; _endClip always loops.
                track.Complete += (_) => {
                    role.changeAni(_endClip, true);
                };
            }
        }
    }
}
