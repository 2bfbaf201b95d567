/*
 * Keeps a role's per-instance state and a set of small services built on it: merging incoming 3D
 * world messages into the shown list, throttling miss pop-ups, adding up damage by element, and
 * storing extra skill data. Extra skill data lives in _skillExDatas and is created lazily. When it
 * is read inside a level and a name is missing, the value is pulled from saved data and cached.
 * Notifications from a substitute role are redirected to its summoner, with the substitute swapped
 * for the summoner among the arguments.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Core;
using Spine;

namespace JalmeDex
{
	public partial class Game_Role : Game_Cell
	{

		[SerializeField]  private String _gameName = "unknown";
		[SerializeField] private String _gameDesc = "";

		public List<IGame_Role_SpStatusProp> rChangeSpStatus { get; } = new List<IGame_Role_SpStatusProp>();

		private Game_Role_SpStatusProperty[] _finalSpStatus =
			new Game_Role_SpStatusProperty[46];

		private HashSet<string> _deadAniList = new HashSet<string>();

		private Dictionary<eRoleFreezeIgoreType, float> _freezeIgnoreDic =
			new Dictionary<eRoleFreezeIgoreType, float>();

		public bool isCanRevive = true;
		private bool _canStep = true;
		private Vector3 _dir = Vector3.right;
		private HashSet<string> _tempList = new HashSet<string>();
		private int _curRemoveEquipIndex = -1;
		private Hashtable _randPropSkillDict = new Hashtable(32);
		private int _changeRtSkinCountMax = 4;

		private Dictionary<string, int> lastSuits = new Dictionary<string, int>();

		private Dictionary<string, int> spSuits = new Dictionary<string, int>();

		public Dictionary<string, int> rwBuffResistByTag = new Dictionary<string, int>(3);

		private class TempBaseSkillData
		{
			public Game_RoleSkill skill;
			public Game_RoleSkill motherSkill;
			public int exPower;
		}

		private List<TempBaseSkillData> _tempSkillList = new List<TempBaseSkillData>();

		private Hashtable _buffList = new Hashtable(8);

		private HashSet<Game_RoleBuff> _iconBuffs = new HashSet<Game_RoleBuff>();

		private ConcurrentDictionary<int, StringArrayCache> _runeStrCache =
			new ConcurrentDictionary<int, StringArrayCache>();

		private float _lostGoldenAngryInv = 1.0f;
		private float _hpRate = 1.0f;
		public bool _isShowStatus = true;

		Dictionary<long, LinkedList<Game_Role>> _summonBuffer = new Dictionary<long, LinkedList<Game_Role>>();

		private float _noFightTime = 5;

		private List<Ui_3dWorld_Cell> msgGos = new List<Ui_3dWorld_Cell>();

		private List<Ui_3dWorld_Cell> addGos = new List<Ui_3dWorld_Cell>(); 


        public void Remove3DMsg(Ui_3dWorld_Cell msgGo)
        {
	        if (msgGos.Contains(msgGo)) msgGos.Remove(msgGo);
        }
        /// <summary>
        /// Merges pending messages from addGos into msgGos. For each pending entry, msgGos is
        /// scanned and null or inactive entries are dropped. Older entries that share the pending
        /// entry's name but are different objects are removed and destroyed, so the incoming
        /// message replaces them. Active pending entries are then appended.
        /// </summary>
        private void doCheckMsgs()
        {
	        //remove same things
	        foreach (var gro in addGos)
	        {
		        if (gro == null) continue;
		        // Walking backward keeps removals from shifting indexes that have not been visited
		        // yet.
		        for (int i = msgGos.Count - 1; i >= 0; i--)
		        {
			        // Guard in case an earlier removal shrank the list below i.
			        if (i >= msgGos.Count) continue;
			        var msgGo = msgGos[i];
			        //del fail things
			        if (msgGo == null || !msgGo.isActiveAndEnabled)
			        {
				        msgGos.Remove(msgGo);
				        continue;
			        }
			        if (msgGo.name == gro.name && msgGo != gro)
			        {
				        msgGos.Remove(msgGo);
				        msgGo?.call_destroy();
			        }
		        }
	        }

	        //add new things
	        foreach (var gro in addGos)
	        {
		        if(gro == null || !gro.isActiveAndEnabled) continue;
		        msgGos.Add(gro);
			 
	        }
	        
	        // Clearing means each pending message is merged only once.
	        addGos.Clear();
        }

        /// <summary>
        /// Returns true at most once per _showTimeInv seconds of real time, and records that
        /// moment. It uses realtimeSinceStartup, so game time scaling does not affect it. For
        /// example, with a last miss at 10.0 and a 0.4 interval, a call at 10.3 returns false and a
        /// call at 10.41 returns true.
        /// </summary>
        public bool canShowMiss()
        {
	        if (Time.realtimeSinceStartup > _lastMissTime + _showTimeInv)
	        {
		        _lastMissTime = Time.realtimeSinceStartup;
		        return true;
	        }

	        return false;
        }


		private float _showTimeInv = 0.4f;


		public float sumGenTime { get; set; } = 0;
		public bool isMergeRole { get; set; }

		public int rwSpBossLv
		{
			get => _exMon_SpBossLv;
			set => _exMon_SpBossLv = value;
		}


		Dictionary<eElemType, float> damageRecords = new Dictionary<eElemType, float>();

		/// <summary>
		/// Keeps a running total per element. Adding 10 and then 5 for the same type makes
		/// getDamage return 15, and a type never added reads as 0 until clearDamages empties every
		/// total.
		/// </summary>
		public void addDamage(eElemType type, float damage)
		{
			if (damageRecords.ContainsKey(type))
				damageRecords[type] += damage;
			else
			{
				damageRecords.Add(type, damage);
			}
		}

		public float getDamage(eElemType type)
		{
			if (damageRecords.ContainsKey(type)) return (damageRecords[type]);
			return 0;
		}

		public void clearDamages()
		{
			damageRecords.Clear();
		}


		public bool rIsNatureMonster => _isNatureMonster;
		public Hashtable RSkillEcData => _skillExDatas;

		/// <summary>
		/// Copies every entry of exData into _skillExDatas, creating the table on the first key.
		/// With an empty exData the table is left as it was, possibly null. Hashtable.Add throws if
		/// a key is already present.
		/// </summary>
		public void initSkillExData(Hashtable exData)
		{
			foreach (var key in exData.Keys)
			{
				if (_skillExDatas == null) _skillExDatas = Ex.sync(new Hashtable(1));
				_skillExDatas.Add(key, exData[key]);
			}
		}

		/// <summary>
		/// Insert or overwrite, so calling it repeatedly with the same name keeps one entry holding
		/// the latest data.
		/// </summary>
		public void setSkillExData(string name, string data)
		{
			if (_skillExDatas == null) _skillExDatas = Ex.sync(new Hashtable(1));
			if (_skillExDatas.ContainsKey(name))
				_skillExDatas[name] = data;
			else
			{
				_skillExDatas.Add(name, data);
			}
		}

		/// <summary>
		/// Outside a level this always gives an empty string. Inside a level a missing name is
		/// looked up in saved skill data and cached on success. A null lookup caches nothing, so
		/// the next call queries saved data again.
		/// </summary>
		public string getSkillExData(string skillName)
		{
			if (!Game_Level.rIsInLevel) return "";

			if (_skillExDatas == null || !_skillExDatas.ContainsKey(skillName))
			{
				var val = Game_SaveLoad.GetSkillData(skillName);
				if (val != null)
				{
					setSkillExData(skillName, val);
					return val;
				}

				return "";
			}

			// A stored value that is not a string, for example one copied in by initSkillExData,
			// comes back as null here.
			return _skillExDatas[skillName] as string;
		}

		public override void DealNotify(params object[] rawData)
		{
			// A substitute never handles notifications itself. It forwards them to its summoner,
			// or logs an error and drops them when there is no summoner.
			if (_misc.IsSubstitute)
			{
				if (rwSummoner != null)
				{
					// 命令就是命令，
					for (int i = 0; i < rawData.Length; i++)
					{
						Game_Role rsender = rawData[i] as Game_Role;
						if (rsender != null && rsender == this)
						{
							// Rewrites the caller's array in place, so receivers see the summoner
							// where the substitute was passed.
							rawData[i] = rwSummoner;
						}
					}

					rwSummoner.RealNotify(rawData);
				}
				else
				{
					Debug.LogError(" 不应该走到这里来哦!! ");
				}

				return;
			}

			RealNotify(rawData);
		}
	}
}
