/*
 * Rest action that needs an AI target. coAction spends mana, starts the cooldown, plays the
 * optional ready clip once and then loops the rest clip. For _aiTime seconds it fires every
 * space-separated event name in _key once per check interval, then stops. For form types other
 * than none, canUse skips all checks and use starts the action with no target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine;
using UnityEngine;

namespace JalmeDex
{

    public class Game_RoleSkill_Rest:Game_RoleSkill
{
    #region define


    [SerializeField]private string _clipReady;
    [SerializeField]private string _clipName;

    /// <summary>
    /// Space-separated event names, fired together as one batch.
    /// </summary>
    [SerializeField] private string _key;


    [SerializeField]
    private float _checkInv = 0.5f;//s

    /// <summary>
    /// Length of the rest loop. At 0 or below the loop never runs and the action stops right after
    /// the ready clip.
    /// </summary>
    [SerializeField]
    private float _aiTime = 0;//step out ai trigger

    #endregion
    #region mono func

    public override bool isActionSkill()
    {
        return true;
    }

    protected void Update()
    {
        updateCd();
    }


    #endregion


    #region interface

    public override bool canUse()
    {
        if (getFormType() != eRoleSkill_FormType.none)
            return true;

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

    public override bool use(bool isKeyDown = true, params object[] msgData)
    {
        if (getFormType() == eRoleSkill_FormType.none)
        {
            if(isKeyDown)
            {
                Game_Role rt = _role.rAi != null ? _role.rAi.rwTarget : null;
                // A role with no AI, or with no AI target, cannot start resting. Key release is
                // ignored.
                if (rt == null)
                {
                    return false;
                }
                if (!_role.action(this, rt))
                    return false;
            }
            else
            {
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
        costMana();
        cdReset();

        fireEvts("run", _role, target, this);
        _role.notify("msg_on_skillEvt", _role, target, this, "run");

        if (_clipReady.isNotNull())
        {
            TrackEntry te = _role.changeAni(_clipReady, false, false);
            yield return new WaitForSeconds(te.Animation.Duration);
        }

        if (_clipName.isNotNull())
        {
            _role.changeAni(_clipName,true,false);
        }

        // The first batch fires only after the interval has counted down. The firing frame reloads
        // the timer without counting down, so batches come about one interval plus one frame
        // apart.
        var checkTimeStamp = _checkInv;
        var aiTimeStamp = _aiTime;
        while (aiTimeStamp>0)
        {
            // check if need interrupt by fire event
            if (checkTimeStamp > 0)
            {
                checkTimeStamp -= Glb.rGameDTime;
            }
            else
            {
                checkTimeStamp = _checkInv;

                // ReSharper disable once PossibleNullReferenceException
                foreach (var item in _key.Split(' ', StringSplitOptions.None))
                {
                    fireEvts(item, _role, target, this);
                }
            }
            
            aiTimeStamp -= Glb.rGameDTime;
            yield return null;
        }
        
        stopAction(false);
    }

    public override void stopAction(bool isCancel)
    {
        fireEvts("end", _role, null, this, isCancel);
        _role.notify("msg_on_skillEvt", _role, null, this, "end");
    }

    #endregion
}
}
