/*
 * Runs a hold-to-fire bow attack. coAction plays an optional start clip, then fires shots one
 * after another while the role is alive and has mana. When the current target is missing or dead,
 * it picks a new one: first the AI's locked target, then the closest opposing role within attack
 * distance. With no target it plays the loop clip and waits a frame. Releasing the key clears
 * _keepAction, which ends the loop after the current shot. stopAction resets the cooldown and
 * fires the "end" event.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
public class Game_RoleSkill_PunishBow:Game_RoleSkill
{
    #region define

    [SerializeField,Header("------")]
    private string _clipStart;
    [SerializeField]
    private string _clipLoop;
    [SerializeField]
    private string _clipShoot;

    [SerializeField] private float _timeScale = 1.0f;
    #endregion


    /// <summary>
    /// Set true when coAction starts and cleared by use on key release. While it is true, canUse
    /// skips the mana and cooldown checks, and the shooting loop breaks at the end of the first
    /// iteration in which it is false.
    /// </summary>
    private bool _keepAction = false;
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

    /// <summary>
    /// Only the none form type checks mana and cooldown, and only while no action is being held.
    /// Every other form type can always be used.
    /// </summary>
    public override bool canUse()
    {
        if (getFormType() == eRoleSkill_FormType.none)
        {
            if (!_keepAction)
            {
                if (!isManaOk())
                {
                    return false;
                }

                if (!isCdOK())
                {
                    return false;
                }
            }
        }

        return true;
    }

    public override bool use(bool isKeyDown = true, params object[] msgData)
    {
        if (getFormType() == eRoleSkill_FormType.none)
        {
            if (isKeyDown)
            {
                // Key down starts the action aimed at the AI's locked target, or at no target when
                // the role has no AI.
                return _role.action(this, _role.rAi != null ? _role.rAi.rwLockTarget : null);
            }
            else
            {
                _keepAction = false;
                return false;
            }
        }
        else
        {
            if (!_role.action(this))
                return false;

            return true;
        }
    }

    /// <summary>
    /// Rebuilds the skill duration from the start clip alone before calculateSkillSpd derives the
    /// speed from it.
    /// </summary>
    void setSkillSpd()
    {
        resetSkillDuration();
        addAniDurInSkillDur(_role, _clipStart);

        calculateSkillSpd();
    }

    public override IEnumerator coAction(Game_Role target)
    {
        _keepAction = true;
        setSkillSpd();
        fireEvts("run", _role, null, this);
        _role.notify("msg_on_skillEvt", _role, null, this, "run");

        Vector3 pos = _role.transform.position;
        // A role on team_0 searches team_1; a role on any other layer searches team_0.
        eLayer layer = _role.gameObject.layer == Ex.toInt(eLayer.team_0) ?  eLayer.team_1 : eLayer.team_0;
        float dis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);

        if (target != null)
        {
            _role.faceTo(target);
        }
        
        // Attached to each shot's track entry. It reads the captured local target when the event
        // fires, so later reassignments in the loop are seen by events from earlier shots.
        void onDamageEvent(TrackEntry trackEntry, Spine.Event  e)
        {
            fireEvts(e.Data.Name, _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
        }

        if (_clipStart.isNotNull())
        {
            yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart, target));
        }
        
        // Mana is checked before each shot and spent per shot, so the loop stops as soon as one
        // more shot cannot be paid for.
        while (_role.rIsAlive && isManaOk())
        {
            // Reacquires a target only when the current one is gone, refreshing pos so the
            // closest-role search is centred on where the role stands now.
            if (target==null || !target.rIsAlive)
            {
                target = _role.rAi != null ? _role.rAi.rwLockTarget : null;
                pos = _role.transform.position;
                if (target == null || !target.rIsAlive)
                {
                    target = getRole_closest(pos, layer, dis);
                }
            }
            if (target!=null && target.rIsAlive)
            {
                _role.faceTo(target);

                if (_clipShoot.isNotNull())
                {
                    TrackEntry te = _role.changeAni(_clipShoot, false, true);
                    float dur = te.Animation.Duration;
                    calculateSkillSpd();

                    // Example: with dur 1.0, _timeScale 2 and an animation scale of 1, dur2 is
                    // 0.5, and te.TimeScale = 1 / 0.5 = 2 plays the clip in half a second. The 0.1
                    // s floor caps the playback speed at dur / 0.1.
                    float dur2 = CommonCode.Ex.max(dur / _timeScale / getAniScale(), 0.1f);

                    te.TimeScale = dur / dur2;
                    costMana();
                    //add evt
                    te.Event +=  onDamageEvent;
                    
                    // The next shot waits the whole scaled clip length.
                    yield return new WaitForSeconds(dur2);
                }
                else
                {
                    yield return null;
                }
            }
            else
            {// keep on loop
                // Guard so the looping clip is not restarted on every frame.
                if (_role.rCurAniName != _clipLoop)
                {
                    _role.changeAni(_clipLoop, true);
                }
                
                yield return null;
            }

            if (!_keepAction)
            {
                break;
            }
        }

        // Reached on death, on running out of mana, or on release; in every case isCancel is
        // passed as true.
        stopAction(true);
    }

    public override void stopAction(bool isCancel)
    {
        cdReset();
        fireEvts("end", _role, null, this);
        _role.notify("msg_on_skillEvt", _role, null, this, "end");
    }

    #endregion
    #region action
    #endregion
}


}
