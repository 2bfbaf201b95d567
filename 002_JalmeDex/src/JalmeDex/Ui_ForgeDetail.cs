/*
 * Shows the outcome of forging or smelting one item and applies the smelt operations queued for
 * it. init resets the panel and starts coProc. coProc takes each (material item, operation key)
 * pair off the queue and hands it to the matching operation coroutine, which edits the equipment
 * save, often after the player picks a row. The row callbacks ui_itemSelect and ui_btnOk only
 * write _itemSelectIndex and _itemOkIndex; the coroutines poll those fields each frame, and some
 * operations also slide root to page2 and wait for its OK callback to set _page2Pid. When the
 * queue is empty, coProc waits for the flight effects, writes the save back, shows the item
 * description, then calls onEnd and destroys the panel.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace JalmeDex
{

	public class Ui_ForgeDetail : Ui_Generic_ex
	{
		/// <summary>
		/// Tween length in seconds that ui_itemSelect passes to updateItemDisplay when a row
		/// expands or collapses. The operation coroutines pass their own fixed 0.1 second collapse
		/// instead.
		/// </summary>
		[SerializeField]
		float _itemTweenTime = 0.2f;

		#region 变量

		[SerializeField]
		private Image _forgeItemIcon;

		[SerializeField]
		private Image _matItemIcon;

		/// <summary>
		/// Row widgets, reused for every operation. Row i shows either the i-th listed affix,
		/// rebuild prop, suit name or candidate. Each row's _userdata holds what it shows, so a
		/// chosen index can be mapped back to save data.
		/// </summary>
		[SerializeField]
		private Ui_ForgeDetail_Item[] _itemList;

		/// <summary>
		/// Maps each row to its running frame tween, so updateItemDisplay can end a row's previous
		/// tween before starting a new one. The tween's completion callback removes the entry.
		/// </summary>
		Hashtable _itemTween = new Hashtable(16);

		/// <summary>
		/// Row highlighted by ui_itemSelect, or -1 when none. coProc resets it before each queue
		/// entry. The page-2 operations wait until it is set and _page2Pid is non-null.
		/// </summary>
		int _itemSelectIndex = -1;

		/// <summary>
		/// Row confirmed through ui_btnOk, or -1. Most operations that need a choice loop on yield
		/// until it leaves -1. After that, ui_itemSelect ignores clicks in single-page mode.
		/// </summary>
		int _itemOkIndex = -1;

		[SerializeField]
		private RectTransform _btnNext;
		[SerializeField]
		private Vector3 _btnNextPosInit;
		[SerializeField]
		private Vector3 _btnNextPos1;

		/// <summary>
		/// Per-operation display settings, found by matching _key against the operation string.
		/// They supply the title text and the hint icon shown on a selected row.
		/// </summary>
		[SerializeField]
		private Ui_ForgeDetail_BonusCfg[] _bonusCfg;

		/// <summary>
		/// Title colours. The Str pair is used only by coProc_strRef; the other operations use the
		/// Normal pair through showTitle.
		/// </summary>
		[SerializeField]
		private Image _titleFrame;
		[SerializeField]
		private Text _title;
		[SerializeField]
		private Color _colorTitleStrTxt;
		[SerializeField]
		private Color _colorTitleStrFrame;
		[SerializeField]
		private Color _colorTitleNormal;
		[SerializeField]
		private Color _colorTitleFrameNormal;
		[SerializeField]
		private Color _colorTitleWarning;
		[SerializeField]
		private Color _colorTitleFrameWarning;

		/// <summary>
		/// Frame colour of an expanded row (_colorShowItem) and of a plain row (_colorNormalItem).
		/// updateItemDisplay and the row-filling helpers switch between them.
		/// </summary>
		[SerializeField]
		private Color _colorShowItem;
		[SerializeField]
		private Color _colorNormalItem;

		//飞行动画相关
		HashSet<IEnumerator> _flyList = new HashSet<IEnumerator>();

		/// <summary>
		/// Effects for playFlyFx. _parMatExplode plays at the material icon, a clone of
		/// _parFlyProto travels to the item icon, and _parHitIcon plays when the clone arrives.
		/// </summary>
		[SerializeField]
		[Header("------")]
		ParticleSystem _parHitIcon;
		[SerializeField]
		ParticleSystem _parFlyProto;
		[SerializeField]
		ParticleSystem _parMatExplode;
		[SerializeField]
		Game_Fx _parEnd;

		/// <summary>
		/// _flyCurve eases progress along the straight path of a flight. _offCurve shapes its
		/// sideways bulge, scaled by a length drawn from _offLen.
		/// </summary>
		[SerializeField]
		AnimationCurve _flyCurve;
		[SerializeField]
		AnimationCurve _offCurve;
		[SerializeField]
		ValMinMax _offLen;

		#endregion

		#region 2级页面

		//2级页面第一个
		public UI_ForgeRandPList page2;
		/// <summary>
		/// Container slid along x to switch pages: x = 0 shows the rows page, x = page2PosX shows
		/// page2. Both slides are done by DOTween.
		/// </summary>
		public RectTransform root;
		public GameObject page2BackBtt;
		/// <summary>
		/// Two resting spots for page2 chosen by SetPage2Pos: beside the rows, or alone when
		/// coProc_strSuitNew has no rows to show.
		/// </summary>
		public Vector3 normalPage2Pos;
		public Vector3 onlyPage2Pos;
		public float page2PosX = -670f;

		/// <summary>
		/// True while the current operation uses the second page. Row clicks then slide to page2
		/// and may change the selection freely, and the row-filling helpers colour rows with
		/// strColor.
		/// </summary>
		bool _hasPage2;
		/// <summary>
		/// Id delivered by page2's OK callback. It stays null until the player confirms there, and
		/// coProc clears it before each queue entry so an earlier choice cannot carry over.
		/// </summary>
		string _page2Pid;

		[Header("普通颜色")]
		public Ui_ForgeDetail_ItemColor normalColor;
		[Header("加强重铸颜色")]
		public Ui_ForgeDetail_ItemColor strColor;

		/// <summary>
		/// Row colour mode: true applies normalColor, false applies the strengthen palette
		/// strColor.
		/// </summary>
		void SetAsNormal(Ui_ForgeDetail_Item item, bool value)
		{
			if (value)
			{
				item.SetColor(normalColor);
			}
			else
				item.SetColor(strColor);
		}

		/// <summary>
		/// Places page2 at onlyPage2Pos when it is shown without rows, otherwise at normalPage2Pos.
		/// </summary>
		void SetPage2Pos(bool onlyShowPage2)
		{
			if (onlyShowPage2)
			{
				page2.transform.localPosition = onlyPage2Pos;
			}
			else
				page2.transform.localPosition = normalPage2Pos;
		}

		#endregion

		#region 临时变量

		/// <summary>
		/// True when Game_SaveLoad.isEquiped reports any slot other than -1. coProc_strRef and
		/// coProc_refSel pass it to removeRandProp; the other operations pass false.
		/// </summary>
		bool isEquiped=false;
		/// <summary>
		/// Key of the queue entry being processed. ui_itemSelect and ui_btnOk read it to pick the
		/// bonus icon and to ignore clicks for "add", "ref" and "new".
		/// </summary>
		string _curProcType;

		#endregion

		#region 接口

		/// <summary>
		/// 刷新
		/// </summary>
		/// <param name="equip"></param>
		/// <param name="equipSave"></param>
		/// <param name="forgeItem"></param>
		/// <param name="smeltBonusList"></param>
		/// <param name="onEnd"></param>
		public void init(string itemStr, Game_Item forgeItem, Game_ItemEquip_Save equipSave, System.Collections.Generic.Queue<System.Collections.Generic.KeyValuePair<Game_Item, string>> smeltBonusList, Action onEnd)
		{
			// The equipped flag is read once, before any operation runs, so it reflects the item's
			// state when the panel opens.
			isEquiped = Game_SaveLoad.isEquiped(itemStr)!=-1;
			//先都关闭
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}
			// Resets page state left over from an earlier use: rows hidden, root back at page 1,
			// page2 hidden and its mode flag cleared.
			root.localPosition = Vector3.zero;
			page2.gameObject.SetActive(false);
			_hasPage2 = false;
			// Cleared so that only a swap or a template-changing rebuild in this run makes coProc
			// write the variant form "name+json".
			rebuildVariantName = string.Empty;
			_btnNext.gameObject.to(false);
			// The page2 callback is wired before the coroutine starts, so a page-2 operation never
			// waits on a page that cannot report back.
			page2.onOkClick = OnPage2Select;
			StartCoroutine(coProc(itemStr,forgeItem,equipSave, smeltBonusList, onEnd));
			// Publishes this panel through the global slot. ui_destroy clears the slot again.
			Glb<Ui_ForgeDetail>.Inst = this;
		}

		/// <summary>
		/// Page2 OK handler. Storing the id releases whichever coroutine is polling _page2Pid, and
		/// the view slides back to the rows.
		/// </summary>
		private void OnPage2Select(string pId)
		{
			_page2Pid = pId;
			ScrollToPage1();
		}

		public void UI_btnFirtPage()
        {
			ScrollToPage1();
        }

		/// <summary>
		/// Shows page2 and slides root to page2PosX over 0.3 seconds. DOKill stops a slide still
		/// running on root so the two tweens do not fight. SetUpdate(true) runs the tween on
		/// unscaled time, and the global DOTween timeScale is forced to 1.
		/// </summary>
		private void ScrollToPage2()
		{
			page2.gameObject.SetActive(true);
			root.DOKill();
			var tween = root.DOLocalMoveX(page2PosX, 0.3f);
			DOTween.timeScale = 1f;
			tween.timeScale = 1f;
			tween.SetUpdate(true);
			page2BackBtt.SetActive(true);

			// The selected row's arrow points at page2 while that page is open; ScrollToPage1
			// hides it again.
			if(_itemSelectIndex>=0)
				_itemList[_itemSelectIndex].ShowArrow(true);
		}
		/// <summary>
		/// Mirror of ScrollToPage2: hides page2, slides root back to x = 0 on unscaled time, hides
		/// the back button and hides the selected row's arrow.
		/// </summary>
		private void ScrollToPage1()
		{
			page2.gameObject.SetActive(false);
			root.DOKill();
			var tween = root.DOLocalMoveX(0, 0.3f);
			DOTween.timeScale = 1f;
			tween.timeScale = 1f;
			tween.SetUpdate(true);
			page2BackBtt.SetActive(false);

			if (_itemSelectIndex >= 0)
				_itemList[_itemSelectIndex].ShowArrow(false);
		}

		/// <summary>
		/// Clears the global slot before the base teardown so nothing reaches a destroyed panel
		/// through it.
		/// </summary>
		public override void ui_destroy()
		{
			Glb<Ui_ForgeDetail>.Inst = null;
			base.ui_destroy();
		}

		#endregion

		#region 主循环
		/// <summary>
		/// Main sequence. It hides the title, branches on equipment versus other items, and
		/// finishes by calling onEnd and destroying the GameObject. The equipment branch keeps
		/// equip and equipSave as locals that the operation callbacks may replace. Each later queue
		/// entry and the final write therefore see the latest save object.
		/// </summary>
		IEnumerator coProc(string itemStr,Game_Item forgeItem, Game_ItemEquip_Save equipSave, System.Collections.Generic.Queue<System.Collections.Generic.KeyValuePair<Game_Item, string>> smeltBonusList, Action onEnd)
		{
			showTitle(false);

			if (forgeItem.rType == eItemType.equip)
			{
				var equip = forgeItem as Game_ItemEquip;

				//物品图标
				_forgeItemIcon.sprite = equip.rIcon;
				_forgeItemIcon.SetNativeSize();

				// Recorded before the queue is drained, because draining empties it. The value is
				// passed to Game_SaveLoad.save at the end.
				bool hasSmeltProcess = smeltBonusList != null && smeltBonusList.Count > 0;
				bool skipSmeltPopItemDesc = false;
				//如果只有一个的情况下 只有复制没有popItemDesc
				if (smeltBonusList != null && smeltBonusList.Count == 1)
				{
					// With exactly one entry that is "copy" or "copy_adv", that coroutine already
					// shows a description of the new copy, so the final popup is skipped.
					var kv = smeltBonusList.Peek();
					if (kv.Value == "copy"||kv.Value=="copy_adv")
					{
						skipSmeltPopItemDesc = true;
					}
				}

				// Rebuild-type operations may return a new save object instead of editing the
				// given one. They hand it back through this callback, which rebinds the captured
				// local.
				Action<Game_ItemEquip_Save> onVariantChange = new Action<Game_ItemEquip_Save>((Game_ItemEquip_Save newSave) =>
				{
					equipSave = newSave;
				});

				// Swap replaces the item template as well as its save, so both captured locals are
				// rebound.
				Action<Game_ItemEquip, Game_ItemEquip_Save> onSwap = new Action<Game_ItemEquip, Game_ItemEquip_Save>((Game_ItemEquip newEquip, Game_ItemEquip_Save newSave) =>
				{
					equipSave = newSave;
					equip = newEquip;
				});

				// Runs once per queue entry. Each pass first puts the panel back in single-page
				// mode, with every row hidden, in normal colours and without an arrow.
				while (smeltBonusList != null && smeltBonusList.Count > 0)
				{
					//设置为普通模式
					_hasPage2 = false;
					page2.gameObject.SetActive(false);
					SetPage2Pos(false);
					root.DOKill();
					root.localPosition = Vector3.zero;
					page2BackBtt.SetActive(false);

					foreach (var c in _itemList)
					{
						SetAsNormal(c, true);
						c.gameObject.to(false);
						c.ShowArrow(false);
					}

					// A plain smelt has no bonus and skips the loop; it breaks after the pair that
					// empties the queue.
					var smelt = smeltBonusList.Dequeue();
					// Per-entry selection state starts empty, so clicks and page2 choices from the
					// previous operation cannot complete this one.
					_curProcType = smelt.Value;
					_itemSelectIndex = -1;
					_itemOkIndex = -1;
					this._page2Pid = null;

					// The material icon shows the smelt item of this entry.
					_matItemIcon.sprite = smelt.Key.rIcon;
					_matItemIcon.SetNativeSize();

					// Snaps every row frame back to its initial geometry, since the previous
					// operation may have left rows expanded.
					resetItemDisplay();
					// Dispatch on the operation key. Unknown keys do nothing. Some keys first add
					// one to a season achievement counter. "str_golden", "sel_silver" and
					// "sel_golden" share coProc_refValSel and differ only in the level they set
					// (3, 1, 2).
					switch (_curProcType)
					{
						case "add"://增加词缀
							Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.SmeltAddUseCnt, 1);
							yield return coProc_add(equip, equipSave, smelt);
							break;
						case "str_ref"://套装强化刷新
							yield return coProc_strRef(equip, equipSave, smelt);
							break;
						case "str_max":
							yield return coProc_strMax(equip, equipSave, smelt);
							break;
						case "str_suit_new":
							yield return coProc_strSuitNew(equip, equipSave, smelt);
							break;
						case "str_golden":
							yield return coProc_refValSel(equip, equipSave, smelt, 3);
							break;
						case "rebuild_new":
							yield return coProc_rebuildNew(equip, equipSave, smelt, onVariantChange);
							break;
						case "rebuild":
							yield return coRebuildEquip(equip, equipSave, smelt, onVariantChange, false);
							break;
						case "rebuild_max":
							yield return coProc_rebuildMax(equip,equipSave,smelt, onVariantChange);
							break;
						case "rebuild_double":
							yield return coRebuildEquip(equip, equipSave, smelt, onVariantChange, true);
							break;
						case "copy":
							yield return coProc_copy(equip, equipSave, smelt);
							break;
						case "copy_adv":
							yield return coProc_copy_adv(equip, equipSave, smelt);
							break;
						case "swap":
							// coProc_swap is a plain method, so it finishes within this frame and
							// the loop moves straight on to the next entry.
							coProc_swap(equip, equipSave, smelt, onSwap);
							break;
						case "sel_refVal":
							yield return coProc_refValSel(equip, equipSave, smelt);
							break;
						case "sel_ref":
							yield return coProc_refSel(equip, equipSave, smelt);
							break;
						case "sel_silver":
							Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.SmeltUpg1UseCnt, 1);
							yield return coProc_refValSel(equip, equipSave, smelt, 1);
							break;
						case "sel_golden":
							Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.SmeltUpg2UseCnt, 1);
							yield return coProc_refValSel(equip, equipSave, smelt, 2);
							break;
						case "sel_max":
							Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.SmeltMaxUseCnt, 1);
							yield return coProc_maxSel(equip, equipSave, smelt);
							break;
						case "add_suit":
							Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.SmeltSuitAddCnt, 1);
							yield return coAddSuit(equip, equipSave, smelt);
							break;
						case "refresh_suit":
							Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.SmeltSuitNewCnt, 1);
							yield return coRefreshSuit(equip, equipSave, smelt);
							break;
						case "up_lvAdd":
							yield return coUpLvAdd(equip, equipSave, smelt);
							break;
						case "sel_randomProp":
							yield return coRandomProp(equip, equipSave, smelt);
							break;
						case "legendEssence":
							yield return coLegendProp(equip, equipSave, smelt, onVariantChange);
							break;
						default:
							break;
					}
					if (smeltBonusList == null || smeltBonusList.Count <= 0)
						break;
				}

				// Once all entries are done, the material icon, title and rows are hidden, leaving
				// only the forged item.
				_titleFrame.gameObject.to(false);
				_matItemIcon.gameObject.to(false);
				foreach (var c in _itemList)
				{
					c.gameObject.to(false);
				}

				// Each playFlyFx removes its coroutine from _flyList when the flight ends. This
				// wait lets every pending flight land before the result is shown.
				while (_flyList.Count > 0)
				{
					yield return null;
				}

				//播放装备特效
				Material mat = ResLoader.Load<Material>("uiItemGlow");
				// Swaps in the glow material and tints it with the bright colour indexed by the
				// save's quality enum value.
				_forgeItemIcon.material = mat;
				_forgeItemIcon.material.SetColor("_TintColor", Vals.Inst._itemQuaColorBright[(int)equipSave._quality]);

				bool bWait = true;

				//显示详情提示
				string v = "";

				// A non-empty variant name means the template changed. The stored string is then
				// built as "name+json" from the current save and routed through Ui_Forge when that
				// panel is active, otherwise through Check.UpdateEquipSave. The icon is also
				// switched to the new template's icon.
				if (CommonCode.Ex.isNotNull(rebuildVariantName))
				{
					v = $"{rebuildVariantName}+{CommonCode.JsonRW.saveStr(equipSave, false)}";
					if (Glb<Ui_Forge>.hasInst && Glb<Ui_Forge>.Inst.isActiveAndEnabled)
					{
						Glb<Ui_Forge>.Inst.changeVariantEquip(itemStr, v, false);
					}
					else
					{
						Check.UpdateEquipSave(itemStr, v, true);
					}
					var new_equip = Game_Item.getPfb(rebuildVariantName) as Game_ItemEquip;
					_forgeItemIcon.sprite = new_equip.rIcon;
					_forgeItemIcon.SetNativeSize();
				}
				else
				{
					//这里如果是Forge界面的部分进度,把进度也保存起来
					if (Glb<Ui_Forge>.hasInst&&Glb<Ui_Forge>.Inst.isActiveAndEnabled)
					{
						v = Glb<Ui_Forge>.Inst.saveNewEquip(itemStr, equipSave, false);
					}
					else
						v = Game_ItemEquip.updateSaveData(itemStr, equipSave);
				}

				//各种Bonus结束完了之后 同步数据到进度存档
				Game_SaveLoad.save(hasSmeltProcess);

				if (!skipSmeltPopItemDesc)
				{
					// The popup's close callback clears bWait. The coroutine holds here, and onEnd
					// and the destroy run only after the player closes it.
					Game_ExFunc.popItemDesc(v, "forge", () => bWait = false, true);
					while (bWait)
					{
						yield return null;
					}
				}
			}
			else
			{
				// Non-equipment items skip the queue. The item glows with the colour at index 0 of
				// the bright quality colours, and its description is shown until closed.
				bool bWait = true;

				//物品图标
				_forgeItemIcon.sprite = forgeItem.rIcon;
				_forgeItemIcon.SetNativeSize();
				_matItemIcon.gameObject.to(false);
				_titleFrame.gameObject.to(false);

				//播放装备特效
				Material mat = ResLoader.Load<Material>("uiItemGlow");
				_forgeItemIcon.material = mat;
				_forgeItemIcon.material.SetColor("_TintColor", Vals.Inst._itemQuaColorBright[0]);

				//显示详情提示
				Game_ExFunc.popItemDesc(itemStr, "forge", () => bWait = false, true);
				while (bWait)
				{
					yield return null;
				}
			}

			// onEnd runs before the GameObject is destroyed, so the caller still sees a live panel
			// in its callback.
			if (onEnd != null)
				onEnd();
			CommonCode.Ex_GameObject.safeDestory(this.gameObject);
		}
		#endregion

		#region 展示
		/// <summary>
		/// 获取描述
		/// </summary>
		void GetDesc()
		{
		}
		/// <summary>
		/// 更新单个属性描述
		/// </summary>
		/// <param name="item"></param>
		/// <param name="lvPropData"></param>
		void updateItem(Ui_ForgeDetail_Item item, object[] lvPropData)
		{
			//替换(12,1)范围内的随机值
			string id = lvPropData.getVal<string>(1);
			// Affix arrays come in two layouts. A plain affix has 6 entries: id, type key, op,
			// value, level, ratio. A role-skill affix has 5: id, type key, value, level, ratio.
			// The level is second from last in both, and the entry at index 1 decides which layout
			// applies.
			int lvVal = lvPropData.getVal<int>(lvPropData.Length - 2);

			string desc;

			var game_roleSkill = Game_RoleSkill.getPfb(id);
			if (game_roleSkill == null)
			{
				var modType = lvPropData.getVal<string>(0);
				var randVal = lvPropData.getVal<float>(5);

				var itemPropData = Vals.Inst.getItemRandProp(modType);

				// The current value is computed from the stored ratio at this level, and the
				// maximum uses ratio 1. If both format to the same text, the placeholder is
				// wrapped in a rich-text colour tag and followed by "(max)".
				var v = itemPropData.getRateVal(randVal, lvVal);
				var v_max = itemPropData.getRateVal(1, lvVal);

				string valDesc = string.Format(CommonCode.Ex.local(itemPropData._desc), v);
				string valDescMax = string.Format(CommonCode.Ex.local(itemPropData._desc), v_max);
				if (valDesc == valDescMax)
				{
					valDesc = string.Format(CommonCode.Ex.local(itemPropData._desc).Replace("{", "<color=#aa5800ff>{").Replace("}", "}(max)</color>"), v);
				}
				desc = valDesc;

				// Levels are stored from 0 and shown from 1, so stored level 2 displays as "Lv3".
				CommonCode.Ex.textSet(item._desc, $"【Lv{lvVal + 1}】{desc}", LangPack.rFontS);

				// The max icon shows only at the last level. With a _valRange of length 4, it
				// appears for stored level 3.
				item._icMax.gameObject.to(lvVal == itemPropData._valRange.Length-1);
			}
			else
			{
				var modType = lvPropData.getVal<string>(0);
				// Role-skill arrays have no op entry, so the ratio sits at index 4 instead of 5.
				var randVal = lvPropData.getVal<float>(4);

				var itemPropData = Vals.Inst.getItemRandProp(modType);

				var v = itemPropData.getRateValI(randVal, lvVal);
				var v_max = itemPropData.getRateValI(1, lvVal);

				string originDesc = CommonCode.Ex.local(itemPropData._desc);
				// The localised text has the form "text(base inc)(base inc)...". Dropping ")" and
				// splitting on "(" leaves the text first and then one "base inc" pair per
				// placeholder. Each value becomes base + inc * v; for a pair "10 2" and v = 3 that
				// is 16.
				string[] originDescSplit = originDesc.Replace(")", "").Split('(');

				string firstDesc = originDescSplit[0];
				float[] valArr = new float[originDescSplit.Length - 1];
				float[] valArr_max = new float[originDescSplit.Length - 1];

				for (int i = 1; i < originDescSplit.Length; i++)
				{
					var valPropStrArr = originDescSplit[i].Split(' ');

					float baseVal = valPropStrArr.getVal<float>(0);
					float incVal = valPropStrArr.getVal<float>(1);

					float finalVal = baseVal+ incVal* v;
					valArr[i - 1] = finalVal;

					float finalVal_max = baseVal + incVal * v_max;
					valArr_max[i - 1] = finalVal_max;
				}

				string valDesc = CommonCode.Ex.formatWithArray(CommonCode.Ex.local(firstDesc), valArr);
				string valDescMax = CommonCode.Ex.formatWithArray(CommonCode.Ex.local(firstDesc), valArr_max);
				if (valDesc == valDescMax)
				{
					valDesc = CommonCode.Ex.formatWithArray(CommonCode.Ex.local(firstDesc).Replace("{", "<color=#aa5800ff>{").Replace("}", "}(max)</color>"), valArr);
				}
				desc = valDesc;

				CommonCode.Ex.textSet(item._desc, $"【Lv{lvVal + 1}】{desc}", LangPack.rFontS);

				item._icMax.gameObject.to(lvVal == itemPropData._valRange.Length-1);
			}

		}

		/// <summary>
		/// 更新单个属性描述显示
		/// </summary>
		/// <param name="item"></param>
		/// <param name="bShow"></param>
		void updateItemDisplay(Ui_ForgeDetail_Item item, bool bShow, float duration, Sprite hintIcon = null, bool bOkBtn = false)
		{
			// Only one tween per row may run at a time: the previous one is ended before a new one
			// is built.
			var itor = _itemTween[item] as IEnumerator;
			if (itor != null) CommonCode.Glb.endCo(itor);
			var frameInit = item.rFrameInit;
			var frameTo = item.rFrameChange;
			var shadowInit = item.rShadowInit;
			var shadowChange = item.rShadowChange;

			// Showing interpolates from the initial geometry (0) to the changed geometry (1);
			// hiding runs the same lerp backwards.
			float from = bShow ? 0 : 1;
			float to = bShow ? 1 : 0;
			itor = CommonCode.Ex.fromTo(from, to, (val) =>
                {
                    // The tween can outlive the panel or the row, so each step checks for
                    // destroyed objects before touching transforms.
                    if (this == null
                        || item == null
                        || item._frame == null)
                        return;

                    item._frame.rectTransform.anchoredPosition3D = Vector3.Lerp(frameInit._pos, frameTo._pos, val);
					item._frame.rectTransform.sizeDelta = Vector2.Lerp(frameInit._size, frameTo._size, val);
					item._frame.rectTransform.localEulerAngles = Vector3.Lerp(frameInit._angles, frameTo._angles, val);

					// A row without a shadow image still animates its frame; only the shadow steps
					// are skipped.
					if (item._frameShadow == null)
						return;

					item._frameShadow.rectTransform.anchoredPosition3D = Vector3.Lerp(shadowInit._pos, shadowChange._pos, val);
					item._frameShadow.rectTransform.sizeDelta = Vector2.Lerp(shadowInit._size, shadowChange._size, val);
					item._frameShadow.rectTransform.localEulerAngles = Vector3.Lerp(shadowInit._angles, shadowChange._angles, val);
				}, duration, null, () =>
                {
                    // The hint icon, the highlight colour and, when bOkBtn is set, the OK button
                    // appear only after the expand tween finishes.
                    if (bShow)
                    {
                        item._hintIcon.gameObject.to(true);
                        item._hintIcon.sprite = hintIcon;
                        item._hintIcon.SetNativeSize();
                        item._frame.color = _colorShowItem;
                        if (bOkBtn)
                        {
                            item._btnOk.to(true);
                        }
                    }
                    _itemTween.Remove(item);
                });
			// Hiding removes the icon, colour and OK button at once, before the collapse animation
			// plays.
			if (!bShow)
			{
				item._hintIcon.gameObject.to(false);
				item._frame.color = _colorNormalItem;
				item._btnOk.to(false);
			}

			_itemTween[item] = itor;
		}
		/// <summary>
		/// Snaps each row frame and shadow straight to their initial geometry, with no tween.
		/// </summary>
		void resetItemDisplay()
		{
			foreach (var item in _itemList)
			{
				item._frame.rectTransform.anchoredPosition3D = item.rFrameInit._pos;
				item._frame.rectTransform.sizeDelta = item.rFrameInit._size;
				item._frame.rectTransform.localEulerAngles = item.rFrameInit._angles;

				item._frameShadow.rectTransform.anchoredPosition3D = item.rShadowInit._pos;
				item._frameShadow.rectTransform.sizeDelta = item.rShadowInit._size;
				item._frameShadow.rectTransform.localEulerAngles = item.rShadowInit._angles;
			}
		}

		/// <summary>
		/// 显示标题
		/// </summary>
		/// <param name="title"></param>
		void showTitle(bool bShow, string title = "",Color colorFrame=new Color(),Color colorTitle=new Color())
		{
			// An empty title hides the frame whatever bShow says, so showTitle(false) with the
			// default arguments hides it. The default colours are new Color(), which is
			// transparent black.
			if (string.IsNullOrEmpty(title))
			{
				_titleFrame.to(false);
				return;
			}

			_titleFrame.to(bShow);
			CommonCode.Ex.textSetLocal(_title, title, LangPack.rFontL);

			_titleFrame.color = colorFrame;
			_title.color = colorTitle;
		}

		void playFlyFx(float duration=0.4f)
		{
			// Replays the material burst from its first frame by simulating it with restart each
			// time.
			_parMatExplode.gameObject.to(true);
			_parMatExplode.Simulate(Time.unscaledDeltaTime, true, true);

			// Each call clones the flying effect under this panel, so several flights can be in
			// the air at once.
			var flyFx = GameObject.Instantiate(_parFlyProto, transform);
			flyFx.gameObject.to(true);
			var flyFxRect = flyFx.transform as RectTransform;

			var startPos = _matItemIcon.rectTransform.anchoredPosition3D;
			var endPos = _forgeItemIcon.rectTransform.anchoredPosition3D;

			var disVec = endPos - startPos;
			// The sideways direction is the path direction rotated by -90 degrees around z. For
			// one of the outcomes of rand(0, 2) it is flipped, so the arc bows to either side.
			var offDir = CommonCode.Ex.rotateZ(disVec.normalized, -90);
			if (CommonCode.Ex.rand(0, 2) == 1)
			{
				offDir = -offDir;
			}
			float offLen = _offLen.RandVal;

			IEnumerator co = null;
			co = CommonCode.Ex.fromTo(0, 1, (val) =>
			{
				if (flyFxRect == null)
				{
					return;
				}

				// Position = start + path * val + side * offCurve(val) * offLen. For example, with
				// val 0.5, an _offCurve value of 1 and offLen 40, the effect sits at the midpoint
				// pushed 40 units sideways.
				var pos = startPos + disVec * val;
				pos = pos + (offDir * (_offCurve.Evaluate(val) * offLen));
				flyFxRect.anchoredPosition3D = pos;
			}, duration, _flyCurve, () =>
			{
				if (flyFx != null)
				{
					CommonCode.Ex_GameObject.safeDestory(flyFx.gameObject);
				}
				_flyList.Remove(co);

				//冲击特效
				_parHitIcon.gameObject.to(true);
				_parHitIcon.Simulate(Time.unscaledDeltaTime, true, true);

				Debug.Log("play:onForgeSwitchConfirm");
				Ex.fmod_play("", Vals_Audio.Inst["onForgeSwitchConfirm"], default, null);
			});
			// Registered after creation; coProc's final wait depends on this set becoming empty.
			_flyList.Add(co);
		}
		#endregion

		#region 操作

		/// <summary>
		/// 添加属性
		/// </summary>
		/// <returns></returns>
		IEnumerator coProc_add(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			// Does nothing once the affix count has reached the maximum from
			// getRandPropNumMax(false). Otherwise it rolls one new affix, stores it, and shows it
			// as a green tip.
			int maxPropCnt = equipSave.getRandPropNumMax(false);
			var oldCount = equipSave.getRandProps().Count;
			if (oldCount >= maxPropCnt)
			{
				yield break;
			}

			var q = equipSave._quality;
			// The roll takes the allowed types, the quality and the ids in getIgnoreIds, and is
			// not limited by tag.
			var data = Vals.Inst.genItemRandProps(equipSave.getRandPropAllowType(equip, false), q, equipSave.getIgnoreIds(),eSmeltRandPropTag.all);
			//占位符依次为id,词条ID,词条概率,词条Lv,词条数值

			var game_roleSkill = Game_RoleSkill.getPfb(data._modType);

			var v = data.genRateVal(0, 0);

			string affixStr = "";

			// The level is rolled from quality alone, separately from the ratio v that
			// genRateVal(0, 0) gives.
			int newLv = Vals.Inst.genRandPropLv(q);

			if (game_roleSkill == null)
			{
				var op = data._op;
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType,op, 0,newLv, v });

				// The tip text is built the same way as updateItem builds a row: plain affixes
				// format one value, role-skill affixes expand their "(base inc)" pairs.
				Data_ItemRandProp data_prop = Vals.Inst.getItemRandProp(data._id);
				var showVal = data_prop.getRateVal(v, newLv);
				var showVal_max = data_prop.getRateVal(1, newLv);

				string valDesc = string.Format(CommonCode.Ex.local(data_prop._desc), showVal);
				string valDescMax = string.Format(CommonCode.Ex.local(data_prop._desc), showVal_max);
				if (valDesc == valDescMax)
				{
					valDesc = string.Format(CommonCode.Ex.local(data_prop._desc).Replace("{", "<color=#aa5800ff>{").Replace("}", "}(max)</color>"), showVal);
				}

				affixStr = valDesc;
			}
			else
			{
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType,0, newLv, v});

				Data_ItemRandProp data_prop = Vals.Inst.getItemRandProp(data._id);
				var showVal = data_prop.getRateValI(v, newLv);
				var showVal_max = data_prop.getRateValI(1, newLv);
				
				string originDesc = CommonCode.Ex.local(data_prop._desc);
				string[] originDescSplit = originDesc.Replace(")", "").Split('(');

				string firstDesc = originDescSplit[0];
				float[] valArr = new float[originDescSplit.Length - 1];
				float[] valArr_max = new float[originDescSplit.Length - 1];

				for (int i = 1; i < originDescSplit.Length; i++)
				{
					var valPropStrArr = originDescSplit[i].Split(' ');

					float baseVal = valPropStrArr.getVal<float>(0);
					float incVal = valPropStrArr.getVal<float>(1);

					float finalVal = baseVal + incVal * showVal;
					valArr[i - 1] = finalVal;

					float finalVal_max = baseVal + incVal * showVal_max;
					valArr_max[i - 1] = finalVal_max;
				}

				string valDesc = CommonCode.Ex.formatWithArray(CommonCode.Ex.local(firstDesc), valArr);
				string valDescMax = CommonCode.Ex.formatWithArray(CommonCode.Ex.local(firstDesc), valArr_max);
				if (valDesc == valDescMax)
				{
					valDesc = CommonCode.Ex.formatWithArray(CommonCode.Ex.local(firstDesc).Replace("{", "<color=#aa5800ff>{").Replace("}", "}(max)</color>"), valArr);
				}

				affixStr = valDesc;
			}

			// The affix description is placed into the localised "added affix" template before it
			// is shown.
			affixStr = string.Format(CommonCode.Ex.local("hint_smeltAddRandomProp"), affixStr);
			Ex.showTip(affixStr, Color.green, false);
		}

		/// <summary>
		/// Fills rows from the rebuild props. Row i shows prop i, because a prop rejected by
		/// onCheckShow still uses up its row index. A confirmed row index can therefore be used
		/// directly as an index into _rebuildProps.
		/// </summary>
		void showExistsRebuildProps(Game_ItemEquip_Save equipSave,Func<string,bool> onCheckShow = null)
		{
			string[] props = equipSave._rebuildProps;
			int showCount = 0;
			for (int i = 0; i < props.Length; i++)
			{
				string prop = props[i];
				if (onCheckShow != null&&!onCheckShow(prop))
                {
					showCount++;
					continue;
				}

				Vals_Rebuild.Inst.GetRebuidId(prop);
				string format = CommonCode.Ex.local("rb_desc_" + prop);

				string valDesc = "";
				if (prop == rebuildId.ex_suit.ToString())
				{
					valDesc = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), CommonCode.Ex.local(equipSave._exSuitName));
				}
				else if (prop == rebuildId.dataMainChange_wp.ToString())
				{
					valDesc = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), CommonCode.Ex.local(Vals_PropDesc.Inst.getPropTypeName(equipSave._changeMainType.ToString())).Split('$')[0]);
				}
				else if (prop == rebuildId.ex_randPropPool.ToString())
				{
					valDesc = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), CommonCode.Ex.local(equipSave._exRandPropPool));
				}
				else
				{
					// Numeric props format the stored value and the value at 1. When the two texts
					// match, the placeholder is marked with "(max)".
					float min = Vals_Rebuild.Inst.GetPropValForDesc(prop, equipSave.rRebuildVals[i]);
					valDesc = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), min);
					float max = Vals_Rebuild.Inst.GetPropValForDesc(prop, 1f);
					string valDescMax = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), max);
					if (valDesc == valDescMax)
					{
						valDesc = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}(max)</color>"), min);
					}
				}

				var itemEnti = _itemList[showCount];
				itemEnti.gameObject.to(true);
				// Rows use the normal palette in single-page mode and the strengthen palette while
				// a second page is in use.
				SetAsNormal(itemEnti, !_hasPage2);
				itemEnti._frame.color = _colorNormalItem;
				CommonCode.Ex.textSet(itemEnti._desc, valDesc, LangPack.rFontS);
				itemEnti.gameObject.SetActive(true);
				// The row remembers the prop id.
				itemEnti._userdata = prop;

				showCount++;
			}
		}

		/// <summary>
		/// Fills rows with the current affixes. A single affix goes into row 1, not row 0, which is
		/// why the operations use row 1 when there is only one affix. For "sel_golden" only level-1
		/// affixes are listed, and for "sel_silver" only level-0 affixes; rows stay packed, so a
		/// row index is not an affix index.
		/// </summary>
		void showExistsProps(Game_ItemEquip_Save equipSave,Ui_ForgeDetail_BonusCfg cfg)
		{

			int i = 0;
			var var = equipSave.getRandProps();
			//如果是精锻，那么第一个按钮要改成其他黄色按钮
			if (var.Count == 1)
			{
				i = 1;
			}
			foreach (var randProp in var)
			{
				if ((cfg._key == "sel_golden" && CommonCode.Ex.getVal<int>(randProp, randProp.Length - 2) != 1) || (cfg._key == "sel_silver" && CommonCode.Ex.getVal<int>(randProp, randProp.Length - 2) != 0))
					continue;

				var itemEnti = _itemList[i];
				itemEnti.gameObject.to(true);
				SetAsNormal(itemEnti, !_hasPage2);
				itemEnti._frame.color = _colorNormalItem;

				updateItem(itemEnti, randProp);
				// The affix array is kept on the row so the operations can read its id at index 0.
				itemEnti._userdata = randProp;

				++i;
			}
		}

		/// <summary>
		/// 刷新词缀
		/// </summary>
		/// <returns></returns>
		IEnumerator coProc_refresh(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}

			// Picks one affix at random, walks the collection to find its id, removes it, and adds
			// a fresh roll in its place.
			var var = equipSave.getRandProps();
			//随机一个替换
			int rand = CommonCode.Ex.rand(0, var.Count);

			int i = 0;
			var old_id = "";
			foreach (var randProp in var)
			{
				if (i == rand)
				{
					old_id = randProp[0] as string;
					break;
				}
				i++;
			}

			//删除旧的词条
			equipSave.removeRandProp(old_id, false);
			//然后再加上新的词条，不允许重复
			var q = equipSave._quality;
			var data = Vals.Inst.genItemRandProps(equipSave.getRandPropAllowType(equip, false), q, equipSave.getIgnoreIds(),eSmeltRandPropTag.all);

			var game_roleSkill = Game_RoleSkill.getPfb(data._modType);
			var v = data.genRateVal(0,0);
			if (game_roleSkill == null)
			{
				var op = data._op;
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType,op, 0, Vals.Inst.genRandPropLv(q), v });
			}
			else
			{
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType,0, Vals.Inst.genRandPropLv(q), v });
			}
		}

		/// <summary>
		/// Selection pattern shared by most affix operations. With more than one affix, rows and
		/// title are shown and the coroutine waits for ui_btnOk. With one affix, row 1 is filled
		/// and used without asking. After the edit, the row is redrawn, the coroutine waits 0.5
		/// seconds of real time, and the flight plays; all three happen only in the multi-affix
		/// case.
		/// </summary>
		IEnumerator coProc_refresh_select(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}

			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			int randPropCount = equipSave.getRandProps().Count;
			//附加词条大于1条时(不包含附加词条)
			if (randPropCount > 1)
			{
				//显示词条按钮
				showExistsProps(equipSave, bonus);
				showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
				//等待选择
				while (_itemOkIndex == -1)
				{
					yield return null;
				}
			}
			else
			{
				showExistsProps(equipSave, bonus);
			}

			//已经选择的item
			int indexChoose = randPropCount > 1 ? _itemOkIndex : 1;
			var refreshItem = _itemList[indexChoose];

			// The id read from the row's affix array decides which affix is replaced.
			var old_id = ((refreshItem._userdata as object[]))[0] as string;
			//删除旧的词条
			equipSave.removeRandProp(old_id, false);
			//然后再加上新的词条
			var q = equipSave._quality;
			var data = Vals.Inst.genItemRandProps(equipSave.getRandPropAllowType(equip, false), q, equipSave.getIgnoreIds(),eSmeltRandPropTag.all);

			var game_roleSkill = Game_RoleSkill.getPfb(data._modType);

			var v = data.genRateVal(0,0);
			if (game_roleSkill == null)
			{
				var op = data._op;
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType,op, 0,Vals.Inst.genRandPropLv(q), v });
			}
			else
			{
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType,0, Vals.Inst.genRandPropLv(q), v });
			}

			//如果原本大于1条词条~
			if (randPropCount > 1)
			{
				//刷一次界面
				var x = equipSave.getRandProp(data._id);
				// Redraws the confirmed row with the newly added affix, looked up by its new id.
				updateItem(refreshItem, x);

				//等待一下
				yield return CommonCode.Ex.waitAbs(0.5f);
			}

			if (randPropCount > 1)
			{
				playFlyFx(0.4f);
			}
		}

		/// <summary>
		/// 升级词缀
		/// </summary>
		/// <returns></returns>
		IEnumerator coProc_upgrade(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}

			//bonus
			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			//词条数量
			int randPropCount = equipSave.getRandProps().Count;
			//附加词条大于1条时(不包含附加词条)
			if (randPropCount > 1)
			{
				//显示词条按钮
				showExistsProps(equipSave, bonus);
				showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
				//等待选择
				while (_itemOkIndex == -1)
				{
					yield return null;
				}
			}
			else
			{
				showExistsProps(equipSave, bonus);
			}

			//已经选择的item
			int indexChoose = (randPropCount > 1) ? _itemOkIndex : 1;
			var refreshItem = _itemList[indexChoose];

			//id
			var id = ((refreshItem._userdata as object[]))[0] as string;

			var prop = equipSave.getRandProp(id);
			var modType = CommonCode.Ex.getVal<string>(prop, 1);
			var game_roleSkill = Game_RoleSkill.getPfb(modType);
			var itemPropData = Vals.Inst.getItemRandProp(id);

			//当前等级
			int lv = prop.getVal<int>(prop.Length - 2);

			// The upgrade raises the level by one only while it stays inside _valRange. With a
			// range of length 3, level 2 does not become 3, and the array is left as it was.
			var lvRange = itemPropData._valRange[lv];
			var rand_max = lvRange._max;

			lv++;
			if (lv < itemPropData._valRange.Length)
			{
				//最小最大随机值
				if (game_roleSkill == null)
				{
					var curRand = prop.getVal<float>(5);

					// A ratio already above 0.9999 stays at 1. Any other ratio is rerolled for the
					// new level.
					float rand = curRand > 0.9999f ? 1 : itemPropData.genRateVal(lv, 0);
					var showVal = itemPropData.getRateVal(rand, lv);

					// The writes go into the array returned by getRandProp. The plain layout uses
					// indices 3 to 5 for value, level and ratio; the role-skill layout uses 2 to
					// 4.
					prop[3] = showVal; //新的属性值
					prop[4] = lv;     //新的等级
					prop[5] = rand;     //属性值的ratio
				}
				else
				{
					var curRand = prop.getVal<float>(4);

					float rand = curRand > 0.9999f ? 1 : itemPropData.genRateVal(lv, 0);
					var showVal = itemPropData.getRateValI(rand, lv);

					prop[2] = showVal; //新的属性值
					prop[3] = lv;      //新的等级
					prop[4] = rand;     //属性值的ratio
				}
			}

			//如果原本大于1条词条~
			if (randPropCount > 1)
			{
				//刷一次界面
				var x = equipSave.getRandProp(itemPropData._id);
				updateItem(refreshItem, x);

				//等待一下
				yield return CommonCode.Ex.waitAbs(0.5f);
			}

			if (randPropCount > 1)
			{
				playFlyFx(0.4f);
			}
		}

		/// <summary>
		/// 升级词缀
		/// 升级词缀时，直接升到MAX
		/// </summary>
		/// <returns></returns>
		IEnumerator coProc_max(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}

			//bonus
			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			//词条数量
			int randPropCount = equipSave.getRandProps().Count;
			//附加词条大于1条时(不包含附加词条)
			if (randPropCount > 1)
			{
				//显示词条按钮
				showExistsProps(equipSave, bonus);
				showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
				//等待选择
				while (_itemOkIndex == -1)
				{
					yield return null;
				}
			}
			else
			{
				showExistsProps(equipSave, bonus);
			}

			//已经选择的item
			//如果上一阶段有过多词条的情况下，词条会被删到1条，此种情况下用_itemList[1]展示
			int indexChoose = (randPropCount > 1) ? _itemOkIndex : 1;
			var refreshItem = _itemList[indexChoose];

			//id
			var id = ((refreshItem._userdata as object[]))[0] as string;

			var prop = equipSave.getRandProp(id);
			var modType = CommonCode.Ex.getVal<string>(prop, 1);
			var game_roleSkill = Game_RoleSkill.getPfb(modType);
			var itemPropData = Vals.Inst.getItemRandProp(id);

			//当前等级
			int lv = prop.getVal<int>(prop.Length - 2);

			//最小最大随机值
			if (game_roleSkill == null)
			{
				// Sets only the ratio to 1; the level and the stored value entry are left
				// unchanged.
				prop[5] = 1;
			}
			else
			{
				prop[4] = 1;
			}

			//如果原本大于1条词条~
			if (randPropCount > 1)
			{
				//刷一次界面
				var x = equipSave.getRandProp(itemPropData._id);
				updateItem(refreshItem, x);

				//等待一下
				yield return CommonCode.Ex.waitAbs(0.5f);
			}

			if (randPropCount > 1)
			{
				playFlyFx(0.4f);
			}
		}

		/// <summary>
		/// 添加全新词条
		/// </summary>
		/// <returns></returns>
		IEnumerator coProc_new(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			// Waits one frame, then replaces every affix with getRandPropNumMax(true) fresh rolls,
			// each with its own level and ratio.
			yield return null;

			equipSave.clearRandProps();

			var q = equipSave._quality;
			int randPropCount = equipSave.getRandPropNumMax(true);

			var data = Vals.Inst.genItemRandProps(randPropCount,equipSave.getRandPropAllowType(equip, false), q);
			//占位符依次为id,词条ID,词条概率,词条Lv,词条数值
			foreach (var d in data)
			{
				var game_roleSkill = Game_RoleSkill.getPfb(d._modType);

				var v = d.genRateVal(0, 0);
				if (game_roleSkill == null)
				{
					var op = d._op;
					//数据
					equipSave.setRandProp(new object[] { d._id, d._modType,op, 0,Vals.Inst.genRandPropLv(q), v });
				}
				else
				{
					//数据
					equipSave.setRandProp(new object[] { d._id, d._modType,0,Vals.Inst.genRandPropLv(q), v });
				}
			}
		}
	
		/// <summary>
		/// lvChange -1 keeps the affix's level and rerolls only its ratio. Any other value sets
		/// that level: "sel_silver" 1, "sel_golden" 2, "str_golden" 3.
		/// </summary>
		IEnumerator coProc_refValSel(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair, int lvChange = -1)
		{
			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}

			//bonus
			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			//词条数量
			int randPropCount = equipSave.getRandProps().Count;
			//附加词条大于1条时(不包含附加词条)
			if (randPropCount > 1)
			{
				//显示词条按钮
				showExistsProps(equipSave, bonus);
				showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
				//等待选择
				while (_itemOkIndex == -1)
				{
					yield return null;
				}
			}
			else
			{
				showExistsProps(equipSave, bonus);
			}

			//已经选择的item
			int indexChoose = (randPropCount > 1) ? _itemOkIndex : 1;
			var refreshItem = _itemList[indexChoose];

			//id
			var id = ((refreshItem._userdata as object[]))[0] as string;

			var prop = equipSave.getRandProp(id);
			var modType = CommonCode.Ex.getVal<string>(prop, 1);
			var game_roleSkill = Game_RoleSkill.getPfb(modType);
			var itemPropData = Vals.Inst.getItemRandProp(id);

			//当前等级
			int lv = prop.getVal<int>(prop.Length - 2);

			if (lvChange != -1)
            {
				lv = lvChange;
			}
			// The edit applies only when the target level exists in _valRange; otherwise the affix
			// is left unchanged.
			if ( lv < itemPropData._valRange.Length)
			{
				//最小最大随机值
				if (game_roleSkill == null)
				{
					var curRand = prop.getVal<float>(5);

					// A ratio above 0.999 stays at 1. Otherwise genRateVal gets the current ratio
					// as its second argument.
					float rand = curRand > 0.999f ? 1 : itemPropData.genRateVal(lv, curRand);
					// When the level is not being raised (lvChange below 1) and the new ratio
					// equals the old one and is not yet at maximum, a yellow tip reports that the
					// value was not raised.
					if(lvChange<1 && rand == curRand && rand < 0.999f)
                    {
						Ex.showTip(CommonCode.Ex.local("ui_tip_smelt_refValLower"), Color.yellow, false);
					}
					var showVal = itemPropData.getRateVal(rand, lv);

					prop[3] = showVal; //新的属性值
					prop[4] = lv;     //新的等级
					prop[5] = rand;     //属性值的ratio
				}
				else
				{
					var curRand = prop.getVal<float>(4);

					float rand = curRand > 0.999f ? 1 : itemPropData.genRateVal(lv, curRand);
					if (lvChange < 1 && rand == curRand && rand < 0.999f)
					{
						Ex.showTip(CommonCode.Ex.local("ui_tip_smelt_refValLower"), Color.yellow, false);
					}
					var showVal = itemPropData.getRateValI(rand, lv);

					prop[2] = showVal; //新的属性值
					prop[3] = lv;      //新的等级
					prop[4] = rand;     //属性值的ratio
				}
			}

			//如果原本大于1条词条~
			if (randPropCount > 1)
			{
				//刷一次界面
				var x = equipSave.getRandProp(itemPropData._id);
				updateItem(refreshItem, x);

				//等待一下
				yield return CommonCode.Ex.waitAbs(0.5f);

				// After the redraw and the pause, the confirmed row collapses over 0.1 seconds
				// before the flight starts.
				updateItemDisplay(refreshItem, false, 0.1f, null, false);
				//等待一下
				yield return CommonCode.Ex.waitAbs(0.1f);
			}

			if (randPropCount > 1)
			{
				playFlyFx(0.4f);
			}
		}

		/// <summary>
		/// Lets the player pick an affix and push its ratio to 1, after the same selection steps as
		/// the other affix operations. Nothing changes if the current value already formats the
		/// same as the value at ratio 1.
		/// </summary>
		IEnumerator coProc_strMax(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}

			//bonus
			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			//词条数量
			int randPropCount = equipSave.getRandProps().Count;
			//附加词条大于1条时(不包含附加词条)
			if (randPropCount > 1)
			{
				//显示词条按钮
				showExistsProps(equipSave, bonus);
				showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
				//等待选择
				while (_itemOkIndex == -1)
				{
					yield return null;
				}
			}
			else
			{
				showExistsProps(equipSave, bonus);
			}

			//已经选择的item
			int indexChoose = (randPropCount > 1) ? _itemOkIndex : 1;
			var refreshItem = _itemList[indexChoose];

			//id
			var id = ((refreshItem._userdata as object[]))[0] as string;

			var prop = equipSave.getRandProp(id);
			var modType = CommonCode.Ex.getVal<string>(prop, 1);
			var game_roleSkill = Game_RoleSkill.getPfb(modType);
			var itemPropData = Vals.Inst.getItemRandProp(id);

			//当前等级
			int lv = prop.getVal<int>(prop.Length - 2);

			//最小最大随机值
			if (game_roleSkill == null)
			{
				int upLv = prop.getVal<int>(prop.Length - 2);
				string modTypeStr = prop.getVal<string>(0);
				float itemV = prop.getVal<float>(5);

				var upCfg = Vals.Inst.getItemRandProp(modTypeStr);

				var showVal0 = upCfg.getRateVal(itemV, upLv);
				var showVal_max0 = upCfg.getRateVal(1, upLv);

				string valDesc0 = string.Format(CommonCode.Ex.local(upCfg._desc), showVal0);
				string valDescMax0 = string.Format(CommonCode.Ex.local(upCfg._desc), showVal_max0);
				// Only when the texts differ is the ratio changed. The loop sets the candidate to
				// 1 and reformats; since that text is the maximum text, it differs from the
				// starting text and the loop ends after one pass.
				if (valDesc0 != valDescMax0)
				{
					string last_valDesc0 = valDesc0;
					float newitemV = 0;
					while (valDesc0 == last_valDesc0)
					{
						upLv = prop.getVal<int>(prop.Length - 2);
						modTypeStr = prop.getVal<string>(0);
						itemV = prop.getVal<float>(5);

						newitemV = 1;
						//新的ItemCfg
						var upNewItemCfg = Vals.Inst.getItemRandProp(modTypeStr);
						showVal0 = upNewItemCfg.getRateVal(newitemV, upLv);
						valDesc0 = string.Format(CommonCode.Ex.local(upNewItemCfg._desc), showVal0);
					}

					prop[5] = newitemV;
				}
			}
			else
			{
				int upLv = prop.getVal<int>(prop.Length - 2);
				string modTypeStr = prop.getVal<string>(0);
				float itemV = prop.getVal<float>(4);

				//最老的ItemCfg
				var upCfg = Vals.Inst.getItemRandProp(modTypeStr);

				var showVal0 = upCfg.getRateVal(itemV, upLv);
				var showVal_max0 = upCfg.getRateVal(1, upLv);

				string valDesc0 = string.Format(CommonCode.Ex.local(upCfg._desc), showVal0);
				string valDescMax0 = string.Format(CommonCode.Ex.local(upCfg._desc), showVal_max0);
				// Role-skill arrays read and write the ratio at index 4, but are formatted the
				// same way as plain ones.
				if (valDesc0 != valDescMax0)
				{
					string last_valDesc0 = valDesc0;
					float newitemV = 0;
					while (valDesc0 == last_valDesc0)
					{
						upLv = prop.getVal<int>(prop.Length - 2);
						modTypeStr = prop.getVal<string>(0);
						itemV = prop.getVal<float>(4);

						newitemV = 1;
						//新的ItemCfg
						var upNewItemCfg = Vals.Inst.getItemRandProp(modTypeStr);
						showVal0 = upNewItemCfg.getRateVal(newitemV, upLv);
						valDesc0 = string.Format(CommonCode.Ex.local(upNewItemCfg._desc), showVal0);
					}

					prop[4] = newitemV;
				}
			}

			//如果原本大于1条词条~
			if (randPropCount > 1)
			{
				//刷一次界面
				var x = equipSave.getRandProp(itemPropData._id);
				updateItem(refreshItem, x);

				//等待一下
				yield return CommonCode.Ex.waitAbs(0.5f);

				updateItemDisplay(refreshItem, false, 0.1f, null, false);
				//等待一下
				yield return CommonCode.Ex.waitAbs(0.1f);
			}

			if (randPropCount > 1)
			{
				playFlyFx(0.4f);
			}
		}

		/// <summary>
		/// Replaces a suit name chosen from page2. res uses bit 1 for a main suit and bit 2 for an
		/// extra suit. With both (3), the two names are shown as rows and page2 beside them; the
		/// chosen row decides which name the page2 id replaces. With one, page2 is shown alone and
		/// its id replaces that name. With none, the id is read but nothing is written.
		/// </summary>
		IEnumerator coProc_strSuitNew(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			showExistsRebuildProps(equipSave);
			if (bonus != null)
			{
				showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
			}
			else
			{
				showTitle(false);
			}

			int res = 0;
			if (CommonCode.Ex.isNotNull(equipSave._suitName))
			{
				res |= 1;
			}
			if (CommonCode.Ex.isNotNull(equipSave._exSuitName))
			{
				res |= 2;
			}

			//如果2个都有，那么展示界面
			if (res == 3)
			{
				_hasPage2 = true;
				var itemSmelt = pair.Key as Game_ItemSmelt;
				var tag = itemSmelt.rRandPropTag;
				page2.InitSuit(equip,equipSave);
				page2.gameObject.SetActive(false);
				for (int i = 0; i < _itemList.Length; i++)
				{
					if (i < 2)
					{
						_itemList[i].gameObject.SetActive(true);
						CommonCode.Ex.textSetLocal(_itemList[i]._desc, i == 0 ? equipSave._suitName : equipSave._exSuitName, CommonCode.LangPack.rFontS);
						_itemList[i]._icMax.gameObject.SetActive(false);
					}
					else
					{
						_itemList[i].gameObject.SetActive(false);
					}
				}

				foreach (var item in _itemList)
				{
					SetAsNormal(item, false);
				}
				// Both a row and a page2 id are needed. Row 0 replaces the main suit, any other
				// row the extra suit.
				while (_itemSelectIndex == -1||_page2Pid==null)
				{
					yield return null;
				}

				var newSelectPid = _page2Pid;

				//取消选中
				updateItemDisplay(_itemList[_itemSelectIndex],false, 0.1f, null, false);
				
				if (_itemSelectIndex == 0)
					equipSave._suitName = newSelectPid;
				else
					equipSave._exSuitName = newSelectPid;

				playFlyFx(0.4f);
			}
			//否则写入到其中一个地方
			else
			{
				foreach (var item in _itemList)
				{
					item.gameObject.SetActive(false);
				}
				// No rows are shown here, so page2 moves to its standalone spot and opens at once
				// without a row click.
				SetPage2Pos(true);
				page2.InitSuit(equip,equipSave);
				page2.gameObject.SetActive(true);
				// Waits one frame before polling for the page2 id.
				yield return null;
				while (_page2Pid == null)
				{
					yield return null;
				}
				page2.gameObject.SetActive(false);
				var newSelectPid = _page2Pid;
				switch (res)
				{
					case 1:
						{
							equipSave._suitName = newSelectPid;
						}
						break;
					case 2:
						equipSave._exSuitName = newSelectPid;
						break;
				}

			}
		}

		/// <summary>
		/// Name of a new item template produced in this run. Swap sets it, and so does a rebuild
		/// whose callback reports a template change; coProc then writes the save in variant form.
		/// </summary>
		string rebuildVariantName;
		/// <summary>
		/// Refreshes one rebuild prop. While rRebuildNewCount is below _rebuildRefreshMinCount, the
		/// refresh is random and the counter grows. At the threshold the player picks the
		/// replacement on page2 and the counter returns to 0. With a threshold of 3, uses at counts
		/// 0, 1 and 2 are random and the next is chosen.
		/// </summary>
		IEnumerator coProc_rebuildNew(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair, Action<Game_ItemEquip_Save> onRebuild = null)
		{
			CommonCode.Ex.log($"刷新重铸装备", Color.yellow);
			if (equipSave._rebuildProps != null && equipSave._rebuildProps.Length > 0)
			{
				if (equipSave.rRebuildNewCount < Vals_Rebuild.Inst._rebuildRefreshMinCount)
				{
					int index = 0;

					//重铸加强品质的显示条件 加同副词条大于1条时
					if (equipSave._rebuildProps.Length > 1)
					{
						var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });

						showExistsRebuildProps(equipSave);
						if (bonus != null)
						{
							showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
						}
						else
						{
							showTitle(false);
						}
						while (_itemOkIndex == -1)
						{
							yield return null;
						}
						index = _itemOkIndex;
					}

					equipSave = equipSave.RefreshRebuildEquip(equip, index);
					equipSave._rebuildNewCount++;
					if (onRebuild != null)
					{
						onRebuild.Invoke(equipSave);
					}
				}
				else
				{
					// Page-2 mode starts with no row and no id, so earlier clicks cannot complete
					// it.
					_page2Pid = null;
					_itemSelectIndex = -1;
					// curIndex starts equal to the empty selection, so the first real row click
					// makes page2 list options for that slot, and each later row change lists them
					// again.
					int curIndex = _itemSelectIndex;
					page2.gameObject.SetActive(false);
					_hasPage2 = true;

					int index = 0;
					var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
					showExistsRebuildProps(equipSave);
					if (bonus != null)
					{
						showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
					}
					else
					{
						showTitle(false);
					}
					while (_itemSelectIndex == -1 || _page2Pid == null)
					{
						if (curIndex != _itemSelectIndex)
                        {
							page2.RefreshRebuild(equip, equipSave, _itemSelectIndex);
							curIndex = _itemSelectIndex;
                        }
						yield return null;
					}
					index = _itemSelectIndex;

					// The page2 id may carry a second part after "|", which is passed to
					// RefreshRebuildEquip when present.
					var page2Data = _page2Pid.Split('|');

					// Replacing an extra-suit or extra-pool prop also clears the name stored for
					// it, and the slot is emptied before the refresh fills it.
					if (equipSave._rebuildProps[index] == rebuildId.ex_suit.ToString())
                    {
						equipSave._exSuitName = "";
                    }
					if (equipSave._rebuildProps[index] == rebuildId.ex_randPropPool.ToString())
					{
						equipSave._exRandPropPool = "";
					}

					equipSave._rebuildProps[index] = "";
					equipSave = equipSave.RefreshRebuildEquip(equip, index, page2Data[0], page2Data.Length >= 2 ? page2Data[1] : null);

					equipSave._rebuildNewCount = 0;
					if (onRebuild != null)
					{
						onRebuild.Invoke(equipSave);
					}
				}
			}
			else
			{
				CommonCode.Ex.log($"当前装备不可刷新重铸", Color.yellow);
				Ex.showTip(CommonCode.Ex.local("ui_hint_noRebuildRefresh"), Color.yellow, true);
			}
		}

		/// <summary>
		/// Raises the value of one chosen numeric rebuild prop. Only props accepted by
		/// checkRebuildMaxShow are listed, and the confirmed row index is used directly as the prop
		/// index. If no prop qualifies, or there are none, a yellow tip is shown and nothing
		/// changes.
		/// </summary>
		IEnumerator coProc_rebuildMax(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair, Action<Game_ItemEquip_Save> onRebuild = null)
		{
			if (equipSave._rebuildProps != null && equipSave._rebuildProps.Length > 0)
			{
				int index = 0;
				var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });

				bool check = false;
				foreach (var item in equipSave._rebuildProps)
				{
					if (checkRebuildMaxShow(item))
					{
						check = true;
						break;
					}
				}
				if (check)
				{
					showExistsRebuildProps(equipSave, checkRebuildMaxShow);
					if (bonus != null)
					{
						showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
					}
					else
					{
						showTitle(false);
					}

					while (_itemOkIndex == -1)
					{
						yield return null;
					}
					index = _itemOkIndex;

					string format = CommonCode.Ex.local("rb_desc_" + equipSave._rebuildProps[index]);
					float min = Vals_Rebuild.Inst.GetPropValForDesc(equipSave._rebuildProps[index], equipSave._rebuildPropVal[index]);
					float max = Vals_Rebuild.Inst.GetPropValForDesc(equipSave._rebuildProps[index], 1f);

					string valDesc = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), min);
					string valDescMax = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), max);

					var val = equipSave._rebuildPropVal[index];
					// Draws between the current value and 1. A higher draw is kept, and the loop
					// stops once the formatted text changes or reaches the maximum text. For
					// example, from 0.4 a draw of 0.55 that changes the shown number ends it. A
					// draw that is not higher ends the loop only when it is at least 1.
					while (true)//循环刷新
					{
						var realRand = CommonCode.Ex.rand(val, 1f);
						if (val < realRand)
						{
							val = realRand;				
							var newV = Vals_Rebuild.Inst.GetPropValForDesc(equipSave._rebuildProps[index], val);
							string newDesc = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), newV);
							if (valDesc != newDesc)
								break;
							else if (valDescMax == newDesc)
								break;
						}
						else if (realRand >= 1)
                        {
							break;
                        }
					}

					//random done
					equipSave._rebuildPropVal[index] = val;

					if (onRebuild != null)
					{
						onRebuild.Invoke(equipSave);
					}
				}
				else
				{
					CommonCode.Ex.log($"当前装备不可刷新重铸", Color.yellow);
					Ex.showTip(CommonCode.Ex.local("ui_hint_noRebuildMaxRefresh"), Color.yellow, true);
				}
			}
			else
			{
				CommonCode.Ex.log($"当前装备不可刷新重铸", Color.yellow);
				Ex.showTip(CommonCode.Ex.local("ui_hint_noRebuildMaxRefresh"), Color.yellow, true);
			}


		}
		/// <summary>
		/// Accepts a prop for max refresh only if its formatted text differs between 0 and 1. That
		/// rules out the three name-based props and any text without a numeric placeholder.
		/// </summary>
		bool checkRebuildMaxShow(string propId)
        {
			//这三个属性1:-,2:det,3:poolType,
			if (propId == rebuildId.ex_suit.ToString())
				return false;

			if (propId == rebuildId.dataMainChange_wp.ToString())
				return false;

			if (propId == rebuildId.ex_randPropPool.ToString())
				return false;

			string format = CommonCode.Ex.local("rb_desc_" + propId);
			string valDesc = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), 0);
			string valDescMax = string.Format(format.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"), 1);
			return valDesc != valDescMax;
		}

		IEnumerator coProc_rebuildExNew(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair, Action<Game_ItemEquip_Save> onRebuild = null)
		{
			yield return null;
		}

		/// <summary>
		/// Swaps the item for another template chosen by Ui_ForgeUtil, keeping quality and level. A
		/// legend prop created by equipment level lowers the level by its prop index, but not below
		/// 1: level 10 with index 3 gives 7, level 2 with index 5 gives 1. Runes in the old save
		/// are added back to the inventory.
		/// </summary>
		void coProc_swap(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair, Action<Game_ItemEquip, Game_ItemEquip_Save> onComplete = null)
		{
			CommonCode.Ex.log($"置换装备", Color.yellow);
			var newEquip = Ui_ForgeUtil.SelectSwpaEquip(equip);
			if (newEquip != null)
			{
				//品质和等级使用原始装备的
				int newLv = equipSave._lv;
                if (CommonCode.Ex.isNotNull(equipSave.rRandPropLegend))
                {
					var port = Vals_LegendProp.Inst.GetLegendPropCfg(equipSave.rRandPropLegend);
					Vals_LegendProp.Inst.GetPropInfo(equipSave, out int propIndex, out int safeValIndex, out bool exSafe);
					if (port._typeOnCreate == LegenPropTypeOnCreate.equipLv)
					{
						newLv = CommonCode.Ex.max(newLv - propIndex, 1);
					}
				}

				var newEquipItemInstanceData = Game_ItemEquip.genNewEquip(newEquip.name, newLv, equipSave._quality, newEquip.rSubType);

				bool popupRune = false;
				//卸载原本的伙伴神箓，放置到背包里.
				foreach (var runeItemData in equipSave._rune)
				{
					if (CommonCode.Ex.isNull(runeItemData))
						continue;

					var itemAttrData = runeItemData.Split('+')[0];
					var runeItem = Game_Item.getPfb(itemAttrData) as Game_ItemRune;
					if (runeItem == null)
						continue;

					// The backpack is checked before each rune is added, and a single tip follows
					// if any rune met a full rune group.
					if (Bp_dataHelper.IsBackPackFull(ItemGroup.Rune, false))
						popupRune = true;

					Game_SaveLoad.addItem(runeItemData, 1, true);
				}

				if (popupRune)
				{
					Ex.showTip(CommonCode.Ex.local("ui_smeltSwap_runeToBackBag"), Color.yellow, false);
				}

				// The generated item string is split by Ex.toItemData, and its second part is
				// parsed into the new save.
				var newEquipSave = Game_ItemEquip_Save.loadStr(Ex.toItemData(newEquipItemInstanceData)[1]);
				// Setting the variant name makes coProc store the result under the new template
				// and show its icon.
				rebuildVariantName = newEquip.name;

				if (onComplete != null)
				{
					onComplete(newEquip, newEquipSave);
				}
			}
		}
		/// <summary>
		/// Adds a level-1 normal-quality copy of the template to the inventory and shows its
		/// description until it is closed. The save being forged is not changed.
		/// </summary>
		IEnumerator coProc_copy(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			showTitle(true,CommonCode.Ex.local("ui_forgeTitle_copySuccess"), _colorTitleFrameNormal, _colorTitleNormal);

			var str = Game_ItemEquip.genNewEquip(equip.name, 1, eItemQuality.normal, equip.rSubType);
			Game_SaveLoad.addItem(str, 1, true);
			bool wait = true;
			Game_ExFunc.popItemDesc(str, "forge", () => wait = false, true);
			while (wait)
			{
                yield return null;
            }
			//刷新背包界面在这里，防止上一个移出事件吃掉了前一个界面刷新
			yield return null;
			if (Glb<Ui_Backpack>.hasInst)
				Glb<Ui_Backpack>.Inst.refresh(true);
		}
		/// <summary>
		/// Adds a level-1 perfect-quality copy that takes over both suit names and copies of the
		/// rebuild prop and value arrays. The copy is built as "name+json" before it is added to
		/// the inventory.
		/// </summary>
		IEnumerator coProc_copy_adv(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			showTitle(true, CommonCode.Ex.local("ui_forgeTitle_copySuccess"), _colorTitleFrameNormal, _colorTitleNormal);

			var str = Game_ItemEquip.genNewEquip(equip.name, 1, eItemQuality.perfect, equip.rSubType);
			var strArr = Ex.toItemData(str);
			var itemBase = Game_Item.getPfb(strArr[0]);
			var itemSave = Game_ItemEquip_Save.loadStr(strArr[1]);

			itemSave._suitName = equipSave._suitName;
			itemSave._exSuitName = equipSave._exSuitName;

			itemSave._rebuildProps = Game_ExFunc.copyArray(equipSave._rebuildProps);
			itemSave._rebuildPropVal = Game_ExFunc.copyArray(equipSave._rebuildPropVal);

			string copyItemData = equip.name + "+" + CommonCode.JsonRW.saveStr(itemSave, false);
			Game_SaveLoad.addItem(copyItemData, 1, true);
			bool wait = true;
			Game_ExFunc.popItemDesc(copyItemData, "forge", () => wait = false, true);
			while (wait)
			{
				yield return null;
			}
			//刷新背包界面在这里，防止上一个移出事件吃掉了前一个界面刷新
			yield return null;
			if (Glb<Ui_Backpack>.hasInst)
				Glb<Ui_Backpack>.Inst.refresh(true);
		}

		/// <summary>
		/// 选择词条强化刷新。
		/// </summary>
		/// <param name="equip"></param>
		/// <param name="equipSave"></param>
		/// <param name="pair"></param>
		/// <returns></returns>
		IEnumerator coProc_strRef(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			// Page-2 mode and the page2 options filtered by the smelt item's tag are set up before
			// the affix check, so they are in place even when the method returns early.
			_hasPage2 = true;
			var itemSmelt = pair.Key as Game_ItemSmelt;
			var tag = itemSmelt.rRandPropTag;
			page2.Init(equip, equipSave,tag);
			page2.gameObject.SetActive(false);

			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}
			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			//词条数量
			int randPropCount = equipSave.getRandProps().Count;
			// Uses the strengthen title colours and shows every affix row in the strengthen
			// palette.
			showTitle(true, bonus._title, _colorTitleStrFrame, _colorTitleStrTxt);

			showExistsProps(equipSave, bonus);
			foreach (var item in _itemList)
			{
				SetAsNormal(item, false);
			}
			while (_itemSelectIndex == -1 || _page2Pid == null)
			{
				yield return null;
			}

			// If the chosen id is already on the item, the operation ends without changing
			// anything.
			var modTypeChoose = equipSave.getRandProp(_page2Pid);
			if (modTypeChoose != null)
			{
				yield break;
			}

			//已经选择的item
			int indexChoose =  (randPropCount > 1) ? _itemSelectIndex : 1;
			var refreshItem = _itemList[indexChoose];

			string[] ignoreId = equipSave.getIgnoreIds();
			var old_id = ((refreshItem._userdata as object[]))[0] as string;
			//删除旧的词条
			equipSave.removeRandProp(old_id, isEquiped);
			//然后再加上新的词条，不允许重复
			var q = equipSave._quality;
			var data = Vals.Inst.getItemRandProp(_page2Pid);//指定id
			// An id with no config falls back to a random roll from all tags and shows a yellow
			// tip naming the smelt tag.
			if (data == null)//如果是空的 那么退化到随机,不应该有这种情况
			{
				data = Vals.Inst.genItemRandProps(equipSave.getRandPropAllowType(equip, false), q, ignoreId,eSmeltRandPropTag.all);

				string tip = string.Format(CommonCode.Ex.local("ui_hint_noneRandProp"), CommonCode.Ex.local("smeltTagDesc_" + ((pair.Key as Game_ItemSmelt)).rRandPropTag.ToString()));
				Ex.showTip(tip, Color.yellow, true);
			}
			var game_roleSkill = Game_RoleSkill.getPfb(data._modType);

			var v = data.genRateVal(0, 0);
			if (game_roleSkill == null)
			{
				var op = data._op;
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType, op, 0, Vals.Inst.genRandPropLv(q), v });
			}
			else
			{
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType, 0, Vals.Inst.genRandPropLv(q), v });
			}

			//如果原本大于1条词条~
			if (randPropCount > 1)
			{
				//刷一次界面
				var x = equipSave.getRandProp(data._id);
				updateItem(refreshItem, x);

				//等待一下
				yield return CommonCode.Ex.waitAbs(0.5f);

				// page2 is hidden in both branches, and the row collapse and flight happen only
				// when more than one affix was listed.
				page2.gameObject.SetActive(false);
				updateItemDisplay(refreshItem, false, 0.1f,null,false);
				//等待一下
				yield return CommonCode.Ex.waitAbs(0.1f);
			}
			else
			{
				page2.gameObject.SetActive(false);
			}

			if (randPropCount > 1)
			{
				playFlyFx(0.4f);
			}
		}

		/// <summary>
		/// 选择词条刷新
		/// </summary>
		/// <param name="equip"></param>
		/// <param name="equipSave"></param>
		/// <param name="pair"></param>
		/// <returns></returns>
		IEnumerator coProc_refSel(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}

			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			int randPropCount = equipSave.getRandProps().Count;
			//附加词条大于1条时(不包含附加词条)
			if (randPropCount > 1)
			{
				//显示词条按钮
				showExistsProps(equipSave, bonus);
				showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
				//等待选择
				while (_itemOkIndex == -1)
				{
					yield return null;
				}
			}
			else
			{
				showExistsProps(equipSave, bonus);
			}

			//已经选择的item
			int indexChoose = randPropCount > 1 ? _itemOkIndex : 1;
			var refreshItem = _itemList[indexChoose];

			string[] ignoreId = equipSave.getIgnoreIds();
			var old_id = ((refreshItem._userdata as object[]))[0] as string;
			//删除旧的词条
			equipSave.removeRandProp(old_id, isEquiped);
			//然后再加上新的词条，不允许重复
			var q = equipSave._quality;
			var data = Vals.Inst.genItemRandProps(equipSave.getRandPropAllowType(equip, false), q, ignoreId,((pair.Key as Game_ItemSmelt)).rRandPropTag);

			// If no affix fits the tag, it rolls again without tag limits and shows a yellow tip
			// naming the tag.
			if (data == null)
			{
				data = Vals.Inst.genItemRandProps(equipSave.getRandPropAllowType(equip, false), q, ignoreId, eSmeltRandPropTag.all);

				string tip = string.Format(CommonCode.Ex.local("ui_hint_noneRandProp"), CommonCode.Ex.local("smeltTagDesc_" + ((pair.Key as Game_ItemSmelt)).rRandPropTag.ToString()));
				Ex.showTip(tip, Color.yellow, true);
			}

			var game_roleSkill = Game_RoleSkill.getPfb(data._modType);

			var v = data.genRateVal(0, 0);
			if (game_roleSkill == null)
			{
				var op = data._op;
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType,op, 0, Vals.Inst.genRandPropLv(q), v });
			}
			else
			{
				//数据
				equipSave.setRandProp(new object[] { data._id, data._modType,0, Vals.Inst.genRandPropLv(q), v });
			}

			//如果原本大于1条词条~
			if (randPropCount > 1)
			{
				//刷一次界面
				var x = equipSave.getRandProp(data._id);
				updateItem(refreshItem, x);

				//等待一下
				yield return CommonCode.Ex.waitAbs(0.5f);

				updateItemDisplay(refreshItem, false, 0.1f, null, false);
				//等待一下
				yield return CommonCode.Ex.waitAbs(0.1f);
			}

			if (randPropCount > 1)
			{
				playFlyFx(0.4f);
			}
		}
	
		/// <summary>
		/// Lets the player pick an affix and raise its ratio to a random higher value that visibly
		/// changes the shown number. Nothing changes if the current value already formats the same
		/// as the maximum.
		/// </summary>
		IEnumerator coProc_maxSel(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			//没词条则退出
			if (!equipSave.hasRandProps())
			{
				yield break;
			}

			//bonus
			var bonus = _bonusCfg.find((val) => { return val._key == pair.Value; });
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			//词条数量
			int randPropCount = equipSave.getRandProps().Count;
			//附加词条大于1条时(不包含附加词条)
			if (randPropCount > 1)
			{
				//显示词条按钮
				showExistsProps(equipSave, bonus);
				showTitle(true, bonus._title, _colorTitleFrameNormal, _colorTitleNormal);
				//等待选择
				while (_itemOkIndex == -1)
				{
					yield return null;
				}
			}
			else
			{
				showExistsProps(equipSave, bonus);
			}

			//已经选择的item
			//如果上一阶段有过多词条的情况下，词条会被删到1条，此种情况下用_itemList[1]展示
			int indexChoose = (randPropCount > 1) ? _itemOkIndex : 1;
			var refreshItem = _itemList[indexChoose];

			//id
			var id = ((refreshItem._userdata as object[]))[0] as string;

			var prop = equipSave.getRandProp(id);
			var modType = CommonCode.Ex.getVal<string>(prop, 1);
			var game_roleSkill = Game_RoleSkill.getPfb(modType);
			var itemPropData = Vals.Inst.getItemRandProp(id);

			//当前等级
			int lv = prop.getVal<int>(prop.Length - 2);

			//最小最大随机值
			if (game_roleSkill == null)
			{
				int upLv = prop.getVal<int>(prop.Length - 2);
				string modTypeStr = prop.getVal<string>(0);
				float itemV = prop.getVal<float>(5);

				var upCfg = Vals.Inst.getItemRandProp(modTypeStr);

				var showVal0 = upCfg.getRateVal(itemV, upLv);
				var showVal_max0 = upCfg.getRateVal(1, upLv);

				string valDesc0 = string.Format(CommonCode.Ex.local(upCfg._desc), showVal0);
				string valDescMax0 = string.Format(CommonCode.Ex.local(upCfg._desc), showVal_max0);
				if (valDesc0 != valDescMax0)
				{
					string last_valDesc0 = valDesc0;
					float newitemV = 0;
					while (valDesc0 == last_valDesc0)
					{
						upLv = prop.getVal<int>(prop.Length - 2);
						modTypeStr = prop.getVal<string>(0);
						itemV = prop.getVal<float>(5);

						// Each try draws between the current ratio + 0.001 and 1.0001 and clamps
						// the result to 1. From 0.6, draws fall in [0.601, 1.0001). Tries repeat
						// until the formatted text differs from the starting text.
						newitemV = UnityEngine.Random.Range(itemV + 0.001f, 1 + 0.0001f);
						newitemV = (newitemV > 1) ? 1 : newitemV;
						//新的ItemCfg
						var upNewItemCfg = Vals.Inst.getItemRandProp(modTypeStr);
						showVal0 = upNewItemCfg.getRateVal(newitemV, upLv);
						valDesc0 = string.Format(CommonCode.Ex.local(upNewItemCfg._desc), showVal0);
					}

					prop[5] = newitemV;
				}
			}
			else
			{
				int upLv = prop.getVal<int>(prop.Length - 2);
				string modTypeStr = prop.getVal<string>(0);
				float itemV = prop.getVal<float>(4);

				//最老的ItemCfg
				var upCfg = Vals.Inst.getItemRandProp(modTypeStr);

				var showVal0 = upCfg.getRateVal(itemV, upLv);
				var showVal_max0 = upCfg.getRateVal(1, upLv);

				string valDesc0 = string.Format(CommonCode.Ex.local(upCfg._desc), showVal0);
				string valDescMax0 = string.Format(CommonCode.Ex.local(upCfg._desc), showVal_max0);
				if (valDesc0 != valDescMax0)
				{
					string last_valDesc0 = valDesc0;
					float newitemV = 0;
					while (valDesc0 == last_valDesc0)
					{
						upLv = prop.getVal<int>(prop.Length - 2);
						modTypeStr = prop.getVal<string>(0);
						itemV = prop.getVal<float>(4);

						newitemV = UnityEngine.Random.Range(itemV + 0.001f,1 + 0.0001f);
						newitemV = (newitemV > 1) ? 1 : newitemV;
						//新的ItemCfg
						var upNewItemCfg = Vals.Inst.getItemRandProp(modTypeStr);
						showVal0 = upNewItemCfg.getRateVal(newitemV, upLv);
						valDesc0 = string.Format(CommonCode.Ex.local(upNewItemCfg._desc), showVal0);
					}

					prop[4] = newitemV;
				}
			}

			//如果原本大于1条词条~
			if (randPropCount > 1)
			{
				//刷一次界面
				var x = equipSave.getRandProp(itemPropData._id);
				updateItem(refreshItem, x);

				//等待一下
				yield return CommonCode.Ex.waitAbs(0.5f);

				updateItemDisplay(refreshItem, false, 0.1f, null, false);
				//等待一下
				yield return CommonCode.Ex.waitAbs(0.1f);
			}

			if (randPropCount > 1)
			{
				playFlyFx(0.4f);
			}
		}

		/// <summary>
		/// 增加新的属性
		/// </summary>
		/// <param name="equip"></param>
		/// <param name="equipSave"></param>
		/// <param name="pair"></param>
		/// <returns></returns>
		IEnumerator coAddSuit(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			// A suit is added only when the item has no main suit and no extra affixes. The rolled
			// name excludes the extra suit already present.
			if (CommonCode.Ex.isNotNull(equipSave._suitName))
			{
				yield break;
			}
			if (equipSave.getExRandPropNum() > 0)
			{
				//额外词条属性存在的情况下不会被随机一个，就会造成空
				yield break;
			}

			string suitName = Vals.Inst._suitCfgs.genRandSuitName(equipSave._quality, equipSave.getSubType(equip), true, equipSave._exSuitName);
			if (CommonCode.Ex.isNotNull(suitName))
			{
				equipSave._suitName = suitName;
			}
		}

		IEnumerator coRefreshSuit(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			// The roll excludes both current names, joined by a comma. With only one suit present,
			// that one is replaced. With both, rows 0 and 1 show the names and the confirmed row
			// picks which to replace. With none, nothing is written.
			string suitName = Vals.Inst._suitCfgs.genRandSuitName(equipSave._quality, equipSave.getSubType(equip), true, equipSave._suitName + "," + equipSave._exSuitName);
			if (CommonCode.Ex.isNotNull(suitName))
			{
				int res = 0;
				if (CommonCode.Ex.isNotNull(equipSave._suitName))
				{
					res |= 1;
				}
				if (CommonCode.Ex.isNotNull(equipSave._exSuitName))
				{
					res |= 2;
				}
				switch (res)
				{
					case 1:
						equipSave._suitName = suitName;
						break;
					case 2:
						equipSave._exSuitName = suitName;
						break;
					case 3:
						{
							for (int i = 0; i < _itemList.Length; i++)
							{
								if (i < 2)
								{
									_itemList[i].gameObject.SetActive(true);
									CommonCode.Ex.textSetLocal(_itemList[i]._desc, i == 0 ? equipSave._suitName : equipSave._exSuitName, CommonCode.LangPack.rFontS);
									_itemList[i]._icMax.gameObject.SetActive(false);
								}
								else
								{
									_itemList[i].gameObject.SetActive(false);
								}
							}

							while (_itemOkIndex == -1)
							{
								yield return null;
							}

							updateItemDisplay(_itemList[_itemOkIndex], false, 0.1f, null, false);

							if (_itemOkIndex == 0)
								equipSave._suitName = suitName;
							else
								equipSave._exSuitName = suitName;
						}
						break;
				}
			}
			else
			{
				// Reached when the roll returns no name; the current names are logged.
				CommonCode.Ex.logError($"没有可用的套装属性可以刷新了！已有：{equipSave._suitName}&{equipSave._exSuitName}");
			}
		}

		IEnumerator coUpLvAdd(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			// A configured add of -1 sets the level to the quality's maximum. A positive add
			// raises it but caps it: level 5, add 3, maximum 6 gives 6. Experience is reset to 0
			// in every case.
			int upOkLv = Vals.getItemLvMax(equipSave._quality);
			if ((int)Vals.Inst._exVals._smeltEqLvAdd == -1)
			{
				equipSave._lv = upOkLv;
			}
			else if ((int)Vals.Inst._exVals._smeltEqLvAdd > 0)
			{
				int newLv = equipSave._lv + (int)Vals.Inst._exVals._smeltEqLvAdd;//要升级的效果
				newLv = (newLv > upOkLv) ? upOkLv : newLv;
				equipSave._lv = newLv;
			}
			equipSave._exp = 0;
			yield break;
		}

		IEnumerator coRandomProp(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair)
		{
			//关闭显示
			foreach (var c in _itemList)
			{
				c.gameObject.to(false);
			}

			List<string> ignoreId = new List<string>(equipSave.getIgnoreIds());
			List<object[]> randProp = new List<object[]>();
			var q = equipSave._quality;

			// Rolls up to five candidate affixes. Each id is added to the ignore list so no
			// candidate repeats, and a null roll ends the loop early.
			for (int i = 0; i < 5; i++)
			{
				var data = Vals.Inst.genItemRandProps(equipSave.getRandPropAllowType(equip, false), q, ignoreId.ToArray(),((pair.Key as Game_ItemSmelt)).rRandPropTag);
				if (data == null)
				{
					//找不到 随机数大于可随机范围
					break;
				}

				ignoreId.Add(data._id);

				var game_roleSkill = Game_RoleSkill.getPfb(data._modType);
				var v = data.genRateVal(0, 0);
				if (game_roleSkill == null)
				{
					var op = data._op;
					//随机属性数据
					randProp.Add(new object[] { data._id, data._modType, op, 0,Vals.Inst.genRandPropLv(q), v });
				}
				else
				{
					//随机属性数据
					randProp.Add(new object[] { data._id, data._modType, 0, Vals.Inst.genRandPropLv(q), v });
				}
			}

			//UI刷新
			for (int i = 0; i < randProp.Count; i++)
			{
				var item = _itemList[i];
				item.gameObject.to(true);
				item._frame.color = _colorNormalItem;
				updateItem(item, randProp[i]);
				item._userdata = randProp[i];
			}

			if (randProp.Count == 0)
			{
				yield break;
			}

			// Selection starts empty; only a confirmed row is applied, followed by the flight
			// effect.
			_itemOkIndex = -1;
			while (_itemOkIndex == -1)
			{
				yield return null;
			}

			//选完了之后 随机属性数据
			equipSave.setRandProp(randProp[_itemOkIndex]);
			playFlyFx(0.4f);
		}

		/// <summary>
		/// Rebuilds the item when rCanRebuild allows it. isDouble is true for "rebuild_double".
		/// RebuildEquip returns the save to use from now on, which goes back to coProc through
		/// onRebuild. Otherwise a tip is shown.
		/// </summary>
		IEnumerator coRebuildEquip(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair, Action<Game_ItemEquip_Save> onRebuild = null, bool isDouble = false)
		{
			CommonCode.Ex.log($"重铸装备", Color.yellow);
			if (equipSave.rCanRebuild)
			{

				//刷新重铸装备列表
				// RebuildEquip reports a template change through the callback, which sets the
				// variant name used by coProc.
				equipSave = equipSave.RebuildEquip(equip, isDouble, (string newName) => { rebuildVariantName = newName; });
				if (onRebuild != null)
				{
					onRebuild.Invoke(equipSave);
				}
			}
			else
			{
				CommonCode.Ex.log($"当前装备不可重铸", Color.yellow);
				Ex.showTip(CommonCode.Ex.local("ui_hint_cantRebuild"), Color.yellow, true);
			}
			yield break;
		}

		/// <summary>
		/// 重铸精华属性
		/// </summary>
		/// <returns></returns>
		IEnumerator coLegendProp(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, System.Collections.Generic.KeyValuePair<Game_Item, string> pair, Action<Game_ItemEquip_Save> onRebuild = null)
		{
			CommonCode.Ex.log($"精华属性装备", Color.yellow);
			// A legend prop is generated only when the item has none; otherwise a tip is shown.
			if (CommonCode.Ex.isNull(equipSave.rRandPropLegend))
			{
				equipSave.genRandPropLegend(equip, GenEquipType.Smelt);
			}
			else
			{
				CommonCode.Ex.log($"当前装备不可重铸", Color.yellow);
				Ex.showTip(CommonCode.Ex.local("ui_hint_cantLegendEssence1"), Color.yellow, true);
			}
			yield break;
		}
        #endregion

        #region 相关控件操作接口
        /// <summary>
        /// Item点击事件
        /// </summary>
        /// <param name="index"></param>
        public void ui_itemSelect(int index)
        {
            // Page-2 mode: every click slides to page2, even a repeat click on the selected row,
            // which then returns. Otherwise the previous row collapses, switches to the strengthen
            // palette and loses its arrow, and the clicked row expands in the normal palette with
            // its arrow.
            if (_hasPage2)
            {
                ScrollToPage2();

                if (_itemSelectIndex == index)
                    return;

                switch (_curProcType)
                {
                    case "add":
                    case "ref":
                    case "new":
                        return;
                }

                var bonus = _bonusCfg.find((val) => { return val._key == _curProcType; });

                Sprite sprite = null;
                if (bonus != null)
                    sprite = bonus._icon;

                if (_itemSelectIndex != -1)
                {
                    var itemLast = _itemList[_itemSelectIndex];
                    updateItemDisplay(itemLast, false, _itemTweenTime, sprite, true);
                    SetAsNormal(itemLast, false);

                    //箭头
                    itemLast.ShowArrow(false);
                }

                _itemSelectIndex = index;
                var item = _itemList[_itemSelectIndex];
                updateItemDisplay(item, true, _itemTweenTime, sprite, false);
                SetAsNormal(item, true);

                //箭头
                item.ShowArrow(true);
            }

            else
            {

                // Single-page mode: clicks are ignored once a row is confirmed or when the same
                // row is clicked again. The clicked row expands and shows its OK button when the
                // tween finishes.
                if (_itemOkIndex != -1)
                    return;

                if (_itemSelectIndex == index)
                    return;

                switch (_curProcType)
                {
                    case "add":
                    case "ref":
                    case "new":
                        return;
                }

                var bonus = _bonusCfg.find((val) => { return val._key == _curProcType; });

                Sprite sprite = null;
                if (bonus != null)
                    sprite = bonus._icon;

                if (_itemSelectIndex != -1)
                {
                    var itemLast = _itemList[_itemSelectIndex];
                    updateItemDisplay(itemLast, false, _itemTweenTime, sprite, true);
                }

                _itemSelectIndex = index;
                var item = _itemList[_itemSelectIndex];
                updateItemDisplay(item, true, _itemTweenTime, sprite, true);
            }
        }

        /// <summary>
        /// 按钮点击
        /// </summary>
        /// <param name="index"></param>
        public void ui_btnOk(int index)
        {
            // Confirming releases every coroutine polling _itemOkIndex. It expects a row to have
            // been selected first, because it hides the OK button of the row at _itemSelectIndex.
            switch (_curProcType)
            {
                case "add":
                case "ref":
                case "new":
                    return;
            }
            //选择结束
            _itemOkIndex = index;
            _itemList[_itemSelectIndex]._btnOk.to(false);
        }

        /// <summary>
        /// Only hides the next button.
        /// </summary>
        public void ui_btnNext()
        {
            _btnNext.gameObject.to(false);
        }
        #endregion
    }
}
