/*
 * Spawns projectiles at an anchor point in timed waves when a chain message fires this skill. use
 * strips the message name and starts coUse. coUse picks the anchor from the caster's facing, the
 * target or the last stored position, saves it in rSkillMisc._activePos and calls castObj once per
 * repeat. castObj spawns one Game_CastObj from the replaceable prefab and attaches a handler to
 * both its hit and end events; the handler plays a sound and applies a hit directed away from the
 * shoot position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_ChainWaveCast: Game_RoleSkill_Chain
    {
        [Header("------")]
        [SerializeField] eChooseTarget _chainPosBase = eChooseTarget.pick_target;
        [SerializeField] bool _chaseTarget = false;
        [SerializeField] CommonCode.RefGameObject _castPfb;
        /// <summary>
        /// In pick_caster mode, distance each wave after the first moves along the caster's facing.
        /// </summary>
        [SerializeField] float _waveInv;
 
        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndHit;

        /// <summary>
        /// The base chain check spends mana and cooldown; the message name is then dropped, so
        /// coUse finds the message's target (a Game_Role, possibly dead) at index 1.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!base.use(isKeyDown, msgData))
                return false;
            object[] data = new object[msgData.Length - 1];
            System.Array.Copy(msgData, 1, data, 0, data.Length);
            StartCoroutine(coUse(data));
            return true;
        }

        IEnumerator coUse(object[] msgData)
        {
            // Needs at least two entries with a Game_Role at index 1; otherwise nothing is cast.
            if (msgData.Length < 2 || !(msgData[1] is Game_Role))
            {
                yield break;
            }

            Game_Role target = msgData[1] as Game_Role;
            Vector3 chainPos = Vector3.zero;
            if(_role == null || rSkillMisc == null)
            {
                yield break;
            }

            if(_chainPosBase == eChooseTarget.pick_caster)
            {
                if (_role.rwDir.sqrMagnitude < Mathf.Epsilon)
                {
                    yield break;
                }
                else
                {
                    chainPos = Game_ExFunc.fitOnTerrain(_role.rTrans.position + _role.rwDir * Random.Range(0,1),float.MinValue);
                }
            }
            else if(_chainPosBase == eChooseTarget.pick_target)
            {
                if (target == null || !target.rIsAlive)
                {
                    yield break;
                }
                else
                {
                    Vector3 p = target.rTrans.position;
                    // Here the target's own position is used, with no height offset.
                    chainPos = Game_ExFunc.fitOnTerrain(p, float.MinValue);
                }
            }
            else if(_chainPosBase == eChooseTarget.last_cast_pos)
            {
                // Continues from the last anchor, half a unit further along the current facing.
                chainPos = Game_ExFunc.fitOnTerrain(rSkillMisc._activePos + _role.rwDir * 0.5f, float.MinValue);
            }

            // 选定箭头位置后，释放时长与在行动方向上释放数量由时长除以间隔时间决定
            rSkillMisc._activePos = chainPos;

            // 指定攻击间隔，每组计数，散射延迟
            int _repeats = Ex.getPropInt(rRunData, eRoleSkillPropType.repeat);
            // Waves are spread over 95% of the duration: duration 1 with 5 repeats gives 0.19 s
            // between waves.
            float _atkInv = (_repeats == 0) ? 0 : (Ex.getProp(rRunData, eRoleSkillPropType.duration) * 0.95f / _repeats);
            Vector3 _pos = Vector3.zero;
            float _repeatTime = 0;
            for (int i = 0; i < _repeats; ++i)
            {
                if (i == 0)
                {
                    _pos = chainPos;
                    _repeatTime = 0;
                }

                // Only caster-anchored casts move between waves; the other modes repeat at the
                // same point.
                if (_chainPosBase == eChooseTarget.pick_caster && i != 0)
                {
                    _pos += _role.rwDir * _waveInv;
                    _repeatTime += _waveInv;
                }
                castObj(target, _pos, Vector3.up);
                yield return new WaitForSeconds(_atkInv);
            }
        }

        void castObj(Game_Role target, Vector3 shootPos, Vector3 shootDir)
        {
            System.Action<Game_CastObj, Vector3, Game_Role, CommonCode.RefGameObject, float> _evtCastObjHit = delegate (Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, CommonCode.RefGameObject stackPfb, float exDamage)
            {
                // Returns if the caster or this skill has been destroyed before the projectile
                // reports, since Unity objects compare equal to null once destroyed.
                if (_role == null || this == null)
                {
                    return;
                }
                if (hitOne != null)
                {
                    Ex.fmod_play(_sndHit, _role);
                    Vector3 realDir = hitOne.rTrans.position - shootPos;
                    // A role exactly at the shoot position is pushed along the caster's facing.
                    if (realDir == Vector3.zero)
                    {
                        realDir = _role.rwDir;
                    }
                    onHit(_role, hitOne, this, 0, realDir);
                }
            };

            CommonCode.RefGameObject realPfb = getRepFx(_castPfb);
            Game_CastObj _obj = GameObject.Instantiate(realPfb.loaded, shootPos, Quaternion.identity).GetComponent<Game_CastObj>();
            _obj._evtHit += _evtCastObjHit;
            // The projectile is given only the caster, target and skill; no direction is passed.
            _obj.init(_role, target, this);
            _obj._evtEnd += _evtCastObjHit;
        }
    }
}
