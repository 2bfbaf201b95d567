/*
 * A follower AI that never attacks and keeps the summoner as its target. Its empty onInit adds no
 * state components, so movement comes only from the stateAction coroutine, which to() restarts.
 * Flying summons, those with a fly height above 0.1, circle into a slot around the summoner. The
 * slot is spaced by their index in the summon list and sits _offset units away, rotated from the
 * summoner's facing.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleAi_CantAtk : Game_RoleAi_Ally
	{
		/// <summary>
		/// Radius of the ring of slots around the summoner.
		/// </summary>
		[SerializeField] private float _offset = 4;
		private int _count = -1;

		private static IProduct create(params object[] msg)
		{
			GameObject go = Ex.getVal(msg, 0, (GameObject)null);
			if (go == null) return null;
			Game_RoleAi_CantAtk ai = go.AddComponent<Game_RoleAi_CantAtk>();
			return ai;
		}

		protected override void onInit()
		{
		}

		public override void to(bool bActive)
		{
			enabled = bActive;
			// Stopping by name before starting again keeps a repeated activation from running two
			// loops; the string must match the method name.
			StopCoroutine("stateAction");
			if (bActive)
			{
				StartCoroutine("stateAction");
			}
			else
			{
				_role.changeAni("", true, true);
			}
		}

		public override Game_RoleSkill isTargetOutAtkRange(Game_Role target, bool skipCd = false)
		{
			return null;
		}

		public override void searchTarget_closest()
		{
			_target = _role.rwSummoner;
		}

		Vector3 targetPos;

		public IEnumerator stateAction()
		{
			// One frame passes before the summoner is read.
			yield return null;
			_target = _role.rwSummoner;
			// Roles at or below this fly height leave the coroutine at once and never move.
			if (_role.rMisc._flyHeight.x > 0.1f)
			{
				while (true)
				{
					if (_target == null || _target.rAi == null || !_target.rAi.enabled)
					{
						yield return null;
						continue;
					}

					if (_role.rCurAnim == null || _role.rCurAnim.Name == "da")
					{
						yield return null;
						continue;
					}

					// The slot angle is 360 divided by the summon count, and i is this role's
					// position in the list. With 4 summons and this role third, i is 2 and the
					// slot sits 180 degrees round at _offset distance.
					_count = _role.rwSummonSkill.rSummonRoleCount;
					float angle = 360f / _count;
					int i = -1;
					foreach (var role in _role.rwSummonSkill.rSummonRoleList)
					{
						i++;
						if (role == _role)
						{
							break;
						}
					}


					targetPos = _target.rTrans.position - (Ex.rotateY(_target.rwDir, angle * i) * _offset);
					Vector3 myPos = _role.rTrans.position;
					float spd = _role.getMoveSpd(true) * Glb.rGameDTime;

					Vector3 dis = targetPos - myPos;
					dis.y = 0;
					_role.rwDir = dis.normalized;
					// The role steps only when it is farther than one frame's travel, which keeps
					// it from overshooting the slot; otherwise it stands.
					if (dis.sqrMagnitude > spd * spd)
					{
						Vector3 pos = _role.rTrans.position + _role.rwDir * spd;
						_role.rTrans.position = pos.fitOnTerrain();
						_role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
					}
					else
					{
						_role.changeAni(_role.getBaseAni(eAniTypeBase.stand), true, true);
					}


					yield return null;
				}
			}
		}


		protected override void onLockTarget(Game_Role target)
		{
		}

		public override void onNotify(Game_Role target, Game_Role sender)
		{
			if (_target != null) return;
			_target = _role.rwSummoner;
		}


		public override void clearCache()
		{
		}
	}
}
