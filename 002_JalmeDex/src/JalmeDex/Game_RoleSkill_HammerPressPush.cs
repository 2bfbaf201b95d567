/*
 * Charges a push while _keepAction stays set and mana lasts. Each frame, _waitTime grows by the
 * game delta times (1 + _chargeUpRate), floored at 0.1. The push distance is shown on a number UI,
 * interpolated from 0 to the pushDis property over pressTime. When the loop ends, the reached
 * distance is stored as a dynamic pushDis value, the end clip plays with its events, and
 * stopAction runs. The UI is created once in init and destroyed in OnDestroy.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_HammerPressPush : Game_RoleSkill_PressBase
	{
		public override void init(Game_Role role)
		{
			base.init(role);

			// Guarded so a repeated init reuses the existing number UI instead of spawning
			// another.
			if (_rateUI == null)
			{
				_rateUI = Object.Instantiate(_rateUIPfb.loaded).GetComponent<Ui_Skill_ExNumber>();
				_rateUI.init(this, "");
			}
		}

		public override IEnumerator coAction(Game_Role target)
		{
			openInput();
			_keepAction = true;

			setSkillSpeed(_clipEnd);

			fireEvts("press", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "press");

			_rateUI.numUITo(true, "0");

			startFx();

			var pushDisCurrent = 0f;
			var pushDisMax = Ex.getProp(rRunData, eRoleSkillPropType.pushDis);
			var pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime);
			var lightInv = 0.0f;
			var isFull = false;
			// Charge restarts from zero on every use.
			_waitTime = 0.0f;
			while (_keepAction)
			{
				if (!isManaOk(Glb.rGameDTime))
				{
					break;
				}

				costMana(Glb.rGameDTime);

				if (_readyFx)
				{
					_readyFx.rTrans.position = _role.rHitPos;
				}

				if (_waitTime < pressTime)
				{
					// Example: _chargeUpRate -0.95 gives 0.05, which is floored to 0.1, so
					// charging runs at a tenth of normal speed.
					_waitTime += Glb.rGameDTime * (1.0f + _chargeUpRate).max(0.1f);

					lightInv += Glb.rGameDTime * (1.0f + _chargeUpRate).max(0.1f);
					// A light fx spawns for each third of pressTime charged, so about three per
					// full charge.
					if (lightInv >= (pressTime / 3.0f))
					{
						if (_readyLightFxPfb.loaded)
						{
							var inst = Game_ExFunc.instFx(getRepFx(_readyLightFxPfb).loaded, _role.rHitPos).GetComponent<Game_Fx>();
						}

						lightInv = 0.0f;
					}
				}

				// isFull makes the full-charge fx spawn only once per use.
				if (rIsFinishCharge && !isFull && _readyLightFxPfb2.loaded)
				{
					isFull = true;
					var inst = Game_ExFunc.instFx(getRepFx(_readyLightFxPfb2).loaded, _role.rHitPos).GetComponent<Game_Fx>();
				}

				// Mathf.Lerp clamps its factor to 0..1. Example: pushDisMax 6, pressTime 2 and
				// _waitTime 1 give 3.
				pushDisCurrent = Mathf.Lerp(0f, pushDisMax, _waitTime / pressTime);
				_rateUI.UpdateText($"{pushDisCurrent.min(pushDisMax):F}");

				move(false);
				yield return null;
			}

			endFx();

			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			pushDisCurrent = pushDisCurrent.min(pushDisMax);
			// The charged distance is stored on the skill's run data.
			addDynamicVal(eRoleSkillPropType.pushDis, pushDisCurrent);
			_rateUI.endNumFx($"{pushDisCurrent:F}");

			if (_clipEnd.isNotNull())
			{
				var tt = playAniWithEvts(_role, _clipEnd, target, null);
				yield return new WaitForSeconds(tt);
			}

			stopAction(false);
		}

		public override void stopAction(bool isCancel)
		{
			// A cancel skips coAction's own cleanup, so the fx and number UI are closed here.
			if (isCancel)
			{
				endFx();
				if (_rateUI != null)
				{
					_rateUI.numUITo(false, "");
				}
			}

			base.stopAction(isCancel);
		}

		private void startFx()
		{
			if (_readyFxPfb.loaded != null)
			{
				_readyFx = Game_ExFunc.instFx(getRepFx(_readyFxPfb).loaded, _role.rHitPos).GetComponent<Game_Fx>();
			}
		}

		private void endFx()
		{
			if (_readyFx != null)
			{
				_readyFx.end();
				_readyFx = null;
			}
		}

		[SerializeField]
		private string _boneName;

		[SerializeField]
		private float _pushDisAddPreSec = 0.0f;

		[SerializeField]
		private RefGameObject _readyFxPfb;

		[SerializeField]
		private RefGameObject _readyLightFxPfb;

		[SerializeField]
		private RefGameObject _readyLightFxPfb2;

		[SerializeField]
		private RefGameObject _rateUIPfb;

		//runtime
		private Game_Fx _readyFx;

		private Ui_Skill_ExNumber _rateUI;
		private void OnDestroy()
		{
			if (_rateUI == null)
			{
				return;
			}

			Ex_GameObject.safeDestory(_rateUI.gameObject);
		}
	}
}
