/*
 * Passive effect that keeps a pool, a fill and a bomb effect following the role every frame. In
 * makeDamage it deals an area hit whose extra damage is taken from _curHpPool. Update creates the
 * pool and fill effects lazily once their prefabs are loaded. endFx tears all of them down when
 * the role is gone or dead, or when the component is destroyed. use and canUse return false, so
 * the skill is never cast directly.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkill_BloodBlaster : Game_RoleSkill {
		[Header("---Cfg---")]
		[SerializeField]
		private float _rtHpRate = 0.3f;
		[SerializeField]
		private RefGameObject _poolFxPfb;
		[SerializeField]
		private RefGameObject _fillFxPfb;
		[SerializeField]
		private RefGameObject _bombFxPfb;
		[SerializeField]
		private RefGameObject _hitFxPfb;
		[SerializeField]
		private string _fireEvt;

		[Header("---Audio---")]
		[SerializeField]
		private Game_RoleAudio _sndHit;

		private float _delayDamage = 0.5f;
		private float _totalDamage;
		private bool _assimilateDamage;

		private Game_Fx _poolFx;
		private Game_Fx _fillFx;
		private Game_Fx _bombFx;
		private IEnumerator _coMakeDamage;
		private float _curHpPool;
		private float _radius;

		public override bool isActionSkill() { return false; }
		public override bool canUse() { return false; }
		public override bool use(bool isKeyDown = true, params object[] msgData) { return false; }

		private void Start() {
			_assimilateDamage = true;
			_radius = rRunData.getProp(eRoleSkillPropType.radius);
		}
		private void Update() {
			// While the role is missing or dead, the effects are ended every frame, and Update
			// returns before any can be recreated.
			if (_role == null || _role.rIsAlive == false) {
				endFx();
				return;
			}
			if (_poolFx) {
				_poolFx.rTrans.position = _role.rTrans.position;
			} else {
				// The pool uses the radius read once in Start. The fill is created at size 0.
				if (_poolFxPfb.loaded) _poolFx = Game_ExFunc.instFxAOE(_poolFxPfb.loaded, _radius, _role.rTrans.position);
			}

			if (_fillFx) {
				_fillFx.rTrans.position = _role.rTrans.position;
			} else {
				if (_fillFxPfb.loaded) _fillFx = Game_ExFunc.instFxAOE(_fillFxPfb.loaded, 0, _role.rTrans.position);
			}

			if (_bombFx) {
				_bombFx.rTrans.position = _role.rTrans.position;
			}
		}
		private void endFx() {
			if (_bombFx) {
				_bombFx.selfEnd();
				_bombFx = null;
			}
			if (_poolFx) {
				_poolFx.selfEnd();
				_poolFx = null;
			}
			if (_fillFx) {
				_fillFx.selfEnd();
				_fillFx.rTrans.DOKill();
				_fillFx = null;
			}
		}
		private IEnumerator makeDamage() {
			yield return null;
			yield return new WaitForSeconds(_delayDamage);
			Ex.fmod_play(_sndHit, _role);
			var hitGoundPos = _role.rTrans.position;
			if (_bombFxPfb.loaded) {
				_bombFx = Game_ExFunc.instFxAOE(_bombFxPfb.loaded, _radius, hitGoundPos);
			}
			fireEvts(_fireEvt, _role, null, this);
			// Falls back to the shared replacement hit effect when this skill's own hit prefab
			// isn't loaded.
			RefGameObject hitFxAsset = _hitFxPfb.loaded != null ? _hitFxPfb : getRepHitFx();
			var hitFxReplace = getRepFx(hitFxAsset);
			//-----
			System.Action<Game_Role, Game_Role[]> onHit = (hitOne, hitList) => {
				Game_ExFunc.instFxHit(hitFxReplace, hitOne, _role);
				var hitDir = hitOne.rTrans.position - hitGoundPos;
				// A target standing exactly at the blast center is pushed along the role's facing
				// direction instead of a zero vector.
				if (hitDir == Vector3.zero) hitDir = _role.rwDir;
				var defaultDamage = getOverlapDamage(hitList.Length);
				Game_RoleSkill.onHit(_role, hitOne, this, defaultDamage, hitDir);
			};
			//------
			rRunData.setProp(eRoleSkillPropType.damage_ex_p, _curHpPool.max(0));
			checkArea(_role, _radius, hitGoundPos, null, onHit);
			// Resets the accumulation after the blast. The fill's tweens are killed before its
			// scale is zeroed, so a running scale tween cannot undo the reset.
			_assimilateDamage = true;
			_totalDamage = 0;
			if (_fillFx) {
				_fillFx.rTrans.DOKill();
				_fillFx.rTrans.localScale *= 0;
			}
		}

		/// <summary>
		/// Stops any pending blast and ends all effects.
		/// </summary>
		private void OnDestroy() {
			if (_coMakeDamage != null) {
				StopCoroutine(_coMakeDamage);
				_coMakeDamage = null;
			}

			endFx();
		}
	}
}
