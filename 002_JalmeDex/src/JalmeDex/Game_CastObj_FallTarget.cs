using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
using Spine.Unity;
using CommonCode;

namespace JalmeDex
{
	public class Game_CastObj_FallTarget : Game_CastObj
	{
		[SerializeField] private float _flyHeight = 10;
		[SerializeField] private float _flyTime = 0.5f;
		[SerializeField] private float _fallTime = 0.5f;
		[SerializeField] private float _delayTime = 2;
		[SerializeField] private eChooseTarget _fallTarget = eChooseTarget.pick_target;
		[SerializeField] private RefGameObject _hitGroundFxPfb;
		[SerializeField] private RefGameObject _hintFxPfb;

		public override void onInit()
		{
			float checkSize = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);
			var fallTarget = _target;
			if (_fallTarget == eChooseTarget.pick_caster)
			{
				fallTarget = _caster;
			}

			// Rises to an absolute world height, not an offset from the spawn point; the target is
			// read only after the rise, so it may be null and the object then ends without a fall.
			transform.DOMoveY(_flyHeight, _flyTime).OnComplete(() =>
			{
				if (fallTarget == null)
				{
					selfEnd();
					return;
				}
				var fitPosition = fallTarget.rTrans.position.fitOnTerrain();
				Game_Fx hintFx = null;
				if (_hintFxPfb.loaded != null)
				{
					hintFx = _hintFxPfb.loaded.instFx(fitPosition, checkSize).GetComponent<Game_Fx>();
				}

				// Hovers above where the target stands at this moment; the later fall goes to this
				// fixed spot even if the target moves during the delay.
				var fallPosition = new Vector3(fallTarget.rTrans.position.x, transform.position.y, fallTarget.rTrans.position.z);
				transform.position = fallPosition;

				CommonCode.Ex.delayCall(this, _delayTime, () =>
				{
					transform.DOMove(fitPosition, _fallTime).OnComplete(() =>
					{
						if (hintFx)
						{
							hintFx.selfEnd();
						}

						if (_hitGroundFxPfb.loaded != null)
						{
							_hitGroundFxPfb.loaded.instFx(fitPosition, checkSize);
						}
						// Damage is applied when the fall lands, together with the ground effect; the
						// object then ends.
						hitCheck();
						selfEnd();
					});
				});
			});
		}

		private void hitCheck()
		{
			if (_caster == null) return;
			float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);
			// Uses the current transform position, which is the landing spot at the ground marker.
			var targetList = _skill.getTargetListByArea(_caster.getOppositeLayerE(), radius, _trans.position);
			if (targetList.Length != 0)
			{
				foreach (var one in targetList)
				{
					onHit(this, one.rHitPos, one);
				}
			}
		}
	}
}
