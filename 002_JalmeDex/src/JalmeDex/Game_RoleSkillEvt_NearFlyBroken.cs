/*
 * When the extra button is clicked and the skill is active, fires _fireEvt once against each role
 * of the caster's opposing team. Skill-event keys arriving through fire are ignored.
 */
using Spine;

using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_NearFlyBroken : Game_RoleSkillEvt_UiExBtnBase
    {
    	[SerializeField] string _fireEvt;
    
    	public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
    	}
    
    	public override void exBtnClick() {
    		base.exBtnClick();
    
    		if(!_skill.isActived())
    			return;
    		
    		foreach(var one in Game_ExFunc.getOppositeTeam(_role)) {
    			_skill.fireEvts(_fireEvt, _role, one, _skill);
    		}
    	}
    }
}
