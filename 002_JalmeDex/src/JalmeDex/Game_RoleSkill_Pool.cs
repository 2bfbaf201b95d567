/*
 * Runs a toggled channel: the first key-down fires "ready" and starts coProcess, and the next
 * key-down stops it. While running, each frame the role must be alive and have mana for that
 * frame's game time, which is then spent. calculateSkillSpd runs every _timeInv / getAniScale()
 * seconds. On Start, _hintNum hint effects are placed in a ring around the role and hidden.
 * showPoolRate shows a share of them matching a rate from 0 to 1, and stopping clears the pool
 * value and hides them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_Pool : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField]
		private RefGameObject _fxHint;

		[SerializeField]
		private float _timeInv = 1f;

		[SerializeField]
		private int _hintNum = 10;

		[SerializeField]
		private float _hintDisToRole = 3f;

		[SerializeField]
		private float _poolRateOfHp = 0.2f;

		[SerializeField]
		[Tooltip("伤害比例")]
		private float _damageRate = 1f;

		[SerializeField]
		private string _key;

		[SerializeField]
		private float _leakDelay = 3f;

		private List<GameObject> _fxHintList = new List<GameObject>(10);

		private float _curPoolVal;

		private float _leakDelayStamp;

		private IEnumerator _coProcess;

		[SerializeField]
		private int _limitedTimesPerFrame = 3;

		private int _remainLimitedTimes;

		private int _lastUpdateFrame = -1;

		private int _lastShowCount;

		public override bool isActionSkill()
		{
			return false;
		}

		public override bool canUse()
		{
			if (getFormType() != eRoleSkill_FormType.none)
			{
				return true;
			}
			// Mana is only required to start; while the channel runs canUse stays true, so a
			// second press can still stop it.
			if (_coProcess == null && !isManaOk())
			{
				return false;
			}
			if (!isCdOK())
			{
				return false;
			}
			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (getFormType() != eRoleSkill_FormType.none)
			{
				if (!_role.action(this))
				{
					return false;
				}
			}
			else
			{
				if (!isKeyDown)
				{
					return false;
				}
				// A running channel makes the press a stop: it fires "end", stops the coroutine
				// and clears the pool display.
				if (_coProcess != null)
				{
					stopAction(false);
				}
				else
				{
					fireEvts("ready", _role, null, this);
					_coProcess = coProcess();
					StartCoroutine(_coProcess);
				}
			}
			return true;
		}

		public override bool isActived()
		{
			return _coProcess != null;
		}

		private void Start()
		{
			// Hints are spaced evenly around a circle: with 10 hints the step is 36 degrees, so
			// hint 0 gets angle 45, hint 1 gets 9 and hint 2 gets -27. Each sits _hintDisToRole
			// from the skill's position.
			float num = 360f / _hintNum;
			for (int i = 0; i < _hintNum; i++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(_fxHint.loaded, base.transform);
				Transform transform = gameObject.transform;
				transform.localEulerAngles = Vector3.zero;
				Vector3 vector = CommonCode.Ex.rotateY(Vector3.back, 45f - num * i) * _hintDisToRole;
				transform.position = base.transform.position + vector;
				gameObject.to(false);
				_fxHintList.Add(gameObject);
			}
		}

		private IEnumerator coProcess()
		{
			_role.addCell(this);
			fireEvts("run", _role, null, this);
			_remainLimitedTimes = _limitedTimesPerFrame;
			float timeStamp = -1f;
			while (true)
			{
				yield return null;
				// Checked after the yield, so the first frame of the channel costs nothing. Death
				// or too little mana for this frame ends the loop, and stopAction runs after it.
				if (!_role.rIsAlive || !isManaOk(Glb.rGameDTime))
				{
					break;
				}
				costMana(Glb.rGameDTime);
				// While the leak delay counts down the pool value is kept; once it reaches 0 the
				// value is reset each frame and every hint is hidden.
				if (_leakDelayStamp > 0f)
				{
					_leakDelayStamp -= Time.smoothDeltaTime;
				}
				else
				{
					_curPoolVal = 0f;
					showPoolRate(0f);
				}
				// timeStamp starts at -1, so calculateSkillSpd runs on the first frame. Example:
				// _timeInv 1 and an animation scale of 2 give 0.5 seconds until the next call.
				if (timeStamp > 0f)
				{
					timeStamp -= Glb.rGameDTime;
					continue;
				}
				calculateSkillSpd();
				timeStamp = _timeInv / getAniScale();
			}
			stopAction(false);
		}

		public override void stopAction(bool isCancel)
		{
			fireEvts("end", _role, null, this);
			if (_coProcess != null)
			{
				StopCoroutine(_coProcess);
			}
			_coProcess = null;
			_role.removeCell(this);
			_curPoolVal = 0f;
			showPoolRate(0f);
		}

		private void showPoolRate(float rate)
		{
			rate = Mathf.Min(rate, 1f);
			// Example: with 10 hints and a rate of 0.35, 3 hints are shown. A rate above 1 is
			// clamped, so at most all of them show. Nothing is toggled when the count is
			// unchanged.
			int num = (int)(_hintNum * rate);
			if (num != _lastShowCount)
			{
				for (int i = 0; i < _fxHintList.Count; i++)
				{
					if (i < num)
					{
						_fxHintList[i].to(true);
					}
					else
					{
						_fxHintList[i].to(false);
					}
				}
				_lastShowCount = num;
			}
		}

		private bool checkLimitedTimes()
		{
			if (_limitedTimesPerFrame == 0)
			{
				return true;
			}
			if (_lastUpdateFrame != Time.frameCount)
			{
				_lastUpdateFrame = Time.frameCount;
				_remainLimitedTimes = _limitedTimesPerFrame - 1;
				return true;
			}
			return _remainLimitedTimes-- > 0;
		}

		private void OnDestroy()
		{
			_role.removeCell(this);
			foreach (GameObject fxHint in _fxHintList)
			{
				// The Unity bool test skips hints that were already destroyed.
				if ((bool)fxHint)
				{
					fxHint.safeDestory();
				}
			}
		}
	}
}
