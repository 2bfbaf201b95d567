/*
 * Runs a toggled summon skill: the first use starts a coroutine that spawns ghosts spaced evenly
 * around the role, and the next use stops it. While it runs, the coroutine periodically gathers
 * roles found by checkArea within attack distance into a target list that every ghost holds by
 * reference. It also prunes invalid targets every ten seconds and drains mana each frame. It ends
 * when the role dies or mana runs short, after which finish destroys the ghosts and clears the
 * targets.
 */
namespace JalmeDex;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using static CommonCode.Ex;
using static CommonCode.Ex_GameObject;


public class Game_RoleSkill_GhostAtk: Game_RoleSkill {

	[Header("------")]
	[SerializeField]private float _checkInv;
	[SerializeField]private CommonCode.RefGameObject _summonPfb;
	[SerializeField]private CommonCode.RefGameObject[] _runeSummonPfbList;
	[SerializeField]private CommonCode.RefGameObject[] _runeSkillPfbList;

	private List<Game_RoleSkill_GhostAtk_ghost> _summonList = new List<Game_RoleSkill_GhostAtk_ghost>(3);
	private List<TargetInfo> _targetList = new List<TargetInfo>(30);
//重载函数
	public override bool isActionSkill() { return false; }
//重载函数
	public override bool canUse() {
		var curFormType = getFormType();
		if (curFormType != eRoleSkill_FormType.none) return true;
		// Mana is checked only before starting, so a running skill can always be toggled off.
		if (_coProcess == null && !isManaOk()) return false;
		return true;
	}
//重载函数
	public override bool use(bool isKeyDown = true, params object[] msgData) {
		var curFormType = getFormType();
		if (curFormType != eRoleSkill_FormType.none) {
			if (!_role.action(this, null, false)) {
				return false;
			}
			return true;
        }
		if (!isKeyDown) {
			return false;
		}

		// A second use stops the running coroutine and cleans up; otherwise it fires ready and
		// starts a new coroutine.
		if (_coProcess != null) {
			StopCoroutine(_coProcess);
			stopAction(false);
		} else {
			fireEvts("ready", _role, null, this);
			StartCoroutine(_coProcess = coProcess());
		}
		return true;
	}

	/// <summary>
	/// Destruction stops the coroutine and destroys the ghosts without firing the end event.
	/// </summary>
	void OnDestroy() {
		if (_coProcess != null) {
			StopCoroutine(_coProcess); 
		}
		finish();
	}
//重载函数
	public override bool isActived() {
		return _coProcess != null;
	}

//重载函数
	public override RandRefPack rwSummonPfb {
		get {
			// Built lazily once and cached: a single-entry pack whose type is the entity prefab of
			// the default ghost. A value that is set replaces it.
			if (_rwSummonPfb != null) return _rwSummonPfb;
			var temp = new RandRefPack();
			temp._refList = new RandRef[1];{
				temp._refList[0] = new RandRef();{
					temp._refList[0]._objType = _summonPfb.loaded.GetComponent<Game_RoleSkill_GhostAtk_ghost>()._entityPfb;
				}
			}
			_rwSummonPfb = temp;
			return _rwSummonPfb;
		}
		set {
			_rwSummonPfb = value;
		}
	}

	/// <summary>
	/// 根据技能外观和特效表现类型取预制体
	/// </summary>
	private GameObject getSummonPfb(int summonType) {
		// summonType 1 to 4 picks the element suffix, while 0 or anything above 4 uses the default
		// prefab. For example, type 2 looks among the rune prefabs for the default resource name
		// plus "_ice" and falls back to the default when none matches.
		if (summonType > _typeList.Length || summonType == 0) {
			return _summonPfb.loaded;
		}
		
		var resName = _summonPfb.rResName + _typeList[summonType - 1];
		foreach (var pfb in _runeSummonPfbList) {
			if (pfb.rResName.Equals(resName)) {
				return pfb.loaded;
			}
		}

		return _summonPfb.loaded;
	}

	/// <summary>
	/// 根据技能表现类型取特效预制体
	/// </summary>
	private GameObject getSkillPfb(int summonType) {
		if (summonType > _typeList.Length || summonType == 0) {
			return null;
		}

		// Uses the same type mapping, but the name is built from a fixed prefix, and a missing
		// match gives null rather than a default.
		var resName = "skill_mon_atk" + _typeList[summonType - 1] + "_summon";
		foreach (var pfb in _runeSkillPfbList) {
			if (pfb.rResName.Equals(resName)) {
				return pfb.loaded;
			}
		}
		return null;
	}

	private IEnumerator _coProcess;
	IEnumerator coProcess() {
		// Waits one frame before reading properties and spawning.
		yield return null;
		var summonType = Ex.getPropInt(rRunData, eRoleSkillPropType.summonType, true);
		var summonNumber = Ex.getPropInt(rRunData, eRoleSkillPropType.summon, true);
		summonNumber = CommonCode.Ex.min(summonNumber, (int)Vals.Inst.checkSkillPropVal(summonNumber, eRoleSkillPropType.summon));
		// Ghosts get evenly spaced start angles, so three ghosts get 0, 120 and 240 degrees; a
		// count of zero spawns none.
		float da = 360f / summonNumber;
		float curAngle = 0;
		for (int cnt0 = 0; cnt0 < summonNumber; cnt0++) {
			curAngle = cnt0 * da;
			var newObj = UnityEngine.Object.Instantiate(getSummonPfb(summonType)).GetComponent<Game_RoleSkill_GhostAtk_ghost>();
			// Every ghost gets this same _targetList instance, so additions and removals made here
			// are what the ghosts see.
			newObj.initialize(this, curAngle, _targetList, _role);
			_summonList.Add(newObj);
		}
		var radius = Ex.getProp(rRunData, eRoleSkillPropType.atkDis, true);
		var timeStamp = (float)0;
		var removeNullTime = (float)0;
		while (true) {
			if (!_role.rIsAlive) { break;}

			//清空死人目标
			if (removeNullTime > _timeRemoveNullObj) {
				removeNullTime = 0;
				processRemoveNullObj();
            } else {
				removeNullTime += Glb.rGameDTime;
            }
			if (timeStamp > _checkInv) {
				timeStamp = 0;
				checkTarget(radius);
			} else {
				timeStamp += Glb.rGameDTime;
			}
			// Mana is checked and spent per frame, scaled by frame time; a shortfall ends the loop
			// and goes through the normal stop.
			if (!isManaOk(Glb.rGameDTime)) { break;}
			costMana(Glb.rGameDTime);
			yield return null;
		}
		stopAction(false);
	}

	const float _timeRemoveNullObj = 10;
	/// <summary>
	/// 定时摘除空对象
	/// </summary>
	void processRemoveNullObj() {
		// Walks backwards so that RemoveAt does not shift entries still waiting to be checked.
		for (int cnt0 = _targetList.Count - 1; cnt0 > -1; cnt0--) {
			Game_Role target = _targetList[cnt0]._target;
			if (!isValidTarget(target)) {
				_targetList.RemoveAt(cnt0);
            }
        }
    }

	/// <summary>
	/// 检查目标有效性
	/// </summary>
	bool isValidTarget(Game_Role target) {
		if (target == null) return false;
		if (!target.rIsAlive) return false;
		if (target.rwFakeKill) return false;
		if (target.rwStealth) return false;
		if (target.rwIgnoreDamage) return false;
		return true;
	}

	void checkTarget(float radius) {
		checkArea(_role, radius, _role.transform.position, null
			, (hitOne, hitList) => {
				// Skips fake-killed, stealthed and damage-immune roles and any already listed;
				// dead or null targets are left for the periodic prune.
				if (hitOne.rwFakeKill) {return;}
				if (hitOne.rwStealth) {return;}
				if (hitOne.rwIgnoreDamage) { return; }
				foreach (var item in _targetList) {
					if (item._target == hitOne) { return; }
				}
				_targetList.Add(new TargetInfo(hitOne));
			}, true);
	}
//重载函数
	public override void stopAction(bool isCancel) {
		finish();
		fireEvts("end", _role, null, this);
	}

	public List<Game_RoleSkill_GhostAtk_ghost> getSummonList() {
		return _summonList;
	}

	void finish() {
		_coProcess = null;
		clearSummonList();
		_targetList.Clear();
	}
	static readonly Vector3 _posOutScreen = new Vector3(0, 1000, 0);
	/// <summary>
	/// Moves the ghosts far above the scene and forgets them without destroying them, unlike
	/// clearSummonList.
	/// </summary>
	void hideSummonList() {
		if (_summonList.Count > 0) {
			foreach (var item in _summonList) {
				if (item != null) {
					item.gameObject.transform.position = _posOutScreen;
				}
			}
			_summonList.Clear();
		}
	}

	void clearSummonList() {
		if (_summonList.Count > 0) {
			foreach (var item in _summonList) {
				if (item != null) {
					item.gameObject.safeDestory();
				}
			}
			_summonList.Clear();
		}
	}

	
	/// <summary>
	/// Order is fire, ice, thunder, poison; summonType n uses index n - 1.
	/// </summary>
	static string[] _typeList = new[] { "_fire", "_ice", "_thunder", "_poison" };
}
