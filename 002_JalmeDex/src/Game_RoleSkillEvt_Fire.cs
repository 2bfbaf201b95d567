/*
 * Fires its configured key once on the owning skill as soon as Start runs, passing the owning role
 * and no target; its fire override ignores incoming events.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

public class Game_RoleSkillEvt_Fire : Game_RoleSkillEvt
{
    [SerializeField, Sirenix.OdinInspector.LabelText("触发key")]
    private string _fireKey;

    private Game_Role _role;
    private Game_RoleSkill _skill;

    public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
    {
    }

    void Start()
    {
        this._skill = GetComponent<Game_RoleSkill>();
        this._role = this._skill.rRole;

        this._skill.fireEvts(key: this._fireKey, role: this._role, target: null, skill: this._skill);
    }
}
