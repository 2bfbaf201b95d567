/*
 * Stores charge for a skill and spends it through an extra button attached to the skill's battle
 * button. Each fire while the skill is active adds 5 charge, capped at _savingLapMax, and the
 * counter text is refreshed wherever the value changes. Once charge reaches _addBuffPerSavingLap,
 * a click runs a coroutine that fires a follow-up event aimed at a world point behind the counter.
 * The coroutine then waits, adds a buff stacked by the spent charge and resets the count. Update
 * keeps the button bound to the current skill button and clears charge while the skill is
 * inactive.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkillEvt_ThunderSaving : Game_RoleSkillEvt {
		[SerializeField]
		private int _savingLapMax;

		[SerializeField]
		private int _addBuffPerSavingLap;

		[SerializeField]
		private RefGameObject _pfbUI;
		[SerializeField]
		private RefGameObject _buffPfb;
		[SerializeField]
		private RefGameObject _startFxPfb = null;
		[SerializeField]
		private RefGameObject _endFxPfb = null;
		[SerializeField]
		private float _delayAddBuff;
		[SerializeField]
		private string _fireEvt;
		private int _curSavingLap = 0;
		private Ui_Skill_ExBtn _ui = null;
		private Ui_Battle_SkillBtn _parent = null;
		private Game_Role _role = null;
		private Game_RoleSkill _skill = null;
		private IEnumerator _coActionBuff = null;
		private void Start() {
			_skill = gameObject.GetComponent<Game_RoleSkill>();
			_role = _skill.rRole;
		}
		private void Update() {
			// When the battle UI hands back a different skill button, the old extra button is
			// destroyed, so the next check rebuilds it under the new parent.
			if ( _role && _pfbUI.loaded && Glb<Ui_Battle_Skills>.Inst ) {
				var mat = Glb<Ui_Battle_Skills>.Inst.getSkillBtn( _skill );
				if ( mat && _parent != mat ) {
					_parent = mat;
					if ( _ui ) {
						_ui.gameObject.safeDestory();
					}
				}
				if ( _ui == null && _parent ) {
					initElementUI();
				}
			}
			if ( _skill && !_skill.isActived() ) {
				_curSavingLap = 0;
				if ( _ui ) {
					_ui._cdTime.textSet( _curSavingLap.ToString(), LangPack.rFontS );
				}
			}
		}
		private void initElementUI() {
			var ui = _parent.GetComponentInChildren<Ui_Skill_ExBtn>();
			if ( ui == null ) {
				_ui = GameObject.Instantiate( _pfbUI.loaded, _parent.transform ).GetComponent<Ui_Skill_ExBtn>();
			} else {
				_ui = ui;
			}
			// Negating the rotation of the button's holder keeps the extra button upright when the
			// holder is rotated.
			_ui.transform.localEulerAngles = -_parent.transform.parent.localEulerAngles;
			_ui.init( Vals.Inst._itemQuaColorDark.getVal( _skill.rwFromItemQuality ) );
			_ui._exBtnClick += exBtnClick;
			_ui._cdTime.to( true );
			if ( _ui ) {
				_ui._cdTime.textSet( _curSavingLap.ToString(), LangPack.rFontS );
			}
		}
		public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
			params object[] exData ) {
			if ( _skill && _skill.isActived() ) {
				_curSavingLap += 5;
				_curSavingLap = _curSavingLap.min( _savingLapMax );
				if ( _ui ) {
					_ui._cdTime.textSet( _curSavingLap.ToString(), LangPack.rFontS );
				}
			}
		}
		public void exBtnClick() {
			if ( Game_GlbRtData._gStopCalDamage ) {
				return;
			}
			if ( _curSavingLap < _addBuffPerSavingLap ) {
				Game_ExFunc.popHintMsg( "hint_thunderNotEnough", _role.rHitPos, default, default, _role );
				return;
			}
			// Only one spend coroutine runs at a time; the field is cleared when it finishes.
			if ( _coActionBuff != null ) {
				Game_ExFunc.popHintMsg( "hint_plessWait", _role.rHitPos, default, default, _role );
				return;
			}
			StartCoroutine( _coActionBuff = coActionBuff() );
		}
		private IEnumerator coActionBuff() {
			Camera cam = Glb<Game_CamMgr>.Inst.rCam;
			float distance = Vector3.Distance( cam.transform.position, _role.rTrans.position );
			Vector3 cdvec = _ui._cdTime.transform.position - cam.transform.position;
			float angle = Vector3.Angle( cdvec.normalized, cam.transform.forward );
			// Dividing by the cosine stretches the ray through the counter so its end sits at the
			// role's depth along the camera's forward axis. For example, a role 10 away and a 60°
			// offset give a point 20 along the ray.
			distance /= Mathf.Cos( angle * Mathf.PI / 180 );
			Vector3 dir = cam.transform.position + cdvec.normalized * distance;
			if ( _startFxPfb.loaded ) {
				GameObject obj = Game_ExFunc.instFx( _startFxPfb.loaded, Vector3.zero, 1f, _ui._cdTime.transform );
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localScale = Vector3.one;
				obj.transform.localRotation = Quaternion.identity;
			}
			_skill.fireEvts( _fireEvt, _role, null, _skill, dir );
			yield return new WaitForSeconds( _delayAddBuff );
			// The stack count is the whole number of thresholds in the stored charge, so 23 charge
			// with a threshold of 5 gives 4 stacks. All 23 are cleared below.
			int times = (int)(_curSavingLap / (float)_addBuffPerSavingLap );
			if ( _buffPfb.loaded ) {
				_role.addBuff( _buffPfb.loaded, _role, _skill, 0, 0, true, false, times );
			}
			if ( _endFxPfb.loaded ) {
				Game_ExFunc.instFx( _endFxPfb.loaded, _role.rHitPos, 1, _role.rTrans );
			}
			_coActionBuff = null;
			_curSavingLap = 0;
			if ( _ui ) {
				_ui._cdTime.textSet( _curSavingLap.ToString(), LangPack.rFontS );
			}
		}
		public void OnDestroy() {
			if ( _ui ) {
				_ui.gameObject.safeDestory();
			}
		}
	}
}
