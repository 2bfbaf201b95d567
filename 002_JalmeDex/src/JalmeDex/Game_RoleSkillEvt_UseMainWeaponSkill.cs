/*
 * When fired, makes the role's main attack skill place a trap-form object and fires that skill's
 * trap-key events from it. The object is placed at the target's centre when _isTarget is set, and
 * at the caster's centre otherwise. An empty _checkRuneType lets every main skill through. A
 * non-empty one requires the skill's allowed rune types to contain it as a space-separated word.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
public class Game_RoleSkillEvt_UseMainWeaponSkill : Game_RoleSkillEvt
{
    [SerializeField] string _checkRuneType;
    [SerializeField] bool _isTarget;
    
    private Game_Role _role;
    private Game_RoleSkill _skill;

    
    private void Start()
    {
        _skill = GetComponent<Game_RoleSkill>();
        _role = _skill.rRole;
    }
    public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
    {
        if (_role.rMainAttckSkill == null)
            return;
        if (_checkRuneType.isNull() ||  _role.rMainAttckSkill.rRuneTypeAllowed.containWords(_checkRuneType, ' '))
        {
            var form = _role.rMainAttckSkill.configObj(eRoleSkill_FormType.trap,  _isTarget ? target.rCenterPos: caster.rCenterPos);
            // The form is scaled to zero, so it is not visible, and its del is scheduled through
            // delayCallAbs with 3.
            form.transform.localScale = Vector3.zero;
            CommonCode.Ex.delayCallAbs(3, form.del);
            _role.rMainAttckSkill.fireEvts(_key_trap, form, _isTarget ? target : caster, _role.rMainAttckSkill,_isTarget ? target.rCenterPos: caster.rCenterPos);
        }
        
    }
    
}
}
