/*
 * Adds the configured tag string to the role's skill-immune set the first time the buff activates
 * and removes it when the component is destroyed. Deactivation leaves the tag in place, and
 * _hasAdd keeps the add and remove paired.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuffEx_SkillImmuneByRuneTag : Game_RoleBuff_Sp
	{
		[SerializeField]
        string _tags;
		Game_RoleBuff _buff;
		Game_Role _role;

        bool _hasAdd;

		public override void init(Game_RoleBuff baseBuff, params object[] exData)
		{
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
			_role = baseBuff.rRole;
			if(_role == null)
			{
				return;
			}
			if (bActive && !_hasAdd)
			{
				_role.addTagInSkillImmuneDic(_tags);
				_hasAdd = true;
			}
        }

		public override void onRtMod(Game_RoleBuff baseBuff)
		{
		}

		void OnDestroy()
		{
			if (_hasAdd)
			{
				_role.removeTagInSkillImmuneDic(_tags);
				_hasAdd = false;
			}
		}
	}
}
