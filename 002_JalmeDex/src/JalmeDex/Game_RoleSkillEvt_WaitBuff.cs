using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
/// <summary>
/// Registers this component as a cell on the skill's role. With _awalysOn it is registered from
/// Start until destruction. Otherwise each fire registers it for two frames. On destruction it is
/// unregistered, every buff in _buffList is removed by resource name and the role's data is
/// recalculated.
/// </summary>
public class Game_RoleSkillEvt_WaitBuff : Game_RoleSkillEvt
{
    [SerializeField] string _keyOnStart = "press";
    [SerializeField] string _keyOnEnd = "end";
    [SerializeField] string _skillRuneType = "";
    [SerializeField] RefGameObject[] _buffList;
    [SerializeField] bool _awalysOn = true;
    private Game_Role _role;
    private Game_RoleSkill _skill;
    [SerializeField]private bool isOverlap = false;
    [SerializeField] private float overlapDelay= 1;

    [SerializeField] bool _needCalPower;

    private int _lastUpdateFrame = -1;
    private void Start()
    {
        _skill = GetComponent<Game_RoleSkill>();
        _role = _skill.rRole;
        if (_awalysOn)
        {
            _role.addCell(this);
        }
    }
    bool _effect;
    private System.Collections.IEnumerator _coNededReciveMsg;
    private void OnDestroy()
    {
        if (_role == null) return;
        _role.removeCell(this);
        RemoveBuff();
        _effect = false;
    }

    IEnumerator AddOverlapBuff()
    {
        // Every overlapDelay seconds it adds the buffs again, for as long as this GameObject is
        // active in the hierarchy.
        while (gameObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(overlapDelay);
            AddBuff();
        }
    }

    private void RemoveBuff()
    {
        foreach (var buff in _buffList)
        {
            _role.delBuff(buff.rResName);
        }
        _role.reCalRoleData();
    }

    private void AddBuff()
    {
        // Power stays 0 unless _needCalPower is set, in which case it is the skill's run power as
        // an integer.
        int power = 0;
        if (_needCalPower)
        {
            power = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.power, true);
        }

        
        foreach (var buff in _buffList)
        {
            _role.addBuff(buff.loaded, _role, _skill, power);
        }
    }

    public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
    {
        // Only the first fire in a frame does anything; later fires in the same frame return here.
        if (_lastUpdateFrame == Time.frameCount)
            return;
        _lastUpdateFrame = Time.frameCount;
        
        if (_role == null) return;
        if (_coNededReciveMsg != null)
        {
            // A fire within the two-frame window restarts it. The stopped coroutine never reaches
            // its removeCell, so the new coroutine does the removal.
            StopCoroutine(_coNededReciveMsg);
            _coNededReciveMsg = null;
        }

        StartCoroutine(_coNededReciveMsg = coNededReciveMsg());
    }

    private IEnumerator coNededReciveMsg()
    {
        _role.addCell(this);
        yield return null;
        yield return null;
        _role.removeCell(this);
    }
}
}
