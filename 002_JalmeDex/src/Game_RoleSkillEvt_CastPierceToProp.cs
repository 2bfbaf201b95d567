/*
 * Builds extra property modifiers for a cast object, scaled by how many times the cast has
 * pierced. Start adds this component as a cell on the owning role. AddPropData matches the
 * callbacks that cast objects keep in _onAddPropDataFunc, and the fire override does nothing.
 * OnDestroy detaches AddPropData from any cast in _registerList and removes the cell from the
 * role.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

public class Game_RoleSkillEvt_CastPierceToProp : Game_RoleSkillEvt {
	[SerializeField, Sirenix.OdinInspector.LabelText("属性修饰数据")] private List<Game_RoleSkill_PropMod> _castPropMod;
	[SerializeField, Sirenix.OdinInspector.LabelText("穿透次数检查")] private Game_RoleSkillCheckVal _checkPierceCount;
	
	[SerializeField, Sirenix.OdinInspector.LabelText("显示1,2,3阶段,以其他的数字来显示.计算次数:-前,+.*")] private bool _isSubCheckVal;
	[SerializeField, Sirenix.OdinInspector.LabelText("比例,穿刺次数要变成的数值")]
	private float _changeRate;

	protected Game_Role _role;
	protected Game_RoleSkill _skill;
	private List<Game_CastObj> _registerList = new List<Game_CastObj>();
	
	protected virtual void Start() {
		this._skill = GetComponent<Game_RoleSkill>();
		this._role = this._skill.rRole;

		this._role.addCell(this);
	}
	
	
	public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) { //only decorate
	}
	
	
	public List<Game_RoleSkill_PropMod> AddPropData(Game_CastObj cast) {
		
		foreach (var c in GetComponents<IGame_ConditionCheck_Skill>()) {
			if (!c.ICheckSkillCondition(cast.rSkill)) {
				return null;
			}
		}
		
		// Null, not an empty list, is returned when a condition or the pierce-count check fails.
		if(!this._checkPierceCount.Check(cast.rwCurPierce)) {
			return null;
		}

		var res = new List<Game_RoleSkill_PropMod>();
	
		foreach (var d1 in this._castPropMod) {
			// Each modifier is deep-cloned so that scaling leaves the configured list unchanged.
			var val = d1.deepClone();
			// Example: with _isSubCheckVal on, _checkPierceCount._num 2, _changeRate 2 and 6
			// pierces, rate is (6 - 2) / 2 = 2, so a modifier value of 10 becomes 20.
			float rate = cast.rwCurPierce;
			if (_isSubCheckVal) {
				rate -= _checkPierceCount._num;
			}

			rate /= _changeRate;
			val._prop._val = rate * val._prop._val;
			res.Add(val);
		}

		return res;
	}

	private void OnDestroy() {
		if (this._registerList == null) {
			return;
		}

		foreach (var cast in this._registerList) {
			if (cast == null) {
				continue;
			}

			if (cast._onAddPropDataFunc.Contains(AddPropData)) {
				cast._onAddPropDataFunc.Remove(AddPropData);
			}
		}

		if (this._role != null) {
			this._role.removeCell(this);
		}
	}
}
