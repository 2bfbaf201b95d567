/*
 * Runs a scene pickup that, once dropped, hops to a random nearby spot and then fires its trigger
 * check on an interval for a limited time. OnDrop starts a DOTween move and the coDropY coroutine,
 * which hands over to coRun when it ends. coRun calls Trigger every invTime until durationTime
 * runs out. The isUseCheckRadius flag, set by each Init overload and by OnDrop, decides whether
 * coRun swaps _radius for checkRadius.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
	public class Game_SceneDropObj : Game_SceneTriggerBase
	{
		public bool triggerDestroy = true;
		public float durationTime;
		public float delayTime;
		public float checkRadius = 1;
		[SerializeField]
		private AnimationCurve _dropCurve;
		
		private bool isUseCheckRadius = true;

		public override void Init(Action<Game_Role, Game_SceneTriggerBase> onTrigger, Action<Game_Role, Game_SceneTriggerBase> onEnter, Action<Game_Role, Game_SceneTriggerBase> onLeave)
		{
			isUseCheckRadius = true;
			// Handlers are added, not replaced, so calling Init or OnDrop again registers them a
			// second time.
			_onTrigger += onTrigger;
			_onEnter += onEnter;
			_onLeave += onLeave;
		}

		public override void Init(float radius, Action<Game_Role, Game_SceneTriggerBase> onTrigger, Action<Game_Role, Game_SceneTriggerBase> onEnter, Action<Game_Role, Game_SceneTriggerBase> onLeave)
		{
			_radius = radius;
			// Clearing the flag makes coRun keep this explicit radius instead of checkRadius.
			isUseCheckRadius = false;
			_onTrigger += onTrigger;
			_onEnter += onEnter;
			_onLeave += onLeave;
		}
		
		public void OnDrop(Vector3 startPos, Action<Game_Role, Game_SceneTriggerBase> onTrigger)
		{
			_onTrigger += onTrigger;
			this.transform.position = startPos;
			isUseCheckRadius = true;
			
			Vector3 velocity = Ex.rotateY(Vector3.forward, UnityEngine.Random.Range(0f, 360f));
			// The distance is between half and one full tile width in a random horizontal
			// direction. The point is then snapped to nearby terrain and lifted by 0.75.
			velocity *= UnityEngine.Random.Range(Const._tileSize.x * 0.5f, Const._tileSize.x);
			Vector3 targetPos = startPos + velocity;
			targetPos = Game_ExFunc.fitOnTerrainNear(targetPos, 1f);
			targetPos.y += 0.75f;

			this.transform.DOMove(targetPos, delayTime).SetEase(Ease.OutQuad);

			StartCoroutine(coDropY(startPos.y, targetPos.y, delayTime));
		}

		private IEnumerator coDropY(float fromY, float toY, float duration)
		{
			float elapsed = 0f;
			// A zero duration skips the loop and starts coRun at once.
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				float t = Mathf.Clamp01(elapsed / duration);
				float yVal = _dropCurve.Evaluate(t);
				var pos = this.transform.position;
				// Height blends straight between the two heights plus the curve's offset.
				pos.y = Mathf.Lerp(fromY, toY, t) + yVal;
				this.transform.position = pos;
				yield return null;
			}
			StartCoroutine(coRun());
		}
		
		private IEnumerator coRun()
		{
			float curDurationTime = durationTime;
			float curInvTime = invTime;
			if(isUseCheckRadius) _radius = checkRadius;
			// Counts down in game time. With durationTime 3 and invTime 1, Trigger runs about
			// three times.
			while (curDurationTime > 0)
			{
				yield return null;
				
				curInvTime -= CommonCode.Glb.rGameDTime;
				// 判断陷阱是否陷入碰撞 伤害
				if (curInvTime <= 0)
				{
					Trigger();
					curInvTime = invTime;
				}
				curDurationTime -= CommonCode.Glb.rGameDTime;
			}
		}

		protected override void OnTrigger(Game_Role role)
		{
			base.OnTrigger(role);
			if (triggerDestroy)
			{
				CommonCode.Ex_GameObject.safeDestory(gameObject);
			}
		}
	}
}
