/*
 * Shows a Unity panel with the hero's name, level, experience bar and grouped stat rows, plus tabs
 * for allied units, and rebuilds it once a second. refresh writes hero rows through SetProps and
 * an element-charge lambda into a pooled cell list from getCell, sums their heights to size the
 * content frame, reports task progress, then calls RefreshdFriendly to rebuild _friendlyList and
 * the tab buttons. Clicking a tab runs onBtnTagItem, which hides every row and either reruns
 * refresh for the hero or fills the same pool with the nearest matching ally's stats. Tabs that
 * group several names open a fading list through OnBtnTagItemNotOnly and RoleListView, and the
 * picked entry returns to onBtnTagItem with isClickTag false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using UnityEngine.Events;
using System.Linq;

namespace JalmeDex
{

	/// <summary>
	/// 角色属性
	/// </summary>
	public class Ui_PlayerProps : Ui_Generic_ex
	{
		[SerializeField] private InputField			_playerName				= null;
		[SerializeField] private Text				_lv						= null;
		[SerializeField] private Image				_expBar					= null;

		[SerializeField] private Text[]				_mainPropNames			= null;
		[SerializeField] private Text[]				_mainPropVals			= null;
		[SerializeField] private Image[]			_mainPropBars			= null;

		/// <summary>
		/// Its ScrollRect's movement type is switched to Clamped in Start when the version type is
		/// None.
		/// </summary>
		[SerializeField] private RectTransform		_propScrollView			= null;
		/// <summary>
		/// Parent of every pooled stat row; its height is set to the summed row and title heights
		/// after each build.
		/// </summary>
		[SerializeField] private RectTransform		_propFrame				= null;
		/// <summary>
		/// Cloned by getCell; each clone's children are looked up as "name", "val" and "Button".
		/// </summary>
		[SerializeField] private GameObject			_propCell_proto			= null;
		/// <summary>
		/// Description popup with "name" and "desc" texts, shown while a row's button is held down.
		/// </summary>
		[SerializeField] private GameObject			_desc_Object			= null;
		[SerializeField] private Ui_Role_Cups		_cups					= null;

		[SerializeField] private GameObject			_friendlyItem			= null;//标签

		[SerializeField] private GameObject			_roleListBtn			= null;

		[SerializeField] private GameObject			_propsTagView			= null;
		/// <summary>
		/// Indexes 0 to 4 hold the hero's group titles and index 5 the element-charge title, so at
		/// least six frames are needed; ally groups reuse them from index 0.
		/// </summary>
		[SerializeField] private RectTransform[]    _propTitleFrames        = null;
		[SerializeField] private GameObject			_didNotCallText			= null;
		/// <summary>
		/// Needs at least as many entries as _PlayerProps, since refresh writes one title per
		/// entry.
		/// </summary>
		[SerializeField] private Text[]				_propTitleText 			= null;

		[SerializeField] private GameObject			_roleListView			= null;
		[SerializeField] private GameObject			_roleListDi				= null;
		[SerializeField] private VerticalLayoutGroup _group					= null;

		/// <summary>
		/// refresh reads entries 0 to 4 directly, so at least five groups must be set.
		/// </summary>
		[Header("主角属性")]
		[SerializeField] private FriendlyProps[] _PlayerProps = null;
		/// <summary>
		/// Entry i is drawn under _propTitleFrames[i], so this can't be longer than that array.
		/// </summary>
		[Header("友军属性")]
		[SerializeField] private FriendlyProps[] _friendlyProps = null;

		[SerializeField] private Image _PlayerHeadIcon = null;
		 
		/// <summary>
		/// Role type to display name to live instances; a null list marks a unit known from a skill
		/// or rune but not present, which onBtnTagItem shows as the not-called text.
		/// </summary>
		private Dictionary<eRoleType, Dictionary<string, List<Game_Role>>> _friendlyList = new Dictionary<eRoleType, Dictionary<string, List<Game_Role>>>();//友军列表
		/// <summary>
		/// Pooled tab buttons; after RefreshdFriendly index 0 is always the hero tab.
		/// </summary>
		private List<Ui_PlayerPropsTagItem> _tagItems = new List<Ui_PlayerPropsTagItem>();
		private List<GameObject> _roleItemList = new List<GameObject>();
		private List<Ui_PlayerPropsTagItem> _roleListBtns = new List<Ui_PlayerPropsTagItem>();
		/// <summary>
		/// Stat rows shared by the hero view and the ally view; rows past the count used by the
		/// last build are hidden.
		/// </summary>
		private List<GameObject> _cellList = new List<GameObject>(32);
		/// <summary>
		/// Current name and description key of each pooled row; a row being present as a key also
		/// means its button listeners are attached.
		/// </summary>
		private Dictionary<GameObject, string[]> _cellDescs = new Dictionary<GameObject, string[]>();

		/// <summary>
		/// Selected tab; refresh compares it with _tagItems[0] to decide whether to rebuild rows.
		/// </summary>
		private Ui_PlayerPropsTagItem _curSelBtn;

		/// <summary>
		/// Running alpha fade of the role list, kept so a new open or close can stop it first.
		/// </summary>
		private IEnumerator coGroupTween;
		private bool _isOpen;
		/// <summary>
		/// Group tab that opened the role list; cleared whenever the list closes.
		/// </summary>
		private Ui_PlayerPropsTagItem _curSelNotOnlyBtn;
		//------------------------------------
		private void Start()
		{
			// Publishes this panel as the global instance; OnDestroy clears it again.
			Glb<Ui_PlayerProps>.Inst = this;
			_propCell_proto.to(false);
			_desc_Object.to(false);
			_cups.setSeltCups();
			// Alpha starts at 0 so the first opening fade begins from transparent.
			_roleListView.GetComponent<CanvasGroup>().alpha = 0;
			_roleListView.gameObject.SetActive(false);
			_didNotCallText.SetActive(false);
			// Builds once now, then every second after a one-second delay.
			refresh();
			InvokeRepeating("refresh", 1f, 1f);

			if (Vals_Version.Inst._versionType._curVersion == versionType.None)
			{
				_propScrollView.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Clamped;
			}
		}
		private void OnDestroy()
		{
			// Clears the global reference set in Start.
			if (Glb<Ui_PlayerProps>.hasInst)
				Glb<Ui_PlayerProps>.Inst = null;
		}
		public void UpdateHead() {
			Ui_ChangeHead.ApplyHeadToImage(_PlayerHeadIcon);
		}

		void refresh() {
			// Outside a level, or with no player, nothing is updated and the friendly tabs aren't
			// rebuilt either.
			if (!Game_Level.rIsInLevel)
				return;

			var player = Game_Level.rwInst.rPlayer;
			if (player == null)
				return;
			//名字
			if (Ex.isNotNull(Game_SaveLoad.rwRoleName))
			{
				_playerName.text = Game_SaveLoad.rwRoleName;
				_playerName.textComponent.font = LangPack.rFontL;
            }

            //等级
            if (Game_SaveLoad.rIsRoleLvFull) {
				// At full level the text is fixed and the bar is full; below it, the text is only
				// rewritten when it changes.
				_lv.textSet("Lv Max");
				_expBar.fillAmount = 1f;
			}
			else
			{
				string str = string.Format("Lv {0}", Game_SaveLoad.rwRoleLv);
				if (_lv.text != str) {
					_lv.textSet(str);
				}

				// The experience table is read at level minus one, so level 3 uses entry 2; 150 of
				// 300 experience gives a fill of 0.5.
				int maxExp = Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1);
				var curExp = Game_SaveLoad.rwExp;
				_expBar.fillAmount = 1.0f * curExp / maxExp;
			}

			// Shared by SetProps and the element lambda: each title frame adds 66 and each row
			// adds 60, while cellI is the next free pooled row.
			float totalHeight = 0;
			var cellI = 0;

            if (!Game_SaveLoad.rwIsInArena)
            {
                // Hit rate becomes a truncated percent, so 0.857 reports 85; this is skipped in
                // the arena.
                float hitRate = Ex.getProp(player.getFData(), eRolePropType.hitRate, player);
                //名声任务检测
                int hitPercen = (int)(hitRate * 100);
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.roleScoreHit, hitPercen);
            }

            //成就任务检测
            if (!Game_SaveLoad.rwIsInArena) {
				// Fire, ice, thunder and poison resistances are each multiplied by 100 and
				// truncated, in that order.
				Vals_Task.Inst.MultipleConditionsEvent(Vals_Task.eTaskType.elementResistance, new int[]
				{
					(int) (Ex.getProp(player.getFData(), eRolePropType.resistFire, player) * 100),  //火属性抗性
                	(int) (Ex.getProp(player.getFData(), eRolePropType.resistIce, player) * 100),   //冰属性抗性
                 	(int) (Ex.getProp(player.getFData(), eRolePropType.resistThunder, player) * 100),//电属性抗性
                 	(int) (Ex.getProp(player.getFData(), eRolePropType.resistPoison, player) * 100), //毒属性抗性
				});
			}

			//初始化属性标题名称
			if (_curSelBtn != null && _curSelBtn != _tagItems[0])
				return;
			// Reached only with no tab or the hero tab selected, so an open ally view isn't
			// overwritten every second.
			for (int i = 0; i < _PlayerProps.Length; i++)
			{
				_propTitleText[i].textSetLocal(_PlayerProps[i].propTitleName, LangPack.rFontS);
			}

			//初始化标题
			SetProps(_propTitleFrames[0], _PlayerProps[0].propType, ref totalHeight, player, ref cellI);
			// Each call continues the same height and pool index, so each group's rows follow the
			// previous group in sibling order.
			SetProps(_propTitleFrames[1], _PlayerProps[1].propType, ref totalHeight, player, ref cellI);
			SetProps(_propTitleFrames[2], _PlayerProps[2].propType, ref totalHeight, player, ref cellI);
			SetProps(_propTitleFrames[3], _PlayerProps[3].propType, ref totalHeight, player, ref cellI);
			SetProps(_propTitleFrames[4], _PlayerProps[4].propType, ref totalHeight, player, ref cellI);

			// For one element, suffix indexes 0 to 2 each give one charge row, and index 3 gives a
			// header row followed by one row per property modifier.
			Action<eElemType> setElemCharges = ((type) =>
			{
				var elemCharges = player.rRoleElemChargesMgr.getRunElemCharges(type);
				
				// The element name lookup doesn't depend on i, so a missing name logs and skips
				// all four suffixes.
				for (int i = 0; i <= 3; ++i)
				{
					string elemName = Vals_PropDesc.Inst.getElementChargesName(type.ToString());
					if (elemName.isNull())
					{
						Ex.log(type.ToString());
						continue;
					}

					string suf = Vals_PropDesc.Inst.getElementChargesName(((eElemPropSufDesc)i).ToString());
					if (suf.isNull())
					{
						Ex.log(((eElemPropSufDesc)i).ToString());
						continue;
					}

					//Charges
					string name = Ex.local(elemName).Split('$')[0] + Ex.local(suf).Split('$')[0];
					var strs = Ex.local(suf).Split('$');
					// getCell creates the row when the pool is too short, and the row's old
					// contents are overwritten below.
					var cell = getCell(cellI);
					cell.SetActive(true);
					float val = 0;

					// The header row hides its value and button, and its modifier rows are
					// prefixed "--" and marked "(MAX)" when isMaxPropVal holds.
					if (i == 3)
					{
						Ex.textSet(Ex.uiText(cell, "name"), name + ":", LangPack.rFontS);
						Ex_GameObject.to(Ex.uiText(cell, "val").gameObject, false);
						Ex_GameObject.to(Ex.uiButton(cell, "Button").gameObject, false);
						(cell.transform as RectTransform).SetAsLastSibling();
						totalHeight += 60;
						cellI++;

						//增幅调整
						for (int j = 0; j < elemCharges._modRoleProps.Count; ++j)
						{
							cell = getCell(cellI);
							cell.SetActive(true);
							var prop = elemCharges._modRoleProps[j]._prop._type;
							val =  elemCharges._modRoleProps[j]._prop._val;
							string propName = Vals_PropDesc.Inst.getPropTypeName(prop.ToString());
							// This row was already shown but cellI isn't advanced, so the next row
							// reuses it or the loop after the lambdas hides it.
							if (propName.isNull())
							{
								Ex.log(prop.ToString());
								continue;
							}

							strs = Ex.local(propName).Split('$');
							Ex.textSet(Ex.uiText(cell, "name"), "--" + strs[0], LangPack.rFontS);
							Ex.textSet(Ex.uiText(cell, "val"),
								string.Format(strs.getVal(1, "{0:#0}") + (Vals.Inst.isMaxPropVal(val, prop) ? "(MAX)" : ""), val), LangPack.rFontS);
							Ex_GameObject.to(Ex.uiButton(cell, "Button").gameObject, false);
							(cell.transform as RectTransform).SetAsLastSibling();
							totalHeight += 60;
							cellI++;
						}

						// Index 3 is the last suffix, so this ends the element.
						continue;
					}
					else
					{
						Ex.textSet(Ex.uiText(cell, "name"), name, LangPack.rFontS);
					}

					switch ((eElemPropSufDesc)i)
					{
						case eElemPropSufDesc.minCharges:
							val = elemCharges._minCharges;
							break;

                        case eElemPropSufDesc.maxCharges:
							val = elemCharges._maxCharges;
							break;

						case eElemPropSufDesc.chargeDuration:
							val = elemCharges._duration;
							break;
					}

					// The "{0:#0}" format prints a whole number, so 12.6 shows as 13.
					Ex.textSet(Ex.uiText(cell, "val"), string.Format(strs.getVal(1, "{0:#0}"), val), LangPack.rFontS);
					// Charge rows hide the description button, so listeners left on a reused row
					// can't be pressed.
					Ex_GameObject.to(Ex.uiButton(cell, "Button").gameObject, false);
					(cell.transform as RectTransform).SetAsLastSibling();
					totalHeight += 60;
					cellI++;
				}
			});

			// The element section title is frame 5 and takes the usual 66 of height.
			Ex_GameObject.to(_propTitleFrames[5].gameObject, true);
			_propTitleFrames[5].SetAsLastSibling();
			totalHeight += 66;
			setElemCharges.Invoke(eElemType.fire);
			setElemCharges.Invoke(eElemType.ice);
			setElemCharges.Invoke(eElemType.thunder);
			setElemCharges.Invoke(eElemType.poison);
			// Hides rows left over from an earlier, longer build.
			for (int k = cellI; k < _cellList.Count; k++)
				_cellList[k].SetActive(false);

			// Five titles with four rows each, plus the element title, give 5×66+20×60+66 = 1596
			// before any element rows.
			var fSize = _propFrame.sizeDelta;
			fSize.y = totalHeight;
			_propFrame.sizeDelta = fSize;
			// The friendly tabs are rebuilt on every hero refresh, which also resets the selection
			// to the hero tab.
			RefreshdFriendly();
			UpdateHead();
		}

		/// <summary>
		///  初始化自身属性
		/// </summary>
		/// <param name="titleFrame"></param>
		/// <param name="propType"></param>
		/// <param name="totalHeight"></param>
		void SetProps(RectTransform titleFrame,eRolePropType[] propTypes, ref float totalHeight, Game_Role role, ref int cellI)
		{
			// Moving the title and then each row to the end keeps the children in build order.
			Ex_GameObject.to(titleFrame.gameObject, true);
			titleFrame.SetAsLastSibling();
			totalHeight += 66;

			for (int p = 0; p < propTypes.Length; p++)
			{
				var propType = propTypes[p];
				// The value is read before the name check, so a missing name skips the row with no
				// cell used.
				var val = Ex.getProp(role.getFData(), propType, role);
				var propNameKey = Vals_PropDesc.Inst.getPropTypeName(propType.ToString());
				if (propNameKey.isNull())
				{
					Ex.log(propType.ToString());
					continue;
				}
				var propName = Ex.local(propNameKey).Split('$');
				var cell = getCell(cellI);
				Ex.textSet(Ex.uiText(cell, "name"), propName[0], LangPack.rFontS);
				cell.SetActive(true);
				//判断攻速显示是否为攻速最小值
                if (propType == eRolePropType.atkSpd) {
					var skill = role.rBaseSkill;
					if (skill != null) {
						val = Mathf.Min(Ex.getProp(skill.rRunData, eRoleSkillPropType.atkSpdMin, true), val);
					}
				}
				Ex.textSet(Ex.uiText(cell, "val"),
					string.Format(propName.getVal(1, "{0:#0}") + (Vals.Inst.isMaxPropVal(val, propType)?"(MAX)":""), val), LangPack.rFontS);

				// The button shows only when Ex.local returns text other than the key itself.
				string propDescName = propNameKey + "_desc";
				string propDesc = Ex.local(propDescName);
				Ex_GameObject.to(Ex.uiButton(cell, "Button").gameObject, propDesc != propDescName);
				// Listeners are added once per pooled cell; each press reads the cell's current
				// name and description.
				var hasDescListener = _cellDescs.ContainsKey(cell);
				_cellDescs[cell] = new string[] { propName[0], propDescName };
				if (!hasDescListener)
				{
					Ex_GameObject.AddListener(Ex.uiButton(cell, "Button"), EventTriggerType.PointerDown,
						() => ui_onDescBtnDown(_cellDescs[cell][0], _cellDescs[cell][1], Ex.uiButton(cell, "Button").transform.position));
					Ex_GameObject.AddListener(Ex.uiButton(cell, "Button"), EventTriggerType.PointerUp,
						ui_onDescBtnUp);
				}

				(cell.transform as RectTransform).SetAsLastSibling();
				totalHeight += 60;
				cellI++;
			}
		}

		//初始化友军属性
		void RefreshdFriendly()
		{
			// Rebuilt from scratch on each call: first from units on team 0, then from the
			// player's summon skills, then from equipped runes.
			_friendlyList.Clear();
			#region -	获取源数据

			//遍历本场景上的友军单位
			foreach (var role in GameRolesManager.rTeam_0)
			{
				//过滤掉分身
				if (role == Game_Level.rwInst.rPlayer ||
				    role.rGameName.StartsWith("role_name_summon_fakePlayer"))
					continue;
				// Summons are keyed by the name of the item their summon skill came from, so
				// several summons of one item share an entry; summons with no skill item are left
				// out.
				if (role.rMisc._roleType == eRoleType.summon)
				{
					if (_friendlyList.ContainsKey(role.rMisc._roleType))
					{
						var typeList = _friendlyList[role.rMisc._roleType];
						if (role.rwSummonSkill != null && role.rwSummonSkill.rwFromItemData != null)
						{
							var item = Game_Item.getPfb(role.rwSummonSkill.rwFromItemData[0]);
							if (item != null)
							{
								if (typeList.ContainsKey(item.rGameName))
								{
									var list = typeList[item.rGameName];
									if (!list.Contains(role))
									{
										list.Add(role);
									}
								}
								else
								{
									var list = new List<Game_Role>();
									list.Add(role);
									typeList.Add(item.rGameName, list);
								}
							}
						}
					}
					else
					{
						if (role.rwSummonSkill != null && role.rwSummonSkill.rwFromItemData != null)
						{
							var item = Game_Item.getPfb(role.rwSummonSkill.rwFromItemData[0]);
							var dic = new Dictionary<string, List<Game_Role>>();
							var list = new List<Game_Role>();
							list.Add(role);
							dic.Add(item.rGameName, list);
							_friendlyList.Add(role.rMisc._roleType, dic);
						}
					}
				}
				else
				{
					// Spell dust and substitutes are dropped, and other allies are keyed by their
					// own game name.
					if (role.rMisc._roleType == eRoleType.spellDust || role.rMisc.IsSubstitute)
					{
						continue;
					}
					if (_friendlyList.ContainsKey(role.rMisc._roleType))
					{
						var typeList = _friendlyList[role.rMisc._roleType];
						if (typeList.ContainsKey(role.rGameName))
						{
							var list = typeList[role.rGameName];
							if (list != null)
							{
								if (!list.Contains(role))
								{
									list.Add(role);
								}
							}
						}
						else
						{
							var list = new List<Game_Role>();
							list.Add(role);
							typeList.Add(role.rGameName, list);
						}
					}
					else
					{
						var dic = new Dictionary<string, List<Game_Role>>();
						var list = new List<Game_Role>();
						list.Add(role);
						dic.Add(role.rGameName, list);
						_friendlyList.Add(role.rMisc._roleType, dic);
					}
				}
			}

			//遍历主角技能查找召唤技能
			var player = Game_Level.rwInst.rPlayer;
			if (player != null)
			{
				foreach (var skill in player.rRtSkills)
				{
					if (skill != null)
					{
						var pfb = skill.rwSummonPfb;
						if (pfb != null && skill.rwFromItemData != null)
						{
							var item = Game_Item.getPfb(skill.rwFromItemData[0]);
							if (pfb._refList.Length > 0)
							{
								eRoleType type = pfb._refList[0]._objType.loaded.GetComponent<Game_Role>().rMisc._roleType;
								// Units typed mon are filed under summon, so they share the summon
								// tab.
								if (type == eRoleType.mon) type = eRoleType.summon;
								if (_friendlyList.ContainsKey(type))
								{
									var typeList = _friendlyList[type];
									if (!typeList.ContainsKey(item.rGameName))
									{
										typeList.Add(item.rGameName, null);
									}
								}
								else
								{
									var dic = new Dictionary<string, List<Game_Role>>();
									dic.Add(item.rGameName, null);
									_friendlyList.Add(type, dic);
								}
							}
						}
					}
				}
			}

			//不需要实例化图腾，获取数据进行显示
			foreach (var ru in Game_SaveLoad.rEquips)
			{
				// Only non-empty string entries count; element 0 of the parsed data picks the
				// prefab and element 1 is loaded as the item's save.
				if (ru is string si)
				{
					if (Ex.isNotNull(si))
					{
						var t0 = si.toItemData();
						if (Game_Item.getPfb(t0[0]) != null)
						{
							var save = Game_ItemEquip_Save.loadStr(t0[1]);
							foreach (var runeStr in save._rune)
							{
								if (Ex.isNotNull(runeStr))
								{
									var t = runeStr.toItemData();
									if (Game_Item.getPfb(t[0]) is Game_ItemRune rune)
									{
										if (rune[1] != null && rune[1]._skillDataMod.Length > 0 &&
										    rune[1]._skillDataMod[0]._op == eOp.add &&
										    rune[1]._skillDataMod[0]._prop._type == eRoleSkillPropType.zFormType)
										{
											// The first skill mod must add zFormType; value 1
											// loads the totem_skill prefab and value 2 the trap
											// prefab, each added as a placeholder.
											if (rune[1]._skillDataMod[0]._prop._val == 1)
											{
												//召唤图腾
												var pointfb =
													CommonCode.ResLoader.Load<GameObject>(
														"pfb/role/totem_skill").GetComponent<Game_Role>();
												if (pointfb)
												{
													if (_friendlyList.ContainsKey(pointfb.rMisc._roleType))
													{
														var typeList = _friendlyList[pointfb.rMisc._roleType];
														if (!typeList.ContainsKey(pointfb.rGameName))
														{
															typeList.Add(pointfb.rGameName, null);
														}
													}
													else
													{
														var dic = new Dictionary<string, List<Game_Role>>();
														dic.Add(pointfb.rGameName, null);
														_friendlyList.Add(pointfb.rMisc._roleType, dic);
													}
												}
											}
											else if (rune[1]._skillDataMod[0]._prop._val == 2)
											{
												//召唤陷阱
												var pointfb =
													CommonCode.ResLoader.Load<GameObject>("pfb/role/trap")
														.GetComponent<Game_Role>();
												if (pointfb)
												{
													if (_friendlyList.ContainsKey(pointfb.rMisc._roleType))
													{
														var typeList = _friendlyList[pointfb.rMisc._roleType];
														if (!typeList.ContainsKey(pointfb.rGameName))
														{
															typeList.Add(pointfb.rGameName, null);
														}
													}
													else
													{
														var dic = new Dictionary<string, List<Game_Role>>();
														dic.Add(pointfb.rGameName, null);
														_friendlyList.Add(pointfb.rMisc._roleType, dic);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			#endregion

			//隐藏按钮
			foreach (var ti in _tagItems)
			{
				// All tabs are hidden first, and the ones reused below are shown again.
				ti.gameObject.SetActive(false);
			} 

			// Here cellI counts tabs, not stat rows.
			var cellI = 0;

			//生成标签
			_friendlyItem.SetActive(false);
			if (cellI >= _tagItems.Count)
			{
				var init0 = Instantiate(_friendlyItem, _friendlyItem.transform.parent).GetComponent<Ui_PlayerPropsTagItem>();
				_tagItems.Add(init0);
			}
			_tagItems[cellI].gameObject.SetActive(true);
			// Tab 0 is always the hero, shown as selected, and becomes _curSelBtn.
			_tagItems[cellI].Init(Game_Level.rwInst.rPlayer.rMisc._roleType, Game_Level.rwInst.rPlayer.rGameName, true, true);
			_tagItems[cellI].SetStatus(true);

			_curSelBtn = _tagItems[cellI];
			cellI++;
			if (_friendlyList.Count > 0)
			{
				// One tab per role type, in dictionary order; at most one tab is added per type,
				// so growing the pool once per type is enough.
				foreach (var eType in _friendlyList)
				{
					if (cellI >= _tagItems.Count)
					{
						var init = Instantiate(_friendlyItem, _friendlyItem.transform.parent).GetComponent<Ui_PlayerPropsTagItem>();
						_tagItems.Add(init);
					}
					var nameList = _friendlyList[eType.Key];
					// A type with one name gets a tab for that name; several names get one tab
					// labelled by the type and initialized with false.
					if (nameList.Count == 1)
					{
						foreach (var listData in nameList)
						{
							_tagItems[cellI].Init(eType.Key, listData.Key, true, true);
							_tagItems[cellI].SetStatus(false);
							_tagItems[cellI].gameObject.SetActive(true);
							cellI++;
						}
					}
					else
					{
						//召唤和图腾类型
						_tagItems[cellI].Init(eType.Key, eType.Key.ToString(), false, true);
						_tagItems[cellI].SetStatus(false);
						_tagItems[cellI].gameObject.SetActive(true);
						cellI++;
					}

				}
			}

			_propsTagView.SetActive(true);
		}



		//--------------------------点击事件------------------------
		//标签按钮点击
		public void onBtnTagItem(eRoleType type, string name, Ui_PlayerPropsTagItem btn, bool isClickTag = true)
		{
			//滚动视图开启
			_group.enabled = false;
			// Pressing the already selected tab returns before anything is rebuilt.
			if (isClickTag)
			{
				if (btn == _curSelBtn) {//自身按钮再次点击
					return;
				}
				_curSelBtn.SetStatus(false);
				_curSelBtn = btn;
				_curSelBtn.SetStatus(true);
			
				
			}
			else
			{
				
				// A pick from the role list relabels the group tab that opened it and makes it the
				// selection.
				_curSelNotOnlyBtn.SetName(name);
				if (_curSelNotOnlyBtn != _curSelBtn)
				{
					_curSelNotOnlyBtn.SetStatus(true);
					_curSelBtn.SetStatus(false);
					_curSelBtn = _curSelNotOnlyBtn;
					_curSelNotOnlyBtn = null;
				}
				
			}
			// Closing the list also clears _curSelNotOnlyBtn.
			if (_isOpen) RoleListView(false);

			//隐藏自身属性列表
			for (int i = 0; i < _cellList.Count; i++)
			{
				// Every row and title is hidden, so whichever view follows starts empty.
				_cellList[i].SetActive(false);
			}

			for (int i = 0; i < _propTitleFrames.Length; i++)
			{
				_propTitleFrames[i].gameObject.SetActive(false);
			}

			//隐藏友军列表
			if (type == eRoleType.player)
			{
				//界面切换到自身的属性
				refresh();
				_didNotCallText.SetActive(false);
				return;
			}
			
			var hasList = _friendlyList[type][name];
			// A null placeholder or an empty list shows the not-called text instead of stats.
			if (hasList != null && hasList.Count > 0)
			{
				var distance = -1f;
				var player = Game_Level.rwInst.rPlayer;

				var frinendlyRole = hasList[0];
				float height = 0;
				var f_cellI = 0;
				// The -1 start takes the first instance and then keeps the nearest one, so
				// distances 8, 3 and 5 pick the second; with no player the first instance is used.
				for (int i = 0; i < hasList.Count; i++)
				{
					if (player == null) break;
					var dis = Vector3.Distance(hasList[i].rTrans.position, player.rTrans.position);
					if (dis < distance || distance < 0)
					{
						distance = dis;
						frinendlyRole = hasList[i];
					}
				}
				// Allied stats reuse the same title frames and cell pool from index 0, which
				// replaces the hero's rows until the hero's tab is chosen again.
				for (var i = 0; i < _friendlyProps.Length; i++)
				{
					// Ally rows start at pool index 0 and get their own height total.
					SetProps(_propTitleFrames[i], _friendlyProps[i].propType, ref height, frinendlyRole, ref f_cellI);
					_propTitleFrames[i].gameObject.SetActive(true);
				}
				var fSize = _propFrame.sizeDelta;
				fSize.y = height;
				_propFrame.sizeDelta = fSize;
				_didNotCallText.SetActive(false);
			}
			else
			{
				_didNotCallText.SetActive(true);
				var fSize = _propFrame.sizeDelta;
				// With no unit, the frame is only as tall as the not-called text.
				fSize.y =(_didNotCallText.transform as RectTransform).sizeDelta.y;
				_propFrame.sizeDelta = fSize;
			}
		}

		//召唤物\图腾类型打开标签列表
		public void OnBtnTagItemNotOnly(eRoleType type, Ui_PlayerPropsTagItem btn)
		{
			// A press while the list is open only closes it.
			if (_isOpen)
			{
				RoleListView(false);
				return;
			}

			_curSelNotOnlyBtn = btn;
			// The list opens at the pressed tab's position.
			_roleListView.transform.position = btn.transform.position;

			//创建召允物\图腾列表
			var list = _friendlyList[type];
			_roleListBtn.SetActive(false);
			var index = 0;
			foreach (var item in list)
			{
				if (index >= _roleListBtns.Count)
				{
					var init = Instantiate(_roleListBtn, _roleListBtn.transform.parent).GetComponent<Ui_PlayerPropsTagItem>();
					_roleListBtns.Add(init);
				}
				// List entries reuse pooled buttons, each initialized with its name, true and
				// false.
				_roleListBtns[index].Init(type, item.Key, true,false);
				_roleListBtns[index].gameObject.SetActive(true);
				index++;
			}
			RoleListView(true);
		}


		/// <summary>
		/// 召唤物\图腾类型打开列表
		/// </summary>
		/// <param name="isOpen"></param>
		public void RoleListView(bool isOpen)
		{
			// Stops any running fade so two fades can't both write the alpha.
			if (coGroupTween != null) StopCoroutine(coGroupTween);
			 
			// The list stays active while fading out and is deactivated in the completion callback
			// only when closing.
			_roleListView.SetActive(true);
			_roleListDi.SetActive(isOpen);
			var group = _roleListView.GetComponent<CanvasGroup>();

            // The fade starts from the current alpha, so a reversed fade continues from where the
            // stopped one left off, over 0.2.
            coGroupTween = CommonCode.Ex.fromTo(group.alpha,isOpen? 1:0, ((val) =>
            {
                group.alpha = val;
            }), 0.2f, null, () =>
            {
				coGroupTween = null;
				//列表隐藏
				if (!isOpen) _roleListView.SetActive(false);
			});
			
			// The open flag changes at once, not when the fade ends.
			_isOpen = isOpen;
			if (!isOpen)
			{
				_curSelNotOnlyBtn = null;
			}
		}


		private GameObject getCell(int index)
		{
			// Callers ask for indexes in order from 0, so at most one clone is added per call.
			if (index > _cellList.Count - 1)
			{
				var init = Instantiate(_propCell_proto, _propFrame);
				init.to(true);
				var init1 = init.transform as RectTransform;
				// Clones get zero rotation and unit scale under _propFrame.
				init1.localEulerAngles = Vector3.zero;
				init1.localScale = Vector3.one;
				_cellList.Add(init);
			}
			return _cellList[index];
		}

		//输入框值改变
		public void ui_onPlayerNameChange(string str)
		{
			// Each edit is filtered, written back to the field, stored as the role name and saved;
			// confirming repeats the same steps.
			var s=Game_ExFunc.FilterChar(Lang_Sensitive.getSafeStr(str));
			_playerName.text = s;
			Game_SaveLoad.rwRoleName = s;
			Game_SaveLoad.save();
		}

		//改变确认
		public void ui_onPlayerNameConfirm(string str)
		{
			var s = Game_ExFunc.FilterChar(Lang_Sensitive.getSafeStr(str));
			_playerName.text = s;
			Game_SaveLoad.rwRoleName = s;
			Game_SaveLoad.save();
		}

		//属性描述鼠标松开
		public void ui_onDescBtnUp()
		{
			_desc_Object.to(false);
		}

		//属性描述鼠标按下
		public void ui_onDescBtnDown(string propName, string propDescName, Vector3 pos)
		{
			// The popup moves to the pressed button's position, and ui_onDescBtnUp hides it on
			// release.
			_desc_Object.to(true);
			_desc_Object.uiText("name").textSet(propName, LangPack.rFontL);
			_desc_Object.uiText("desc").textSetLocal(propDescName, LangPack.rFontS);
			_desc_Object.uiText("desc").MyBestFit();
			_desc_Object.transform.position = pos;
		}
    }
}
