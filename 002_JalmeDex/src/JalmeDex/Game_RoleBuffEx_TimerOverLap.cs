/*
 * Steps a buff's overlap level by _changeOverlapValue each time a _time countdown runs out, and
 * deletes the buff when the result would be 0 or less, e.g. level 1 with -1. A level change in a
 * watched direction restarts the countdown.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuffEx_TimerOverLap : MonoBehaviour
	{
		[SerializeField]
		float _time;
		[SerializeField]
		bool _noFight;
		[SerializeField]
		bool _isCheckBecomesSmaller;
		[SerializeField]
		int _changeOverlapValue = 1;
		[SerializeField]
		bool _isCheckBecomesLarger = true;

		Game_RoleBuff _buff;
		float _invTime;

		bool _curNoFightState;
		int _lastOverlap = -1;
		void Start()
		{
			_buff = GetComponent<Game_RoleBuff>();
			_invTime = _time;
			_lastOverlap = _buff.rOverlapLv;
			if(_noFight && _buff.rRole)
			{
				_buff.rRole.addCell(_buff.rRole);
			}
        }

        void OnDestroy()
        {
            if (_noFight && _buff.rRole)
            {
                _buff.rRole.removeCell(_buff.rRole);
            }
        }
        void CheckResetTime()
		{
			if (_isCheckBecomesLarger && _lastOverlap < _buff.rOverlapLv)
			{
				_invTime = _time;
				_lastOverlap = _buff.rOverlapLv;
			}
			if (_isCheckBecomesSmaller && _lastOverlap > _buff.rOverlapLv)
			{
				_invTime = _time;
				_lastOverlap = _buff.rOverlapLv;
			}
		}
		void Update()
		{
			if (_time <= 0 || _buff == null)
			{
				return;
			}
			if (Game_GlbRtData._gStopCalDamage)
			{
				return;
			}
            CheckResetTime();
			_invTime -= Glb.rGameDTime;
			// The decrement runs first and is then undone by a full reset whenever the role is not
			// in no-fight, so with _noFight the countdown can only expire during no-fight.
			if (_noFight)
			{
				if(!_buff.rRole.rNoFight)
				{
					_invTime = _time;
				}
			}
			if (_invTime <= 0)
			{
				int val = _buff.rOverlapLv + _changeOverlapValue;
				if (val>0)
				{
					_buff.wOverlapLv = val;
				}
				else
				{
					_buff.rRole.delBuff(name);
				}
				_lastOverlap = _buff.rOverlapLv;
				_invTime = _time;
            }
		}
	}
}
