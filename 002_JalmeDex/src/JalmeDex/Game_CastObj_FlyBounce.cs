/*
 * Flies a projectile straight until it hits a live role, then chains it from role to role. onInit
 * sets hit width, scale and lifetime from the skill's properties and takes a bounce count from the
 * reflect property. On the first hit it kills the flight tween and hands over to
 * coBounceBetweenRoles, which moves the object to each next target, hits it with a growing
 * multiplier and finally destroys the object. _skipRoles collects each role already hit, so
 * bounces prefer new targets. A flight that hits nothing ends through OnComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
using Spine.Unity;
using CommonCode;

namespace JalmeDex
{
	public class Game_CastObj_FlyBounce : Game_CastObj
	{
		[SerializeField] private float _flySpeed = 100f;
		[SerializeField] private float _checkSize = 0.2f;
		[SerializeField] private float _reflectSpeed = 25f;
		[SerializeField] private Game_RoleAudio _sndReflect;
		[SerializeField] private bool _isSpellAddReflect;
		[SerializeField] private int _spellAddReflectCount = 1;
		[SerializeField] private float _baseMul = 1f;
		[SerializeField] private float _hitMul = 2f;
		[SerializeField] private bool _isDoubleExDamage;
		[SerializeField] private bool _lastAoeHit;
		[SerializeField] private string _lastEvent = "";
		private HashSet<Game_Role> _skipRoles = new HashSet<Game_Role>();

		public override void onInit()
		{
			var dir = _exData.getVal(0, Vector3.up);
			rTrans.right = dir;
			var skipRole = _exData.getVal<Game_Role>(1);
			float sizeF = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size, true);
			float speedF = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x, true);
			var reflect = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.reflect, true);
			var disLen = _skill.getFlyDis();
			// The bounce search radius is the same as the flight distance.
			var radius = disLen;
			bool isDivide = false;
			if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide, true) > 0 && skipRole != null)
			{
				isDivide = true;
			}

			// Each spellDust point on the role adds _spellAddReflectCount bounces: reflect 2 with
			// spellDust 3 and a count of 1 gives 5.
			if (_isSpellAddReflect)
			{
				var spellDust = Ex.getPropInt(_skill.rRole.getFData(), eRolePropType.spellDust);
				reflect += _spellAddReflectCount * spellDust;
			}

			float checkSize = _checkSize * (1f + sizeF);
			if (isDivide)
			{
				checkSize *= Vals.Inst._exVals._divideCheckSize;
			}

			float speedFactor = 1f + speedF;

			var scaleRatio = 1f + sizeF;
			if (isDivide)
			{
				scaleRatio *= Vals.Inst._exVals._divideScale;
			}
			_trans.localScale *= scaleRatio;


			var lifeTime = disLen / (_flySpeed * (1f + speedF));
			var layer = _caster.getOppositeLayerE();

			Tweener lifeTween = null;
			lifeTween = DOTween.To(() => 0, val =>
			{
				var moveLen = _flySpeed * speedFactor * Glb.rGameDTime;
				var resPos = _trans.position + dir * moveLen;

				if (_caster == null || !_caster.rIsAlive)
				{
					lifeTween?.Kill(false);
					Ex_GameObject.safeDestory(gameObject);
				}

				var targetList = _skill.getTargetListByForward(layer, _trans.position, checkSize, dir, moveLen);
				if (targetList.Length != 0)
				{
					for (int i = 0; i < targetList.Length; i++)
					{
						Game_Role one = targetList[i];
						if (one == skipRole) continue;
						if (one == null || !one.rIsAlive)
						{
							continue;
						}

						// The first hit uses no multiplier; only the bounce hits pass damageMul.
						onHit(this, rTrans.position, one);
						lifeTween?.Kill(false);
						_skipRoles.Add(one);
						StartCoroutine(coBounceBetweenRoles(reflect, layer, radius, one));
						break;
					}
				}

				_trans.position = resPos;
			}, 1f, lifeTime).SetEase(Ease.Linear).OnComplete(() =>
			{
				_caster.notify("msg_on_flyEnd", _caster, _target, _skill, this);
				selfEnd();
			});
			rLifeTweenList.Add(lifeTween);
		}

		private IEnumerator coBounceBetweenRoles(int bounceTimes, eLayer teamLayer, float radius, Game_Role skipOne)
		{
			bounceTimes = CommonCode.Ex.max(bounceTimes, 3);
			Game_Role target = skipOne;
			var damageMul = _baseMul;
			for (int i = 0; i < bounceTimes; i++)
			{
				// Prefers the closest role not yet hit. If none is found, it retries excluding
				// only the current target, so two roles can be struck in turn.
				var bounceOne = _skill.getRole_closest(_trans.position, teamLayer, radius, _skipRoles.ToArray());
				if (bounceOne == null || !bounceOne.rIsAlive)
				{
					bounceOne = _skill.getRole_closest(_trans.position, teamLayer, radius, target);
					if (bounceOne == null || !bounceOne.rIsAlive)
					{
						break;
					}
				}

				target = bounceOne;
				var hitPos = target.rHitPos;
				var dis = hitPos - _trans.position;
				// Travel time is the gap divided by Ex.max of the two speeds, and the coroutine
				// waits that long before the hit lands.
				var lifeTimeOne = dis.magnitude / CommonCode.Ex.max(_reflectSpeed, _flySpeed);
				Ex.fmod_play(_sndReflect, _caster);
				_trans.DOMove(hitPos, lifeTimeOne).SetEase(Ease.Linear);
				yield return new WaitForSeconds(lifeTimeOne);

				// The multiplier grows before each hit, so with _baseMul 1 and _hitMul 2 the
				// bounces deal 2, 4 and 8 times.
				if (_isDoubleExDamage)
				{
					damageMul *= _hitMul;
				}

				_skipRoles.Add(target);
				// On the final bounce, a radius property below 0.01 means a single hit on the
				// target. Otherwise each live role that checkArea finds around the target is hit.
				// Then _lastEvent fires.
				if (_lastAoeHit && i == bounceTimes - 1)
				{
					var selfHitRadius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);
					if (selfHitRadius < 0.01f && target != null)
					{
						onHit(this, _trans.position, target, null, damageMul);
					}
					else
					{
						Vector3 checkPos = target.rTrans.position;
						Func<Game_Role, bool> condition = hitOne =>
						{
							if (hitOne == null || !hitOne.rIsAlive) return false;
							return true;
						};

						Action<Game_Role, Game_Role[]> action = (hitOne, hitList) =>
						{
							onHit(this, _trans.position, hitOne, null, damageMul);
						};
						_skill.checkArea(_caster, selfHitRadius, checkPos, condition, action);
					}

					_skill.fireEvts(_lastEvent, _caster, target, _skill);
				}
				else
				{
					onHit(this, _trans.position, target, null, damageMul);
				}
			}

			// Runs after the last bounce or as soon as no target remains.
			Ex_GameObject.safeDestory(gameObject);
		}

		protected void Hit()
		{

		}
	}
}
