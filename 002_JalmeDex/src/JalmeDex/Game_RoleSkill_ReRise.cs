/*
 * A skill triggered on death that fakes the role's death and then brings it back. use clears
 * freezes, marks the role as fake-killed, stores the hit direction and starts coAction. coAction
 * strips buffs, turns off collision, frees the role's grid cell and hides it, then knocks it back
 * with the shared dead-fly vector. It then plays the optional clip, spawns a soul effect, waits
 * _stayOnGround seconds and plays the rise clip. Finally it restores hp and takes back the grid
 * cell if it is free. stopAction turns collision back on and clears the fake-kill flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{public class Game_RoleSkill_ReRise:Game_RoleSkill
{
    #region define

    [SerializeField, Header("------")]
    private float _riseHpRate = 1;
    
    [SerializeField]
    private float _stayOnGround = 3;

    [SerializeField] 
    private string _clipName;

    [SerializeField] 
    private RefGameObject _fxSoul;

    [SerializeField] 
    private RefGameObject _fxRise;

    [SerializeField] private bool _onlyClearDebuff;

    #endregion

    /// <summary>
    /// Hit direction taken from the first message argument, with up as the default. It sets the
    /// knock-back direction.
    /// </summary>
    UnityEngine.Vector3 _hitVec;
    protected void Update()
    {
        updateCd();
    }


    #region interface

    public override bool canUse()
    {
        if (!isCdOK())
            return false;

        if (!isManaOk())
        {
            return false;
        }

        return true;
    }

    public override bool isDeadTriggerSkill()
    {
        return true;
    }
    public override bool isActionSkill()
    {
        return true;
    }

    public override bool use(bool isKeyDown = true, params object[] msgData)
    {
        _role.clearFreeze();
        _role.rwFakeKill = true;
        _hitVec = msgData.getVal(0, Vector3.up);
        _role.action(this, null, true);
        return true;
    }
    
    public override IEnumerator coAction(Game_Role target)
    {
        if (_onlyClearDebuff)
        {
            _role.delBuffByTag("debuff");
        }
        else
        {
            _role.clearBuffs();

        }
        cdReset();
        costMana();

        // Collider and role checks stay off while the role lies fake-dead; stopAction turns them
        // back on.
        _role.rMisc._col.enabled = false;
        _role.rMisc._isCheckRole = false;
        
        Game_TileMap_Grid grid = Game_TileMap.getStandGrid(_role.rTrans.position);
        // The cell is released only if this role holds it. The same grid object is reused at the
        // end to take it back.
        if (grid != null && grid.rwObj == _role)
        {
            grid.rwObj = null;
        }

        _role.rwStealth = true;
        yield return null;
        
        fireEvts("run", _role, target, this);
        _role.notify("msg_on_skillEvt", _role, target, this, "run");

        // Example: _hitVec (3,5,4) becomes (3,0,4) and then normalizes to (0.6,0,0.8). z is then
        // scaled by _deadFlyVec.z and y is replaced by _deadFlyVec.y, while x stays 0.6.
        // _deadFlyVec.x is used as the fly duration.
        Vector3 flyingVec = _hitVec;
        flyingVec.y = 0;
        flyingVec.Normalize();
        flyingVec.z *= Vals.Inst._deadFlyVec.z;
        flyingVec.y = Vals.Inst._deadFlyVec.y;
        
        _role.freeze(this,eRoleFreezeType.fly,true,flyingVec,Vals.Inst._deadFlyVec.x,-1f,false);
        
        // fake dead
        yield return new WaitForSeconds(Vals.Inst._deadFlyVec.x);

        TrackEntry te;
        // ani
        if (_clipName.isNotNull())
        {
            te = _role.changeAni(_clipName, true);
            yield return new WaitForSeconds(te.Animation.Duration);
        }

        GameObject fxObj = GameObject.Instantiate(_fxSoul.loaded, _role.rTrans.position,Quaternion.identity);
        Game_Fx fx = fxObj.GetComponent<Game_Fx>();

        // The soul effect faces right when the skeleton is flipped and left otherwise, and copies
        // the role's scale.
        var fD = _role.rAni.Skeleton.FlipX ? Vector3.right : Vector3.left;
        fx.setDir(fD);
        fx.rTrans.localScale = _role.rTrans.localScale;
        
        // stay for seconds
        yield return new WaitForSeconds(_stayOnGround);//s

        // rise
        fireEvts("reRise", _role, null, this);
        GameObject.Instantiate(_fxRise.loaded, _role.rTrans.position, Quaternion.identity);
        te = _role.changeAni(_role.getBaseAni(eAniTypeBase.rise));
        
        yield return new WaitForSeconds(te.Animation.Duration);
        
        // recover hp
        float mHp = Ex.getProp(_role.getFData(false), eRolePropType.hp, _role);
        // Current hp becomes max hp times the rate. Example: hp 200 and rate 0.5 give 100, shown
        // as "+100".
        Ex.setProp(_role.getFData(false), eRolePropType.rtHp, mHp * _riseHpRate, false);
        string valStr = (mHp * _riseHpRate).ToString("+#0;-#0");
        Game_ExFunc.popRiseMsgHitHpRestore(valStr, _role.rHitPos, Vals.Inst._colorAddHp, Vector3.zero, _role);
        callBuffsOnHit(_role, null);

        _role.rwStealth = false;
        _role.rwIsKilled = false;

        // Takes the cell back only if no other object moved into it while the role was down.
        if (grid != null && grid.rwObj == null)
        {
            grid.rwObj = _role;
        }

        stopAction(false);
    }

    public override void stopAction(bool isCancel)
    {
        fireEvts("end", _role, null, this, isCancel);
        _role.notify("msg_on_skillEvt", _role, null, this, "end");

        _role.rMisc._col.enabled = true;
        _role.rMisc._isCheckRole = true;
        _role.rwFakeKill = false;
    }
    #endregion

    /// <summary>
    /// Makes sure the fake-kill flag does not stay set if the skill is destroyed partway through
    /// the action.
    /// </summary>
    private void OnDestroy()
    {
        if (_role != null)
        {
            _role.rwFakeKill = false;
        }
    }
}

}
