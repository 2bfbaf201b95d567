/*
 * Runs a passive skill that starts on the msg_on_bossEnter message. use subscribes to the role's
 * hit event and starts a polling coroutine. Each hit while the role is in the state named by
 * _checkRoleStateKey adds one stack of _addBuff. While the role is out of that state, one stack is
 * removed every _subBuffOverLapTime seconds. It does this by deleting the buff and adding it back
 * with one fewer stack.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_S11_SneakWolf_moonbeam : Game_RoleSkill
	{
		[SerializeField]
		private string _checkRoleStateKey;
		[Header("------")]
		public float _checkInv = 0.5f;
		[SerializeField]
		private float _subBuffOverLapTime = 1;
		[SerializeField]
		private RefGameObject _addBuff;

		private float _buffTimeStamp;

		public override bool isActionSkill()
		{
			return false;
		}

		public override bool canUse()
		{
			return false;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			// OnDestroy removes this subscription again.
			_role.rEvtManager._onHit += this.onHit;
			StartCoroutine(coCheckRoleState());
			return true;
		}

		protected void OnDestroy()
		{
			_role.rEvtManager._onHit -= this.onHit;
		}

		private IEnumerator coCheckRoleState()
		{
			// The timer starts at 0, so the first frame only resets it to _checkInv. After that,
			// SubBuffOverLap runs every frame except for one skipped frame each time the timer
			// runs out.
			float timeStamp = 0f;
			while (true)
			{
				timeStamp -= Glb.rGameDTime;
				if(timeStamp <= 0f)
				{
					timeStamp = _checkInv;
					yield return null;
					continue;
				}
				SubBuffOverLap();
				yield return null;
			}
		}

		private void onHit(Game_Role target, Game_RoleSkill skill, stHitExtraInfo extraInfo)
		{
			if(_role == null || !_role.rIsAlive || _addBuff.loaded == null)
				return;

			if(_role.GetRoleState(_checkRoleStateKey))
				_role.addBuff(_addBuff.loaded, _role, this, 0, 0f, true, false, 1);
		}

		private void SubBuffOverLap()
		{
			if(_role == null || !_role.rIsAlive)
				return;

			if( _role.GetRoleState(_checkRoleStateKey) == false )
			{
				// The decay timer runs only while the role is out of the state. While the role is
				// in the state, the timer is held at the full interval, so the first stack is lost
				// _subBuffOverLapTime seconds after the role leaves the state.
				_buffTimeStamp -= Glb.rGameDTime;
				if (_buffTimeStamp <= 0)
				{
					// Adding the interval instead of setting it keeps any overshoot, so the decay
					// rate stays steady.
					_buffTimeStamp += _subBuffOverLapTime;

					Game_RoleBuff addBuff = _role.hasBuff(_addBuff.rResName);
					if(addBuff)
					{
						// For example, 3 stacks are deleted and added back as 2. A single stack is
						// deleted and not added back.
						int overLap = addBuff.rOverlapLv - 1;
						_role.delBuff(_addBuff.rResName);
						if(overLap > 0)
						{
							_role.addBuff(_addBuff.loaded, _role, this, 0, 0f, true, false, overLap);
						}
					}
				}

			}
			else
			{
				_buffTimeStamp = _subBuffOverLapTime;
			}
		}
			
		public override object onMsg(params object[] rawData)
		{
			if( ! rawData.getVal<string>(0, "").Equals("msg_on_bossEnter")) return null;
			use();
			return null;
		}
	}
}
