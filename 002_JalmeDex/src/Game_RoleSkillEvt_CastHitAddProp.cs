/*
 * Appends a fixed list of property modifiers to the cast objects of the owning role whenever one
 * lands a hit of the configured hit type. Listening starts on the start key, or at Start when no
 * start key is set. It stops on the end key or on destroy, by adding or removing OnCastHitState on
 * the role's event manager. Every condition-check component on the same object must pass for the
 * cast's skill before anything is appended.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

public class Game_RoleSkillEvt_CastHitAddProp : Game_RoleSkillEvt {
	[SerializeField, Sirenix.OdinInspector.LabelText("技能开始结束binding key")]
	protected string _startKey;

	[SerializeField, Sirenix.OdinInspector.LabelText("技能开始结束binding key")]
	protected string _endKey;

	[SerializeField, Sirenix.OdinInspector.LabelText("攻击命中")]
	protected eHitType _hitType;

	[SerializeField] private List<Game_RoleSkill_PropMod> _castPropMod;

	private Game_RoleSkill _skill;
	private Game_Role _role;

	void Awake() {
		this._onKey = string.Format(format: "{0} {1}", this._startKey, this._endKey);
	}

	void Start() {
		this._skill = GetComponent<Game_RoleSkill>();
		this._role = this._skill.rRole;

		// With no start key the listener is on from Start, and only the end key or destroy turns
		// it off.
		if (_startKey.isNull()) {
			RegisterCastHitEvent();
		}
	}

	public override void fire(string key, Game_Role role, Game_Role target,
							  Game_RoleSkill skill, params object[] exData) {
		if (key == this._startKey) {
			RegisterCastHitEvent();
		} else if (key == this._endKey) {
			UnRegisterCastHitEvent();
		}
	}

	protected void RegisterCastHitEvent() {
		if (this._role == null || this._role.rEvtManager == null) {
			return;
		}

		// Each start key adds the handler again, so repeated starts without an end key make it run
		// once per subscription.
		this._role.rEvtManager._onCastHitState += this.OnCastHitState;
	}

	protected void UnRegisterCastHitEvent() {
		if (this._role == null || this._role.rEvtManager == null) {
			return;
		}

		this._role.rEvtManager._onCastHitState -= this.OnCastHitState;
	}

	protected void OnCastHitState(Game_CastObj castObj, HitState hitState) {
		if (castObj == null) {
			return;
		}

		if (this._hitType != hitState._hitType) {
			return;
		}

		foreach (var c in GetComponents<IGame_ConditionCheck_Skill>()) {
			if (!c.ICheckSkillCondition(castObj.rSkill)) {
				return;
			}
			
		}
		// Every matching hit appends the whole list again to that cast's base data.
		castObj.rBaseData.AddRange(this._castPropMod);
	}

	private void OnDestroy() {
		UnRegisterCastHitEvent();
	}
}
