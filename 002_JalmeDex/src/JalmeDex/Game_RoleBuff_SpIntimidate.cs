/*
 * Forces a role to wander while the buff is active. On first activation a coroutine stops the
 * role's current action, turns its AI off and plays its move animation. It then walks the role in
 * legs of random length along rwDir, turning after each leg. Deactivation and destruction hand
 * control back to the AI and clear the back-attack state when _isBeAtkTheBackState is set.
 */
using System;
using System.Collections;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
// [ROLE BUFF] KN_恐吓BUFF，此BUFF让角色受控移动
	public class Game_RoleBuff_SpIntimidate : Game_RoleBuff_Sp
	{
		//==
		[SerializeField]
		bool _useFarCaster = default;
		[SerializeField]
		bool _isBeAtkTheBackState = default;
		//--
		Game_RoleBuff _baseBuff;
		Game_Role _role;
		/// <summary>
		/// Each leg's length is drawn from this range, and _angleInv supplies the turn between
		/// legs.
		/// </summary>
		ValMinMax _moveDisInv = new ValMinMax(1f, 3f);
		ValMinMax _angleInv = new ValMinMax(-90f, 90);
		IEnumerator _moveRole;

		void OnDestroy()
		{
			if (_role && _role.rIsAlive)
			{
				if(_moveRole != null)
				{
					StopCoroutine(_moveRole);
					_moveRole = null;
				}

				if (_role)
				{
					_role.rAi.to(true);
				}
			}

			if (_isBeAtkTheBackState)
			{
				_role.SetRoleState("_beAtkTheBack", false);
			}
		}

		public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{
			if (!bActive)
			{
				if (_role)
				{
					_role.rAi.to(true);
				}

				if (_isBeAtkTheBackState)
				{
					_role.SetRoleState("_beAtkTheBack", false);
				}
			}
			else
			{
				if (_baseBuff == null)
				{
					_baseBuff = baseBuff;
					_role = _baseBuff.rRole;
					if (_moveRole == null)
					{
						// Guarded by _baseBuff being null, so repeated activations do not start a
						// second coroutine.
						StartCoroutine(_moveRole = moveRole());
					}
				}
			}
		}

		IEnumerator moveRole()
		{
			Vector3 _nextPos = _role.rTrans.position;
			float _moveDis = _moveDisInv.RandVal;

			float _curSaveDis = 0f;
			Tuple<Vector3, Vector3> _tuple = null;

			float _angle = 0f;

			//=======
			_role.actionStop(null);
			_role.rAi.to(false);
			_role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
			if (_isBeAtkTheBackState)
			{
				_role.SetRoleState("_beAtkTheBack", true);
			}

			//====
			while (_role.rIsAlive)
			{
				_moveDis = _moveDisInv.RandVal;
				while (_moveDis > 0)
				{
					// The step per frame is speed times frame time. It is zero while the role
					// cannot move, so the leg then waits in place without using up its distance.
					_curSaveDis = _role.getMoveSpd() * Glb.rGameDTime;
					if (_role.rMisc._canNotMove)
					{
						_curSaveDis = 0f;
					}

					if (_useFarCaster && _baseBuff.rCaster)
					{
						// With _useFarCaster the heading is recomputed each frame to point away
						// from the caster.
						_role.rwDir = (_role.rTrans.position - _baseBuff.rCaster.rTrans.position).normalized;
					}

					var _moveDir = _role.rwDir;

					_nextPos = _role.rTrans.position + _moveDir * _curSaveDis;
					if (!Game_ExFunc.checkStandPosValid(_nextPos))
					{
						// When the straight step lands on an invalid spot, moveWithWall supplies a
						// substitute position and heading. If it gives no result, the role
						// reverses when it stands on a valid spot and retries next frame.
						_tuple = Game_ExFunc.moveWithWall(_role.rTrans.position, _role.rwDir, _curSaveDis);

						if(_tuple == null)
						{
							if (Game_ExFunc.checkStandPosValid(_role.rTrans.position))
							{
								_role.rwDir = -_role.rwDir;
							}

							yield return null;
							continue;
						}

						_nextPos = _tuple.Item1;
						_role.rwDir = _tuple.Item2;
					}

					_role.rTrans.position = _nextPos;
					_moveDis -= _curSaveDis;
					yield return null;
				}

				//----不要后退,重新随机方向
				_angle = _angleInv.RandVal;
				// Keeps each turn within ±60 degrees of the current heading, so a roll of -80
				// becomes -60 and the role does not double back.
				_angle = _angle < 0 ? _angle.max(-60f) : _angle.min(60);
				_role.rwDir = _role.rwDir.rotateY(_angle);

				yield return null;
			}

			if (_isBeAtkTheBackState)
			{
				_role.SetRoleState("_beAtkTheBack", false);
			}
		}
	}
}
