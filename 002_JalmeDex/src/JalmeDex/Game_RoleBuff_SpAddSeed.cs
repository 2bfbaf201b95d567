/*
 * On activation, spawns a seed at the role, parents it to the role and starts it with _delayTime.
 * The seed's callback plays the fall sound and adds _buffPfb with the caster and skill captured at
 * activation, but only if the role is still alive. Deactivation does nothing.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuff_SpAddSeed : Game_RoleBuff_Sp 
	{
		[SerializeField]
		RefGameObject _seedPfb;
		[SerializeField]
		RefGameObject _buffPfb;
		[SerializeField]
		float _delayTime;
		[SerializeField]
		Game_RoleAudio _sndSeedFall;
		public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{
			if (bActive)
			{
				Game_Role role = baseBuff.rRole;
				Game_Role caster = baseBuff.rCaster;
				Game_RoleSkill skill = baseBuff.rCastSkill;
				if (role == null)
				{
					return;
				}
				Ex_Seed seed = GameObject.Instantiate(_seedPfb.loaded, role.rTrans.position,
					Quaternion.identity).GetComponent<Ex_Seed>();
                seed.transform.parent = role.rTrans;
				seed.init(_delayTime, delegate {Ex.fmod_play(_sndSeedFall, role, Vector3.zero, null);
					if (role != null && role.rIsAlive)
					{
						role.addBuff(_buffPfb.loaded, caster, skill);
					}
					});
			}
		}
	}
}
