/*
 * Spawns summoned roles for a skill around the caster, the target or a portal point, keeps them in
 * a capped oldest-first list, and later removes them. fire reads the portal point and role from
 * exData and restarts coSummon, which works out how many to spawn, spreads them evenly on a circle
 * and calls createNewSummon for each spot. createNewSummon picks a prefab, records the new role in
 * _summonList and the skill's rSummonRoleList, then starts the timed exit (doExistTime) and the
 * entrance (summonEnter). onMsg drops killed or deleted roles from both lists. OnDestroy either
 * deletes the remaining summons or parks the list on a player role, and Start takes that list
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using FMODUnity;
using Spine;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_Summon : Game_RoleSkillEvt
	{
		/// <summary>
		/// createNewSummon draws the base prefab from this pack with randChoose; the pack is also
		/// exposed through rwSummonPfb.
		/// </summary>
		[SerializeField] protected RandRefPack fhu = null;
		[SerializeField] protected string _summonEndClip = "tc";
		[SerializeField] protected bool _summonAllCast;
		[SerializeField, Tooltip("用来记录每次召唤数量，建议不要当做初始召唤数量，初始召唤数量可以直接用summon_num属性配置")] protected int _summonPerCast;
		/// <summary>
		/// Added to _summonPerCast after each cast loop and clamped to summonMax: with 1, an add of
		/// 1 and a max of 3, casts spawn 1, 2, 3, 3. A new fire stops the running loop, so an
		/// interrupted cast skips this growth.
		/// </summary>
		[SerializeField] protected int _summonPerCastAdd;
		[SerializeField] protected float _summonEnterInv;
		[SerializeField] protected float _summonDisToCaster;
		/// <summary>
		/// Only pick_caster centres the summons on the caster, or on the portal point for the
		/// portal key. Any other value centres them on the target, or on the caster when there is
		/// no target.
		/// </summary>
		[SerializeField] protected eChooseTarget _pick;
		[SerializeField] protected string _summonStartClip;
		[SerializeField] protected string _fxSummonBone;
		[SerializeField] protected RefGameObject _fxSummon;
		[SerializeField] protected RefGameObject[] _fxSummonReps;
		[SerializeField] protected float _fadeTime;
		[SerializeField] protected float _moveEnterTime;
		[SerializeField] protected bool _noStartAi;
		[SerializeField] protected bool _summonIsFly;
		[SerializeField] protected bool _noAddToTeam;
		[SerializeField] private string _fxEndBone;
		[SerializeField] protected RefGameObject _endPfb;
		[SerializeField] protected RefGameObject[] _fxEndReps;
		/// <summary>
		/// Lifetime in seconds. Values up to 0.001 disable the timed exit. With _existTimeNeedPower
		/// it is scaled by power+1, so 2 s at power 2 gives 6 s.
		/// </summary>
		[SerializeField] protected float _existTime;
		[SerializeField] protected bool _existTimeNeedPower;
		/// <summary>
		/// When false, OnDestroy deletes every remaining summon. When true, the list is only kept,
		/// and only for a player role.
		/// </summary>
		[SerializeField] protected bool _bufferSummon = true;
		/// <summary>
		/// Element variants, matched by resource name: the base prefab's name plus a typeList
		/// suffix.
		/// </summary>
		[SerializeField] protected RefGameObject[] _runeSummonList = new RefGameObject[] {};
		
		[SerializeField, EventRef]
		protected string _sndSummon;
		[SerializeField, Tooltip("是否受体技能，如被打时触发召唤,未正确配置可能召唤team错")]
		private bool _isTargetSummon;
		protected Game_Role _player;
		protected Game_Role _portal;
		protected Game_Role _role;
		protected Game_RoleSkill _skill;
		protected Vector3 _portalPos;
		/// <summary>
		/// Size of the current cast, passed to onSummonTogether for each summon.
		/// </summary>
		protected int _summonPerTotal;
		[SerializeField, Tooltip("召唤最小间距，小于间距则不重复召唤")] 
		private float _minSumPos;
		[Tooltip("强制视为主角召唤的")] 
		[SerializeField]
		private bool _forcePlayerSummon;
		/// <summary>
		/// Ordered oldest first; the head is evicted when a new summon would exceed summonMax.
		/// </summary>
		protected LinkedList<Game_Role> _summonList = new LinkedList<Game_Role>();
		protected const string _spSummonPowerPath = "pfb/buff/summonPower";

		public LinkedList<Game_Role> rSummonList
		{
			get
			{
				return _summonList;
			}
		}

		public RefGameObject[] rRuneSummonList
		{
			get
			{
				return _runeSummonList;
			}
		}

		public float rExistTime
		{
			get
			{
				return _existTime;
			}
		}

		public RandRefPack rwSummonPfb
		{
			get
			{
				return this.fhu;
			}
		}

		/// <summary>
		/// The stagger scales with animation speed: 0.5 s at an animation scale of 2 waits 0.25 s.
		/// </summary>
		public float rEnterInv
		{
			get
			{
				if (_skill)
				{
					return _summonEnterInv / _skill.getAniScale();
				}
				return _summonEnterInv;
			}
		}

		private void Awake()
		{
			// _onKey is a space-separated key list, so this also answers the portal key. coSummon
			// treats that key as "spawn at the portal point with zero radius".
			_onKey += " portal";
		}

		private void Start()
		{
			if (this._skill == null)
			{
				this._skill = base.GetComponent<Game_RoleSkill>();
			}
			this._role = this._skill.rRole;
			this._player = Game_Level.rwInst.rPlayer;
			if (this._skill.rRole != null)
			{
				// Takes back a list that OnDestroy parked on the role for this skill and clears
				// that entry, so the list is adopted once. This runs after a 0.01 s delay, not
				// inside Start itself.
				CommonCode.Ex.delayCall(this, 0.01f, delegate
					{
						LinkedList<Game_Role> buffer = this._skill.rRole.getSummonListBuffer(this._skill);
						if (buffer != null)
						{
							this._summonList = buffer;
							this._skill.rRole.clearSummonListBuffer(this._skill);
						}
					});
			}
		}

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			// Unity's overloaded equality makes this true once the component has been destroyed.
			if (this == null)
			{
				return;
			}
			// exData[0] is the portal point (default zero) and exData[1] is the portal role
			// (default the skill's role).
			this._portalPos = CommonCode.Ex.getVal<Vector3>(exData, 0, Vector3.zero);
			this._portal = CommonCode.Ex.getVal<Game_Role>(exData, 1, this._role);
			// A new cast cancels any staggered spawn loop still waiting on rEnterInv.
			base.StopAllCoroutines();
			StartCoroutine(this.coSummon(key, role, target, skill));
		}

		public virtual void OnDestroy()
		{
			if (this._summonList.Count < 1)
			{
				return;
			}
			if (!_bufferSummon)
			{
				while (_summonList.First != null)
				{
					Game_Role summonRole = this._summonList.First.Value;
					_summonList.RemoveFirst();
					if (summonRole != null)
					{
						summonRole.del();
					}
				}
				return;
			}
			// Only player roles keep their summons across destruction; for other roles the list is
			// simply left behind.
			if (this._skill.rRole != null && this._skill.rRole.rMisc._roleType == eRoleType.player)
			{
				this._skill.rRole.setSummonListBuffer(this._skill, this._summonList);
			}
		}

		protected virtual IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
		{
			Game_Role summoner = _isTargetSummon ? target : role;
			if(_forcePlayerSummon && summoner.rMisc._roleType != eRoleType.player && Game_Level.rwInst.rPlayer != null)
				summoner = Game_Level.rwInst.rPlayer;
			// At least 1, then further limited by the value Vals returns for it.
			int summonMax = CommonCode.Ex.max(this._skill.rRunData.getPropInt(eRoleSkillPropType.summon, true), 1);
			summonMax = CommonCode.Ex.min(summonMax, (int)Vals.Inst.checkSkillPropVal(summonMax, eRoleSkillPropType.summon));
			Vector3 targetPos = ((target != null) ? target.rTrans.position : role.rTrans.position);
			Vector3 rolePos = (_pick == eChooseTarget.pick_caster) ? ((key == _key_portal) ? _portalPos : role.rTrans.position) : targetPos;
			Vector3 dir = summoner.rwDir;
			float summonDisToCaster = ((key == _key_portal) ? 0f : _summonDisToCaster);
			// For example, _summonPerCast 0 counts as 1, plus summon_num 2 gives 3. _summonAllCast
			// replaces this with summonMax, and the result never exceeds summonMax, so it is
			// always at least 1 and angleInv never divides by zero.
			int summonPerCast = CommonCode.Ex.max(this._summonPerCast, 1) + this._skill.rRunData.getPropInt(eRoleSkillPropType.summon_num, true);
			if (_summonAllCast)
			{
				summonPerCast = summonMax;
			}
			summonPerCast = Mathf.Min(summonPerCast, summonMax);
			this._summonPerTotal = summonPerCast;
			float angle = 360f;
			// Even spacing on a circle: 3 summons are 120° apart. The first faces the summoner's
			// direction and each next one is rotated by -120° about Y.
			float angleInv = angle / summonPerCast;
			Vector3 initDir = dir;
			this.reListSummons();
			for (int i = 0; i < summonPerCast; i++)
			{
				if (i != 0)
				{
					initDir = initDir.rotateY(-angleInv);
				}
				Vector3 newPos = rolePos + initDir * summonDisToCaster;
                // Ground summons stop at the first blocking point along the ray and drop onto the
                // terrain. If that grid cell is blocked, one alternative from findMovePos is
                // tried, and if that is also blocked the slot is skipped.
                if (!_summonIsFly)
                {
                    newPos = rolePos.findLineBlockedPos(newPos, 1.0f);
                    newPos = newPos.fitOnTerrain();
                    Game_TileMap_Grid gridData = Game_TileMap.getStandGrid(newPos);
                    if (gridData.isBlocked())
                    {
                        newPos = rolePos.findMovePos(newPos, 1.0f);
                        newPos = newPos.fitOnTerrain();
                        gridData = Game_TileMap.getStandGrid(newPos);
                        if (gridData.isBlocked())
                        {
                            continue;
                        }
                    }
                }
				// Deletes the oldest summon so the new one keeps the count at the cap; entries
				// already destroyed are just unlinked.
				if (this._summonList.First != null && _summonList.Count >= summonMax)
				{
					Game_Role summonRole = this._summonList.First.Value;
					_summonList.RemoveFirst();
					if (summonRole != null)
					{
						summonRole.del();
					}
				}
				// A live summon within _minSumPos of this spot ends the whole cast, not just this
				// slot.
				if (this._minSumPos > 0f)
				{
					bool isNearByHaveSummon = false;
					foreach (Game_Role summonRole2 in this._summonList)
					{
						if (summonRole2 != null && summonRole2.rIsAlive && (summonRole2.rTrans.position - newPos).magnitude < this._minSumPos)
						{
							isNearByHaveSummon = true;
						}
					}
					if (isNearByHaveSummon)
					{
						break;
					}
				}
				// Checked every slot because the summoner can die during the staggered waits.
				if (summoner == null || !summoner.rIsAlive)
				{
					break;
				}
				this.createNewSummon(newPos, summoner, this._skill);
				
				if (this.rEnterInv > 0f)
				{
					yield return new WaitForSeconds(this.rEnterInv);
				}
			}
			if (this._summonPerCastAdd != 0)
			{
				this._summonPerCast += this._summonPerCastAdd;
				this._summonPerCast = Mathf.Min(this._summonPerCast, summonMax);
			}
			yield break;
		}

		protected virtual Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill)
		{
			RefGameObject modelPfb = this.fhu.randChoose();
			GameObject pfb = null;
			// summonType 1 to 4 selects typeList[num-1]: for example, 2 looks for the base name
			// plus "_ice" in the rune list. Any other value, or no match, falls back to the base
			// prefab.
			int num = skill.rRunData.getPropInt(eRoleSkillPropType.summonType, true);
			if (this._runeSummonList.Length != 0 && num > 0 && num <= typeList.Length)
			{
				string runeName = modelPfb.rResName + typeList[num - 1];
				foreach (RefGameObject runePfb in this._runeSummonList)
				{
					if (runePfb.rResName == runeName)
					{
						pfb = runePfb.loaded;
						break;
					}
				}
			}
			if (pfb == null)
			{
				pfb = modelPfb.loaded;
			}
			Game_Role game_Role = pfb.generateSummon(position, role, skill);
			game_Role.addCell(this);
			// With a positive sumSameSacrificial condition and a merge role in the summon team,
			// the new role goes to onSummonSameSacrificial. The method then returns null without
			// listing, timing or entering it.
			if (Game_GlbRtData.rGlbRoleConditionData(role, "sumSameSacrificial", null, 0f) > 0f)
			{
				Game_Role sacrificial = null;
				foreach (Game_Role roleTeam in Game_ExFunc.getRoleTeam(role, eRoleType.summon))
				{
					if (roleTeam.isMergeRole)
					{
						sacrificial = roleTeam;
						break;
					}
				}
				if (sacrificial)
				{
					role.rEvtManager.onSummonSameSacrificial(sacrificial, game_Role);
					return null;
				}
			}

			role.rEvtManager.onSummonTogether(game_Role, skill, this._summonPerTotal);
			// A spawn that evaluates false is not recorded and yields null.
			if (game_Role)
			{
				this._summonList.AddLast(game_Role);
			}
			else
			{
				return null;
			}
			// Cast-type skills mirror the list; onMsg and the exit cleanup remove from both lists.
			if (this._skill.rSkillType == eRoleSkillType.cast)
			{
				this._skill.rSummonRoleList.AddLast(game_Role);
			}
			if (_existTime > 0.001f)
			{
				this.doExistTime(role, game_Role, skill);
			}
			if (this._fxSummon.loaded != null)
			{
				// The element fx replaces the default only when _fxSummon itself is loaded, and it
				// uses the same summonType index as the prefab variant.
				if (_fxSummonReps.Length != 0 && num > 0 && num <= typeList.Length)
				{
					this._fxSummonReps[num - 1].loaded.instFx(game_Role.getBonePos(_fxSummonBone), game_Role.rMisc._mass.getFxScale());
				}
				else
				{
					this._fxSummon.loaded.instFx(game_Role.getBonePos(_fxSummonBone), game_Role.rMisc._mass.getFxScale());
				}
			}
			// The entrance hooks are attached before buffs and level effects are applied.
			this.summonEnter(game_Role, position, role, skill);
			game_Role.calculateBuff(role, skill);
			Game_Level.rwInst.addLevelBuff(game_Role, true);
			Game_Level.rwInst.addLevelSkill(game_Role);
			return game_Role;
		}
		
		public void doExistTime(Game_Role role ,Game_Role summonRole, Game_RoleSkill skill = null)
		{
			float time = _existTime;
			if (_existTimeNeedPower && skill)
			{
				time = _existTime * (skill.rRunData.getPropInt(eRoleSkillPropType.power, true) + 1);
			}
			// At expiry, and only if caster and summon are both alive, the summon is made
			// untouchable and killed with timeOut. It then plays its end fx and clip before
			// cleanRole sinks it 3 units over 1 s, unlists it and deletes it.
			CommonCode.Ex.delayCallLite(time, delegate()
			{
				if (role == null || !role.rIsAlive)
				{
					return;
				}
				if (summonRole == null || !summonRole.rIsAlive)
				{
					return;
				}
				summonRole.rwIgnoreDamage = true;
				summonRole.rwStealth = true;
				summonRole.kill(Vector3.up * 3.0f, eKillType.timeOut);
				// Both Complete and End of the end clip call cleanRole, so this flag keeps the
				// sink-and-delete to one run.
				bool isCleaned = false;
				Action cleanRole = delegate()
				{
					if (isCleaned)
						return;

					isCleaned = true;
					
					if (summonRole != null)
					{
						if (_skill.rSkillType == eRoleSkillType.cast)
						{
							this._skill.rSummonRoleList.Remove(summonRole);
						}
						summonRole.rTrans.DOMoveY(summonRole.rTrans.position.y - 3f, 1f, false).SetEase(Ease.InQuint).OnComplete(delegate
						{
							this._summonList.Remove(summonRole);
							if (summonRole != null)
							{
								summonRole.del();
							}
						});
					}
				};

				if (this._endPfb.loaded != null)
				{
					// The element index is read from the component's own skill, not from the skill
					// argument.
					int num = this._skill.rRunData.getPropInt(eRoleSkillPropType.summonType, true);
					if (this._fxEndReps.Length != 0 && num > 0 && num <= typeList.Length)
					{
						this._fxEndReps[num - 1].loaded.instFx(summonRole.getBonePos(this._fxEndBone), summonRole.rMisc._mass.getFxScale());
					}
					else
					{
						this._endPfb.loaded.instFx(summonRole.getBonePos(this._fxEndBone), summonRole.rMisc._mass.getFxScale());
					}
				}
				if (CommonCode.Ex.isNotNull(this._summonEndClip))
				{
					// If no track starts, cleanup runs at once instead of waiting for the clip.
					TrackEntry trackEntry = summonRole.changeAni(this._summonEndClip, false, false);
					if (trackEntry != null)
					{
						trackEntry.Complete += delegate(TrackEntry e)
						{
							cleanRole();
						};
						trackEntry.End += delegate(TrackEntry e)
						{
							cleanRole();
						};
						return;
					}
					cleanRole();
					return;
				}
				else
				{
					cleanRole();
				}
			});
		}

		protected void reListSummons()
		{

		}

		/// <summary>
		/// Returns the first entry that still exists as a Unity object, or null when none does.
		/// </summary>
		protected virtual Game_Role hasSummon()
		{
			foreach (Game_Role roleData in this._summonList)
			{
				if (roleData)
				{
					return roleData;
				}
			}
			return null;
		}

		/// <summary>
		/// Order matters: summonType n maps to entry n-1 for prefab variants and for both fx
		/// replacement arrays.
		/// </summary>
		protected static readonly string[] typeList = new string[]
		{
			"_fire",
			"_ice",
			"_thunder",
			"_poison"
		};

		/// <summary>
		/// Fades in and plays the sound at once, and defers the rest to the summon's init event.
		/// The summon is held AI-off, damage-ignoring and stealthed for the length of the start
		/// clip, then released.
		/// </summary>
		public virtual void summonEnter(Game_Role summon, Vector3 position, Game_Role role, Game_RoleSkill skill)
		{
			if (summon == null)
			{
				return;
			}
			if (this._fadeTime > 0.01f)
			{
				summon.fade(0f, 1f, this._fadeTime);
			}
			Ex.fmod_play("", this._sndSummon);
			summon._evtInit += delegate()
			{
				if (summon == null)
				{
					return;
				}
				if (_noAddToTeam)
				{
					GameRolesManager.remove(summon);
				}
				if (summon.rAi != null)
				{
					summon.rAi.to(false);
				}
				summon.rwIgnoreDamage = true;
				summon.rwStealth = true;
				float num = 0f;
				if (CommonCode.Ex.isNotNull(this._summonStartClip))
				{
					TrackEntry trackEntry = summon.changeAni(this._summonStartClip, false, true);
					if (trackEntry != null)
					{
						// Waits the clip's real length: a 1.2 s clip at time scale 2 gives 0.6 s.
						num = trackEntry.Animation.Duration / trackEntry.TimeScale;
					}
					// The slide from the caster to the spawn point happens only when a start clip
					// is set.
					if (this._moveEnterTime > 0f)
					{
						summon.rTrans.position = role.rTrans.position;
						summon.rTrans.DOMove(position, this._moveEnterTime, false);
					}
				}
				else
				{
					// Without a start clip the delay stays 0, so the release runs on the next
					// delayed call.
					summon.changeAni(summon.getBaseAni(eAniTypeBase.stand), true, true);
				}
				CommonCode.Ex.delayCall(summon, num, delegate()
				{
					if (summon != null)
					{
						summon.sumGenTime = Time.realtimeSinceStartup;
						if (role)
						{
							role.notify(new object[]
							{
								"msg_on_generateSummon",
								role,
								summon,
								skill
							});
						}
						if (summon.rAi != null)
						{
							summon.rAi.to(!this._noStartAi);
						}
						// Restores the summon's initial flags rather than forcing them off.
						summon.rwIgnoreDamage = summon.rInitIgnoreDamage;
						summon.rwStealth = summon.rInitStealth;
					}
				});
			};
		}

		public override object onMsg(params object[] rawData)
		{
			string msg = CommonCode.Ex.getVal<string>(rawData, 0, "");
			// The two messages carry the role at different indexes: 2 for a kill, 1 for a delete.
			if (msg.Equals("msg_on_kill"))
			{
				Game_Role killedRole = CommonCode.Ex.getVal<Game_Role>(rawData, 2, null);
				if (killedRole != null)
				{
					this._summonList.Remove(killedRole);
					if (this._skill.rSkillType == eRoleSkillType.cast)
					{
						this._skill.rSummonRoleList.Remove(killedRole);
					}
				}
			}
			else if (msg.Equals("msg_on_del"))
			{
				Game_Role deletedRole = CommonCode.Ex.getVal<Game_Role>(rawData, 1, null);
				if (deletedRole != null)
				{
					this._summonList.Remove(deletedRole);
					if (this._skill.rSkillType == eRoleSkillType.cast)
					{
						this._skill.rSummonRoleList.Remove(deletedRole);
					}
				}
			}
			return null;
		}

		private static System.Collections.IEnumerable _boneList = Const._boneList;
	}
}
