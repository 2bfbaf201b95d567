/*
 * Spawns a hit effect on the terrain under a living target and applies one zero-value hit in an
 * upward direction. coHit hits repeatedly: for _hitNum rounds it hits each collider's role that is
 * alive and in the fly freeze state, waiting _hitInv between rounds.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_OneMoreFlyAtk : Game_RoleSkillEvt
	{
		[SerializeField]
		RefGameObject	_hitPfb			= null;
		[SerializeField]
		int				_hitNum			= 1;
		[SerializeField]
		float			_hitInv			= 0f;
		public	override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[ ] exData)
		{
			if(target == null || !target.rIsAlive)
				return;

			skill.getRepFx(_hitPfb).loaded.instFx(target.rTrans.position.fitOnTerrain( ), 1f);
			Game_RoleSkill.onHit(role, target, skill, 0f, Vector3.up);
		}
		IEnumerator		coHit(RaycastHit[ ] hitList, Game_Role role, Game_RoleSkill skill)
		{
			var fxRef	= skill.getRepFx(_hitPfb);
			for(int i = 0; i < _hitNum; ++i)
			{
				foreach(var hit in hitList)
				{
					var target	= hit.collider.GetComponent<Game_Role>( );
					if(target == null || !target.rIsAlive || target.rFreezeStatus != eRoleFreezeType.fly)
						continue;

					GameObject.Instantiate<GameObject>(fxRef.loaded, target.rTrans.position.fitOnTerrain( ), Quaternion.identity).GetComponent<Game_Fx>( ).setScale(role, target, 1f);
					Game_RoleSkill.onHit(role, target, skill, 0f, Vector3.one);
				}
				// There is no wait after the last round.
				if(i != _hitNum - 1)
					yield return new WaitForSeconds(_hitInv);
			}
		}
	}
}
