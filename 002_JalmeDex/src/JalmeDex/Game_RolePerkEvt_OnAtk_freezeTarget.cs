/*
 * When its role attacks, spawns an effect at the attacked role's ground position and applies the
 * perk's skill as a hit to each role that the skill's area check reports within the skill's radius
 * of that position.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RolePerkEvt_OnAtk_freezeTarget :MonoBehaviour,IPerkEvt
	{

		[SerializeField]
		private RefGameObject _fxPfb;

		private Game_Role _role;
		private Game_RoleSkill _skill;
		public void IaddEvt(Game_Role role, Game_RoleSkill skill)
		{
			_role = role;
			_skill = skill;
			_role.rEvtManager._onAtk += evt;
		}

		public void IremoveEvt()
		{
			_role.rEvtManager._onAtk -= evt;
		}
		private void evt(Game_Role target, Game_RoleSkill skill)
		{
            if (target == null) return;
            Vector3 pos = target.rTrans.position;
            // The radius comes from the perk's own stored skill; the skill argument of the event
            // is ignored.
            float _range = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);

            if (_fxPfb.loaded != null)
            {
                GameObject.Instantiate(_fxPfb.loaded, pos.fitOnTerrain(), Quaternion.identity);
            }
            _skill.checkArea(_role, _range, pos, null, (Game_Role hitOne, Game_Role[] hitList) => {
				Game_RoleSkill.onHit(_role, hitOne, _skill, 0, default, null, null, null);
			},affectEnemy:true);
		}
	}
}
