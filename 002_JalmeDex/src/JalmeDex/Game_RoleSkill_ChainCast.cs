/*
 * Drops projectiles at a chosen spot in timed waves when a chain message fires this skill. use
 * strips the message name and starts coUse. coUse picks an anchor from the caster's facing, the
 * target or the last stored position, and saves it in rSkillMisc._activePos. Each wave it calls
 * castObj with a straight-down direction, plus two tilted ones when the fan angle is set. castObj
 * spawns Game_CastObj instances in one of four layouts (single, fan, full circle or parallel row)
 * and hooks one shared handler that applies damage, plays the hit sound and spawns hit effects.
 * _heightToGround and _fanAngle are overwritten from skill props on every wave, so later casts
 * keep the prop values rather than the serialized ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_ChainCast: Game_RoleSkill_Chain
    {
        [Header("------")]
        [SerializeField] eChooseTarget _chainPosBase = eChooseTarget.pick_target;
        /// <summary>
        /// Added to the target's y before terrain fitting in pick_target mode, and multiplied by 5
        /// to lift the first drop point above the anchor.
        /// </summary>
        [SerializeField] float _heightToGround = 1.5f;        
        /// <summary>
        /// Tilt in degrees of the two side shots around the caster's facing, and the total arc of
        /// the fan layout; values at or below 0.01 disable the side shots.
        /// </summary>
        [SerializeField] float _fanAngle = 60f;
        /// <summary>
        /// In pick_caster mode, distance the drop point advances along the caster's facing on each
        /// wave after the first.
        /// </summary>
        [SerializeField] float _waveInv = 0.2f;
        
        /// <summary>
        /// When false, the target is passed as the last init argument of each projectile; when
        /// true, null is passed instead.
        /// </summary>
        [SerializeField] bool _dontSkipTarget;
        /// <summary>
        /// Projectile prefab, passed through getRepFx before spawning.
        /// </summary>
        [SerializeField] CommonCode.RefGameObject _pfbCastObj;
        /// <summary>
        /// Spawned at each hit or end point; a prefab tagged cast_obj is set up as a new
        /// projectile, any other one as a Game_Fx.
        /// </summary>
        [SerializeField] CommonCode.RefGameObject _pfbHitObj;

        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndCast;
        [SerializeField] Game_RoleAudio _sndHit;

        /// <summary>
        /// The base chain check spends mana and cooldown; the message name is then dropped, so
        /// coUse finds the message's target (a Game_Role, possibly dead) at index 1.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!base.use(isKeyDown, msgData))
                return false;
            // Dropping index 0 moves the message's target to index 1; this assumes msgData has at
            // least one element.
            object[] data = new object[msgData.Length - 1];
            System.Array.Copy(msgData, 1, data, 0, data.Length);
            StartCoroutine(coUse(data));
            return true;
        }

        IEnumerator coUse(object[] msgData)
        {
            // Needs at least two entries with a Game_Role at index 1; otherwise no wave is cast.
            if(msgData.Length < 2 || !(msgData[1] is Game_Role))
            {
                yield break;
            }

            // 选择作用箭头的位置由角色朝向，角色上一次释放位置还是目标所在位置决定
            Game_Role target = msgData[1] as Game_Role;
            Vector3 chainPos = Vector3.zero;
            if (_role == null || rSkillMisc == null)
            {
                yield break;
            }

            if (_chainPosBase == eChooseTarget.pick_caster)
            {
                // A zero facing gives no direction to anchor along, so the cast is abandoned.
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
                // In this mode a missing or dead target cancels the whole cast.
                if (target == null || !target.rIsAlive)
                {
                    yield break;
                }
                else
                {
                    Vector3 p = target.rTrans.position;
                    p.y += _heightToGround;
                    chainPos = Game_ExFunc.fitOnTerrain(p,float.MinValue);
                }
            }
            else if(_chainPosBase == eChooseTarget.last_cast_pos)
            {
                // Continues from the previous cast's anchor, half a unit further along the current
                // facing, so repeated casts creep forward.
                chainPos = Game_ExFunc.fitOnTerrain(rSkillMisc._activePos + _role.rwDir * 0.5f,float.MinValue);
            }

            // 选定箭头位置后，释放时长与在行动方向上释放数量由时长除以间隔时间决定
            rSkillMisc._activePos = chainPos;

            // 指定攻击间隔，每组计数，散射延迟
            int _repeats = Ex.getPropInt(rRunData,eRoleSkillPropType.repeat);
            // Waves are spread over 95% of the duration: duration 2 with 4 repeats gives 2 * 0.95
            // / 4 = 0.475 s between waves; zero repeats skips both the division and the loop.
            float _atkInv = (_repeats == 0) ? 0 : (Ex.getProp(rRunData, eRoleSkillPropType.duration) * 0.95f / _repeats);
            Vector3 _pos = Vector3.zero;
            float _repeatTime = 0f;
            for (int i = 0; i < _repeats; ++i)
            {
                // Props are re-read each wave, so a change to mul_y or degrees during the cast
                // takes effect on the next wave.
                _heightToGround = Ex.getProp(rRunData, eRoleSkillPropType.mul_y, true);
                _fanAngle = Ex.getProp(rRunData, eRoleSkillPropType.degrees, true);
                if (i == 0)
                {
                    _pos = chainPos;
                    // The first wave starts 5 times the height above the anchor; mul_y 1.5 puts it
                    // 7.5 units up.
                    _pos.y += 5f*_heightToGround;
                    _repeatTime = 0f;
                }

                // Only caster-anchored casts march forward; in the other modes every wave drops at
                // the same point.
                if (_chainPosBase == eChooseTarget.pick_caster && i != 0)
                {
                    _pos += _role.rwDir * _waveInv;
                    _repeatTime += _waveInv;
                }
                castObj(target, _pos, -Vector3.up, _dontSkipTarget);
                if (_fanAngle > 0.01f)
                {
                    // The side shots are rotated by plus and minus _fanAngle around the caster's
                    // facing, giving three castObj calls per wave.
                    castObj(target, _pos, Quaternion.AngleAxis(_fanAngle, _role.rwDir) * -Vector3.up, _dontSkipTarget);
                    castObj(target, _pos, Quaternion.AngleAxis(-_fanAngle, _role.rwDir) * -Vector3.up, _dontSkipTarget);
                }
                yield return new WaitForSeconds(_atkInv);
            }
        }

        void castObj(Game_Role target, Vector3 shootPos, Vector3 shootDir,bool dontSkipTarget)
        {
            // Count is the base mul prop scaled by mul_x and truncated: mul 3 with mul_x 0.5 gives
            // (int)(3 * 1.5) = 4.
            int number = Ex.getPropInt(rRunData, eRoleSkillPropType.mul, true);
            float multiplier = Ex.getProp(rRunData, eRoleSkillPropType.mul_x, true);
            number = (int)(number * (1 + multiplier));

            // These props only act as switches: fan is checked first, then spread, then parallel,
            // and the chosen layout uses the scaled count instead.
            int _mul_fan = Ex.getPropInt(rRunData, eRoleSkillPropType.mul_fan);
            int _mul_spread = Ex.getPropInt(rRunData, eRoleSkillPropType.mul_spread);
            int _mul_parallel = Ex.getPropInt(rRunData, eRoleSkillPropType.mul_parallel);

            // Read once per castObj call and captured by the hit handler below.
            float rangeDamage_x = Ex.getProp(rRunData, eRoleSkillPropType.rangeDamage_x, true);
            // Used for both the hit and the end event, so it also runs when a projectile ends with
            // no role hit; then only the hit effect is spawned.
            System.Action<Game_CastObj, Vector3, Game_Role, CommonCode.RefGameObject,float> _evtCastObjHit = delegate (Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, CommonCode.RefGameObject stackPfb,float exDamage)
            {
                if (hitOne != null)
                {
                    Ex.fmod_play(_sndHit, _role);
                    float multiple = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(rRole, eRoleSkillPropType.rangeDamage_x, rangeDamage_x, "msg_generic", _role, hitOne);
                    // Below 0.01 the hit is applied with zero extra damage.
                    if (multiple < 0.01f)
                    {
                        onHit(_role, hitOne, this, 0, Vector3.zero);
                    }
                    else
                    {
                        //同时对范围内发起攻击
                        Vector3 hitDir = hitPos - shootPos;
                            // Distance is measured flat, ignoring height, from the point the
                            // projectile was launched.
                            hitDir.y = 0;
                        float dis = hitDir.magnitude;//减去中心
                        float _disToNear = Vals.Inst._exVals._rangeDisNear - dis;
                        // Scale falls off linearly with that distance and is clamped from below:
                        // multiple 2, near range 3 and distance 1 give 2 * (3 - 1) = 4.
                        float _dmgMul = multiple * _disToNear;
                        _dmgMul = Ex.max(_dmgMul, Vals.Inst._exVals._rangeDamage_x_min);
                        onHit(_role, hitOne, this, _dmgMul, Vector3.zero);
                    }
                }

                if (hitOne != null)
                {
                    // When a role was hit, effects go to its hit position instead of the contact
                    // point.
                    hitPos = hitOne.rHitPos;
                }
                if(_pfbHitObj.loaded != null && _pfbHitObj.loaded.tag == eTag.cast_obj.ToString())
				{
                    Transform trans = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_pfbHitObj, hitPos).transform;
                    // A cast_obj-tagged hit prefab becomes another projectile starting at the hit
                    // point, owned by the same caster and target.
                    trans.GetComponent<Game_CastObj>().init(_role,target,this);
                }
				else
				{
                    if(_pfbHitObj.loaded != null)
					{
                        CommonCode.RefGameObject realPfb = getRepFx(_pfbHitObj);
                        // Any other hit prefab is oriented along this shot's direction and scaled
                        // for the caster and the role hit.
                        Game_Fx _fx = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(realPfb, hitPos)?.GetComponent<Game_Fx>();
                        _fx.setDir(shootDir);
                        _fx.setScale(_role,hitOne);
                    }
				}
            };
            Vector3 preDir = shootDir;
            Ex.fmod_play(_sndCast, _role);
            CommonCode.RefGameObject realCasObjPfb = getRepFx(_pfbCastObj);
            // With no layout prop set, one projectile is spawned along shootDir and the scaled
            // count is not used.
            if(_mul_fan ==0 && _mul_spread == 0 && _mul_parallel == 0)
			{
                Game_CastObj _obj = GameObject.Instantiate(realCasObjPfb.loaded, shootPos, Quaternion.identity).GetComponent<Game_CastObj>();
                // Every spawned projectile gets the handler on both _evtHit and _evtEnd.
                _obj._evtHit += _evtCastObjHit;
                _obj.init(_role, target, this, preDir, dontSkipTarget ? null : target);
                _obj._evtEnd += _evtCastObjHit;
                return;
            }

            if (_mul_fan > 0)  
            {
                _mul_fan = number;
                _mul_fan = Ex.max(_mul_fan,1);
                // Fan layout starts half the arc to one side and steps by arc / (n - 1): 3 shots
                // over 60 degrees go at +30, 0 and -30 around the Y axis.
                Vector3 firstDir = CommonCode.Ex.rotateY(preDir, _fanAngle * 0.5f);
                float _invAngle = _fanAngle / (_mul_fan - 1);
                for (int i = 0; i < _mul_fan; i++)
                {
                    Game_CastObj _obj = GameObject.Instantiate(realCasObjPfb == null ? _pfbCastObj.loaded : realCasObjPfb.loaded, shootPos, Quaternion.identity).GetComponent<Game_CastObj>();
                    if (i != 0)
                    {
                        firstDir = CommonCode.Ex.rotateY(firstDir, -_invAngle);
                    }
                    _obj._evtHit += _evtCastObjHit;
                    _obj.init(_role, target, this, firstDir, dontSkipTarget ? null : target);
                    _obj._evtEnd += _evtCastObjHit;
                }
                return;
            }

            if (_mul_spread > 0) 
            {
                _mul_spread = number;
                _mul_spread = Ex.max(_mul_spread,1);
                Vector3 firstDir = preDir;
                // Spread layout places n shots evenly around a full circle, for example 4 shots 90
                // degrees apart.
                float _invAngle = 360f / _mul_spread;
                for (int i = 0; i < _mul_spread; i++)
                {
                    Game_CastObj _obj = GameObject.Instantiate(realCasObjPfb == null ? _pfbCastObj.loaded : realCasObjPfb.loaded, shootPos, Quaternion.identity).GetComponent<Game_CastObj>();
                    if (i != 0)
                    {
                        firstDir = CommonCode.Ex.rotateY(firstDir, -_invAngle);
                    }
                    _obj._evtHit += _evtCastObjHit;
                    _obj.init(_role, target, this, firstDir, dontSkipTarget ? null : target);
                    _obj._evtEnd += _evtCastObjHit;
                }
                return;
            }

            if(_mul_parallel > 0) {
                _mul_parallel = number;
                _mul_parallel = Ex.max(_mul_parallel,1);
                float _spacing = 1.5f;
                Vector3 firstDir = preDir;
                Vector3 rotateDir = firstDir;
                rotateDir.y = 0;
                // The row is laid out sideways to the flat shot direction; a near-vertical shot
                // direction falls back to the caster's facing.
                if (rotateDir.sqrMagnitude < 0.0001f)
                {
                    rotateDir = _role.rwDir;
                    rotateDir.y = 0;
                }
                rotateDir.Normalize();
                rotateDir = Ex.rotateY(rotateDir, 90);
                // The first shot is offset by spacing * ((n >> 1) - 0.5), then each next one steps
                // back by the spacing: n = 4 gives 2.25, 0.75, -0.75 and -2.25.
                shootPos = shootPos + rotateDir * _spacing * ((_mul_parallel >> 1) - 0.5f);
                for (int i = 0; i < _mul_parallel; i++)
                {
                    if (i != 0)
                    {
                        shootPos += -rotateDir * _spacing;
                    }
                    Game_CastObj _obj = GameObject.Instantiate(realCasObjPfb == null ? _pfbCastObj.loaded : realCasObjPfb.loaded, shootPos, Quaternion.identity).GetComponent<Game_CastObj>();
                    _obj._evtHit += _evtCastObjHit;
                    // All parallel shots share the same direction and differ only in start
                    // position.
                    _obj.init(_role, target, this, firstDir,dontSkipTarget ? null : target);
                    _obj._evtEnd += _evtCastObjHit;
                }
                return;
            }

            

        }
    }
}
