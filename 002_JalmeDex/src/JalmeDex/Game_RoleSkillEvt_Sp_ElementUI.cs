/*
 * Keeps a selected element index for one skill, shows an element-select widget on the player's
 * skill button, and while the skill is active fires the event key for the chosen element. Start
 * finds the skill and its caster. A non-player caster reads its saved index there, and a totem
 * summoned by the player subscribes to the widget of its summoning skill. For the player's own
 * skill, Update builds the widget once the prefab and the skill button exist. fire switches the
 * active state on the start and end keys, and swicthSkill stores, saves and applies each
 * selection.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_Sp_ElementUI : Game_RoleSkillEvt
	{
		[SerializeField]
		private string _keyOnStart;

		[SerializeField]
		private string _keyOnEnd;

		[SerializeField]
		private string[] _keyOnElements;

		[SerializeField]
		private RefGameObject _pfbUI;

		[SerializeField]
		private bool _keyForTotem;

		private SkillUi_ElementSelect _ui;

		private int _skillIndex;

		private Game_RoleSkill _skill;

		private Game_Role _caster;

		private bool _isActive;

		private Game_Role _player;

		private Ui_Battle_SkillBtn _parent;

		public SkillUi_ElementSelect rUi => _ui;

		private void Awake()
		{
			// Appends the start and end keys to the inherited _onKey string, space-separated, next
			// to the keys it already holds.
			_onKey = _onKey + " " + _keyOnStart + " " + _keyOnEnd;
		}

		private void Start()
		{
			_skill = GetComponent<Game_RoleSkill>();
			_caster = _skill.rRole;
			_player = GameRolesManager.rwPlayer;
			if ((bool)_caster && _caster != _player)
			{
				initSkillIndex();
			}
			// A player-summoned totem has no widget of its own. It listens to the summoning
			// skill's widget, so a choice there also switches the totem. This only works if that
			// widget already exists; if rUi is null, nothing is subscribed.
			if (_caster.rMisc._roleType == eRoleType.totem && _caster.rwSummoner == _player)
			{
				_ui = _caster.rwSummonSkill.GetComponent<Game_RoleSkillEvt_Sp_ElementUI>().rUi;
				if ((bool)_ui)
				{
					_ui._evt += swicthSkill;
				}
			}
		}

		private void Update()
		{
			// Only the player's own skill gets a widget, and only after the prefab has loaded and
			// the battle skill bar exists.
			if (!_caster || _caster != _player || !_pfbUI.loaded || !Glb<Ui_Battle_Skills>.Inst)
			{
				return;
			}
			Ui_Battle_SkillBtn skillBtn = Glb<Ui_Battle_Skills>.Inst.getSkillBtn(_skill);
			// When the skill moves to another button, the old widget is destroyed so that the next
			// check rebuilds it under the new button.
			if ((bool)skillBtn && _parent != skillBtn)
			{
				_parent = skillBtn;
				if ((bool)_ui)
				{
					Ex_GameObject.safeDestory(_ui.gameObject);
				}
			}
			if (_ui == null && (bool)_parent)
			{
				initElementUI();
			}
		}

		private void initElementUI()
		{
			// Reuses a select widget already under the button, otherwise instantiates the prefab
			// as its child.
			SkillUi_ElementSelect componentInChildren = _parent.GetComponentInChildren<SkillUi_ElementSelect>();
			if (componentInChildren == null)
			{
				_ui = UnityEngine.Object.Instantiate(_pfbUI.loaded, _parent.transform).GetComponent<SkillUi_ElementSelect>();
			}
			else
			{
				_ui = componentInChildren;
			}
			// Counter-rotates against the rotation of the button's parent, so the widget does not
			// inherit that tilt.
			_ui.transform.localEulerAngles = -_parent.transform.parent.localEulerAngles;
			initSkillIndex();
			_ui.init(_skillIndex, Vals.Inst._itemQuaColorBright.getVal(_skill.rwFromItemQuality));
			_ui._evt += swicthSkill;
		}

		/// <summary>
		/// Reads the saved index from the skill's extra data; a totem reads its summoner's data,
		/// keyed by the summoning skill's name. If the text does not parse as an int, _skillIndex
		/// keeps its previous value.
		/// </summary>
		private void initSkillIndex()
		{
			int result = 0;
			string text = "";
			if (_caster.rMisc._roleType == eRoleType.totem)
			{
				text = _caster.rwSummoner.getSkillExData(_caster.rwSummonSkill.name);
			}
			else
			{
				text = _caster.getSkillExData(_skill.name);
			}
			if (int.TryParse(text, out result))
			{
				_skillIndex = result;
			}
		}

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			if (key == _keyOnStart)
			{
				_isActive = true;
				swicthSkill(_skillIndex);
			}
			else if (key == _keyOnEnd)
			{
				_isActive = false;
			}
		}

		/// <summary>
		/// While active, type indexes _keyOnElements, so it must lie within that array. Only the
		/// player's choice is written to the save data.
		/// </summary>
		public void swicthSkill(int type)
		{
			_skillIndex = type;
			if (_caster == _player)
			{
				Game_SaveLoad.SetSkillData(_skill.name, type.ToString());
			}
			if (_isActive)
			{
				_skill.fireEvts(_keyOnElements[type], _caster, null, _skill);
			}
		}

		private void OnDestroy()
		{
			// A totem's widget belongs to its summoner's skill, so the totem only unsubscribes; in
			// every other case the widget is destroyed here.
			if (!(_ui == null))
			{
				if ((bool)_caster && _caster.rMisc._roleType == eRoleType.totem && _caster.rwSummoner == _player)
				{
					_ui._evt -= swicthSkill;
				}
				else
				{
					Ex_GameObject.safeDestory(_ui.gameObject);
				}
			}
		}
	}
}
