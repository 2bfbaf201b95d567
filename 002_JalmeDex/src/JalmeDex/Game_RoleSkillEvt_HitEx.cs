/*
 * Makes one hit from the caster on the target, with an extra value built from buff stacks. If
 * _hitFx has entries, it spawns one of them at random at the target's hit position, aimed along
 * the caster's facing. It then adds up bonuses from the listed buffs found on the caster and on
 * the target, and passes that sum to onHit. The shout plays even when there is no target, but the
 * hit sound plays only after a target exists.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 通用特异功能逻辑
    /// 根据技能执行过程中的特定条件，额外增加伤害
    /// 随机选取一个效果，播放特效，并根据条件额外增加伤害
    /// atk_3S-4
    /// </summary>
    public class Game_RoleSkillEvt_HitEx : Game_RoleSkillEvt
    {
        [SerializeField] private KeyRefGameObj[] _hitFx;
        [SerializeField] private RefGameObject[] _casterHasBuff;
        [SerializeField] private RefGameObject[] _targetHasBuff;
        [SerializeField] private float _exDamage_x = 1f;
        [SerializeField] private bool _countAll;
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        private void Awake()
        {
            // The inherited key string gets a " trap" suffix once, in Awake, before any fire call.
            _onKey = _onKey + " trap";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (role == null)
                return;
            Ex.fmod_play(_sndShout, role);
            if (target == null)
                return;

            //特异功能
            if (_hitFx.Length != 0)
            {
                // Picks one entry at random and runs its value through the skill's replacement
                // lookup. The spawned object must carry a Game_Fx so it can be aimed.
                var item = CommonCode.Ex.randGet(_hitFx, null);
                var fxRef = skill.getRepFx(item._val);
                var pos = target.rHitPos;
                var gameObject = GameObject.Instantiate(fxRef.loaded, pos, Quaternion.identity);
                gameObject.GetComponent<Game_Fx>().setDir(role.rwDir);
            }

            //伤害加成
            var overlay = 0f;
            // Each matching buff adds its overlap level plus one, so a buff at level 0 adds 1 and
            // one at level 2 adds 3. With _countAll, every listed buff that is present counts.
            // Without it, only the first one found in list order counts on each side.
            if (_casterHasBuff.Length != 0 && role != null)
            {
                if (_countAll)
                {
                    foreach (var t in _casterHasBuff)
                    {
                        var buff = role.hasBuff(t.rResName);
                        if (buff != null)
                        {
                            overlay += buff.rOverlapLv + 1;
                        }
                    }
                }
                else
                {
                    foreach (var t in _casterHasBuff)
                    {
                        var buff = role.hasBuff(t.rResName);
                        if (buff != null)
                        {
                            overlay += buff.rOverlapLv + 1;
                            break;
                        }
                    }
                }
            }
            // The target side follows the same rule. Example with _countAll off: the caster holds
            // a listed buff at level 1 (adds 2) and the target holds one at level 0 (adds 1),
            // giving an overlay of 3.
            if (_targetHasBuff.Length != 0 && target != null)
            {
                if (_countAll)
                {
                    foreach (var t in _targetHasBuff)
                    {
                        var buff = target.hasBuff(t.rResName);
                        if (buff != null)
                        {
                            overlay += buff.rOverlapLv + 1;
                        }
                    }
                }
                else
                {
                    foreach (var t in _targetHasBuff)
                    {
                        var buff = target.hasBuff(t.rResName);
                        if (buff != null)
                        {
                            overlay += buff.rOverlapLv + 1;
                            break;
                        }
                    }
                }
            }
            
            Ex.fmod_play(_sndHit, role);
            // When none of the listed buffs is found, overlay stays 0 and the hit is made with 0.
            // Both branches aim along the caster's facing.
            if (overlay > 0f)
            {
                var dir = role.rwDir;
                Game_RoleSkill.onHit(role, target, skill, overlay, dir, null);
            }
            else
            {
                var dir = role.rwDir;
                Game_RoleSkill.onHit(role, target, skill, 0, dir, null);
            }
        }
    }
}
