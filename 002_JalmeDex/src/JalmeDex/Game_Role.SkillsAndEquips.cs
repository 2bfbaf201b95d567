/*
 * Builds and swaps the runtime skill objects and equipment of a role. Cast skills sit in the
 * _rtSkills list by slot. Passive and sp skills sit in dictionaries keyed by a string: a prefab
 * name, a perk skill name, or an item id joined to a skill name. Each instance is made from a
 * prefab, given this role through init and parented under _trans. Equipping goes through
 * SetEquipment, which calls itemEquip with bActive false to take off the old item, stores the new
 * item string, and calls itemEquip again to add its random-property, legend, skin and bound
 * skills; it then recalculates role data and sends msg_on_roleEquipsChange. setPerks and itemEquip
 * register keys in _rtPerks and _rtLegends, and checkNeedSkill makes setPassiveSkill and
 * setSpSkill keep those keys in place instead of replacing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine.Unity;
using UnityEngine;


namespace JalmeDex
{
	public partial class Game_Role : Game_Cell
	{
        /// <summary>
        /// Holds a copy of the last perk table given to setPerks. It is stored even when the
        /// perk-count check in setPerks rejects the table.
        /// </summary>
        public Hashtable rwCurPerks { get; set; }

		/// <summary>
		/// Makes live skill instances from the _skills, _passiveSkills and _spSkills prefab arrays.
		/// When an array is empty, its runtime collection is left as it was.
		/// </summary>
		public void initSkills(bool reCal = false)
		{
            // Monster skills are added once, before the arrays are read, so they become part of
            // this build.
            if (isMonSkillsAdded == false)
            {
                addMonSkills();
            }

            if (_skills.Length > 0)
			{
                // The list is replaced, so slots from an earlier build are dropped. Capacity is
                // only a hint, because prefabs of the wrong type are skipped.
                _rtSkills = new List<Game_RoleSkill>(_skills.Length);
				foreach (var item in _skills)
				{
					var obj = item.loaded;
					var skill = GameObject.Instantiate(obj).GetComponent<Game_RoleSkill>();

					// An entry in the cast array whose component is not a cast skill is destroyed
					// and logged, so it never reaches _rtSkills.
					if (skill.rSkillType != eRoleSkillType.cast)
					{
						Ex.log(skill.name, Color.red, "is not cast skill : ");
						Ex_GameObject.safeDestory(skill.gameObject);
						continue;
					}

					// The instance takes the prefab name, without Unity's clone suffix, so that
					// name comparisons in setSkill and setPassiveSkill match.
					skill.name = obj.name;
					skill.init(this);
					var trans = skill.transform;
					trans.parent = _trans;
					trans.localScale = Vector3.one;
					trans.localPosition = Vector3.zero;
					// Clears any rune data, so the skill starts from its base values.
					skill.setRuneData(null);

					_rtSkills.Add(skill);
				}
            }

            if (_passiveSkills.Length > 0)
			{
				// 前置修改属性
                var tempData = rBaseData.Clone() as Game_Role_Property[];
				// Only the global player keeps this pre-modified copy.
				if(this == GameRolesManager.rwPlayer)
				{
					_playerTempData = tempData;
				}

				_rtPassvieSkills = new Dictionary<string, Game_RoleSkill>(16);
				foreach (var item in _passiveSkills)
				{
					var obj = item.loaded;
					var skill = GameObject.Instantiate(obj).GetComponent<Game_RoleSkill>();

					if (skill.rSkillType != eRoleSkillType.passvie)
					{
						Ex.log(skill.name, Color.red, "is not passive skill : ");
						Ex_GameObject.safeDestory(skill.gameObject);
						continue;
					}

					skill.name = obj.name;
					skill.init(this);
					// Each passive skill adds its effect to the same tempData clone, so the
					// effects stack in array order.
					skill.passive_affect(tempData, true);
					var trans = skill.transform;
					trans.parent = _trans;
					trans.localScale = Vector3.one;
					trans.localPosition = Vector3.zero;
					skill.setRuneData(null);


					// The key is the prefab name, so a second prefab with the same name replaces
					// the first entry in the dictionary.
					_rtPassvieSkills.AddOrReplace(obj.name, skill);
                }
            }

			if (_spSkills.Length > 0)
			{
                _rtSpSkills = new Dictionary<string, Game_RoleSkill>(16);
				foreach (var item in _spSkills)
				{
					var obj = item.loaded;
					var skill = GameObject.Instantiate(obj).GetComponent<Game_RoleSkill>();

					if (skill.rSkillType != eRoleSkillType.sp)
					{
						Ex.log(skill.name, Color.red, "is not sp skill : ");
						Ex_GameObject.safeDestory(skill.gameObject);
						continue;
					}

					skill.name = obj.name;
					skill.init(this);
					var trans = skill.transform;
					trans.parent = _trans;
					trans.localScale = Vector3.one;
					trans.localPosition = Vector3.zero;
					skill.setRuneData(null);


					_rtSpSkills.AddOrReplace(obj.name, skill);
                }
			}

            // Season property skills are enabled unless the banSeasonProp status value is the
            // string "1".
            SeasonProperty.SPUtil.InitSeasonPropertiesSkill(this, !rFinalSpStatus[(int)eRoleSpStatusPropType.banSeasonProp]._val.Equals("1"));
            if (reCal)
            {
                // Recalculation is optional, because callers that change more state first can
                // recalculate once at the end.
                reCalRoleData(false);
            }
		}

        /// <summary>
        /// Appends six empty slots after the base cast skills. setSkill reaches them through the
        /// offset _skills.Length + index.
        /// </summary>
        public void initPlayerSkillsSlot()
        {
            for (int i = 0; i < 6; i++)
            {
                _rtSkills.Add(null);
            }
        }

        /// <summary>
        /// Sets zCd to 0 on every cast skill that is present. Empty slots are skipped.
        /// </summary>
        public void instCdAllSkills()
        {
            foreach (var skill in _rtSkills)
            {
                if (skill == null)
                {
                    continue;
                }
                skill.rBaseData.setProp(eRoleSkillPropType.zCd, 0f);
            }
        }
		
		/// <summary>
		/// Replaces the role's perk skills. Each perk maps to the skill it binds, and the number of
		/// perks that bind the same skill becomes that skill's exPower.
		/// </summary>
		public void setPerks(Hashtable perks, bool bActive = true, ArenaRoleInfo roleInfo = null,SeasonInfoData seasonInfo = null, bool isBanS7 = false)
      {
          if (perks == null || this == null)
              return;

          //如果当前赛季模式，解锁模式都需要这样设置
          rwCurPerks = perks.Clone() as Hashtable;

          // For the level's player, the saved perk state can force every perk to be added
          // inactive.
          if (Game_Level.rwInst.rPlayer == this && Game_SaveLoad.getPerksState())
          {
              bActive = false;
          }
          if (roleInfo != null)
          {
              //先要判断一下数量是否可用
              if (perks.Count > (roleInfo._roleLv + Vals.Inst._exVals._exPerkMaxCount))
              {
                  Game_ExFunc.sendGaCheat($"{roleInfo._userId.ToString()}_A", "perks");
                  return;
              }
          }

          // The season score is taken only when the info is for the season currently saved.
          if (seasonInfo != null && seasonInfo._sId == Game_SaveLoad.rwSeasonIndex)
          {
              _seasonAchvScore = seasonInfo._sScore;
          }

          var scrollTmps = new Hashtable(32);
          // _rtPerks is emptied first, so checkNeedSkill no longer protects perk keys while they
          // are rebuilt below.
          _rtPerks.Clear();
          foreach (DictionaryEntry item in perks)
          {
              Data_Perk cfg = Vals.Inst.getPerk(item.Key as string);
              if (cfg == null) continue;
              // Counts perks per bound skill. Example: two perks that both bind skill S give
              // scrollTmps[S] = 2, so S is set with exPower 2.
              int val = Ex.getVal(scrollTmps, cfg._bindSkill.rResName, 0);
              scrollTmps[cfg._bindSkill.rResName] = val + 1;
          }
          foreach (DictionaryEntry item in scrollTmps)
          {
              var skillName = item.Key as string;
              var pfb = Game_RoleSkill.getPfb(skillName);
              if (pfb == null)
              {
                  Ex.log("失效技能：" + skillName + " 要拉一下vals！", Color.red);
                  continue;
              }

              bool isActive = bActive;
              if (isBanS7)
              {
                  // Each skill on the season-7 ban list is added inactive, with its name passed as
                  // null.
                  var s7BanList = Season7.S7Config.instance.data.banPerks;
                  foreach (var banPerk in s7BanList)
                  {
                      if (skillName == banPerk)
                      {
                          isActive = false;
                          break;
                      }
                  }
              }
              
              if (pfb.rSkillType == eRoleSkillType.passvie)
              {

                  if (isActive == false)
                  {
                      // The key leaves _rtPerks before the null set, so checkNeedSkill does not
                      // keep the old instance alive.
                      _rtPerks.Remove(skillName);
                  }
                  // The perk skill name is also the dictionary key. A null name removes any
                  // instance under that key.
                  var skill = setPassiveSkill(skillName, isActive ? skillName : null, null, (int)item.Value);
                  if (isActive)
                  {
                      _rtPerks[skillName] = skill;
                  }
              }
              else if (pfb.rSkillType == eRoleSkillType.sp)
              {
                  if (isActive == false)
                  {
                      _rtPerks.Remove(skillName);
                  }
                  var skill = setSpSkill(skillName, isActive ? skillName : null, null, (int)item.Value);

                  if (isActive)
                      _rtPerks[skillName] = skill;
              }
          }
          // Role data is recalculated once, after every perk skill is in place.
          reCalRoleData();
      }

      /// <summary>
      /// Only stores the prefab arrays. initSkills turns them into instances.
      /// </summary>
      public void setSkills(RefGameObject[] skills) { _skills = skills; }
		public void setPassiveSkills(RefGameObject[] skills) { _passiveSkills = skills; }
		

		/// <summary>
		/// index
		/// <0:橙色技能
		/// </summary>
		public Game_RoleSkill setSkill(int index, string skillName, object[] runeData = null, string[] fromItemData = null)
		{
			// index is an offset from the end of the base cast skills. Example: with 2 base
			// skills, index 1 gives slot 3 and index -1 gives slot 1, the last base skill.
			int realIndex = _skills.Length + index;
			Game_RoleSkill curSkill = _rtSkills[realIndex];
			if (curSkill != null)
			{
				// Same skill name in the slot: only the rune data is refreshed, and the existing
				// instance is kept.
				if (curSkill.name.Equals(skillName))
				{
					curSkill.setRuneData(runeData);
					Ex.log(string.Format("{0} refresh", curSkill.name));
					return curSkill;
				}

                // A skill that is in action is stopped before unInit.
                if (_actionSkill == curSkill)
                {
                    actionStop(curSkill);
                }
                
                curSkill.unInit();

                // The old object is destroyed after a short delay instead of at once. The slot is
                // cleared straight away below.
                Ex.delayCallAbsLite(0.01f, () =>
				{
                    if(curSkill!=null)
                        Ex_GameObject.safeDestory(curSkill.gameObject);
                });
				_rtSkills[realIndex] = null;
			}
		
			// A null or empty name just empties the slot and returns null.
			if (Ex.isNull(skillName)) return null;
			
			var pfb = Game_RoleSkill.getPfb(skillName);
			var skill = GameObject.Instantiate(pfb);

			skill.name = pfb.name;
			skill.init(this);
			skill.rwFromItemData = fromItemData;
			if (fromItemData != null)
			{
				// The second field of the item data is the equip save string, and its quality is
				// copied onto the skill.
				var tempSave = Game_ItemEquip_Save.loadStr(fromItemData[1]);

				skill.rwFromItemQuality = (int)tempSave._quality;
			}
			

			var trans = skill.transform;
			trans.parent = _trans;
			trans.localScale = Vector3.one;
			trans.localPosition = Vector3.zero;
			_rtSkills[realIndex] = skill;

			skill.setRuneData( runeData);

			// When this skill's name matches the main-attack name recorded by itemEquip, it
			// becomes _mainAttackSkill.
			if (_mainAttackSkillName == skill.name)
			{
				_mainAttackSkill = skill;
			}


			return skill;
		}


		/// <summary>
		/// 清理特定key前缀的被动和sp技能
		/// </summary>
		public void RemovePassiveOrSpSkillWithPreKey(string preKey)
		{
			// Matching keys are gathered into _tempList first, because removing from a dictionary
			// while enumerating its Keys throws.
			_tempList.Clear();
			if (_rtPassvieSkills != null)
			{
				foreach (string key in _rtPassvieSkills.Keys)
				{
					if (key != null && key.StartsWith(preKey))
						_tempList.Add(key);
				}
				foreach (var key in _tempList)
				{
					var skill = _rtPassvieSkills.GetValue(key, null);
					if (skill != null)
					{
						skill.unInit();
						Destroy(skill.gameObject);
					}
					_rtPassvieSkills.Remove(key);
				}
				_tempList.Clear();
			}
			if (_rtSpSkills != null)
			{
				foreach (string key in _rtSpSkills.Keys)
				{
					if (key != null && key.StartsWith(preKey))
						_tempList.Add(key);
				}
				foreach (var key in _tempList)
				{
					var skill = _rtSpSkills.GetValue(key, null);
					if (skill != null)
					{
						skill.unInit();
						Destroy(skill.gameObject);
					}
					_rtSpSkills.Remove(key);
				}
				_tempList.Clear();
			}
		}
		/// <summary>
		/// Sends the call to the passive or sp dictionary based on the prefab's skill type. An
		/// empty name clears the key in both dictionaries. An unknown prefab, or a cast-type
		/// prefab, returns null and changes nothing.
		/// </summary>
		public Game_RoleSkill SetPassiveOrSPSkill(string key, string skillName = null, object[] runeData = null, int exPower = 0, string[] fromItemData = null)
		{
			if (string.IsNullOrEmpty(skillName))
			{
				setPassiveSkill(key, skillName, runeData, exPower, fromItemData);
				setSpSkill(key, skillName, runeData, exPower, fromItemData);
				return null;
			}

			var pfb = Game_RoleSkill.getPfb(skillName);
			if (pfb == null)
			{
				return null;
			}
			if (pfb.rSkillType == eRoleSkillType.passvie)
			{
				return setPassiveSkill(key, skillName, runeData, exPower, fromItemData);
			}
			else if (pfb.rSkillType == eRoleSkillType.sp)
			{
				return setSpSkill(key, skillName, runeData,exPower, fromItemData);
			}
			return null;
		}
		/// <summary>
		/// True when the key belongs to a perk or a legend property. Such keys are kept by
		/// setPassiveSkill and setSpSkill instead of being replaced.
		/// </summary>
		bool checkNeedSkill(string key)
		{
			if (_rtPerks != null && _rtPerks.ContainsKey(key))
			{
				return true;
			}
			if (_rtLegends != null && _rtLegends.ContainsKey(key))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Puts skillName under key in the passive dictionary. Outcomes: refresh when the name is
		/// the same, toggle and keep for a protected key, otherwise destroy the old instance and
		/// make a new one. A null skillName only removes.
		/// </summary>
		public Game_RoleSkill setPassiveSkill(string key, string skillName = null, object[] runeData = null, int exPower = 0, string[] fromItemData = null)
		{
			if (Ex.isNull(key))	return null;

            if(_rtPassvieSkills == null)
                _rtPassvieSkills = new Dictionary<string, Game_RoleSkill>(16);


			Game_RoleSkill rtSkill;
			_rtPassvieSkills.TryGetValue(key, out rtSkill);

			if (rtSkill != null)
			{
				// Same name: rune data and exPower are updated in place, and the instance is kept.
				if (rtSkill.name == skillName)
				{
					rtSkill.setRuneData(runeData, exPower);
					return rtSkill;
				}
				else
				{
					// A perk or legend key keeps its instance, even when skillName is null. The
					// instance is only switched off and on again.
					if (checkNeedSkill(key))
					{
						rtSkill.to(false);
						rtSkill.to(true);
						return rtSkill;
					}

					// An action skill is stopped through actionStop when it is the current action,
					// and through stopAction otherwise.
					if (rtSkill.isActionSkill())
					{

						if (_actionSkill == rtSkill)
						{
							actionStop(rtSkill);
						}
						else
						{
							rtSkill.stopAction(true);
						}
					}
					rtSkill.unInit();
					Ex_GameObject.safeDestory(rtSkill.gameObject);
					_rtPassvieSkills.Remove(key);
				}
			}

			if (Ex.isNull(skillName)) return null;

			var pfb = Game_RoleSkill.getPfb(skillName);
			var skill = GameObject.Instantiate(pfb);

			skill.name = pfb.name;
			skill.init(this);
			skill.rwFromItemData = fromItemData;
			
			var trans = skill.transform;
			trans.parent = _trans;
			trans.localScale = Vector3.one;
			trans.localPosition = Vector3.zero;
			if (_rtPassvieSkills.ContainsKey(key))
			{
				_rtPassvieSkills[key] = skill;
			}
			else
			{
				_rtPassvieSkills.Add(key, skill);
			}

			skill.setRuneData( runeData, exPower);
			return skill;
		}

		/// <summary>
		/// Same flow as setPassiveSkill but without the action stop, and there is no null-key check
		/// before the dictionary lookup.
		/// </summary>
		public Game_RoleSkill setSpSkill(string key, string skillName = null, object[] runeData = null, int exPower = 0, string[] fromItemData = null)
		{
			if(this._rtSpSkills == null)
                this._rtSpSkills = new Dictionary<string, Game_RoleSkill>(16);

			Game_RoleSkill rtSkill;
			_rtSpSkills.TryGetValue(key, out rtSkill);

			if (rtSkill != null)
			{
				if (rtSkill.name == skillName)
				{
					rtSkill.setRuneData(runeData, exPower);
					return rtSkill;
				}
				else
				{
					if (checkNeedSkill(key))
					{
						rtSkill.to(false);
						rtSkill.to(true);
						return rtSkill;
					}
					rtSkill.unInit();
					Ex_GameObject.safeDestory(rtSkill.gameObject);
					_rtSpSkills.Remove(key);
				}
			}

			if (Ex.isNull(skillName)) return null;

			var pfb = Game_RoleSkill.getPfb(skillName);
			var skill = GameObject.Instantiate(pfb);

			skill.name = pfb.name;
			skill.init(this);
			skill.rwFromItemData = fromItemData;

			var trans = skill.transform;
			trans.parent = _trans;
			trans.localScale = Vector3.one;
			trans.localPosition = Vector3.zero;
			_rtSpSkills[key] = skill;

			skill.setRuneData(runeData, exPower);

			return skill;
		}
		
		/// <summary>
		/// Removes the skill under key from the dictionary picked by type. Any type other than
		/// passive goes to the sp dictionary.
		/// </summary>
		public void removeRandSkill(string key, eRoleSkillType type)
		{
			if (type == eRoleSkillType.passvie)
				setPassiveSkill(key, null);
			else
				setSpSkill(key, null);
		}

		public void removeAllEquip()
		{
			_equips = null;
		}

		/// <summary>
		/// Calls setEquip for each index with rtRefresh off, then refreshes the skin at most once
		/// at the end.
		/// </summary>
		public void setEquips(object[] equips, bool refreshSkin = true)
		{
			Ex.loop(equips.Length, (i) => { 
				setEquip(i, equips[i] as string, false); 
			});

			if (refreshSkin)
			{
				refreshRtSkin();
			}
		}
		public string[] rEquips { get { return _equips; } }

		/// <summary>
		/// 强制刷新
		/// </summary>
		public void ForceRefreshEquips()
		{
			// Clears each skill built from summed random properties, then empties the totals.
			foreach (DictionaryEntry item in _randPropSkillDict)
			{
				var skillName = item.Key as string;
				SetPassiveOrSPSkill(skillName, null);
			}
			_randPropSkillDict.Clear();

			// forceRefresh makes each equipped item be taken off and put back on, even though its
			// string is unchanged.
			Ex.loop(_equips.Length, (i) => {
				SetEquipment(i, _equips[i],true, false);
			});

			// Six nulls take every slot off, then the saved equipment is applied.
			setEquips(new object[6]);
			setEquips(Game_SaveLoad.rEquips);
		}
		/// <summary>
		/// Same as SetEquipment without forcing. An item string equal to the current one does
		/// nothing.
		/// </summary>
		public void setEquip(int index, string itemStr, bool rtRefresh = true, int updateStrIndex = -1)
		{
			SetEquipment(index, itemStr, false, rtRefresh, updateStrIndex);
		}

		/// <summary>
		/// Puts an item string into one equip slot. A null string only takes the old item off.
		/// updateStrIndex only rewrites stored strings. The cast skill's cooldown and burst count
		/// survive a re-equip of the same item.
		/// </summary>
		public void SetEquipment(int index, string itemStr, bool forceRefresh, bool rtRefresh = true, int updateStrIndex = -1)
		{
			if (_equips == null)
			{
				_equips = new string[6];
			}


			// -100 is the marker for "no earlier skill found". The cooldown restore below checks
			// for it with val < -99.
			var val = -100f;
			var brustCount = -1;
			if (Ex.isNotNull(itemStr))
			{
				var oldItemData = Ex.toItemData(itemStr);
				// Finds the cast skill built from this same item, matched on item id and on the
				// save's _id, so its zCd and rwOutBrustCount can be carried over.
				Predicate<Game_RoleSkill> match = (val) =>
				{
					if (val == null) return false;
					if (val.rwFromItemData == null) return false;
					if (val.rwFromItemData[0] != oldItemData[0]) return false;
					if (Game_ItemEquip_Save.loadStr(val.rwFromItemData[1])._id != Game_ItemEquip_Save.loadStr(oldItemData[1])._id) return false;
					return true;
				};

				var skill = this._rtSkills.Find(match);
				if (skill != null)
				{
					val = Ex.getProp(skill.rBaseData, eRoleSkillPropType.zCd,true);
					brustCount = skill.rwOutBrustCount;
					skill.isActived();
				}
			}

			bool isNeedRefreshRt = false;
			string oldItemStr = _equips[index];
			if (Ex.isNotNull(oldItemStr))
			{
				// Without forceRefresh, equipping the same string again returns at once.
				if (forceRefresh == false && oldItemStr == itemStr)
				{
					return;
				}

				// With updateStrIndex set, only the stored string is rewritten, and skills are not
				// rebuilt.
				if (Ex.isNotNull(itemStr) && updateStrIndex != -1)
				{
					if (updateStrIndex == 0)
					{
						// When both hand slots hold the same string, as a two-handed item does,
						// updating index 0 rewrites both.
						var mainItemStr = _equips[(int) eItemEquipType.hand_one];
						var otherItemStr = _equips[(int) eItemEquipType.hand_other];
						if (otherItemStr == mainItemStr)
						{
							_equips[0] = itemStr;
							_equips[1] = itemStr;
						}
						else
						{
							_equips[updateStrIndex] = itemStr;
						}

					}
					else
					{
						_equips[updateStrIndex] = itemStr;
					}

					return;
				}
				else
				{
					//还要判断是否曾经触发过换图
					isNeedRefreshRt = true;

					var oldItemData = Ex.toItemData(oldItemStr);
					var oldPfb = Game_Item.getPfb(oldItemData[0]) as Game_ItemEquip;
					if (oldPfb == null)
					{
						return;
					}
					
					// _curRemoveEquipIndex is set only while the old item is being taken off, then
					// reset to -1.
					_curRemoveEquipIndex = index;
					// Calls itemEquip with bActive false on the old item's data, which undoes its
					// skills and skin.
					itemEquip(index, oldPfb, oldItemData, false);
					_curRemoveEquipIndex = -1;
					// A two-handed item fills both hand slots, so removing it clears both.
					if (oldPfb.rEquipType == eItemEquipType.hand_two)
					{
						_equips[(int) eItemEquipType.hand_one] = null;
						_equips[(int) eItemEquipType.hand_other] = null;
					}
					else
					{
						_equips[index] = null;
					}
				}
			}
				

			if (Ex.isNull(itemStr))
			{
				// Non-short-circuit &: the skin is refreshed only when an old item was removed and
				// rtRefresh is on.
				if (rtRefresh & isNeedRefreshRt)
				{
					refreshRtSkin();
				}
				this.reCalRoleData();
				notify("msg_on_roleEquipsChange");
				return;
			}

			var itemData = Ex.toItemData(itemStr);
			var pfb = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;

			if (pfb == null)
			{
				Ex.log("无效装备：" + itemData[0], Color.red);
				_equips[index] = null;
				if (rtRefresh & isNeedRefreshRt)
				{
					refreshRtSkin();
				}
				this.reCalRoleData();
				notify("msg_on_roleEquipsChange");
				return;
			}

			// Keeps the ratio of rtAngry to angry, or 0 when angry is at most 0. Example: 50/200 =
			// 0.25; if equipping raises angry to 240, rtAngry becomes 60.
			var hpRate = getFData().getProp( eRolePropType.angry, this) <= 0
				? 0
				: getFData().getProp( eRolePropType.rtAngry, this) / getFData().getProp( eRolePropType.angry, this);

			if (pfb.rEquipType == eItemEquipType.hand_two)
			{
				// Recursive unequips empty both hand slots, with their skills, before the
				// two-handed item takes both.
				setEquip((int) eItemEquipType.hand_one, null, false);
				setEquip((int) eItemEquipType.hand_other, null, false);
				_equips[(int) eItemEquipType.hand_one] = itemStr;
				_equips[(int) eItemEquipType.hand_other] = itemStr;
			}
			else
			{
				_equips[index] = itemStr;
			}

			itemEquip(index, pfb, itemData);

			if (rtRefresh)
			{
				refreshRtSkin();
			}
			this.reCalRoleData();


			//更新血量比例
			getFData().setProp( eRolePropType.rtAngry, getFData().getProp( eRolePropType.angry, this) * hpRate);
			notify("msg_on_roleEquipsChange");

			// The new cast skill is matched on item id only. The burst count becomes -1 when no
			// earlier skill was found.
			var newSkill = this._rtSkills.Find((val) =>
			{
				return val != null && val.rwFromItemData != null && val.rwFromItemData[0] == Ex.toItemData(itemStr)[0];
			});

			if (newSkill != null)
			{
				// With no saved cooldown the skill's cooldown is reset. Otherwise the captured zCd
				// is restored.
				if (val < -99)
				{
					newSkill.cdReset(false);
				}
				else
				{
					newSkill.rBaseData.setProp(eRoleSkillPropType.zCd, val);
				}

				newSkill.rwOutBrustCount = brustCount;
				
			}
		}

		/// <summary>
		/// Adds the equip's base properties. Unless the banSuit status value is "1", it also counts
		/// the item's suit and extra-suit names in spSuits.
		/// </summary>
		void itemModProps(Game_ItemEquip equip, Game_ItemEquip_Save itemSave, bool bActive)
		{
			RtEquipUtil.CalPlayerBaseProperties(this, equip, itemSave, bActive);


            //如果激活随机属性，则不生效
            if (!rFinalSpStatus[(int)eRoleSpStatusPropType.banSuit]._val.Equals("1"))
            {
                var suitName = itemSave._suitName;

                var suitCount = 1;
                //双手武器算2套
                if (equip.rEquipType == eItemEquipType.hand_two)
                {
                    // A two-handed weapon adds 2 to each of its suits. Example: a two-handed item
                    // with suit A gives spSuits[A] += 2.
                    suitCount = 2;
                }
                if (Ex.isNotNull(suitName))
                {
                    if (spSuits.ContainsKey(suitName))
                    {
                        spSuits[suitName] += suitCount;
                    }
                    else
                    {
                        spSuits.Add(suitName, suitCount);
                    }
                }

                suitName = itemSave._exSuitName;
                if (Ex.isNotNull(suitName))
                {
                    if (spSuits.ContainsKey(suitName))
                    {
                        spSuits[suitName] += suitCount;
                    }
                    else
                    {
                        spSuits.Add(suitName, suitCount);
                    }
                }
            }
        }
        
        public Game_ItemEquip rwMainAniWP { get; set; }

		/// <summary>
		/// Adds (bActive true) or removes (bActive false) everything an equip brings:
		/// random-property and legend skills, skin animation, base skill and bound skill.
		/// </summary>
		void itemEquip(int slotIndex, Game_ItemEquip equip, string[] itemData, bool bActive = true)
		{
			Game_ItemEquip_Save itemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
            // Helper that adds or removes one property skill. It takes the property config, skill
            // name, power and a legend flag.
            Action<Data_ItemRandProp, string, int,bool> setPassOrSPSkill = (propCfg, skillName, exPower, isLegend) =>
            {
                string key = string.Empty;
                // Bound properties get a key per item, "{itemId}_{skillName}", so each item owns
                // its own instance.
                if (propCfg._isBindCurrentSkill || Ex.isNotNull(propCfg._bindSkillName))
                {
                    key = string.Format("{0}_{1}", itemSave._id, skillName);
                    if (bActive)
                    {
						var newSkill = SetPassiveOrSPSkill(key, skillName,null,exPower, itemData);
						newSkill.bindSkill(propCfg, itemSave._id, exPower);
                        if (isLegend)
                        {
                            _rtLegends[skillName] = newSkill;
                        }
                    }
                    else
                    {
                        var skill = _rtPassvieSkills.GetValue(key, null);
                        if (skill)
                        {
                            skill.bindSkill(propCfg, itemSave._id, exPower, false);
                            // On removal the instance is destroyed only once no binding remains on
                            // it.
                            if (!skill.hasBindSkill())
                            {
                                if (isLegend)
                                {
                                    _rtLegends.Remove(skillName);
                                }
                                setPassiveSkill(key, null);
                            }
                        }
                        else if (_rtSpSkills.TryGetValue(key, out skill))
                        {
                            skill.bindSkill(propCfg, itemSave._id, exPower, false);
                            if (!skill.hasBindSkill())
                            {
                                if (isLegend)
                                {
                                    _rtLegends.Remove(skillName);
                                }
                                setSpSkill(key, null);
                            }
                        }
                    }

                }
                else
                {
                    key = skillName;
                    // Unbound properties share the key skillName, and their power is summed across
                    // items. Example: two items of 5 give 10; removing one gives 5; reaching 0 or
                    // less removes the entry.
                    exPower = Ex.getVal(_randPropSkillDict, key, 0) + (bActive?1:-1) * exPower;
                    if (exPower <= 0)
                        _randPropSkillDict.Remove(key);
                    else
                        _randPropSkillDict[key] = exPower;
                    if (isLegend)
                    {
                        // The legend entry leaves _rtLegends before the clear, so checkNeedSkill
                        // does not block it.
                        _rtLegends.Remove(skillName);
                    }
                    // The old instance is cleared, then rebuilt below with the new total power.
                    this.SetPassiveOrSPSkill(key, null, null, 0);
                    if (bActive || exPower >0)
                    {
                        var newSkill = this.SetPassiveOrSPSkill(key, skillName, null, exPower, itemData);
                        if (isLegend)
                        {
                            _rtLegends[skillName] = newSkill;
                        }
                    }

                }
            };
            //随机属性
            if (itemSave.hasRandProps())
            {
                foreach (object[] data in itemSave.getRandProps())
                {
                    string skillName = Ex.getVal(data, 1, "");

                    var skill = Game_RoleSkill.getPfb(skillName);
                    if (skill == null) continue;

                    string key = Ex.getVal(data, 0, "");

                    Data_ItemRandProp propCfg = Vals.Inst.getItemRandProp(key);
                    if (propCfg == null)
                    {
                        Ex.log("无效的随机属性： " + key, Color.red);
                        continue;
                    }

					// Field 4 is a multiplier and field 3 an integer, and both go into
					// getRateValI. A multiplier above 1 is reported through sendGaCheat but still
					// used.
					var mul = Ex.getVal(data, 4, 0f);
					if(mul > 1)
					{
						Game_ExFunc.sendGaCheat(Game_SaveLoad.rwRoleId + "_" + mul.ToString(), "randProps");
					}

					int num = propCfg.getRateValI( Ex.getVal(data, 4, 0f), Ex.getVal(data, 3, 0));

                    //发光专武倍率
                    #region
                    string randPropName=  Ex.getVal(data, 0, "");
                    // The property power is scaled by CalRandomPSkillMul and then cut to an int.
                    // Example: 10 × 1.25 gives 12.
                    float r = RtEquipUtil.CalRandomPSkillMul(this, equip, randPropName);
                    num = (int)(num * r);
					#endregion
					
					setPassOrSPSkill(propCfg, skill.name, num, false);
                }
            }

			//传奇属性

            if (Ex.isNotNull(itemSave.rRandPropLegend))
            {
                string key = itemSave.rRandPropLegend;
                Data_ItemRandProp propCfg = Vals_LegendProp.Inst.GetLegendPropCfg(key);
                if (propCfg == null)
                {
                    Ex.log("无效的传奇随机属性： " + key, Color.red);
                }
                else
                {
                    // A legend property's skill prefab is named by the config's _modType, and its
                    // power comes from GetPropInfo's aPow.
                    var skill = Game_RoleSkill.getPfb(propCfg._modType);
                    if (skill != null)
                    {
                        Vals_LegendProp.Inst.GetPropInfo(itemSave, out int aPow, out int aRate, out bool aRateFix);
                        var num = aPow;
                        //发光专武倍率
                        #region
                        float r = RtEquipUtil.CalRandomPSkillMul(this, equip, key);
                        num = (int)(num * r);
                        #endregion

                        setPassOrSPSkill(propCfg, skill.name, num, true);
                    }
                    else
                    {
                        Ex.log("精华属性绑定技能未找到：" + propCfg._modType, Color.red);
                    }
                }
            }



			if (equip.rAni != null)
			{
				// A failure while changing the skin animation is logged and does not stop the rest
				// of the equip.
				try
				{
					var skinChange = this.rAniComp.skinChange;
					if (bActive)
						skinChange.setAni(equip.rAni);
					else
						skinChange.setAni(null);
				}
				catch
				{
					Ex.log($"error on change equip : {equip.name}");
				}

			}

			// The base skill is set or cleared only when the equip has one.
			if (equip.rBaseSkill.loaded != null)
			{
				if (bActive)
				{
					wBaseSkill = equip.rBaseSkill.loaded;
				}
				else
				{
					wBaseSkill = null;
				}
			}

			var skillAsset = equip.rBindSkill.loaded;
			if (Ex.isNotNull(itemSave._enchant))
			{
				int enchantIdx;
				// An _enchant of "true", or a value that does not parse as an int, picks enchant
				// skill 0. Otherwise the parsed number is the index.
				if(itemSave._enchant == "true" || !(int.TryParse(itemSave._enchant, out enchantIdx)))
				{
					enchantIdx = 0;
				}
				// An enchant skill replaces the bound skill only when its asset is loaded.
				if (equip.rEnchantSkill[enchantIdx].loaded != null)
                {
                    skillAsset = equip.rEnchantSkill[enchantIdx].loaded;
                }
			}


			if (skillAsset != null)
			{
				var runes = itemSave._rune;
				string skillName = skillAsset.name;
				var skillLogic = skillAsset.GetComponent<Game_RoleSkill>();

				if (skillLogic.rSkillType == eRoleSkillType.cast)
				{
					// Hand weapons record the main-attack skill name and rwMainAniWP, on removal
					// as well.
					if (equip.rEquipType == eItemEquipType.hand_two || equip.rEquipType == eItemEquipType.hand_one)
					{
						_mainAttackSkillName = skillName;
                        this.rwMainAniWP = equip;
                    }


					// A two-handed weapon's cast skill always uses setSkill index 1. Other items
					// use their own slot index.
					if (equip.rEquipType == eItemEquipType.hand_two)
					{
						if (bActive)
						{
							setSkill(1,skillName, runes, itemData);
						}
						else
						{
							setSkill(1, null, null);
						}
					}
					else
					{
						if (bActive)
						{
							setSkill(slotIndex,skillName, runes,itemData);
						}
						else
						{
							setSkill(slotIndex, null, null);
						}
					}
				}
				else if(skillLogic.rSkillType == eRoleSkillType.passvie)
				{
					// Passive and sp bound skills are keyed per item, so two copies of one skill
					// from different items coexist.
					var uniqueKey = $"{itemSave._id}_{skillLogic.name}";

					if (bActive)
					{
						setPassiveSkill(uniqueKey, skillName, runes,0, itemData);
					}
					else
					{
						setPassiveSkill(uniqueKey, null, null);
					}

				}
                else
                {
                    var uniqueKey = $"{itemSave._id}_{skillLogic.name}";

                    if (bActive)
                    {
                        setSpSkill(uniqueKey, skillName, runes, 0, itemData);
                    }
                    else
                    {
                        setSpSkill(uniqueKey, null, null);
                    }
                }
			}
		}

		public string[] rSkins { get { return _skins; } }
		/// <summary>
		/// Stores each skin string by index. A null array does nothing, and the skin refresh is
		/// opt-in.
		/// </summary>
		public void setSkins(object[] skins, bool _isrefreshSkin = false)
		{
            if (skins == null) return;
			Ex.loop(skins.Length, (i) => {
				setSkins(i, skins[i] as string);
			});

			if (_isrefreshSkin)
			{
				refreshRtSkin();
			}
		}

		/// <summary>
		/// 时装改成用这个
		/// </summary>
		public void setSkins(int _index, string _inskins)
        {
            // The four-entry array is created before the range check, so an out-of-range call
            // still allocates it.
            if (_skins == null)
            {
                _skins = new string[4];
            }
            // Indexes outside 0 to 3 are ignored.
            if(_index<0 || _index>= 4)
            {
                return;
            }
            _skins[_index] = _inskins;
        }
		private void refreshMonRtSkin()
		{
			// Caches the first SkeletonAnimation found in this object or its children as the
			// animation component.
			_ani._comp = GetComponentInChildren<Spine.Unity.SkeletonAnimation>();

		}

        public bool rwSimMode { get; set; }
    }
}
