/*
 * Links the owning role to the nearest summon in team 0 that passes the filters, and keeps that
 * link while the start key keeps firing. The end key or destroying the component drops the link.
 * On each start-key call, RunLink first ends a link whose target has moved out of range, then
 * searches for a new target if none is held. It then fires both sync keys, so the linked values
 * are refreshed on every call. Start caches the skill and role that RunLink and EndLink read.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Random = UnityEngine.Random;

public class Game_RoleSkillEvt_BloodDemon : Game_RoleSkillEvt {
	[SerializeField, Sirenix.OdinInspector.LabelText("技能开始结束binding key")]
	private string _startKey;

	[SerializeField, Sirenix.OdinInspector.LabelText("技能开始结束binding key")]
	private string _endKey;
	
	[SerializeField, Sirenix.OdinInspector.LabelText("召唤物给自己binding key")]
	private string _summonToRoleFireKey;
	
	[SerializeField, Sirenix.OdinInspector.LabelText("自己给召唤物binding key")]
	private string _roleToSummonFire;
	
	[SerializeField, Sirenix.OdinInspector.LabelText("同步结束binding key")]
	private string _endTransmitkey ;
	
	[SerializeField, Sirenix.OdinInspector.LabelText("是否过滤忽略伤害")]
	private bool _skipIgnoreDamage = true;
	
	[SerializeField, Sirenix.OdinInspector.LabelText("连接距离")]
	private float _distanceMax = 20f;
	
	[SerializeField, Sirenix.OdinInspector.LabelText("禁止角色")]
	private RefGameObject[] _banRole;
	
	protected Game_Role _role;
	protected Game_RoleSkill _skill;
	protected Game_Role _linkTarget;
	protected bool _isLinkTarget;

	private void Awake() {
		// Both keys are joined with a space into _onKey before Start runs.
		this._onKey = string.Format(format: "{0} {1}", this._startKey, this._endKey);
	}

	protected virtual void Start() {
		this._skill = GetComponent<Game_RoleSkill>();
		this._role = this._skill.rRole;
	}

	public override void fire(string key, Game_Role role, Game_Role target,
							  Game_RoleSkill skill, params object[] exData) {
		if (key == this._startKey) {
			RunLink();
		} else if (key == this._endKey) {
			EndLink();
		}
	}

	protected void RunLink() {
		// A held link whose target is at _distanceMax or beyond is ended first, so the search
		// below can pick a new summon in the same call.
		if (this._linkTarget != null && !CheckDistance(this._role, target: this._linkTarget)) {
			EndLink();
		}

		if (this._linkTarget == null) {
			// A set flag with a null target means the target went null while linked, so EndLink
			// runs and the end events still fire.
			if (this._isLinkTarget) {
				EndLink();
			}

			//search target
			Game_Role closeRole = null;
			// -1 marks that nothing has been found yet; distances are never negative, so the first
			// role that passes the filters always takes it.
			var close_dis = -1f;

			var roles = GameRolesManager.rTeam_0;

			foreach (var role in roles) {
				if (role == null) {
					continue;
				}
				if (!role.rIsAlive) {
					continue;
				}
				if (role._misc._roleType != eRoleType.summon) {
					continue;
				}
				if (this._skipIgnoreDamage && role.rwIgnoreDamage) {
					continue;
				}
				// A role is skipped when its object name equals the resource name of any banned
				// entry.
				if (_banRole.find(val => val.rResName == role.name) != null) {
					continue;
				}

				var dis = (role.rCenterPos - this._role.rCenterPos).magnitude;
				if (dis > this._distanceMax) {
					continue;
				}

				// Keeps the strictly closest role, and on a tie the one met first wins: distances
				// 8, 5, 5 pick the first 5.
				if (close_dis < 0f) {
					close_dis = dis;
					closeRole = role;
				} else if (close_dis > dis) {
					close_dis = dis;
					closeRole = role;
				}
			}

			//found target, fire start event
			if (closeRole != null) {
				this._linkTarget = closeRole;
				this._isLinkTarget = true;

				// startLink fires once for each new link, not on every call.
				this._skill.fireEvts(key: "startLink", role: this._role,
									 target: this._linkTarget, skill: this._skill);
			}
		}

		//syn attr each loopt
		if (this._linkTarget != null) {
			// While linked, both sync keys fire on each call: first with the summon as role and
			// the owner as target, then the other way round.
			this._skill.fireEvts(key: this._summonToRoleFireKey, role: this._linkTarget,
								 target: this._role, skill: this._skill);
			this._skill.fireEvts(key: this._roleToSummonFire, role: this._role,
								 target: this._linkTarget, skill: this._skill);
		}
	}

	protected void EndLink() {
		// _skill is still null if Start never ran, for example when the object is destroyed before
		// Start; returning avoids firing events with no skill.
		if (this._skill == null) { //skip back end
			return;
		}

		// These end events fire even when no target is held, so handlers can receive a null role
		// or target.
		this._skill.fireEvts(key: "endLink", role: this._role,
							 target: this._linkTarget, skill: this._skill);

		this._skill.fireEvts(key: this._endTransmitkey, role: this._linkTarget,
							 target: this._role, skill: this._skill);

		this._linkTarget = null;
		this._isLinkTarget = false;
	}

	protected bool CheckDistance(Game_Role role, Game_Role target) {
		// Strict less-than, so a target at exactly _distanceMax counts as out of range.
		return (target.rCenterPos - role.rCenterPos).magnitude < this._distanceMax;
	}

	private void OnDestroy() {
		EndLink();
	}
}
