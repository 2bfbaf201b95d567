/*
 * Keeps, per role ID, the skill-driven property modifiers that are currently active, so a stat can
 * be adjusted by every registered skill. addChange adds a skill and merges its property types into
 * the role's set. removeChange drops the skill and deletes the role's entry once no skills remain.
 * getPropChange looks a role up by its Unity instance ID, so the roleID given to addChange and
 * removeChange must be that same instance ID for anything to match.
 */
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;

public class Glb_SkillPropManager : SingletonUnity<Glb_SkillPropManager>
{
    private class changeData
    {
        public List<eRoleSkillPropType> _changeProps = new List<eRoleSkillPropType>();
        public List<Game_RoleSkill_SkillPropChange> _changeSkills = new List<Game_RoleSkill_SkillPropChange>();
    }

    /// <summary>
    /// Scratch field overwritten on every getPropChange call and read only within that call.
    /// </summary>
    private int _roleID;

    private Dictionary<int, changeData> _glb_skillPropChanges = new Dictionary<int, changeData>();

    public void addChange(int roleID, Game_RoleSkill_SkillPropChange skill)
    {
        if (skill == null)
        {
            return;
        }

        CommonCode.Ex.log($"添加角色ID：{roleID} : {skill.rGameName}", default(Color), "");

        if (_glb_skillPropChanges.ContainsKey(roleID))
        {
            _glb_skillPropChanges[roleID]._changeSkills.Add(skill);
            foreach (eRoleSkillPropType prop in skill._propIds)
            {
                if (!_glb_skillPropChanges[roleID]._changeProps.Contains(prop))
                {
                    _glb_skillPropChanges[roleID]._changeProps.Add(prop);
                }
            }
        }
        else
        {
            changeData data = new changeData();
            data._changeSkills.Add(skill);
            data._changeProps.AddRange(skill._propIds);
            _glb_skillPropChanges.Add(roleID, data);
        }
    }

    public void removeChange(int roleID, Game_RoleSkill_SkillPropChange skill)
    {
        if (skill == null)
        {
            return;
        }

        if (_glb_skillPropChanges.ContainsKey(roleID))
        {
            _glb_skillPropChanges[roleID]._changeSkills.Remove(skill);
            if (_glb_skillPropChanges[roleID]._changeSkills.Count < 1)
            {
                _glb_skillPropChanges.Remove(roleID);
            }
        }
    }

    /// <summary>
    /// The type set is only a quick filter. When it matches, the value passes through every skill
    /// registered for the role in insertion order, each skill's output feeding the next, so the
    /// order of registration can change the result.
    /// </summary>
    public float getPropChange(Game_Role role, eRoleSkillPropType type, float Val, params object[] data)
    {
        if (role == null)
        {
            return Val;
        }

        _roleID = role.GetInstanceID();
        if (_glb_skillPropChanges.ContainsKey(_roleID) && _glb_skillPropChanges[_roleID]._changeProps.Contains(type))
        {
            List<Game_RoleSkill_SkillPropChange> skills = _glb_skillPropChanges[_roleID]._changeSkills;
            for (int i = 0, count = skills.Count; i < count; i++)
            {
                Val = skills[i].getChangedVal(type, Val, data);
            }
        }

        return Val;
    }
}
