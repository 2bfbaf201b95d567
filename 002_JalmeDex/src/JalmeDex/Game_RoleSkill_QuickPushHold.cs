/*
 * Hold-to-charge dash. While the key is held, coAction moves the role forward each frame, keeps it
 * on the terrain, drains mana per second, and sweeps ahead for opposing roles to collect into
 * _targetSet. On the next frame, pushTarget shoves each collected role sideways away from the dash
 * line and records it in _inPushRole, which blocks another push of that role for _pushTime. The
 * charge ends on key release, on an invalid standing position, or when mana runs out. stopAction
 * then clears the push records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
public class Game_RoleSkill_QuickPushHold : Game_RoleSkill
{
    #region define

    [SerializeField]
    private float _chargeSpd = 30;

    [SerializeField]
    private float _chargeRadius = 0.1f;

    [SerializeField, Header("------")]
    protected string _clipName;// 冲刺状态动画名称

    [Header("-audio-")]
    [SerializeField]
    private Game_RoleAudio _sndHit;
    [SerializeField]
    private Game_RoleAudio _sndShout;

    /// <summary>
    /// Roles hit by the most recent sweep. pushTarget consumes them on the following frame and then
    /// empties the set.
    /// </summary>
    private HashSet<Game_Role> _targetSet = new HashSet<Game_Role>();


    [SerializeField,Header("---push---")]
    private float _exPushPower;
    
    [SerializeField]
    private float _pushTime = 0.3f;
    
    /// <summary>
    /// Maps each pushed role to the seconds left before it can be pushed again.
    /// </summary>
    [SerializeField] private Dictionary<Game_Role, float> _inPushRole = new Dictionary<Game_Role, float>();

    #endregion


    private bool _keepAction = false;

    private Game_Fx _hintArrow = null;


    #region mono func

    protected void Update()
    {
        updateCd();
    }
    #endregion


    #region interface

    public override bool isActionSkill()
    {
        return true;
    }

    /// <summary>
    /// A disableActionSkill value above 0.5 acts as a true flag that blocks the skill.
    /// </summary>
    public override bool canUse()
    {
        if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
        {
            return false;
        }
        
        if (!isCdOK())
            return false;

        if (!isManaOk())
        {
            return false;
        }

        return true;
    }

    /// return true if action can be active immediately
    public override bool use(bool isKeyDown = true, params object[] msgData)
    {
        if (getFormType() == eRoleSkill_FormType.none)
        {
            if (isKeyDown)
            {
                // The AI's current target must pass checkUseCondition, otherwise the charge never
                // starts.
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (!checkUseCondition(target))
                {
                    return false;
                }
                
                if (!_role.action(this, target))
                    return false;
            }
            else
            {
                // Key release clears _keepAction, which ends the while loop in coAction on its
                // next check.
                _keepAction = false;
                return false;
            }
        }
        else
        {
            if (!_role.action(this))
                return false;
        }

        return true;
    }

    public override IEnumerator coAction(Game_Role target)
    {
        // The cooldown starts when the charge begins, not when it ends.
        cdReset();
        _keepAction = true;
        _targetSet.Clear();

        if (target != null)
        {
            _role.faceTo(target);
           
        }
        else
        {
            var dir = _role.rwDir;
        }

        if (_hintArrow != null)
        {
            yield return new WaitForSeconds(0.3333f);
            _hintArrow.end();
            _hintArrow = null;
        }

        TrackEntry te = _role.changeAni(_clipName, true);
        Ex.fmod_play(_sndShout, _role);

        fireEvts("run", _role, target, this);
        _role.notify("msg_on_skillEvt", _role, target, this, "run");
        te.Event += (trackEntry, e) =>
        {
            fireEvts(e.Data.Name, _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
        };

        // The sweep radius is the charge radius plus the role's collider size.
        var checkSize = _chargeRadius + _role.rMisc._colSize;
        while (_keepAction)
        {
            // keep wait for release
            // to move actor
            var mvDist = CommonCode.Ex.max(_chargeSpd * _role.getMoveSpd(),0) * Glb.rGameDTime;
            var dir = _role.rwDir;
            var ofs = dir * mvDist;
            Vector3 beginPos = _role.rTrans.position;

            Vector3 oldPos = beginPos + ofs;
            // The candidate position is checked after fitting it to the terrain; if it is invalid
            // the role does not move that frame and the charge ends.
            if (!Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(oldPos)))
            {
                break;
            }

            oldPos = Game_ExFunc.fitOnTerrain(oldPos);
            _role.rTrans.position = oldPos;
            // Pushes the roles collected on the previous frame, using this frame's offset as the
            // dash direction.
            pushTarget(ofs);
            // Mana is charged per second scaled by the frame time and is checked after the move,
            // so the final step happens even when mana then runs out.
            if (!isManaOk(Glb.rGameDTime))
            {
                break;
            }
            costMana(Glb.rGameDTime);

            // The forward sweep starts _chargeRadius ahead of the role and covers the distance
            // just moved.
            var roles = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role), _role.rTrans.position + dir*_chargeRadius, checkSize,
                dir, mvDist);
            if (roles.Length != 0)
            {
                foreach (var r in roles)
                {
                    if ((r != null && r.rIsAlive) || !_targetSet.Contains(r))
                    {
                        // Roles in the forceEx freeze state are never collected. The hit sound
                        // plays for each collection, even if the set already held the role.
                        if (r.rFreezeStatus != eRoleFreezeType.forceEx)
                        {
                            _targetSet.Add(r);
                            Ex.fmod_play(_sndHit, _role);
                        }
                    }
                }
            }

            // add next dis
            yield return null;
        }


        _role.changeAni("", true);

        stopAction(false);
    }

    void releaseTarget()
    {
        _inPushRole.Clear();
    }

    /// <summary>
    /// Counts down push timers with Time.deltaTime, whereas the dash uses Glb.rGameDTime. It
    /// iterates over a copy because it writes dictionary values during the loop. Expired entries
    /// are removed after the loop.
    /// </summary>
    void pushTarget(Vector3 moveDir)
    {
        List<Game_Role> removeKeys = new List<Game_Role>();
        foreach (var kv in new List<KeyValuePair<Game_Role, float>>(_inPushRole))
        { 
            var leftTime = kv.Value - Time.deltaTime;
            if (leftTime < 0)
            {
                removeKeys.Add(kv.Key);
            }
            else
            {
                _inPushRole[kv.Key] = leftTime;
            }
        }

        foreach (var k in removeKeys)
        {
            _inPushRole.Remove(k);
        }

        foreach (var target in _targetSet)
        {
            if (target == null || !target.rIsAlive || _inPushRole.ContainsKey(target))
                continue;

            Vector3 df = target.rTrans.position - rRole.rTrans.position;
            df.y = 0;

            // Picks the horizontal perpendicular on the target's side. Example: moveDir (1,0,0)
            // gives (0,0,1); a target at offset (0,0,-2) has a negative dot, so Cross(up, moveDir)
            // gives (0,0,-1), and the target is pushed further toward -z.
            var cross = Vector3.Cross(moveDir, Vector3.up);
            if (Vector3.Dot(cross, df) < 0)
            {
                cross = Vector3.Cross(Vector3.up, moveDir);
            }

            cross.Normalize();
            
            // The push strength is the fixed extra power plus the skill's integer hitPowerType
            // property.
            var pushPower = _exPushPower + Ex.getPropInt(rRunData, eRoleSkillPropType.hitPowerType);

            cross *= pushPower;
            target.freeze(this, eRoleFreezeType.push, true, cross, _pushTime);

            // Add cannot hit a duplicate, because roles already in the dictionary were skipped
            // above.
            _inPushRole.Add(target, _pushTime);
        }

        _targetSet.Clear();
    }



    public override void stopAction(bool isCancel)
    {
        if (_hintArrow != null)
        {
            _hintArrow.end();
            _hintArrow = null;
        }
        
        // Clearing push timers lets the next charge push the same roles straight away.
        releaseTarget();
        
        fireEvts("end", _role, null, this, isCancel);
        _role.notify("msg_on_skillEvt", _role, null, this, "end");
    }
    #endregion
}
}
