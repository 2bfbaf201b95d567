/*
 * Each fire finds or creates a decoy at the spot given in exData[0] and marks it busy. It tells
 * the caster's summoner that a trap went off and starts fakePlayerCoAction. A frame later that
 * routine copies the caster's stats onto the decoy and drives the decoy's trap skill through the
 * use pattern chosen by _skillTypeCheck. It then parks the decoy at _outScreenPos and frees it for
 * the next fire. _busyRoleList, _skillStateList and _roleSkillList are all keyed by decoy.
 * OnDestroy uses them to end any trap skill still flagged as running before it destroys the
 * decoys.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
namespace JalmeDex
{
/// <summary>
/// Spawns decoy roles that copy the caster's data and run a separate trap skill instance; decoys
/// are pooled in _fakeRoleList and reused once their routine has ended.
/// </summary>
public class Game_RoleSkillEvt_Trap: Game_RoleSkillEvt
{
    [SerializeField] RefGameObject _fakePlayerPfb;
    [SerializeField] RefGameObject _trapSkillPfb;
    [SerializeField] eSkillTypeCheck _skillTypeCheck;
    [SerializeField] float _skillTime;
    [SerializeField] string _skinName;//随机加载皮肤根目录名
    List<Game_Role> _fakeRoleList = new List<Game_Role>(3);
    /// <summary>
    /// The entry is set to true when getFakeRole creates a decoy and again each time its trap skill
    /// starts. It goes back to false once the routine sees the skill finished.
    /// </summary>
    Dictionary<Game_Role,bool> _skillStateList = new Dictionary<Game_Role,bool>(3);//true为cd  false为eff
    Dictionary<Game_Role,Game_RoleSkill> _roleSkillList = new Dictionary<Game_Role, Game_RoleSkill>(3);
    int _fakePlayerNum = 0;//假人数量
    /// <summary>
    /// A decoy is added in fire and removed only when its fakePlayerCoAction ends, so getFakeRole
    /// never hands out a decoy whose routine is still running.
    /// </summary>
    HashSet<Game_Role> _busyRoleList = new HashSet<Game_Role>();
    /// <summary>
    /// Idle decoys are moved to this point at the end of their routine rather than destroyed, so
    /// getFakeRole can reuse them.
    /// </summary>
    static readonly Vector3 _outScreenPos = new Vector3(0, 1000, 0);
    void Awake()
    {
        _onKey += " trap";
    }
        
    private void OnDestroy()
    {
        foreach (var role in _fakeRoleList)
        {
            if(role == null)
                continue;

            // Every pooled decoy got a _skillStateList entry when it was created, so this indexer
            // finds it. A decoy created without a parent skill has no _roleSkillList entry and is
            // only destroyed.
            if (_skillStateList[role] && _roleSkillList.ContainsKey(role))
            {
                var skill = _roleSkillList[role];
                // These calls mirror how fakePlayerCoAction ends each mode: use(false) releases
                // hold and press skills, and a second use() ends an active one.
                if (_skillTypeCheck ==  eSkillTypeCheck.hold|| _skillTypeCheck == eSkillTypeCheck.press )
                {
                    skill.use(false);
                }
                else if (_skillTypeCheck == eSkillTypeCheck.active)
                {
                    skill.use();
                }
            }

            Ex_GameObject.safeDestory(role.gameObject);
        }
        _fakeRoleList.Clear();
        _skillStateList.Clear();
        _roleSkillList.Clear();
    }
    /// <summary>
    /// Each call takes a pooled decoy that is not busy, or a new one: _fakePlayerNum rises here and
    /// falls when the coroutine ends, so three overlapping fires use three decoys.
    /// </summary>
    public override void fire(
        string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
    {
        // Destroyed decoys compare equal to null under Unity, so they are pruned before a pooled
        // decoy is picked.
        checkListState();
        _fakePlayerNum += 1;
        // exData[0] is the spawn point and defaults to Vector3.zero when no extra data is passed.
        Game_Role fakeRole = getFakeRole(exData.getVal(0, Vector3.zero), role, skill, _fakePlayerNum);
        _busyRoleList.Add(fakeRole);
        role.rwSummoner.notify(new object[]{"msg_on_trapTrigger", role.rwSummoner, role, skill});
        // The coroutine runs on this component, so Unity stops it if this GameObject is destroyed
        // or deactivated.
        base.StartCoroutine(fakePlayerCoAction(fakeRole, role, target));
        
    }
    
    //烧装arr 把已消失的假人重list中移除
    void checkListState()
    {
        if(_fakeRoleList.Count == 0) return;
        // The loop walks backwards so that removing an entry does not shift the indices still to
        // be visited.
        for (int i = _fakeRoleList.Count-1; i > -1; i--)
        {
            if (_fakeRoleList[i] == null)
            {
               _fakeRoleList.Remove(_fakeRoleList[i]);
            }
        }
    }
    /// <summary>
    /// 能否重复利用假人
    /// </summary>
    /// <param name="position"></param>
    /// <param name="role"></param>
    /// <param name="parentSkill"></param>
    /// <param name="playerNum"></param>
    /// <returns></returns>
    Game_Role getFakeRole(Vector3 position, Game_Role role,Game_RoleSkill parentSkill, int playerNum)
    {
        // A pooled decoy that is not running a routine is reused, only moving it to the new
        // position.
        for (int i = 0; i < _fakeRoleList.Count; i++)
        {
            if (!_busyRoleList.Contains(_fakeRoleList[i]))
            {
                _fakeRoleList[i].rTrans.position = position;
                return _fakeRoleList[i];
            }
        }

        // A new decoy is made only when every pooled decoy is busy, for example on the first fire
        // or when fires overlap.
        GameObject fakeRoleObj = GameObject.Instantiate(
            _fakePlayerPfb.loaded, position, Quaternion.identity);
        // The decoy takes the caster's layer, so layer-based checks treat it as belonging to the
        // caster's side.
        fakeRoleObj.layer = role.gameObject.layer;
        Game_Role fakeRole = fakeRoleObj.GetComponent<Game_Role>();
        _fakeRoleList.Add(fakeRole);
        _skillStateList.Add(fakeRole,true);
        if(CommonCode.Ex.isNotNull(_skinName))
            fakeRole.rAni.Skeleton.SetSkin(_skinName);
        fakeRole.rwStealth = true;
        fakeRole.rwSummoner = role.rwSummoner;
        fakeRole.rwSummonSkill = parentSkill;
        // A trap skill is built once per decoy, when it is created. A reused decoy keeps the skill
        // made from the parent skill of its first fire.
        if(parentSkill != null)
            _roleSkillList.Add(fakeRole, createTrapSkill(fakeRole, parentSkill));
        
        Game_Role masterRole = role.rwSummoner;
        // This message goes out only for newly created decoys, not for reused ones.
        if(masterRole != null)
            masterRole.notify(new object[]{"msg_on_generateTrapFake", masterRole, fakeRole, parentSkill});
        return fakeRole;
    }

    IEnumerator fakePlayerCoAction(Game_Role fakeRole, Game_Role role, Game_Role target)
    {
        // One frame passes before the decoy is configured, so a decoy instantiated this frame has
        // already been through Unity's Start.
        yield return null;
        if (fakeRole.rAi != null)
        {
            fakeRole.rAi.to(false);
            fakeRole.rAi.rwTarget = target;
        }
        // Stats are copied on every fire, so a reused decoy takes the caster's current values and
        // not those from its first use.
        role.rBaseData.CopyTo(fakeRole.rBaseData, 0);
        role.rRunData.CopyTo(fakeRole.rRunData, 0);
        var trapSkill = _roleSkillList[fakeRole];
        if (trapSkill == null)
        {
            yield break;
        }
        bool isTrapSkillUse;
        switch (_skillTypeCheck)
        {
            // Normal mode uses the skill once and keeps the flag true until the decoy can act
            // again.
            case eSkillTypeCheck.normal:
                if(fakeRole.rAi != null)
                    fakeRole.rAi.rwTarget = target;
                isTrapSkillUse = trapSkill.use();
                if (isTrapSkillUse)
                {
                    _skillStateList[fakeRole] = true;
                    while(fakeRole != null && !fakeRole.canAction(false)) 
                        yield return null;
                    _skillStateList[fakeRole] = false;
                    
                }
                break;
            // Active mode uses the skill, waits _skillTime seconds, then calls use() a second time
            // to end it. This step is skipped if the decoy was destroyed in the meantime.
            case eSkillTypeCheck.active:
                isTrapSkillUse = trapSkill.use();
                if (isTrapSkillUse)
                {
                    _skillStateList[fakeRole] = true;
                    yield return new WaitForSeconds(_skillTime);
                    if(fakeRole != null && trapSkill != null)
                    {
                        trapSkill.use();
                        _skillStateList[fakeRole] = false;
                    }
                }
                break;
            // Hold mode uses the skill, waits _skillTime, releases it with use(false), then waits
            // until the decoy can act before clearing the flag.
            case eSkillTypeCheck.hold:
                isTrapSkillUse = trapSkill.use();
                if (isTrapSkillUse)
                {
                    _skillStateList[fakeRole] = true;
                    yield return new WaitForSeconds(_skillTime);
                    if(fakeRole != null && trapSkill != null)
                    {
                        trapSkill.use(false);
                        while(fakeRole != null)
                        {
                            if(fakeRole.canAction(false))
                                break;
                            yield return null;
                        }

                        if (fakeRole != null)
                        {
                            _skillStateList[fakeRole] = false;
                        }
                    }
                }

                break;  
            // Press mode waits for the decoy to be able to act before releasing with use(false),
            // instead of waiting a fixed time. It then waits a second time before clearing the
            // flag.
            case eSkillTypeCheck.press:
                isTrapSkillUse = trapSkill.use();
                if (isTrapSkillUse)
                {
                    _skillStateList[fakeRole] = true;
                    while(fakeRole != null && !fakeRole.canAction(false))
                        yield return null;
                    if (fakeRole != null)
                    {
                        trapSkill.use(false);
                        while(fakeRole != null)
                        {
                            if(fakeRole.canAction(false))
                                break;
                            yield return null;
                        }
                        if (fakeRole != null)
                        {
                            _skillStateList[fakeRole] = false;
                        }
                    }
                }
                
                break;
        }
        
        // This runs in every mode, including when the skill failed to start, so each fire's
        // increment of _fakePlayerNum is undone and the decoy becomes free again.
        _fakePlayerNum = _fakePlayerNum - 1;
        _busyRoleList.Remove(fakeRole);
        if(fakeRole != null)
            fakeRole.rTrans.position = _outScreenPos;
    }
    
    Game_RoleSkill createTrapSkill(Game_Role trap, Game_RoleSkill parentSkill)
    {
        Game_RoleSkill skill = GameObject.Instantiate(_trapSkillPfb.loaded).GetComponent<Game_RoleSkill>();
        // Unity gives instantiated objects the prefab name plus a "(Clone)" suffix. Setting the
        // name back to the prefab's name removes that suffix.
        skill.name = _trapSkillPfb.loaded.name;
        skill.init(trap);
        
        Transform trans = skill.transform;
        // The skill is parented to the decoy at local origin with unit scale, so it moves with the
        // decoy and is destroyed along with it.
        trans.parent = trap.rTrans;
        trans.localScale = Vector3.one;
        trans.localPosition = Vector3.zero;
        
        skill.rwParentSkill = parentSkill;
        skill.setRuneData(parentSkill.getRuneData());
        // The parent skill's run data becomes the trap skill's base data, and the zFormType entry
        // is then overwritten with 0.
        parentSkill.rRunData.CopyTo(skill.rBaseData, 0);
        Ex.setProp(skill.rBaseData, eRoleSkillPropType.zFormType, 0, false);
        float extraRadius = Game_GlbRtData.rGlbRoleConditionData(trap.rwSummoner, "trapSingleToArea",null,0);
        // When the summoner's "trapSingleToArea" value is above 0.1 and the skill allows "single"
        // runes, the radius becomes that value plus the start radius. For example, 2 plus 3 gives
        // 5, which is written to both start and base data.
        if (extraRadius > 0.1f && skill.rRuneTypeAllowed.Contains("single"))
        {
            extraRadius += Ex.getProp(skill.rStartData, eRoleSkillPropType.radius, true);
            Ex.setProp(skill.rStartData, eRoleSkillPropType.radius, extraRadius, false);
            Ex.setProp(skill.rBaseData, eRoleSkillPropType.radius, extraRadius, false);
        }

        return skill;
    }
    
    
    
}
}
