/*
 * Charges an area strike while the skill is held. Every frame the loop spends that frame's mana,
 * grows the charge time and turns it into a radius of up to min(radius property, _radiusMax). It
 * scales a ground effect to that radius at the role and keeps a hand effect at a bone. The loop
 * ends when _keepAction turns false or mana runs out. The end clip then plays, and on its "da"
 * event an expanding wave hits every living role inside the radius. _hitList makes sure each role
 * is hit at most once per use.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_PowerStrike_Press : Game_RoleSkill_PressBase
	{
		[SerializeField]
		private string _boneName;

		[SerializeField]
		private float _radiusMax;

		[SerializeField]
		private float _radiusAddPreSec;

		[SerializeField]
		private RefGameObject _readyGroundFxPfb;

		[SerializeField]
		private RefGameObject _readyHandFxPfb;

		[SerializeField]
		private RefGameObject _waveFxPfb;

		[SerializeField]
		private float _waveTime;

		[SerializeField]
		private RefGameObject _hitFxPfb;

		[SerializeField]
		private string _fire_full_event;

		private Game_Fx _readyHandFx;

		private Game_Fx _readyGroundFx;

		private HashSet<Game_Role> _hitList = new HashSet<Game_Role>();

		public override IEnumerator coAction(Game_Role target)
		{
			openInput();
			_keepAction = true;
			// Cleared at the start of each use, so a role hit last time can be hit again.
			_hitList.Clear();
			setSkillSpeed(new string[1] { _clipEnd });
			fireEvts("press", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "press");
			startFx();
			float radiusCurrent = 0f;
			// The charge can never exceed _radiusMax, whatever the rune radius says.
			float radiusMax = CommonCode.Ex.min(Ex.getProp(rRunData, eRoleSkillPropType.radius), _radiusMax);
			float pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime);
			_waitTime = 0f;
			bool fire_full_event = false;
			while (_keepAction)
			{
				if (!isManaOk(Glb.rGameDTime))
				{
					break;
				}
				costMana(Glb.rGameDTime);
				// With a pressTime of 0 this branch never runs, radiusCurrent stays 0 and the "da"
				// event deals no damage.
				if (_waitTime < pressTime)
				{
					// Charge speed is scaled by 1 + _chargeUpRate, with a floor of 0.1. A rate of
					// 0.5 charges 1.5 times faster, and a rate of -2 is clamped to 0.1. Example:
					// pressTime 2 and _waitTime 1 give half of radiusMax.
					_waitTime += Glb.rGameDTime * CommonCode.Ex.max(1f + _chargeUpRate, 0.1f);
					radiusCurrent = Mathf.Lerp(0f, radiusMax, _waitTime / pressTime);
				}
				else if (!fire_full_event && CommonCode.Ex.isNotNull(_fire_full_event))
				{
					fire_full_event = true;
					fireEvts(_fire_full_event, _role, target, this);
				}
				move(false);
				_readyGroundFx.rTrans.localScale = Vector3.one * radiusCurrent;
				_readyGroundFx.rTrans.position = _role.rTrans.position;
				// The hand effect follows a fixed bone name here, not _boneName.
				_readyHandFx.rTrans.position = _role.getBonePos("shou_zou");
				yield return null;
			}
			endFx();
			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");
			if (CommonCode.Ex.isNotNull(_clipEnd))
			{
				float aniTime = playAniWithEvts(_role, _clipEnd, target, delegate(string key)
				{
					if (key == "da")
					{
						// A release with almost no charge skips the damage entirely.
						if (radiusCurrent > 0.0001f)
						{
							StartCoroutine(makeDamage(radiusCurrent));
						}
					}
				});
				yield return new WaitForSeconds(aniTime);
			}
			stopAction(false);
		}

		public override void stopAction(bool isCancel)
		{
			// A normal finish has already ended the effects, so they are ended here only on
			// cancel. endFx clears its fields, so a second call does nothing.
			if (isCancel)
			{
				endFx();
			}
			base.stopAction(isCancel);
		}

		private IEnumerator makeDamage(float radius)
		{
			float waveTimeStamp = 0f;
			// The wave's centre is read once, so it stays where the strike landed even if the role
			// moves.
			Vector3 pos = _role.getBonePos(_boneName);
			// Wave duration scales with the charged radius. Example: _waveTime 0.5, radius 2 and
			// _radiusMax 4 give 0.25 seconds to reach full size.
			float waveTime = _waveTime * radius / _radiusMax;
			if (_waveFxPfb.loaded != null)
			{
				UnityEngine.Object.Instantiate(getRepFx(_waveFxPfb).loaded, Game_ExFunc.fitOnTerrain(pos), Quaternion.identity).transform.localScale = Vector3.one * radius;
			}
			while (waveTimeStamp < waveTime)
			{
				waveTimeStamp += Glb.rGameDTime;
				float t = waveTimeStamp / waveTime;
				// Each frame the hit radius grows with elapsed time. The check after the loop runs
				// at full radius, so the edge is covered even if the last frame fell short.
				hitCheck(Mathf.Lerp(0f, radius, t), pos);
				yield return null;
			}
			hitCheck(radius, pos);
		}

		private void hitCheck(float radius, Vector3 pos)
		{
			// Roles that are null, dead or already in _hitList are filtered out. Each new hit is
			// recorded before damage is applied, so later frames of the same wave skip it.
			checkArea(_role, radius, pos, (Game_Role hitOne) => !(hitOne == null) && hitOne.rIsAlive && !_hitList.Contains(hitOne), delegate(Game_Role hitOne, Game_Role[] hitList)
			{
				_hitList.Add(hitOne);
				Vector3 vector = hitOne.rTrans.position - pos;
				// A role standing exactly at the centre would get a zero push direction, so the
				// caster's facing direction is used instead.
				if (vector == Vector3.zero)
				{
					vector = _role.rwDir;
				}
				// Damage is taken from the number of roles caught in the same check.
				float damage = getOverlapDamage(hitList.Length);
				onHit(_role, hitOne, this, damage, vector, _hitFxPfb);
			}, true);
		}

		private void startFx()
		{
			if (_readyGroundFxPfb.loaded != null)
			{
				_readyGroundFx = Game_ExFunc.instFx(getRepFx(_readyGroundFxPfb).loaded, Game_ExFunc.fitOnTerrain(_role.rTrans.position)).GetComponent<Game_Fx>();
				// The ground effect starts at zero scale and is grown each frame to the current
				// radius.
				_readyGroundFx.gameObject.transform.localScale = Vector3.zero;
			}
			if (_readyHandFxPfb.loaded != null)
			{
				_readyHandFx = Game_ExFunc.instFx(getRepFx(_readyHandFxPfb).loaded, _role.getBonePos("shou_zou")).GetComponent<Game_Fx>();
			}
		}

		private void endFx()
		{
			if (_readyGroundFx != null)
			{
				_readyGroundFx.end();
				_readyGroundFx = null;
			}
			if (_readyHandFx != null)
			{
				_readyHandFx.end();
				_readyHandFx = null;
			}
		}
	}
}
