/*
 * Advances a role through a table of stages, one stage per use. Each use moves to the next entry,
 * applies that entry's cooldown, plays its transition clip together with camera, light and fog
 * changes, and then switches AI commands and passive skills once the clip's time has passed. The
 * stage index only grows, so the skill stops being usable at the last entry. coAction fires "run",
 * waits on the transition coroutine, then fires "done". The lock and hide lists read through the
 * role-state interface follow the current stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{

public class Game_RoleSkill_ChangeRoleState : Game_RoleSkill, IGame_RoleState
{
    /// <summary>
    /// One stage entry. Entry 0 describes the starting state and is never applied by coAction,
    /// because the index is incremented before it is read, so the first use plays entry 1.
    /// </summary>
    [Serializable]
    public class RoleStateData
    {
        [CustomAtbData(0.8f, 0.2f)]
        public KeyValI[] _changeAiCmd;        // 切换AI
        public RefGameObject[] _skillLockedBefore;  // 切换技能前 上锁技能 只解锁当前阶段技能
        public RefGameObject[] _skillHideBefore;  // 切换技能前 隐藏技能 只解锁当前阶段技能
        public string _clipName = "";           // 切换阶段所播放的动作名
        public string _skinName = "";           // 切换阶段皮肤名
        public PassiveSkillData[] _passiveSkills; // 切换阶段下让怪物使用该技能
        public float _cd;
    }
    
    /// <summary>
    /// Pairs a passive skill reference with a flag. ChangeState keeps the enabled entries and
    /// passes null for the disabled ones.
    /// </summary>
    [Serializable]
    public class PassiveSkillData
    {
        public bool enable;
        public RefGameObject passiveSkill; // 切换阶段下让怪物切换的被动技能
    }
    
    //---
    [Header("------")]
    [SerializeField]
    private RoleStateData[] _roleStateData;
    
    [SerializeField]
    private string _clipName;  // 释放技能调用默认动作名
    
    [SerializeField]
    private string _targetCamState; // 摄像机特写闪白切换摄像机状态名
    
    [SerializeField]
    private string _targetLightState; // 切换灯光状态名
    
    [SerializeField]
    private string _targetFogState; // 摄像机特写闪白切换雾状态名

    [SerializeField]
    private Game_RoleSkillEvt_CamShakeCfg _enterShake;

    [SerializeField] 
    private bool _isStateResetCd = true;

    #region private
    /// <summary>
    /// Index into _roleStateData. It starts at 0 and is only ever incremented, by coAction.
    /// </summary>
    private int _curStage = 0; // 当前切换阶段
    #endregion

    #region run
    public override bool canUse()
    {
        if (getFormType() != eRoleSkill_FormType.none)
        {
            return true;
        }
        if (_role.rBaseSkill != this
            && _role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f)
        {
            return false;
        }
        // A next stage must exist. With three entries, uses are allowed at stage 0 and 1 and
        // refused at stage 2.
        if (_curStage + 1 >= _roleStateData.Length)
        {
            return false;
        }
        if (!isCdOK())
        {
            return false;
        }
        if (!isManaOk())
        {
            return false;
        }
        return true;
    }

    public override bool isActionSkill()
    {
        return true;
    }

    private void OnDestroy()
    {
    }

    // 当按下当前技能键时
    public override bool use(bool isKeyDown = true, params object[] msgData)
    {
        if (getFormType() != eRoleSkill_FormType.none)
        {
            if (!_role.action(this))
            {
                return false;
            }

            return true;
        }

        // Without a form type, the target is always the level's player, not the AI's target, and a
        // key release does nothing.
        if (isKeyDown)
        {
            Game_Role rTarget = Game_Level.rwInst.rPlayer;
            if (rTarget == null)
            {
                return false;
            }
            if (!_role.action(this, rTarget))
            {
                return false;
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    public override IEnumerator coAction(Game_Role target)
    {
        _curStage++;
        RoleStateData curRoleStateData = _roleStateData[_curStage];
        
        // The stage's cooldown is written into the base data before cdReset, so the cooldown
        // started now already uses the new stage's value.
        rBaseData.setProp(eRoleSkillPropType.cd, curRoleStateData._cd);

        cdReset();
        costMana();
        
        fireEvts("run", _role, target, this);
        _role.notify("msg_on_skillEvt", _role, target, this, "run");
        
        if (_coPlayChangeState != null)
        {
            StopCoroutine(_coPlayChangeState);
        }
        _coPlayChangeState = coPlayChangeState();
        yield return StartCoroutine(_coPlayChangeState);
        
        fireEvts("done", _role, target, this);
        _role.notify("msg_on_skillEvt", _role, target, this, "done");
    }

    /// <summary>
    /// Static, so one handle is shared by every instance of this class. coAction stops whatever
    /// coroutine it holds before starting a new one.
    /// </summary>
    private static IEnumerator _coPlayChangeState;
    private IEnumerator coPlayChangeState()
    {
        float time = 0f;
        // The stage's own clip name wins. The component-wide _clipName is the fallback when isNull
        // reports the stage's name as empty.
        string clipName = _roleStateData[_curStage]._clipName.isNull() ? _clipName : _roleStateData[_curStage]._clipName;
        string skinName = _roleStateData[_curStage]._skinName;
        if (clipName.isNotNull())
        {
            // The returned duration becomes the shared transition time. With no clip it stays 0,
            // so camera, light and fog switch at once and ChangeState runs after a zero wait.
            time = playAniWithEvts(_role, clipName);
            ((System.Action)(() =>
            {
                // The skin and camera shake are applied as soon as the clip starts, not after it
                // ends, because the delegate is invoked on the spot.
                if (skinName.isNotNull())
                {
                    _role.rAni.skeleton.SetSkin(skinName);
                }

                Glb<Game_CamMgr>.Inst.hitShake(_enterShake._time, _enterShake._power, _enterShake._shakeRate);
            }))();
        }
        
        if (_targetCamState.isNotNull())
        {
            Glb<Game_CamMgr>.Inst.changeCamState(_targetCamState, time);
        }

        if (_targetLightState.isNotNull())
        {
            Glb<Game_LightMgr>.Inst.changeLightState(_targetLightState, true, time);
        }

        if (_targetFogState.isNotNull())
        {
            Glb<Game_LightMgr>.Inst.changeFog(_targetFogState, time);
        }
        
        yield return new WaitForSeconds(time);
        
        // AI commands and passives switch only after the full transition time has elapsed.
        ChangeState();
        _coPlayChangeState = null;
    }
    
    protected void ChangeState()
    {
        // AI commands apply only when the role's AI is a Game_RoleAi_MonAdv. Other AI types keep
        // their commands.
        Game_RoleAi_MonAdv roleAi =  _role.rAi as Game_RoleAi_MonAdv;
        if (roleAi != null)
        {
            roleAi.changeAiCmd(_roleStateData[_curStage]._changeAiCmd);
        }
        
        // A null or empty passive list leaves the role's passives as they were.
        if (_roleStateData[_curStage]._passiveSkills != null && _roleStateData[_curStage]._passiveSkills.Length > 0)
        {
            PassiveSkillData[] passiveSkills = _roleStateData[_curStage]._passiveSkills;
            List<RefGameObject> passiveSkillObjs = new List<RefGameObject>();
            foreach (var skillData in passiveSkills)
            {
                if (skillData.enable)
                {
                    passiveSkillObjs.Add(skillData.passiveSkill);
                }
                // Each entry is set under its own resource name, with null as the value when it is
                // disabled. setPassiveSkills then receives only the enabled references.
                _role.setPassiveSkill(skillData.passiveSkill.rResName, (skillData.enable ? skillData.passiveSkill.rResName : null));
            }
            
            _role.setPassiveSkills(passiveSkillObjs.ToArray());
        }
    }

    public override void stopAction(bool isCancel)
    {
        fireEvts("end", _role, null, this, isCancel);
        _role.notify("msg_on_skillEvt", _role, null, this, "end");
    }

    public RefGameObject[] GetSkillLocked()
    {
        return _roleStateData[_curStage]._skillLockedBefore;
    }

    protected void Update()
    {
        updateCd();
    }

    public RefGameObject[] GetSkillHide()
    {
        return _roleStateData[_curStage]._skillHideBefore;

    }
    #endregion
}

}
