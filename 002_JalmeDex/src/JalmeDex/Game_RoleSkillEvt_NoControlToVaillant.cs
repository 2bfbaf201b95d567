/*
 * Turns failed control attempts on the role into a meter of up to 9 pips that the skill later
 * spends. onMsg lights one pip for each "msg_on_controlFaild" while the skill is active. fire
 * turns the count into dynamic skill values and clears it. Update keeps the pip UI attached to the
 * skill's current battle button. The role holds this component as a cell from Start until
 * OnDestroy.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_NoControlToVaillant : Game_RoleSkillEvt
	{
		[SerializeField]
		RefGameObject		_pfbUI		= null;
		[SerializeField]
		RefGameObject		_getFxPfb	= null;
		[SerializeField]
		RefGameObject		_fullFxPfb	= null;
		[SerializeField]
		RefGameObject		_fullLoopFxPfb= null;
		[SerializeField]
		float				_vaillantPerAdd	= 0f;
		[SerializeField]
		float				_ascendPerAdd	= 0f;
		[SerializeField]
		string				_exFire			= null;

		/// <summary>
		/// This is the button the pip UI currently sits under. When the skill gets a different
		/// button, the old UI is destroyed so that Update builds a new one there.
		/// </summary>
		Ui_Battle_SkillBtn	_parent		= null;
		Ui_Skill_ExBtn		_ui			= null;
		Game_Role			_role		= null;
		Game_RoleSkill		_skill		= null;
		Image[]				_vaillantImages	= null;
		Game_Fx				_fullLoopFx	= null;
		/// <summary>
		/// Counts lit pips from 0 to 9. Pip n is image n, so index 0 of _vaillantImages only
		/// anchors effects and is never hidden by resetUi.
		/// </summary>
		int					_vaillantNum	= 0;

		void Start( )
		{
			_skill	= GetComponent<Game_RoleSkill>( );
			_role	= _skill.rRole;
			_role.addCell( this );
		}
		void Update( )
		{
			if( _role && _pfbUI.loaded && Glb<Ui_Battle_Skills>.Inst )
			{
				var sBtn	= Glb<Ui_Battle_Skills>.Inst.getSkillBtn( _skill );
				if( sBtn && _parent != sBtn )
				{
					_parent	= sBtn;
					if( _ui )
						_ui.gameObject.safeDestory( );
				}
				if( !_ui && _parent )
					initElementUI( );

				// The full-meter loop effect is parented to the skills panel, not to the button,
				// so here it is shown only while the button UI is active.
				if( _vaillantNum == 9 && _fullLoopFx )
				{
					_fullLoopFx.gameObject.to(_ui.isActiveAndEnabled);
				}
			}
		}

		void initElementUI( )
		{
			// An ex button already under this skill button is reused instead of instantiating a
			// second one.
			var exBtn	= _parent.GetComponentInChildren<Ui_Skill_ExBtn>( );
			if( exBtn == null )
			{
				var uiObj	= GameObject.Instantiate<GameObject>( _pfbUI.loaded, _parent.transform );
				_ui			= uiObj.GetComponent<Ui_Skill_ExBtn>( );
			} else {
				_ui	= exBtn;
			}

			_vaillantImages		= _ui._mask.transform.GetComponentsInChildren<Image>( );
			if( _fullLoopFxPfb.loaded )
			{
				_fullLoopFx		= _skill.getRepFx(_fullLoopFxPfb).loaded.instFx(_vaillantImages[0].transform.position, 1f, Glb<Ui_Battle_Skills>.Inst.transform).GetComponent<Game_Fx>( );
				_fullLoopFx.gameObject.to(false);
			}
			// Cancels the rotation of the button's parent so the pips stay upright.
			_ui.transform.localEulerAngles	= -_parent.transform.parent.localEulerAngles;
			resetUi( );
		}
		public	override object	onMsg( params object[ ] rawData )
		{
			string cmd	= rawData.getVal<string>( 0, "msg_generic" );
			if( !cmd.Equals("msg_on_controlFaild") )
				return null;

			if( !_skill.isActived( ) )
				return null;

			if( _vaillantNum == 9 )
				return null;

			// The count is raised before indexing, so the first pip lit is image 1 and the ninth
			// is image 9.
			++_vaillantNum;
			_vaillantImages[_vaillantNum].gameObject.to( true );
			if( _getFxPfb.loaded )
			{
				var fx	= _skill.getRepFx(_getFxPfb).loaded.instFx(_vaillantImages[_vaillantNum].transform.position, 1f, Glb<Ui_Battle_Skills>.Inst.transform);
			}
			if( _vaillantNum == 9 && _fullFxPfb.loaded )
			{
				var fx	= _skill.getRepFx(_fullFxPfb).loaded.instFx(_vaillantImages[0].transform.position, 1f, Glb<Ui_Battle_Skills>.Inst.transform).GetComponent<Game_Fx>( );
			}
			return null;
		}

		/// <summary>
		/// The start key spends the lit pips: each adds _vaillantPerAdd to the skill's damage
		/// factor and _ascendPerAdd to its ascend, a full meter also fires _exFire, and the meter
		/// empties. The end key takes the bonus away again.
		/// </summary>
		public	override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData )
		{
			if( key.Equals(_key_end) )
			{
				_skill.removeDynamicVal( eRoleSkillPropType.damage_x );
				_skill.removeDynamicVal( eRoleSkillPropType.ascend );
				return;
			}
			if( !key.Equals(_key_start) || _vaillantNum <= 0 )
				return;

			// The bonus scales with the pip count: 4 pips at a per-pip value of 0.1 add 0.4 to
			// damage_x.
			_skill.addDynamicVal( eRoleSkillPropType.damage_x, _vaillantNum * _vaillantPerAdd );
			_skill.addDynamicVal( eRoleSkillPropType.ascend, _vaillantNum * _ascendPerAdd );
			if( _vaillantNum == 9 && _exFire.isNotNull( ) )
				_skill.fireEvts( _exFire, role, target, _skill, exData );
			_vaillantNum = 0;
			// This is guarded because fire can run before Update has built the UI.
			if( _vaillantImages != null )
				resetUi( );
		}

		void resetUi( )
		{
			if( _fullLoopFx )
				_fullLoopFx.gameObject.to(false);
			for(int n = 1; n < _vaillantImages.Length; ++n)
				_vaillantImages[n].gameObject.to(false);
		}
		public	void OnDestroy( )
		{
			_role.removeCell( this );
			if( _ui )
				_ui.gameObject.safeDestory();
			if (_fullLoopFx)
				_fullLoopFx.end();
		}
	}
}
