/*
 * Draws a beam from the skill's role to a target while the sibling Game_RoleSkill is active, and
 * can hit roles along it. The target is the role's summoner when _toSummor is set. Start picks the
 * target and starts showBeam, which loops once per frame. Each frame it tears the beam down
 * through stopBeam if a configured check fails or the skill is inactive; otherwise it waits out
 * the start delay, places the beam and loop effects at both ends, and runs a timed hit check.
 * OnDestroy does the same cleanup as stopBeam.
 */
using CommonCode; using System; using System.Collections; using UnityEngine; namespace JalmeDex {
public class Game_RoleSkill_EffectBeam : MonoBehaviour {
	[SerializeField]RefGameObject _fxBeam;
	[SerializeField]bool _checkSkillCondition;
	[SerializeField]bool _checkRole;
	[SerializeField]bool _checkFakeDead;
	[SerializeField]bool _toSummor = true;
	[SerializeField]RefGameObject _fxStartBeam;
	[SerializeField]float _delay = 0.5f;
	[SerializeField]RefGameObject _loopFxPfb;
	[SerializeField]RefGameObject _hitFxPfb;
	[SerializeField]float _hitCheckSize;
	[SerializeField]float _hitCheckInv;
	[SerializeField]string _hitFire;
	Game_Fx _casterLoopFx;
	/// <summary>
	/// Static, so every instance of this component shares one target-end loop effect: the first
	/// beam to start creates it, and any stopBeam or OnDestroy ends it for all of them.
	/// </summary>
	static Game_Fx _targetLoopFx;
	Game_RoleSkill _skill;
	Game_Fx_Beam _beam;
	Vector3 _posEnd, _posStart;
	Game_Role _target;

	float _delayTime;
	float _hitInv;
	void Start() {
		_skill = transform.GetComponent<Game_RoleSkill>();
		if (_toSummor && _skill != null && _skill.rRole.rwSummoner != null)
			_target = _skill.rRole.rwSummoner;
		// Loaded only here and counted down only while the skill is active; nothing reloads it, so
		// the delay comes before the first activation only.
		_delayTime = _delay;
		StartCoroutine("showBeam");
	}
	IEnumerator showBeam() {
		_posStart = _skill != null ? _skill.rRole.rAtkPos : transform.position;
		if (_beam == null && _fxBeam.loaded != null)
			_beam = GameObject.Instantiate(_fxBeam.loaded).GetComponent<Game_Fx_Beam>();
		// If no beam can be made from the prefab, the coroutine ends at once and no effects or hit
		// checks ever run.
		if (_beam == null)
			yield break;
		Action stopBeam = () => {
			if (_beam != null) {
				Destroy(_beam.gameObject);
				_beam = null;
			}
			if (_casterLoopFx)
				_casterLoopFx.selfEnd();
			if (_targetLoopFx) {
				_targetLoopFx.selfEnd();
				_targetLoopFx = null;
			}
		};
		bool hasStart = false;
		while (true) {
			if (_checkRole && (_skill.rRole == null || !_skill.rRole.rIsAlive)) {
				stopBeam();
				yield return null;
				continue;
			}
			if (_checkFakeDead && _skill.rRole.rwFakeKill) {
				stopBeam();
				yield return null;
			} else if (_checkSkillCondition && !_skill.checkUseCondition(null, false, true)) {
				stopBeam();
				yield return null;
			} else if (_skill.isActived()) {
				if (_delayTime > 0f) {
					_delayTime -= Glb.rGameDTime;
					yield return null;
					continue;
				}
				if (_beam == null && _fxBeam.loaded != null)
					_beam = GameObject.Instantiate(_fxBeam.loaded).GetComponent<Game_Fx_Beam>();
				if (_target != null)
					_posEnd = _target.rHitPos;
				// hasStart is never cleared, so the start and loop effects spawn on the first
				// active frame, not again on later activations.
				if (!hasStart) {
					hasStart = true;
					if (_fxStartBeam.loaded != null)
						_fxStartBeam.loaded.instFx(_posStart);
					if (_loopFxPfb.loaded) {
						_casterLoopFx = _loopFxPfb.loaded.instFx(_posStart).GetComponent<Game_Fx>();
						if (_targetLoopFx == null)
							_targetLoopFx = _loopFxPfb.loaded.instFx(_posEnd).GetComponent<Game_Fx>();
					}
				}
				_beam.rPosList.Clear();
				_beam.rPosList.Add(_posStart);
				_beam.rPosList.Add(_posEnd);
				_beam.beamPos();
				if (_targetLoopFx)
					_targetLoopFx.rTrans.position = _posEnd;
				if (_hitCheckSize > 0f) {
					// Example: with _hitCheckInv 0.5 and 0.1 s frames, _hitInv reaches about 0.5
					// after five frames and the check runs on the sixth; then the timer restarts
					// from zero.
					if (_hitInv < _hitCheckInv) {
						_hitInv += Glb.rGameDTime;
						yield return null;
						continue;
					}
					_hitInv = 0f;
					Vector3 vec = _posEnd - _posStart;
					// Searches opposite-layer roles from the beam start, along the beam direction,
					// over the beam's full length, using _hitCheckSize as the check size; each hit
					// is credited to the summoner.
					var targetList = _skill.getTargetListByForward(_skill.rRole.getOppositeLayerE(), _posStart, _hitCheckSize, vec.normalized, vec.magnitude);
					foreach (var target in targetList) {
						Game_RoleSkill.onHit(_skill.rRole.rwSummoner, target, _skill, 0, default, _hitFxPfb, null);
						if (_hitFire.isNotNull())
							_skill.fireEvts(_hitFire, _skill.rRole, target, _skill);
					}
				}
				yield return null;
			} else {
				stopBeam();
				yield return null;
			}
		}
	}
	void OnDestroy() {
		if (_beam != null)
			Destroy(_beam.gameObject);
		if (_casterLoopFx)
			_casterLoopFx.selfEnd();
		if (_targetLoopFx) {
			_targetLoopFx.selfEnd();
			_targetLoopFx = null;
		}
	}
}
}
