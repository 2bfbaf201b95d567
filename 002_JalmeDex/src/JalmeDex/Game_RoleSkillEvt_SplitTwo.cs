/*
 * Splits monsters into _num scaled-down copies. canUse blocks the skill once the caster is small
 * enough or team 1 is full. fire splits either the caster itself, when the radius is about zero,
 * or each alive, visible monster in range. splitRole freezes the target and gathers the prefabs of
 * its buffs, then shakes the target for 0.6 seconds. After the shake it spawns the copies in a
 * ring, optionally carries over buffs and HP, and deletes the original.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_SplitTwo : Game_RoleSkillEvt, IGame_RoleSkill_UseCondition
	{
		[SerializeField]
		private float _scale;

		[SerializeField]
		private float _checkMinScale;

		[SerializeField]
		private int _checkTeam1Count;

		[SerializeField]
		private int _num = 2;

		[SerializeField]
		private RefGameObject _buffPfb;

		[SerializeField]
		private RefGameObject _appearFx;

		[SerializeField]
		private bool _isNewRole;

		[SerializeField]
		private string _enterClip;

		private Game_Role _role;

		private Game_RoleSkill _skill;

		private const string _MonPfbPath = "pfb/role/";

		private const string _BuffPfbPtah = "pfb/buff/";

		private void Start()
		{
			_skill = GetComponent<Game_RoleSkill>();
			_role = _skill.rRole;
		}

		public bool canUse(params object[] rawData)
		{
			// The two checks are optional: a value of 0 or less turns each one off. Scale is
			// judged on the animator's x axis only.
			if (_checkMinScale > 0f && _role.rAni.transform.localScale.x <= _checkMinScale)
			{
				return false;
			}
			if (_checkTeam1Count > 0 && GameRolesManager.rTeam_1_Count >= _checkTeam1Count)
			{
				return false;
			}
			return true;
		}

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);
			// A radius below 0.001 counts as none, so the caster splits itself and no area is
			// searched.
			if (radius < 0.001f)
			{
				splitRole(role, role, skill);
			}
			else
			{
				skill.checkArea(role, radius, role.rTrans.position, (Game_Role hitOne) => (!(hitOne == null) && hitOne.rIsAlive && !hitOne.rwStealth && hitOne.rMisc._roleType == eRoleType.mon) ? true : false, delegate(Game_Role hitOne, Game_Role[] hitList)
				{
					splitRole(role, hitOne, skill);
				});
			}
		}

		private void splitRole(Game_Role role, Game_Role hitOne, Game_RoleSkill skill)
		{
			// Freezes the target and stops its animation, action and AI so it stays idle during
			// the shake.
			hitOne.freeze(skill, eRoleFreezeType.forceEx, true);
			hitOne.changeAni("", endToStand: false);
			hitOne.actionStop();
			if (hitOne.rAi != null)
			{
				hitOne.rAi.to(false);
			}
			// Collects the prefab for each buff key found under the buff path. Keys with no prefab
			// are skipped and are not copied.
			List<GameObject> buffList = new List<GameObject>(3);
			IEnumerator enumerator = hitOne.getBuffs().Keys.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					string buffKey = enumerator.Current as string;
					GameObject buffPrefab = ResLoader.Load<GameObject>(_BuffPfbPtah + buffKey);
					if (buffPrefab != null)
					{
						buffList.Add(buffPrefab);
					}
				}
			}
			finally
			{
				if (enumerator is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
			// HP is read before the shake, and every copy later gets this full value; it is not
			// divided among them.
			float remainHP = Ex.getProp(hitOne.getFData(), eRolePropType.rtHp, hitOne);
			float angle = 0f;
			float distance = 1.5f;
			Vector3 originalPos = Game_ExFunc.fitOnTerrain(hitOne.rTrans.position);
			// The copies are spaced evenly around the circle, for example 180° apart for 2 copies
			// and 120° apart for 3.
			float offset = 360f / _num;
			GameObject pfbMon = ResLoader.Load<GameObject>(_MonPfbPath + hitOne.name);
			// If no role prefab matches the target's name, no copies are made and the target is
			// not deleted.
			if ((bool)pfbMon)
			{
				hitOne.rTrans.DOShakePosition(0.6f, new Vector3(1f, 0f, 0f)).OnComplete(delegate
				{
					if (_appearFx.loaded != null)
					{
						GameObject fx = UnityEngine.Object.Instantiate(_appearFx.loaded, hitOne.rTrans.position, Quaternion.identity);
						float fxScale = Game_ExFunc.getFxScale(hitOne.rMisc._mass);
						// The effect grows with the target's size relative to its prefab: a target
						// at scale 2 whose prefab is at 1 doubles the mass-based effect size.
						float scaleRatio = hitOne.transform.localScale.x / pfbMon.transform.localScale.x;
						fxScale *= scaleRatio;
						fx.transform.localScale = new Vector3(fxScale, fxScale, fxScale);
					}
					for (int i = 0; i < _num; i++)
					{
						// Rotating Vector3.one * 1.5 around Y gives a horizontal offset of about
						// 2.12 and a height of 1.5. The point is placed on the terrain, checked
						// against the line from the original spot, and placed on the terrain
						// again.
						Vector3 pos = originalPos + Quaternion.Euler(0f, angle, 0f) * Vector3.one * distance;
						pos = Game_ExFunc.findLineBlockedPos(originalPos, Game_ExFunc.fitOnTerrain(pos));
						GameObject copyObj = UnityEngine.Object.Instantiate(pfbMon, Game_ExFunc.fitOnTerrain(pos), Quaternion.identity);
						copyObj.name = pfbMon.name;
						Game_Role copyRole = copyObj.GetComponent<Game_Role>();
						copyRole.setLv(hitOne.rLv, hitOne.rQuality, hitOne.rExPower, hitOne.rEquipPower);
						copyRole.initSkills();
						// Each copy is the target's size times _scale, but never below its prefab
						// size times _checkMinScale (or 0.5 if that is unset). For example, with
						// sizes starting at 1, a _scale of 0.6 and a minimum of 0.5, the first
						// split gives 0.6 and the next gives 0.5 instead of 0.36.
						Vector3 copyScale = hitOne.rAni.transform.localScale * _scale;
						Vector3 minScale = copyRole.rAni.transform.localScale * ((_checkMinScale > 0f) ? _checkMinScale : 0.5f);
						if (copyScale.x < minScale.x)
						{
							copyScale = minScale;
						}
						copyRole.rAni.transform.localScale = copyScale;
						// Copies are marked as summons, no longer as monsters.
						copyRole.rMisc._roleType = eRoleType.summon;
						if (CommonCode.Ex.isNotNull(_enterClip))
						{
							copyRole.changeAni(_enterClip, endToStand: false);
						}
						else
						{
							copyRole.changeAni("");
						}
						Game_Level.rwInst.addLevelBuff(copyRole);
						if (!_isNewRole)
						{
							foreach (GameObject item in buffList)
							{
								// A buff is copied only if the target still has it; the copy keeps
								// its caster, source skill and overlap level.
								Game_RoleBuff buff = hitOne.hasBuff(item.name);
								if (!(buff == null))
								{
									copyRole.addBuff(item, buff.rCaster, buff.rCastSkill, 0, 0f, canPassOn: true, ignoreImmortal: false, buff.rOverlapLv);
								}
							}
							Ex.setProp(copyRole.getFData(), eRolePropType.rtHp, remainHP);
						}
						angle += offset;
						// The skill's own buff goes on every copy, whether or not _isNewRole is
						// set.
						if (_buffPfb.loaded != null)
						{
							copyRole.addBuff(_buffPfb.loaded, role, skill);
						}
					}
					// The original is deleted only after all copies exist, because they read its
					// position, level and buffs.
					hitOne.del();
				});
			}
		}
	}
}
