/*
 * Runs the forge screen. One base item, either equipment or a rune, sits in the base slot, and
 * material items fill the smelt slots. Each slot holds its item as a serialized string in
 * `_userData`. Every change to those strings ends in `refresh()`, which rebuilds every visual from
 * them. The screen has three modes: equipment levelling, equipment quality-up once the base is at
 * max level, and rune levelling capped at level 5. The confirm buttons pay gold through
 * `goldPurchase`, consume each material with `addItem(..., -1)`, and write the changed base string
 * back through `setBaseItem`. `_smeltItemSaveList` remembers the smelt-type materials used, so
 * `clearMatItem` can put them back while copies remain owned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;
using DG.Tweening;
using CommonCode;
using UnityEngine.EventSystems;
using Rewired;
using ex = CommonCode.Ex;

namespace JalmeDex
{
	/// <summary>
	/// The forge also takes drops on its own area and serves as a top navigation tab. Slot
	/// components forward their pointer and drag events to the overloads near the end, which pass
	/// the slot in.
	/// </summary>
	public class Ui_Forge : Ui_Generic_ex, IDropHandler, IPointerClickHandler, IUi_topNavBarTab
	{
		/// <summary>
		/// Colour for the rich-text "Lv" prefix on the base slot level label: black at 0.8 alpha.
		/// </summary>
		private static readonly Color _colorLv = new(0f, 0f, 0f, 0.8f);

		[SerializeField] private CommonCode.RefGameObject _uiForgeDetail;
		[SerializeField] private Ui_Forge_BaseSlot _baseSlot;
		/// <summary>
		/// Material slots. `Start` writes each slot's position in this array into its `_index`, and
		/// `refresh` moves them to the layout positions chosen by `getSlotPos`.
		/// </summary>
		[SerializeField] private Ui_Forge_SmeltSlot[] _smeltSlots;
		/// <summary>
		/// Connector images between base and materials. They are indexed through `getLineIndex`,
		/// and only those belonging to filled slots are shown.
		/// </summary>
		[SerializeField] private Image[] _lineLink;
		/// <summary>
		/// Layout positions read by `getSlotPos`. The four-slot case reads indices 0, 1, 3 and 4,
		/// so the array needs at least five entries whenever that layout is used. `saveSlotsPos`
		/// refills it from the slots' current anchored positions.
		/// </summary>
		[SerializeField] private Vector3[] _smeltSlotsPos;
		[SerializeField] private GameObject _smeltRootObj;
		[SerializeField] private Image _dragImg;
		[SerializeField] private RectTransform _smeltPanel;
		[SerializeField] private Image _expBar;
		[SerializeField] private Text _expBarPercent;
		[SerializeField] private Text _smeltMsg;
		[SerializeField] private GameObject _btnSmeltObj;
		[SerializeField] private Text _smeltCost;

		[SerializeField] private RectTransform _qualityPanel;
		[SerializeField] private Text _qualityLabel;
		[SerializeField] private Text _qualityMsg;
		[SerializeField] private GameObject _btnQualityObj;
		[SerializeField] private Text _qualityCost;

		[SerializeField] private Color _textColorEnable;
		[SerializeField] private Color _textColorDisable;

		[SerializeField] private Text _hintPerk;
		/// <summary>
		/// Keyed icon table. `refresh` finds an entry by a material's bonus key and shows its
		/// sprite on that slot's `_hintMat`.
		/// </summary>
		[SerializeField] private Ui_Forge_SmeltBonusIc[] _smeltBonusIc;

		/// <summary>
		/// Colour sets chosen by key in `setColorStyle`. `refresh` asks for "equip" or "rune".
		/// </summary>
		[SerializeField] private Ui_Forge_ColorStyle[] _styles;
		[SerializeField] private Image _bg;
		[SerializeField] private Image[] _frame;
		[SerializeField] private Image[] _textBg;
		[SerializeField] private Text[] _showText;

		[SerializeField] private SkeletonGraphic _flameSpine;

		[SerializeField] private RectTransform _hintMsgFrame;
		[SerializeField] private AnimationCurve _hintPosCurve;
		[SerializeField] private AnimationCurve _hintCurveIn, _hintCurveOut;
		/// <summary>
		/// The hint frame's resting position and a copy 1000 units lower. `refresh` tweens the
		/// frame between the two when the base slot changes between empty and filled.
		/// </summary>
		private Vector3 _oriHintMsgPos, _hideHintMsgPos;

		[SerializeField] private GameObject _fxFire;
		[SerializeField] private ParticleSystem _fxSmeltOk;

		[SerializeField] private GameObject _go_powerAdd;
		[SerializeField] private Text _text_powerAddRate;

		[SerializeField] private GameObject _btn_prop;
		[SerializeField] private Ui_Forge_PropView _propView;

		[SerializeField] private GameObject _btn_autoPutIn;
		[SerializeField] private GameObject _btn_autoGiveOut;

		/// <summary>
		/// Progress display for the base item's rebuild-new count. It is shown only while a
		/// "rebuild_new" material is placed.
		/// </summary>
		[SerializeField] private GameObject _rebuildNewCount;
		[SerializeField] private Image _rebuildNewBar;
		[SerializeField] private Text _textRebuildNewCount;

		[SerializeField] private CustomUiState _quickAccessState;
		/// <summary>
		/// Toggled by `BtnChangeQuickAccessState`. `refresh` mirrors it into `_quickAccessState` as
		/// "open" or "notOpened".
		/// </summary>
		protected bool _isQuickAccess;
		/// <summary>
		/// Set only at the end of `Start`. `placeSnd` and `setBaseItem` play the drop sound only
		/// when it is true, so placements made during setup are silent.
		/// </summary>
		private bool _isInit;
		/// <summary>
		/// Scratch state shared by `refresh` and `setBaseItem` while filling the two suit hint
		/// positions of a slot. `suitID` counts the positions already written.
		/// </summary>
		private int suitID;
		private string[] suitNames = new string[2];
		/// <summary>
		/// Each subscriber returns an additive bonus. `getTotalMatExp` adds every returned value to
		/// 1 and multiplies total material exp by the result. For example, handlers returning 0.1
		/// and 0.2 give a multiplier of 1.3.
		/// </summary>
		public static event Func<float> onCalSmeltExpAddMulEvent;

		public Ui_Forge_SmeltSlot[] rSmeltSlots => _smeltSlots;
		public bool rQuickAccess => _isQuickAccess;

		protected override void onInit()
		{
			// Records the stay marker and parks the hint frame 1000 units below its resting spot.
			// The first `refresh` with an empty base then slides it in. Forge status is reset and
			// the forge's new-unlock flag cleared.
			Game_ExFunc.rwStayUi = "forge";
			_oriHintMsgPos = _hintMsgFrame.anchoredPosition3D;
			_hideHintMsgPos = _hintMsgFrame.anchoredPosition3D + new Vector3(0, -1000);
			_hintMsgFrame.anchoredPosition3D = _hideHintMsgPos;
			_flameSpine.gameObject.to(true);
			_fxSmeltOk.gameObject.to(false);
			Game_ExFunc.rwForgeStatue = "";
			Game_SaveLoad.SetFunctionNewUnlockState(eMenuFunctionType.forge.ToString(), false);
		}

		private void Start()
		{
			// Registers this instance as the global forge and routes the top bar's equip and perk
			// buttons here. `ui_destroy` and the tab/navigation methods set the global back to
			// null.
			Glb<Ui_Forge>.Inst = this;
			Ui_TopNavBar.Inst._evtBtnEquip = ui_openUiEquipChange;
			Ui_TopNavBar.Inst._evtBtnPerk = ui_openUiPerks;

			_dragImg.preserveAspect = true;
			_dragImg.gameObject.to(false);

			// Each slot learns its own index here, before any refresh positions it.
			for (var i = 0; i < _smeltSlots.Length; i++)
			{
				_smeltSlots[i]._index = i;
			}
			// Every action button starts hidden; `refresh` decides which ones to show from the
			// slot contents.
			_btnSmeltObj.to(false);
			_btnQualityObj.to(false);
			_btn_autoPutIn.SetActive(false);
			_btn_autoGiveOut.SetActive(false);

			var uiBackpack = Glb<Ui_Backpack>.Inst;
			uiBackpack.gameObject.to(true);
			// Opens the backpack on equipment plus runes. It passes `canBeSmeltMat`, `isInSmelt`
			// and `SeasonRaceCheckBack` as per-item callbacks, so the backpack's filtering follows
			// the forge's current base item.
			uiBackpack.showPage(eItemType.equip.toBit() | eItemType.rune.toBit(), true, false, canBeSmeltMat, isInSmelt, SeasonRaceCheckBack);

			// The first refresh runs before the flame animation starts. With an empty base it also
			// plays its own closing animation, which the two calls below replace.
			refresh();
			_flameSpine.AnimationState.SetAnimation(0, "rc", false);
			_flameSpine.AnimationState.AddAnimation(0, "xh", true, 0);
			_fxFire.to(true);

			// The smelt guide starts at once. The upgrade guide waits 0.5 s, and it re-checks
			// `this == null` because the forge may have closed by then.
			guide_smelt();
			ex.delayCallAbsLite(0.5f, guide_upgrade);
			// Registers `ui_destroy` as the interrupt handler.
			_opOnInterrupt = ui_destroy;
			_isInit = true;
		}

		/// <summary>
		/// Starts true, so the first refresh with an empty base counts as a filled-to-empty change
		/// and plays the hint slide-in. `refresh` flips it on each change so every transition
		/// animates exactly once.
		/// </summary>
		private bool _oldBaseSlotHasItem = true;
		private void OnEnable()
		{
			// Subscribes to backpack group changes only if a backpack exists. `OnDisable` removes
			// the same handler under the same check, so enable/disable pairs stay balanced.
			if (Glb<Ui_Backpack>.hasInst)
			{
				Glb<Ui_Backpack>.Inst.onGroupChange += GroupChange;
				Glb<Ui_Backpack>.Inst.rBtnTempItems.SetActive(true);
			}
		}

		private void OnDisable()
		{
			// Leaving the screen clears the forge status string that `AddSmelt` uses to pick a
			// backpack page.
			Game_ExFunc.rwForgeStatue = "";
			if (Glb<Ui_Backpack>.hasInst)
			{
				Glb<Ui_Backpack>.Inst.onGroupChange -= GroupChange;
				Glb<Ui_Backpack>.Inst.rBtnTempItems.SetActive(false);
			}
		}

		private void guide_smelt()
		{
			// One-time guide. It is marked complete before the coroutine starts, so it will not
			// show again even if the player leaves mid-guide.
			if (Game_SaveLoad.isGuideComplete("_guide_smelt"))
			{
				return;
			}

			Game_SaveLoad.setGuideComplete("_guide_smelt");
			Game_ExFunc.sendYbEventStatistics("custom", "guide_3");
			// The coroutine runs on the global runner rather than on this component.
			Glb.startCo(coGuide_smelt());
		}

		private IEnumerator coGuide_smelt()
		{
			// Points a drag hint from a backpack item to the base slot area. The loop repeats
			// until the drag actually fills the base slot.
			var dragStart = Ui_Guide_PosList.getRect("packItem");
			var dragEnd = Ui_Guide_PosList.getRect("uiRole");
			Vector3 opSize;
			bool bOk;
			GuideInfos guideInfos;

			do
			{
				Game_ExFunc.closeAllDesc();
				opSize = new Vector3(96, 110);
				bOk = false;
				guideInfos = new GuideInfos("ui_guide_msg_forge_5")
				{
					posType = GuidePos.LeftDown,
					opArea = new[] { dragStart.position, opSize },
					hintPos = new[] { dragStart.position, dragEnd.position },
					onOpSucc = (PointerEventData eventData) => { bOk = true; },
				};

				// `bOk` is set by the guide's success callback.
				Ui_Guide.showGuide(guideInfos, EInputAction.None);
				// Keeps waiting while the pointer is still dragging, so the base slot test below
				// sees the result of the drop rather than a half-finished drag.
				while (!bOk || Game_ExFunc.rwLastEvtData.dragging)
				{
					yield return null;
				}
			} while (_baseSlot._userData == null);
			// Waits one more frame before replacing the drag guide with the message-only follow-up
			// step.
			yield return null;

			Ui_Guide.forceDestroy();
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_forge_6")
			{
				posType = GuidePos.LeftDown,
				opType = GuideOpType.NoOp,
				onOpSucc = (PointerEventData eventData) => { },
			}, EInputAction.None);
		}

		private void guide_upgrade()
		{
			// Runs from a delayed call, so the forge may already be destroyed. In that case
			// nothing happens.
			if (this == null)
			{
				return;
			}
			if (Game_SaveLoad.isGuideComplete("_guide_upgrade"))
			{
				return;
			}

			// Needs a backpack position for a max-level item. If there is none it returns without
			// marking the guide complete, so a later visit can show it.
			var item = Glb<Ui_Backpack>.Inst.getMaxLvItemPos();
			if (item == null)
			{
				return;
			}

			Game_SaveLoad.setGuideComplete("_guide_upgrade");
			// Starts the drag hint slightly above the reported item position.
			Glb.startCo(coGuide_upgrade((Vector3)item + Vector3.up * 0.01f));
		}

		private IEnumerator coGuide_upgrade(Vector3 dragStartPos)
		{
			var dragEnd = Ui_Guide_PosList.getRect("uiRole");
			Vector3 opSize;
			bool bOk;
			GuideInfos guideInfos;
			do
			{
				// Each retry re-fetches the backpack guide position and closes open descriptions
				// before showing the drag hint again.
				Glb<Ui_Backpack>.Inst.resetGuidePos();
				Game_ExFunc.closeAllDesc();
				opSize = new Vector3(96, 110);
				bOk = false;
				guideInfos = new GuideInfos("ui_guide_msg_hintUpgradeItem1")
				{
					posType = GuidePos.LeftDown,
					opArea = new[] { dragStartPos, opSize },
					hintPos = new[] { dragStartPos, dragEnd.position },
					onOpSucc = (PointerEventData eventData) => { bOk = true; },
				};

				Ui_Guide.showGuide(guideInfos, EInputAction.None);
				while (!bOk || Game_ExFunc.rwLastEvtData.dragging)
				{
					yield return null;
				}
			} while (_baseSlot._userData == null);

			// Second step: highlights a 400×280 area just below the backpack "pack" anchor, with
			// no success callback.
			var opPos = Ui_Guide_PosList.getRect("pack").position + Vector3.down * 0.058f;
			opSize = new Vector3(400, 280);
			Debug.Log(opPos);
			guideInfos = new GuideInfos("ui_guide_msg_hintUpgradeItem2")
			{
				posType = GuidePos.LeftDown,
				opArea = new[] { opPos, opSize },
			};
			Ui_Guide.showGuide(guideInfos, EInputAction.None);
		}

		private IEnumerator _coHintPerk, _coHintMsgTween;
		private void OnDestroy()
		{
			// Stops the perk hint coroutine. The hint-frame tween callbacks check for a destroyed
			// forge themselves.
			if (_coHintPerk != null)
			{
				Glb.endCo(_coHintPerk);
			}
		}

		public override void ui_destroy()
		{
			if (Glb<Ui_Backpack>.hasInst)
			{
				// Hides the backpack before base teardown; it belongs to the forge screen.
				Glb<Ui_Backpack>.Inst.gameObject.to(false);
			}

			base.ui_destroy();
			// Clears the global forge reference, then drops cached equipment saves and forces a
			// full collection.
			Glb<Ui_Forge>.Inst = null;
			Game_ItemEquip_Save.clearCache();
			GC.Collect();
			// Restores global time scale, music volume and tween time scale to 1, and resumes loot
			// timing.
			Game_ExFunc.timeScaleSet(1f);
			Ex.fmod_volume("bgm", 1f);
			DOTween.timeScale = 1f;
			Game_GlbRtData._gStopLootTimeCost = false;

			// When a battle UI exists it is shown again and updated once.
			if (Glb<Ui_Battle>.hasInst)
			{
				Glb<Ui_Battle>.Inst.gameObject.to(true);
				Glb<Ui_Battle>.Inst.slowUpdate();
			}
			Game_ExFunc.closeAllDesc();
			Ui_TopNavBar.Inst.gameObject.to(false);
		}

		void saveSlotsPos()
		{
			// Reallocates the layout table to the slot count and copies each slot's current
			// anchored position into it.
			_smeltSlotsPos = new Vector3[_smeltSlots.Length];
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				Vector3 pos = _smeltSlots[i].rRectTrans.anchoredPosition3D;
				_smeltSlotsPos[i] = pos;
			}
		}

		Vector3 getSlotPos(int index, int totalSlots)
		{
			// Maps slot `index` out of `totalSlots` shown onto the five-position layout so smaller
			// sets stay centred. One slot uses position 2. Two use 1 and 3. Three use 1, 2 and 3.
			// Four use 0, 1, 3 and 4, skipping the centre. Any other count uses position `index`
			// directly.
			switch (totalSlots)
			{
				case 1:
					return _smeltSlotsPos[2];
				case 2:
					if (index == 0)
					{
						return _smeltSlotsPos[1];
					}
					return _smeltSlotsPos[3];
				case 3:
					if (index == 0)
					{
						return _smeltSlotsPos[1];
					}
					else if (index == 1)
					{
						return _smeltSlotsPos[2];
					}
					return _smeltSlotsPos[3];
				case 4:
					if (index == 0)
					{
						return _smeltSlotsPos[0];
					}
					else if (index == 1)
					{
						return _smeltSlotsPos[1];
					}
					else if (index == 2)
					{
						return _smeltSlotsPos[3];
					}
					return _smeltSlotsPos[4];
			}

			return _smeltSlotsPos[index];
		}

		int getLineIndex(int index, int totalSlots)
		{
			switch (totalSlots) {
				case 1:
					return 2;
				case 2:
					if (index == 0)
					{
						return 1;
					}
					return 3;
				case 3:
					if (index == 0)
					{
						return 1;
					}
					else if (index == 1)
					{
						return 2;
					}
					return 3;
				case 4:
					if (index == 0)
					{
						return 0;
					}
					else if (index == 1)
					{
						return 1;
					}
					else if (index == 2)
					{
						return 3;
					}
					return 4;
			}

			return index;
		}

		void setColorStyle(string key)
		{
			// An unknown key leaves all colours unchanged. Frames and connector lines share the
			// style's frame colour.
			var colorStyle = _styles.find((val) => val._key == key);
			if (colorStyle == null)
			{
				return;
			}

			_bg.color = colorStyle._bg;
			foreach (var f in _frame)
			{
				f.color = colorStyle._frame;
			}
			foreach (var f in _lineLink)
			{
				f.color = colorStyle._frame;
			}
			foreach (var f in _textBg)
			{
				f.color = colorStyle._textBg;
			}
			foreach (var f in _showText)
			{
				f.color = colorStyle._text;
			}
		}

		public void ui_btnLocked(RectTransform hint)
		{
			// Shows the hint at the origin and raises it from y 0 to 192 over one second along
			// `_hintPosCurve`, then hides it. A new call stops any running rise first, so rapid
			// clicks restart the animation rather than stacking.
			hint.gameObject.to(true);
			hint.localPosition = Vector3.zero;
			if (_coHintPerk != null)
			{
				Glb.endCo(_coHintPerk);
			}

			_coHintPerk = null;
			_coHintPerk = ex.fromTo(0f, 192f, (val) =>
			{
				// Both callbacks check the hint first because it may be destroyed before the tween
				// ends.
				if (hint == null)
				{
					return;
				}
				hint.localPosition = new Vector3(0f, val);
			}, 1, _hintPosCurve, () =>
			{
				if (hint == null)
				{
					return;
				}
				hint.gameObject.to(false);
				_coHintPerk = null;
			});
		}

		public void ui_openUiEquipChange()
		{
			// Blocked when the backpack cannot be opened; shows a red tip instead.
			if (Check.isCantOpenBackpack())
			{
				Ex.showTip(ex.local("hint_saCantBackpack"), Color.red, true, false);
				return;
			}

			// The forge is destroyed and its global cleared before the equip-change UI is created,
			// so two such screens never coexist.
			gameObject.safeDestory();
			Glb<Ui_Forge>.Inst = null;
			Glb.glbInst(Vals.Inst._ui_refs._uiEquipChange.loaded);
			Game_ExFunc.closeAllDesc();
		}

		public void ui_openUiPerks()
		{
			if (Check.isCantOpenBackpack())
			{
				Ex.showTip(ex.local("hint_saCantBackpack"), Color.red, true, false);
				return;
			}

			gameObject.safeDestory();
			Glb<Ui_Forge>.Inst = null;
			// Opens the perk UI and hides the backpack. Equip change keeps the backpack visible.
			Glb.glbInst(Vals.Inst._ui_refs._uiPerks.loaded).to(true);
			Glb<Ui_Backpack>.Inst.gameObject.to(false);
			Game_ExFunc.closeAllDesc();
		}

		public void ui_openUiMagicBook()
		{
			if (Check.isCantOpenBackpack())
			{
				Ex.showTip(ex.local("hint_saCantBackpack"), Color.red, true, false);
				return;
			}

			gameObject.safeDestory();
			Glb<Ui_Forge>.Inst = null;
			// If no magic book instance exists yet, a loading screen lock covers its creation and
			// is released in the same callback. An existing instance is just shown.
			if (Glb.getGlbInst(Vals.Inst._ui_refs._uiMagicBook.loaded) == null)
			{
				Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () =>
				{
					Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).to(true);
					Game_GlbFunc.screenLock("ui_loading", false);
				});
			}
			else
			{
				Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).to(true);
			}
			Glb<Ui_Backpack>.Inst.gameObject.to(false);
			Game_ExFunc.closeAllDesc();
		}

		public string rwBaseItem
		{
			// Base item string. The setter writes the slot directly and does not update icons or
			// call `refresh`.
			get => _baseSlot._userData as string;
			set => _baseSlot._userData = value;
		}

		public bool isMatItem(string itemStr)
		{
			// Matches the exact serialized string, so the same item with a changed state string
			// counts as not present.
			if (itemStr == _baseSlot._userData as string)
			{
				return true;
			}
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (itemStr == _smeltSlots[i]._userData as string)
				{
					return true;
				}
			}
			return false;
		}

		public void updateForgeAndMat(string oldItemStr, string newItemStr)
		{
			// Replaces `oldItemStr` with `newItemStr` wherever it sits. A base slot match goes
			// through `setBaseItem` without sound, which also clears all materials.
			if (oldItemStr == _baseSlot._userData as string)
			{
				setBaseItem(newItemStr, false);
				return;
			}
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (oldItemStr == _smeltSlots[i]._userData as string)
				{
					string[] itemData = newItemStr.toItemData();
					Game_Item pfb = Game_Item.getPfb(itemData[0]);

					// A material whose new state is locked is taken out of its slot instead of
					// being swapped. Equipment reads the lock from its save part; runes read it
					// from the full string.
					if (pfb != null && pfb.rType == eItemType.equip)
					{
						var save = Game_ItemEquip_Save.loadStr(itemData[1]);
						if (save._isLocked)
						{
							_smeltSlots[i]._icon.sprite = null;
							_smeltSlots[i]._icon.gameObject.to(false);
							_smeltSlots[i]._quality.to(false);
							_smeltSlots[i]._lv.gameObject.to(false);
							// The remembered-smelt entry is removed by the old string, so this
							// must happen before `_userData` is cleared.
							_smeltSlots[i]._ui.RemoveSmeltItemSave((string)_smeltSlots[i]._userData);
							_smeltSlots[i]._userData = null;
							Game_ExEffect.Inst.SetEnchant(_smeltSlots[i]._icon, false);
							_smeltSlots[i]._userData = null;
							refresh();
							// The backpack is refreshed so the removed item shows as free again.
							if (Glb<Ui_Backpack>.hasInst)
							{
								Glb<Ui_Backpack>.Inst.refresh(true);
							}
							return;
						}
					}
					else if (pfb != null && pfb.rType == eItemType.rune)
					{
						var save = new Game_ItemRune_Save(newItemStr);
						if (save._isLocked)
						{
							_smeltSlots[i]._icon.sprite = null;
							_smeltSlots[i]._icon.gameObject.to(false);
							_smeltSlots[i]._quality.to(false);
							_smeltSlots[i]._lv.gameObject.to(false);
							_smeltSlots[i]._ui.RemoveSmeltItemSave((string)_smeltSlots[i]._userData);
							_smeltSlots[i]._userData = null;
							Game_ExEffect.Inst.SetEnchant(_smeltSlots[i]._icon, false);
							_smeltSlots[i]._userData = null;
							refresh();
							if (Glb<Ui_Backpack>.hasInst)
							{
								Glb<Ui_Backpack>.Inst.refresh(true);
							}
							return;
						}
					}

					// An unlocked replacement just swaps the string; `refresh` redraws the slot
					// from it.
					_smeltSlots[i]._userData = newItemStr;
					refresh();
					return;
				}
			}
			// No slot held `oldItemStr`; the view is refreshed anyway.
			refresh();
		}

		public bool SeasonRaceCheckBack(string itemStr)
		{
			var itemData = itemStr.toItemData();
			var item = Game_Item.getPfb(itemData[0]);

			// Backpack filter. Smelt items pass only when their extra type is forge; every other
			// type passes.
			if (item.rType == eItemType.smelt)
			{
				var smeltItem = item as Game_ItemSmelt;
				if (smeltItem != null && smeltItem.rExType != eSmeltExType.forge)
				{
					return false;
				}
			}

			return true;
		}

		public bool isInSmelt(string itemStr)
		{
			// Exact string match against the base slot and every smelt slot; the backpack uses
			// this to mark items already in the forge.
			if (itemStr == _baseSlot._userData as string)
			{
				return true;
			}
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (itemStr == _smeltSlots[i]._userData as string)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 该材料是否能够作为基础装备的强化材料
		/// </summary>
		/// <param name="itemStr"></param>
		/// <returns></returns>
		public bool canBeSmeltMat(string itemStr)
		{
			// With no base item every item qualifies, since it can still become the base.
			if (_baseSlot._userData == null)
			{
				return true;
			}

			string[] itemData = itemStr.toItemData();
			var item = Game_Item.getPfb(itemData[0]);

			string[] baseItemData = (_baseSlot._userData as string).toItemData();
			var baseItem = Game_Item.getPfb(baseItemData[0]);

			// Equipment base below max level accepts only equipment and smelt materials.
			if (baseItem.rType == eItemType.equip)
			{
				var baseItemSave = Game_ItemEquip_Save.loadStr(baseItemData[1]);
				int maxLv = Vals.getItemLvMax(baseItemSave._quality);
				if (baseItemSave._lv < maxLv)
				{
					if (item.rType != eItemType.equip && item.rType != eItemType.smelt)
					{
						return false;
					}
				}
				else
				{
					// At max level, equipment or smelt materials pass if they share the base's
					// game name or carry any smelt bonus. Otherwise, at max quality they are
					// refused, and below it they must match the base's quality and be at max level
					// themselves.
					if (item.rType == eItemType.equip || item.rType == eItemType.smelt)
					{
						if (baseItem.rGameName == item.rGameName)
						{
							return true;
						}
						if (!item.rSmeltBonus.isNull())
						{
							return true;
						}
						if (Check.isMaxQuality(baseItemSave._quality))
						{
							return false;
						}

						Game_ItemEquip_Save itemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
						if (itemSave._quality != baseItemSave._quality)
						{
							return false;
						}
						if (itemSave._lv < maxLv)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
			else
			{
				// Rune base: an "up_runeLv" smelt item passes. Every other smelt item fails here
				// or at the rune-type test below, so only runes not attached to any group's
				// equipment also pass.
				if (item.rType == eItemType.smelt)
				{
					if (item.rSmeltBonus == "up_runeLv")
					{
						return true;
					}
					if (((Game_ItemSmelt)item).rExType != eSmeltExType.forge)
					{
						return false;
					}
				}
				if (item.rType != eItemType.rune)
				{
					return false;
				}
				if (Game_SaveLoad.isGroupRuneAttached(itemStr) != -1)
				{
					return false;
				}
			}
			return true;
		}

		public void refresh()
		{
			_dragImg.gameObject.to(false);
			// Redraw pass. Everything visible is derived from `_baseSlot._userData` and the smelt
			// slot strings; no other state is kept between calls.
			_quickAccessState.Change(_isQuickAccess ? "open" : "notOpened");

			if (_propView)
			{
				_propView.Hide();
			}

			// All connector lines are hidden first; the branches below turn on only those for
			// filled slots.
			foreach (var line in _lineLink)
			{
				line.gameObject.to(false);
			}

			// Empty base: hides the material area, panels, buttons and base slot hints, and clears
			// all material slots.
			if (_baseSlot._userData == null)
			{
				_bg.color = Color.black;
				_smeltRootObj.to(false);
				clearMatItem();
				_smeltPanel.gameObject.to(false);

				_rebuildNewCount.gameObject.SetActive(false);
				_qualityPanel.gameObject.to(false);
				_btnSmeltObj.to(false);
				_btnQualityObj.to(false);

				foreach (var r in _baseSlot._runes)
				{
					r.gameObject.to(false);
				}
				_baseSlot.hideSpHint();
				_baseSlot._addPower.to(false);
				_baseSlot._rebuildHint.to(false);

				_btn_prop.to(false);

				_btn_autoPutIn.gameObject.SetActive(false);
				_btn_autoGiveOut.SetActive(false);

				// Runs only on a filled-to-empty change. It slides the hint frame up to its
				// resting position over 0.5 s and switches the flame animation, then loops.
				if (_oldBaseSlotHasItem)
				{
					if (_coHintMsgTween != null)
					{
						Glb.endCo(_coHintMsgTween);
					}

					// Any running hint tween is stopped first so the in and out slides never fight
					// over the frame position.
					_coHintMsgTween = ex.fromTo(0, 1, (val) =>
					{
						if (this == null || _hintMsgFrame == null)
						{
							return;
						}
						_hintMsgFrame.anchoredPosition3D = _hideHintMsgPos + (_oriHintMsgPos - _hideHintMsgPos) * _hintPosCurve.Evaluate(val);
					}, 0.5f, _hintCurveIn);
					_oldBaseSlotHasItem = false;
					_flameSpine.AnimationState.SetAnimation(0, "guan", false);
					_flameSpine.AnimationState.AddAnimation(0, "xh", true, 0);
					_fxFire.to(true);
				}
			}
            else
            {
				// Empty-to-filled change: slides the hint frame back down by evaluating the curve
				// at `1 - val`, and turns the fire effect off.
				if (!_oldBaseSlotHasItem)
				{
					if (_coHintMsgTween != null)
					{
						Glb.endCo(_coHintMsgTween);
					}

					_coHintMsgTween = ex.fromTo(0, 1, (val) =>
					{
						if (this == null || _hintMsgFrame == null)
						{
							return;
						}
						_hintMsgFrame.anchoredPosition3D = _hideHintMsgPos + (_oriHintMsgPos - _hideHintMsgPos) * _hintPosCurve.Evaluate(1 - val);
					}, 0.5f, _hintCurveOut);
					_oldBaseSlotHasItem = true;
					_flameSpine.AnimationState.SetAnimation(0, "kai", false);
					_flameSpine.AnimationState.AddAnimation(0, "xh2", true, 0);
					_fxFire.to(false);
				}

				// Filled base: the material root is shown and the power-add panel reset. The
				// branches below decide which slots, panels and buttons appear.
				_rebuildNewCount.gameObject.SetActive(false);
				_smeltRootObj.to(true);
				string[] itemData = ((string)_baseSlot._userData).toItemData();
				var item = Game_Item.getPfb(itemData[0]);

				_go_powerAdd.to(false);

				if (item.rType == eItemType.equip)
				{
					setColorStyle("equip");
					_btn_prop.to(true);
					var baseItemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
					int maxLv = Vals.getItemLvMax(baseItemSave._quality);
					bool hasSmeltBonus = false;
					// Running totals gathered while drawing slots. `hasSmeltBonus` means some
					// add_power source is present, `isSmeltPowerRate` counts power_rate materials,
					// and `isSmeltPowerRateStr` notes a str_power_rate material. All feed the
					// power rate preview.
					DInt isSmeltPowerRate = 0;
					bool isSmeltPowerRateStr = false;

					bool isShowRebuildNewCnt = false;

					if (_propView)
					{
						_propView.Init(item as Game_ItemEquip, baseItemSave);
					}

					// Uses the levelling view when the base is below max level, when a bonus
					// material other than up_quality is placed, or when the base is at both max
					// quality and max level. `&&` binds before `||`. Otherwise the quality-up view
					// is used.
					if (baseItemSave._lv < maxLv || hasSmeltBonusMat() || Check.isMaxQuality(baseItemSave._quality) && baseItemSave._lv >= maxLv)
					{
						// Each "up_lvAdd" material adds `_smeltEqLvAdd` levels to the previewed
						// level.
						int levelAdd = 0;
						for (int i = 0; i < _smeltSlots.Length; i++)
						{
							var slot = _smeltSlots[i];
							slot.gameObject.to(true);
							// In the levelling view every slot is shown, laid out for the full
							// slot count.
							slot.rRectTrans.anchoredPosition3D = getSlotPos(i, _smeltSlots.Length);
							int lineIndex = getLineIndex(i, _smeltSlots.Length);
							_lineLink[lineIndex].gameObject.to(slot._userData != null);
							slot._upQualityHint.SetActive(false);
							slot._icon.gameObject.to(slot._userData != null);
							slot._quality.to(slot._userData != null);
							slot._lv.gameObject.to(slot._userData != null);

							slot._blank.gameObject.SetActive(true);
							if (slot._fxLegendQualiay != null)
								slot._fxLegendQualiay.gameObject.SetActive(false);
							if (slot._fxLegendQualiayEx != null)
								slot._fxLegendQualiayEx.SetActive(false);

							slot._hintMax.gameObject.to(false);
							slot._hintMat.gameObject.to(false);

							if (slot._userData != null)
							{
								string[] smeltItemData = (slot._userData as string).toItemData();
								var smeltItem = Game_Item.getPfb(smeltItemData[0]);

								string bonusKey = string.Empty;
								if (!smeltItem.rSmeltBonus.isNull())
								{
									// A bonus material with the same prefab as the base is tagged
									// "upg"; otherwise its own bonus key is used for the icon
									// lookup and tallies.
									bonusKey = smeltItem == item ? "upg" : smeltItem.rSmeltBonus;
									if (bonusKey == "add_power")
									{
										hasSmeltBonus = true;
									}
									else if (bonusKey == "power_rate")
									{
										isSmeltPowerRate++;
									}
									else if (bonusKey == "str_power_rate")
									{
										isSmeltPowerRateStr = true;
									}
									else if (smeltItem.rSmeltBonus == "up_lvAdd")
									{
										levelAdd += (int)Vals.Inst._exVals._smeltEqLvAdd;
									}

									if (bonusKey == "rebuild_new")
									{
										isShowRebuildNewCnt = true;
									}
								}
								else if (smeltItem.rGameName == item.rGameName)
								{
									bonusKey = "add_power";
									hasSmeltBonus = true;
								}
								if (bonusKey.isNotNull())
								{
									var smeltBonusIc = _smeltBonusIc.find(val => val._key.Equals(bonusKey));
									if (smeltBonusIc != null)
									{
										slot._hintMat.gameObject.to(true);
										slot._hintMat.sprite = smeltBonusIc._val;
										slot._hintMat.SetNativeSize();
									}
								}
								// Smelt materials have no suit, rebuild or power hints to show.
								if (smeltItem.rType == eItemType.smelt)
								{
									slot.hideSpHint();
									slot._rebuildHint.SetActive(false);
									slot._addPower.to(false);
								}
								else
								{
									var itemSave = Game_ItemEquip_Save.loadStr(smeltItemData[1]);
									suitNames[0] = itemSave._suitName;
									suitNames[1] = itemSave._exSuitName;
									suitID = 0;
									// Writes found suit icons into positions from 0 upward, then
									// clears the rest. Example: only the extra suit has an icon,
									// so position 0 shows it and position 1 is cleared.
									for (int j = 0; j < 2; j++)
									{
										if (!string.IsNullOrEmpty(suitNames[j]))
										{
											var sprite = Vals.Inst._suitCfgs.getSuitIcon(suitNames[j]);
											if (sprite != null)
											{
												slot.showSpHint(suitID++, sprite);
											}
										}
									}
									while (suitID < 2)
									{
										slot.showSpHint(suitID++, null);
									}
									slot._rebuildHint.SetActive(!itemSave.rCanRebuild);
									float addPower = itemSave._rEquipPower;
									// Shown only above 0.005 and formatted as a whole percent:
									// 0.12 shows "+12%".
									if (addPower > 0.005f)
									{
										slot._addPower.to(true);
										ex.textSet(slot._addPower, $"+{addPower:0%}");
									}
									else
									{
										slot._addPower.to(false);
									}
									for (int j = 0; j < slot._runes.Length; j++)
									{
										string runeFullId = itemSave._rune.getVal<string>(j);
										if (runeFullId.isNull())
										{
											slot._runes[j].gameObject.to(false);
											continue;
										}

										// The part of the rune string before the first '+' is the
										// prefab id. Slots with no rune or an unknown prefab hide
										// that icon.
										var runeItem = Game_Item.getPfb(runeFullId.Substring(0, runeFullId.IndexOf('+')));
										if (runeItem == null)
										{
											slot._runes[j].gameObject.to(false);
											continue;
										}

										var runeIcon = slot._runes[j];
										runeIcon.gameObject.to(true);
										runeIcon.sprite = runeItem.rIconTiny;
										var rune = runeItem as Game_ItemRune;
										// Runeforced runes use the second tiny colour and a fixed
										// outline; others use the first colour with an outline
										// matching the equipment's quality.
										if (rune && rune.rIsRuneforced)
										{
											runeIcon.color = Vals.Inst._runeTinyColor[1];
											runeIcon.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
										}
										else
										{
											runeIcon.color = Vals.Inst._runeTinyColor[0];
											runeIcon.GetComponent<Outline>().effectColor = Vals.Inst._itemQuaColorDark.getVal((int)itemSave._quality);
										}
									}

									// Legendary-prop materials get the forge fx for their quality
									// in place of the quality frame. An existing fx is reused only
									// if its name matches the resource, else destroyed and
									// recreated. A maxed prop adds the second fx the same way.
									if (itemSave.rRandPropLegend.isNotNull())
									{
										var fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiay[(int)itemSave._quality];
										if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
										{
											Debug.LogError("未找到对应品质的精华属性特效");
										}
										else
										{
											if (slot._fxLegendQualiay != null && fxEfxBase.rResName != slot._fxLegendQualiay.name)
											{
												slot._fxLegendQualiay.safeDestory();
												slot._fxLegendQualiay = null;
											}
											if (slot._fxLegendQualiay == null)
											{
												slot._fxLegendQualiay = GameObject.Instantiate(fxEfxBase.loaded, slot._icon.transform.parent);
											}
											slot._fxLegendQualiay.SetActive(true);
											slot._quality.gameObject.SetActive(false);
											slot._blank.gameObject.SetActive(false);
										}

										if (Vals_LegendProp.Inst.rIsPropMax(itemSave))
										{
											fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiayEx[(int)itemSave._quality];
											if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
											{
												Debug.LogError("未找到对应品质的精华属性特效");
											}
											else
											{
												if (slot._fxLegendQualiayEx != null && fxEfxBase.rResName != slot._fxLegendQualiayEx.name)
												{
													slot._fxLegendQualiayEx.safeDestory();
													slot._fxLegendQualiayEx = null;
												}
												if (slot._fxLegendQualiayEx == null)
												{
													slot._fxLegendQualiayEx = GameObject.Instantiate(fxEfxBase.loaded, slot._icon.transform.parent);
												}
												slot._fxLegendQualiayEx.SetActive(true);
											}
										}
									}
									else
									{
										slot._quality.gameObject.SetActive(true);
										slot._blank.gameObject.SetActive(true);
									}
								}
							}
							else
							{
								foreach (var r in slot._runes)
								{
									r.gameObject.to(false);
								}
								slot.hideSpHint();
								slot._rebuildHint.SetActive(false);
								slot._addPower.to(false);
								Game_ExEffect.Inst.SetEnchant(slot._icon, false);
							}
						}

						// Example: rebuild count 3 against a minimum of 10 shows "3/10" and fills
						// the bar to 0.3.
						_rebuildNewCount.SetActive(isShowRebuildNewCnt);
						ex.textSet(_textRebuildNewCount, $"{baseItemSave.rRebuildNewCount}/{Vals_Rebuild.Inst._rebuildRefreshMinCount}");
						_textRebuildNewCount.MyBestFit();
						_rebuildNewBar.fillAmount = baseItemSave.rRebuildNewCount / (float)Vals_Rebuild.Inst._rebuildRefreshMinCount;

						_smeltPanel.gameObject.to(true);
						_qualityPanel.gameObject.to(false);
						// With any material placed, shows the cost coloured by whether it exceeds
						// current gold, plus the smelt and give-out buttons. Without materials,
						// auto put-in appears only while the backpack shows the equipment group.
						if (hasSmeltMat())
						{
							int smeltCost = getSmeltCost((int)baseItemSave._quality);
							ex.textSet(_smeltCost, smeltCost.ToString());
							_smeltCost.color = smeltCost > Game_SaveLoad.rwGold ? ex.strColor("#c8253cff") : ex.strColor("#0a1122ff");
							_btnSmeltObj.to(true);
							_btn_autoGiveOut.SetActive(true);

							_btnQualityObj.to(false);
							_btn_autoPutIn.SetActive(false);
						}
						else
						{
							_btnSmeltObj.to(false);
							_btn_autoGiveOut.SetActive(false);

							_btnQualityObj.to(false);
							if (Glb<Ui_Backpack>.Inst.rCurGroup == ItemGroup.Equip)
							{
								_btn_autoPutIn.SetActive(true);
							}
						}

						// The level preview comes from `getItemUpgradeInfo`, read as [level, exp,
						// fraction through level]. Level-add materials then raise the level and
						// zero the fraction, and the result is capped at max level.
						int smeltExp = getTotalMatExp(baseItemSave);
						var info = Vals.Inst.getItemUpgradeInfo(baseItemSave, smeltExp);

						int curLv = info.getVal<int>(0, -1);
						int maxExp = info.getVal<int>(1, -1);
						float curLvRate = info.getVal<float>(2);

						if (levelAdd > 0)
						{
							curLv += levelAdd;
							curLvRate = 0;
						}

						curLv = Mathf.Min(maxLv, curLv);
						// The bar is full whenever the preview gains a level or the base is
						// already at max level.
						_expBar.fillAmount = curLv > baseItemSave._lv ? 1f : info.getVal<float>(2);
						if (baseItemSave._lv >= maxLv)
						{
							_expBar.fillAmount = 1f;
						}
						// Shows levels gained plus the fraction. Example: level 3 previewing level
						// 4 with fraction 0.25 shows "125.0%". At the cap it shows "Max" and
						// enables the colour tween.
						ex.textSet(_expBarPercent, curLv < maxLv ? $"{curLv - baseItemSave._lv + curLvRate:0.0%}" : "Max", LangPack.rFontL);
						ex.textSet(_smeltMsg, $"{baseItemSave._lv} ▶ {curLv}", LangPack.rFontL);
						_expBarPercent.GetComponent<TweenColor_uGui>().enabled = curLv >= maxLv;
					}
					else
					{
						// Quality-up view: only the first quality + 1 slots are shown. Example:
						// quality value 2 shows three slots laid out for three. If that count
						// exceeds the slot array it becomes 0, hiding every slot and clearing the
						// message.
						setColorStyle("equip");
						int canShowSlot = (int)baseItemSave._quality + 1;
						if (canShowSlot > _smeltSlots.Length)
						{
							canShowSlot = 0;
						}
						for (int i = 0; i < _smeltSlots.Length; i++)
						{
							var slot = _smeltSlots[i];
							if (i >= canShowSlot)
							{
								slot.gameObject.to(false);
								continue;
							}
							slot._upQualityHint.SetActive(false);
							slot.gameObject.to(true);
							// Shown slots are laid out for `canShowSlot` rather than the full
							// array length.
							slot.rRectTrans.anchoredPosition3D = getSlotPos(i, canShowSlot);
							int lineIndex = getLineIndex(i, canShowSlot);
							_lineLink[lineIndex].gameObject.to(slot._userData != null);
							slot._icon.gameObject.to(slot._userData != null);
							slot._quality.to(slot._userData != null);

							slot._blank.gameObject.SetActive(true);
							if (slot._fxLegendQualiay != null)
								slot._fxLegendQualiay.gameObject.SetActive(false);
							if (slot._fxLegendQualiayEx != null)
								slot._fxLegendQualiayEx.gameObject.SetActive(false);

							slot._lv.gameObject.to(false);

							slot._hintMax.gameObject.to(!slot.gameObject.activeSelf && slot._userData == null);
							slot._hintMax.color = _baseSlot._quality.color;
							slot._hintMat.gameObject.to(false);

							if (slot._userData != null)
							{
								string[] smeltItemData = (slot._userData as string).toItemData();
								var smeltItem = Game_Item.getPfb(smeltItemData[0]);

								string bonusKey = string.Empty;
								if (!smeltItem.rSmeltBonus.isNull())
								{
									bonusKey = smeltItem == item ? "upg" : smeltItem.rSmeltBonus;
									if (bonusKey == "add_power")
									{
										hasSmeltBonus = true;
									}
									else if (bonusKey == "power_rate")
									{
										isSmeltPowerRate++;
									}
									else if (bonusKey == "str_power_rate")
									{
										isSmeltPowerRateStr = true;
									}
								}
								else if (smeltItem.rGameName == item.rGameName)
								{
									bonusKey = "add_power";
									hasSmeltBonus = true;
								}
								if (bonusKey.isNotNull())
								{
									var smeltBonusIc = _smeltBonusIc.find(val => val._key.Equals(bonusKey));
									if (smeltBonusIc != null)
									{
										slot._hintMat.gameObject.to(true);
										slot._hintMat.sprite = smeltBonusIc._val;
										slot._hintMat.SetNativeSize();
									}
								}
								if (smeltItem.rType == eItemType.smelt)
								{
									slot.hideSpHint();
									slot._rebuildHint.SetActive(false);
									slot._addPower.to(false);
								}
								else
								{
									var itemSave = Game_ItemEquip_Save.loadStr(smeltItemData[1]);
									suitNames[0] = itemSave._suitName;
									suitNames[1] = itemSave._exSuitName;
									suitID = 0;
									for (int j = 0; j < 2; j++)
									{
										if (!suitNames[j].isNull())
										{
											var sprite = Vals.Inst._suitCfgs.getSuitIcon(suitNames[j]);
											if (sprite != null)
											{
												slot.showSpHint(suitID++, sprite);
											}
										}
									}
									while (suitID < 2)
									{
										slot.showSpHint(suitID++, null);
									}
									slot._rebuildHint.SetActive(!itemSave.rCanRebuild);
									float addPower = itemSave._rEquipPower;
									if (addPower > 0.005f)
									{
										slot._addPower.to(true);
										ex.textSet(slot._addPower, $"+{addPower:0%}");
									}
									else
									{
										slot._addPower.to(false);
									}
									for (int j = 0; j < slot._runes.Length; j++)
									{
										string runeFullId = itemSave._rune.getVal<string>(j);
										if (runeFullId.isNull())
										{
											slot._runes[j].gameObject.to(false);
											continue;
										}

										var runeItem = Game_Item.getPfb(runeFullId.Substring(0, runeFullId.IndexOf('+')));
										if (runeItem == null)
										{
											slot._runes[j].gameObject.to(false);
											continue;
										}

										var runeIcon = slot._runes[j];
										runeIcon.gameObject.to(true);
										runeIcon.sprite = runeItem.rIconTiny;
										var rune = runeItem as Game_ItemRune;
										if (rune && rune.rIsRuneforced)
										{
											runeIcon.color = Vals.Inst._runeTinyColor[1];
											runeIcon.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
										}
										else
										{
											runeIcon.color = Vals.Inst._runeTinyColor[0];
											runeIcon.GetComponent<Outline>().effectColor = Vals.Inst._itemQuaColorDark.getVal((int)itemSave._quality);
										}
									}

									if (itemSave.rRandPropLegend.isNotNull())
									{
										var fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiay[(int)itemSave._quality];
										if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
										{
											Debug.LogError("未找到对应品质的精华属性特效");
										}
										else
										{
											if (slot._fxLegendQualiay != null && fxEfxBase.rResName != slot._fxLegendQualiay.name)
											{
												slot._fxLegendQualiay.safeDestory();
												slot._fxLegendQualiay = null;
											}
											if (slot._fxLegendQualiay == null)
											{
												slot._fxLegendQualiay = GameObject.Instantiate(fxEfxBase.loaded, slot._icon.transform.parent);
											}
											slot._fxLegendQualiay.SetActive(true);
											slot._quality.gameObject.SetActive(false);
											slot._blank.gameObject.SetActive(false);
										}

										if (Vals_LegendProp.Inst.rIsPropMax(itemSave))
										{
											fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiayEx[(int)itemSave._quality];
											if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
											{
												Debug.LogError("未找到对应品质的精华属性特效");
											}
											else
											{
												if (slot._fxLegendQualiayEx != null && fxEfxBase.rResName != slot._fxLegendQualiayEx.name)
												{
													slot._fxLegendQualiayEx.safeDestory();
													slot._fxLegendQualiayEx = null;
												}
												if (slot._fxLegendQualiayEx == null)
												{
													slot._fxLegendQualiayEx = GameObject.Instantiate(fxEfxBase.loaded, slot._icon.transform.parent);
												}
												slot._fxLegendQualiayEx.SetActive(true);
											}
										}
									}
									else
									{
										slot._quality.gameObject.SetActive(true);
										slot._blank.gameObject.SetActive(true);
									}
								}
							}
							else
							{
								foreach (var r in slot._runes)
								{
									r.gameObject.to(false);
								}
								slot.hideSpHint();
								slot._rebuildHint.SetActive(false);
								slot._addPower.to(false);
								// Empty visible slots show the up-quality hint asking for a
								// material.
								slot._upQualityHint.SetActive(true);
								Game_ExEffect.Inst.SetEnchant(slot._icon, false);
							}
						}

						_smeltPanel.gameObject.to(false);
						_qualityPanel.gameObject.to(true);
						// The quality button needs every one of the first `canShowSlot` slots
						// filled.
						if (isQualityMatOk(canShowSlot))
						{
							int qualityCost = getQualityCost((int)baseItemSave._quality);
							ex.textSet(_qualityCost, qualityCost.ToString());
							_qualityCost.color = qualityCost > Game_SaveLoad.rwGold ? ex.strColor("#c8253cff") : ex.strColor("#0a1122ff");
							_btnQualityObj.to(true);
							_btn_autoGiveOut.SetActive(true);

							_btnSmeltObj.to(false);
							_btn_autoPutIn.SetActive(false);
						}
						else
						{
							_btnQualityObj.to(false);

							_btn_autoGiveOut.SetActive(false);

							_btnSmeltObj.to(false);
							if (Glb<Ui_Backpack>.Inst.rCurGroup == ItemGroup.Equip)
							{
								_btn_autoPutIn.SetActive(true);
							}
						}

						if (canShowSlot > 0)
						{
							// Builds two newline-joined columns, labels and values, through `kv`
							// so each row lines up across the two text fields.
							StringBuilder _sb = new StringBuilder();
							StringBuilder _sb2 = new StringBuilder();
							Action<string, string> kv = (string label, string msg) =>
							{
								if (_sb.Length > 0)
								{
									_sb.Append("\n");
								}
								_sb.Append(label);
								if (_sb2.Length > 0)
								{
									_sb2.Append("\n");
								}
								_sb2.Append(msg);
							};

							var curQuality = baseItemSave._quality;
							// Preview of the next quality, one enum step up; level always returns
							// to 1, matching `doQualityUp`.
							eItemQuality nextQuality = (eItemQuality)((int)curQuality + 1);

							kv(ex.local("ui_forge_labelQuality"), $"{ex.local(baseItemSave._quality.ToString())} ▶ {ex.local(nextQuality.ToString())}");
							kv(ex.local("ui_forge_labelLv"), $"{baseItemSave._lv} ▶ {1}");
							// Slot preview: currently unlocked slots ▶ unlocked slots at the next
							// quality plus extra slots, capped at `limitMaxSlot`.
							kv(ex.local("ui_forge_labelSlot"), $"{Check.getUnlockSlotNum(item as Game_ItemEquip, baseItemSave)} ▶ {ex.min(Check.getUnlockSlotNum(item as Game_ItemEquip, nextQuality) + baseItemSave.getExSolt(), Check.limitMaxSlot)}");
							// Random prop count is quality index + 1 + extra props. Example:
							// quality value 2 with one extra shows "4 ▶ 5".
							kv(ex.local("ui_forge_labelRandProp"), $"{(int)curQuality + 1 + baseItemSave.getExRandPropNum()} ▶ {(int)nextQuality + 1 + baseItemSave.getExRandPropNum()}");

							// Power rate preview. The extra part is the power_rate count times the
							// base rate, plus 1 (100%) when str_power_rate is present. Example:
							// base 0.3 with two power_rate materials shows "30% + 60%".
							if (hasSmeltBonus && baseItemSave._rEquipPower < baseItemSave.rMaxEquipPower)
							{
								float basePowerUpdateRate = Game_ExFunc.getPowerUpdateRate(baseItemSave._rEquipPower);
								float powerUpdateRate = isSmeltPowerRate * basePowerUpdateRate;
								if (isSmeltPowerRateStr)
								{
									powerUpdateRate += 1;
								}
								kv(ex.local("ui_forge_powerAddRate"), powerUpdateRate > 0 ? basePowerUpdateRate.ToString("P0") + " <color=#449f0c>+ " + powerUpdateRate.ToString("P0") + "</color>" : basePowerUpdateRate.ToString("P0"));
							}

							ex.textSet(_qualityLabel, _sb.ToString(), LangPack.rFontL);
							ex.textSet(_qualityMsg, _sb2.ToString(), LangPack.rFontL);
						}
						else
						{
							ex.textSet(_qualityMsg, "");
						}
					}

					// The separate power-add panel uses the same formula and appears in either
					// equipment view while an add_power source is placed and the base is below max
					// power.
					if (hasSmeltBonus && baseItemSave._rEquipPower < baseItemSave.rMaxEquipPower)
					{
						_go_powerAdd.to(true);
						float basePowerUpdateRate = Game_ExFunc.getPowerUpdateRate(baseItemSave._rEquipPower);
						float powerUpdateRate = isSmeltPowerRate * basePowerUpdateRate;
						if (isSmeltPowerRateStr)
						{
							powerUpdateRate += 1;
						}
						ex.textSet(_text_powerAddRate, powerUpdateRate > 0 ? basePowerUpdateRate.ToString("P0") + " <color=#449f0c>+ " + powerUpdateRate.ToString("P0") + "</color>" : basePowerUpdateRate.ToString("P0"));
					}
				}
				else
				{
					// Rune base. Its string fields read by '+' position: field 2 is the level
					// (default 1) and field 3 the exp (default 0).
					_btn_prop.to(false);

					setColorStyle("rune");
					string[] des = ((string)_baseSlot._userData).Split('+');
					int runeLv = des.getVal<int>(2, 1);
					int runeExp = des.getVal<int>(3);

					int levelAdd = 0;

					for (int i = 0; i < _smeltSlots.Length; i++)
					{
						var slot = _smeltSlots[i];
						if (slot._userData != null)
						{
							var ssItem = Game_Item.getPfb((slot._userData as string).toItemData()[0]);
							// Each "up_runeLv" material adds one level to the preview.
							if (ssItem.rType == eItemType.smelt && ssItem.rSmeltBonus == "up_runeLv")
							{
								levelAdd++;
							}
						}
						slot.gameObject.to(true);
						slot.rRectTrans.anchoredPosition3D = getSlotPos(i, _smeltSlots.Length);
						int lineIndex = getLineIndex(i, _smeltSlots.Length);
						_lineLink[lineIndex].gameObject.to(slot._userData != null);
						slot._icon.gameObject.to(slot._userData != null);
						slot._quality.to(slot._userData != null);

						slot._blank.gameObject.SetActive(true);
						if (slot._fxLegendQualiay != null)
							slot._fxLegendQualiay.gameObject.SetActive(false);

						slot._lv.gameObject.to(slot._userData != null);
						slot._hintMax.gameObject.to(false);
						slot._hintMat.gameObject.to(false);

						slot._upQualityHint.SetActive(false);

						if (slot._userData == null)
						{
							Game_ExEffect.Inst.SetEnchant(slot._icon, false);
						}
					}

					_smeltPanel.gameObject.to(true);
					_qualityPanel.gameObject.to(false);
					if (hasSmeltMat())
					{
						int smeltCost = getSmeltCost(runeLv);
						ex.textSet(_smeltCost, smeltCost.ToString());
						_smeltCost.color = smeltCost > Game_SaveLoad.rwGold ? ex.strColor("#c8253cff") : ex.strColor("#0a1122ff");

						// The smelt button pops in, scaling from 0 to 1 over 0.1 s, only when it
						// was hidden, so repeated refreshes do not replay the pop.
						if (!_btnSmeltObj.activeSelf)
						{
							_btnSmeltObj.to(true);
							_btn_autoGiveOut.SetActive(true);

							_btnSmeltObj.transform.localScale = Vector3.zero;
							ex.fromTo(0f, 1f, (val) => { _btnSmeltObj.transform.localScale = new Vector3(val, val, val); }, 0.1f);
						}
					}
					else if (_btnSmeltObj.activeSelf)
					{
						_btnSmeltObj.to(false);
						_btn_autoGiveOut.SetActive(false);
					}

					// Unlike the equipment views, rune auto put-in shows whenever the smelt button
					// is hidden, whatever backpack group is active.
					_btn_autoPutIn.SetActive(!_btnSmeltObj.activeSelf);

					// Passing null selects rune-mode exp, where equipment materials count at level
					// 1 of their quality.
					int curExp = getTotalMatExp(null);
					var rune = Game_Item.getPfb(((string)_baseSlot._userData).toItemData()[0]) as Game_ItemRune;
					var info = Vals.Inst.getRuneUpgradeInfo(runeLv, runeExp, curExp, rune != null ? rune.rIsRuneforced : false);

					int curLv = info.getVal<int>(0, -1);
					int maxExp = info.getVal<int>(1, -1);
					float curLvRate = info.getVal<float>(2);

					if (levelAdd > 0)
					{
						curLv += levelAdd;
						curLvRate = 0;
					}

					// Runes are capped at level 5 for both the preview level and the "Max" text.
					curLv = Mathf.Min(5, curLv);
					_expBar.fillAmount = curLv > runeLv ? 1f : info.getVal<float>(2);
					ex.textSet(_expBarPercent, curLv < 5 ? $"{curLv - runeLv + curLvRate:0.0%}" : "Max".local());
					ex.textSet(_smeltMsg, $"{runeLv} ▶ {curLv}");
					_expBarPercent.GetComponent<TweenColor_uGui>().enabled = curLv >= 5;
				}
			}
		}

		/// <summary>
		/// 放置鍛造材料或裝備的的放置音效
		/// </summary>
		/// <param name="slot"></param>
		/// <param name="itemStr"></param>
		public void placeSnd(Ui_Forge_SmeltSlot slot, string itemStr)
		{
			// Plays the drop sound only after `Start`, and only when the slot receives a non-empty
			// string different from what it holds.
			if (_isInit && slot._userData != itemStr && itemStr.isNotNull())
			{
				Ex.fmod_play("", Vals_Audio.Inst["onForgeSlotDrop"], default(Vector3));
			}
		}

		public void setBaseItem(string itemStr, bool sndPlay = true)
		{
			// Re-setting the same string does nothing, and smelt items can never be the base.
			if (itemStr.Equals(_baseSlot._userData))
			{
				return;
			}

			string[] itemData = itemStr.toItemData();
			var item = Game_Item.getPfb(itemData[0]);

			if (item.rType == eItemType.smelt)
			{
				return;
			}
			// Both flags are needed; `updateForgeAndMat` and the post-smelt paths pass false to
			// stay silent.
			if ((_isInit & sndPlay) && itemStr.isNotNull())
			{
				Ex.fmod_play("", Vals_Audio.Inst["onForgeSlotDrop"], default(Vector3));
			}

			_baseSlot._icon.sprite = item.rIcon;
			_baseSlot._icon.SetNativeSize();
			// Legendary fx from a previous base are hidden before the new item's quality decides
			// whether to show them.
			if (_baseSlot._fxLegendQualiay != null)
				_baseSlot._fxLegendQualiay.SetActive(false);
			if (_baseSlot._fxLegendQualiayEx != null)
				_baseSlot._fxLegendQualiayEx.SetActive(false);
			_baseSlot._quality.gameObject.SetActive(true);

			if (item.rType == eItemType.equip)
			{
				var save = Game_ItemEquip_Save.loadStr(itemData[1]);
				// Shows the enchant effect when the save has an enchant, and stores the string in
				// the slot.
				Game_ExEffect.Inst.SetEnchant(_baseSlot._icon, save._enchant.isNotNull(), false);
				int max = Vals.getItemLvMax(save._quality);
				_baseSlot._quality.color = Vals.Inst._itemQuaColorDark.getVal((int)save._quality);
				_baseSlot._userData = itemStr;
				if (save.rRandPropLegend.isNotNull())
				{
					var fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiay[(int)save._quality];
					if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
					{
						Debug.LogError("未找到对应品质的精华属性特效");
					}
					else
					{
						if (_baseSlot._fxLegendQualiay != null && fxEfxBase.rResName != _baseSlot._fxLegendQualiay.name)
						{
							_baseSlot._fxLegendQualiay.safeDestory();
							_baseSlot._fxLegendQualiay = null;
						}
						if (_baseSlot._fxLegendQualiay == null)
						{
							_baseSlot._fxLegendQualiay = GameObject.Instantiate(fxEfxBase.loaded, _baseSlot._icon.transform.parent);
						}
						_baseSlot._fxLegendQualiay.SetActive(true);
						_baseSlot._quality.gameObject.SetActive(false);
					}

					if (Vals_LegendProp.Inst.rIsPropMax(save))
					{
						fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiayEx[(int)save._quality];
						if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
						{
							Debug.LogError("未找到对应品质的精华属性特效");
						}
						else
						{
							if (_baseSlot._fxLegendQualiayEx != null && fxEfxBase.rResName != _baseSlot._fxLegendQualiayEx.name)
							{
								_baseSlot._fxLegendQualiayEx.safeDestory();
								_baseSlot._fxLegendQualiayEx = null;
							}
							if (_baseSlot._fxLegendQualiayEx == null)
							{
								_baseSlot._fxLegendQualiayEx = GameObject.Instantiate(fxEfxBase.loaded, _baseSlot._icon.transform.parent);
							}
							_baseSlot._fxLegendQualiayEx.SetActive(true);
						}
					}
				}
				else
				{
					_baseSlot._quality.gameObject.SetActive(true);
				}

				if (save._lv < max)
				{
					_baseSlot._lv.gameObject.to(true);
					_baseSlot._hintMax.gameObject.to(false);
					// A level below 1 is shown as 1; a save level of 0 reads "Lv1". At max level
					// the Max hint, tinted to the quality, replaces the label.
					ex.textSet(_baseSlot._lv, "Lv".rich(_colorLv, 20) + Mathf.Max(1, save._lv));
				}
				else
				{
					_baseSlot._lv.gameObject.to(false);
					_baseSlot._hintMax.gameObject.to(true);
					_baseSlot._hintMax.color = _baseSlot._quality.color;
				}
				suitNames[0] = save._suitName;
				suitNames[1] = save._exSuitName;
				suitID = 0;
				for (int i = 0; i < 2; i++)
				{
					if (!string.IsNullOrEmpty(suitNames[i]))
					{
						var sprite = Vals.Inst._suitCfgs.getSuitIcon(suitNames[i]);
						if (sprite != null)
						{
							_baseSlot.showSpHint(suitID++, sprite);
						}
					}
				}
				while (suitID < 2)
				{
					_baseSlot.showSpHint(suitID++, null);
				}

				_baseSlot._rebuildHint.to(!save.rCanRebuild);
				float addPower = save._rEquipPower;
				if (addPower > 0.005f)
				{
					_baseSlot._addPower.to(true);
					ex.textSet(_baseSlot._addPower, $"+{addPower:0%}");
				}
				else
				{
					_baseSlot._addPower.to(false);
				}
				for (int i = 0; i < _baseSlot._runes.Length; i++)
				{
					string runeFullId = save._rune.getVal<string>(i);
					if (runeFullId.isNull())
					{
						_baseSlot._runes[i].gameObject.to(false);
						continue;
					}

					var runeItem = Game_Item.getPfb(runeFullId.Substring(0, runeFullId.IndexOf('+')));
					if (runeItem == null)
					{
						_baseSlot._runes[i].gameObject.to(false);
						continue;
					}

					var runeIcon = _baseSlot._runes[i];
					runeIcon.gameObject.to(true);
					runeIcon.sprite = runeItem.rIconTiny;
					var rune = runeItem as Game_ItemRune;
					if (rune && rune.rIsRuneforced)
					{
						runeIcon.color = Vals.Inst._runeTinyColor[1];
						runeIcon.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
					}
					else
					{
						runeIcon.color = Vals.Inst._runeTinyColor[0];
						runeIcon.GetComponent<Outline>().effectColor = Vals.Inst._itemQuaColorDark.getVal((int)save._quality);
					}
				}
			}
			else
			{
				// Rune base: level from field 2 (default 1) and the rune frame colour. The label
				// hides at level 5 in favour of the Max hint.
				string[] forgeData = itemStr.Split('+');
				int runeLv = forgeData.getVal<int>(2, 1);
				_baseSlot._quality.color = Vals.Inst._runeFrameColor;
				_baseSlot._userData = itemStr;
				if (runeLv < 5)
				{
					_baseSlot._lv.gameObject.to(true);
					_baseSlot._hintMax.gameObject.to(false);
					ex.textSet(_baseSlot._lv, "Lv".rich(_colorLv, 20) + runeLv);
				}
				else
				{
					_baseSlot._lv.gameObject.to(false);
					_baseSlot._hintMax.gameObject.to(true);
					_baseSlot._hintMax.color = Vals.Inst._runeFrameColor;
				}
			}
			// Any non-equipment base sets the status to "rune". `AddSmelt` reads this status to
			// choose the backpack page.
			Game_ExFunc.rwForgeStatue = item.rType == eItemType.equip ? "equip" : "rune";

			// Materials are always cleared on a base change, so materials chosen for a previous
			// base never carry over. `clearMatItem` may put remembered smelt materials back.
			clearMatItem();
			refresh();
		}

		public override object onMsg(params object[] rawData)
		{
			// Handles only the "showPlaceHint" message, with the dragged item string at index 1;
			// always returns null.
			if (rawData.getVal<string>(0, "") == "showPlaceHint")
			{
				string dragItemStr = rawData.getVal<string>(1, "");
				showPlaceHint(dragItemStr);
			}
			return null;
		}

		void showPlaceHint(string dragItemStr)
		{
			// All placement highlights are cleared first; an empty drag string just leaves them
			// off.
			_baseSlot._placeHint.gameObject.to(false);
			_baseSlot._placeHintNone.gameObject.to(false);
			foreach (var slot in _smeltSlots)
			{
				slot._placeHint.gameObject.to(false);
				slot._placeHintNone.gameObject.to(false);
			}

			if (dragItemStr.isNull())
			{
				return;
			}

			// With no base, only the base slot's empty-target hint lights up.
			if (_baseSlot._userData == null)
			{
				_baseSlot._placeHintNone.gameObject.to(true);
				return;
			}

			string[] itemData = (_baseSlot._userData as string).toItemData();
			if (Game_Item.getPfb(itemData[0]).rType == eItemType.equip)
			{
				// With an equipment base, nothing lights for a dragged item that is equipped in a
				// group, already in the forge, or not equipment.
				if (Game_SaveLoad.isGroupEquiped(dragItemStr) != -1)
				{
					return;
				}
				if (isInSmelt(dragItemStr))
				{
					return;
				}

				var baseItemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
				int maxLv = Vals.getItemLvMax(baseItemSave._quality);

				string[] itemDataDragItem = dragItemStr.toItemData();
				if (Game_Item.getPfb(itemDataDragItem[0]).rType != eItemType.equip)
				{
					return;
				}
				// Below max level every slot lights: filled ones show `_placeHint` and empty ones
				// `_placeHintNone`.
				if (baseItemSave._lv < maxLv)
				{
					for (int i = 0; i < _smeltSlots.Length; i++)
					{
						var slot = _smeltSlots[i];
						slot._placeHint.gameObject.to(slot._userData != null);
						slot._placeHintNone.gameObject.to(slot._userData == null);
					}
				}
				else
				{
					// At max level the dragged item must match the base's quality and level, and
					// only empty visible slots light up. The filter means only `_placeHintNone` is
					// turned on.
					var itemSaveDragItem = Game_ItemEquip_Save.loadStr(itemDataDragItem[1]);
					if (itemSaveDragItem._quality != baseItemSave._quality)
					{
						return;
					}
					if (itemSaveDragItem._lv != baseItemSave._lv)
					{
						return;
					}
					for (int i = 0; i < _smeltSlots.Length; i++)
					{
						if (_smeltSlots[i]._userData == null && _smeltSlots[i].gameObject.activeSelf)
						{
							var slot = _smeltSlots[i];
							slot._placeHint.gameObject.to(slot._userData != null);
							slot._placeHintNone.gameObject.to(slot._userData == null);
						}
					}
				}
			}
			else
			{
				// Rune base: unattached runes not already in the forge light every empty slot.
				if (isInSmelt(dragItemStr))
				{
					return;
				}
				if (Game_SaveLoad.isGroupRuneAttached(dragItemStr) != -1)
				{
					return;
				}
				if (Game_Item.getPfb(dragItemStr.toItemData()[0]).rType != eItemType.rune)
				{
					return;
				}

				for (int i = 0; i < _smeltSlots.Length; i++)
				{
					if (_smeltSlots[i]._userData == null)
					{
						var slot = _smeltSlots[i];
						slot._placeHint.gameObject.to(slot._userData != null);
						slot._placeHintNone.gameObject.to(slot._userData == null);
					}
				}
			}
		}

		public bool autoPlaceItem(string dragItemStr, bool isPlaySnd = true)
		{
			// Returns false when the item is refused and true otherwise. With no base, equipment
			// or a rune becomes the base. True is also returned when every slot was already full
			// and nothing was placed.
			if (_baseSlot._userData == null)
			{
				eItemType type = Game_Item.getPfb(dragItemStr.toItemData()[0]).rType;
				if (type != eItemType.equip && type != eItemType.rune)
				{
					return false;
				}
				setBaseItem(dragItemStr, true);
				return true;
			}

			string[] itemData = (_baseSlot._userData as string).toItemData();
			if (Game_Item.getPfb(itemData[0]).rType == eItemType.equip)
			{
				// Equipment base refuses items equipped in a group, items already in the forge,
				// and anything that is not equipment.
				if (Game_SaveLoad.isGroupEquiped(dragItemStr) != -1)
				{
					return false;
				}
				if (isInSmelt(dragItemStr))
				{
					return false;
				}

				var baseItemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
				int maxLv = Vals.getItemLvMax(baseItemSave._quality);

				string[] itemDataDragItem = dragItemStr.toItemData();
				var dragItem = Game_Item.getPfb(itemDataDragItem[0]);
				if (dragItem.rType != eItemType.equip)
				{
					return false;
				}
				// Below max level the item goes into the first empty slot, visible or not. Its
				// quality colour, level label (at least 1), icon, legendary fx and enchant are set
				// directly.
				if (baseItemSave._lv < maxLv)
				{
					for (int i = 0; i < _smeltSlots.Length; i++)
					{
						if (_smeltSlots[i]._userData == null)
						{
							var itemSaveDragItem = Game_ItemEquip_Save.loadStr(itemDataDragItem[1]);
							var slot = _smeltSlots[i];
							if (isPlaySnd)
							{
								placeSnd(slot, dragItemStr);
							}
							slot._userData = dragItemStr;
							slot._quality.color = Vals.Inst._itemQuaColorDark.getVal((int)itemSaveDragItem._quality);
							slot._lv.gameObject.to(true);
							ex.textSet(slot._lv, "Lv" + Mathf.Max(itemSaveDragItem._lv, 1));
							slot._icon.sprite = dragItem.rIcon;
							slot._icon.gameObject.to(true);
							if (itemSaveDragItem.rRandPropLegend.isNotNull())
							{
								var fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiay[(int)itemSaveDragItem._quality];
								if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
								{
									Debug.LogError("未找到对应品质的精华属性特效");
								}
								else
								{
									if (slot._fxLegendQualiay != null && fxEfxBase.rResName != slot._fxLegendQualiay.name)
									{
										slot._fxLegendQualiay.safeDestory();
										slot._fxLegendQualiay = null;
									}
									if (slot._fxLegendQualiay == null)
									{
										slot._fxLegendQualiay = GameObject.Instantiate(fxEfxBase.loaded, slot._icon.transform.parent);
									}
									slot._fxLegendQualiay.SetActive(true);
									slot._quality.gameObject.SetActive(false);
									slot._blank.gameObject.SetActive(false);
								}

								if (Vals_LegendProp.Inst.rIsPropMax(itemSaveDragItem))
								{
									fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiayEx[(int)itemSaveDragItem._quality];
									if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
									{
										Debug.LogError("未找到对应品质的精华属性特效");
									}
									else
									{
										if (slot._fxLegendQualiayEx != null && fxEfxBase.rResName != slot._fxLegendQualiayEx.name)
										{
											slot._fxLegendQualiayEx.safeDestory();
											slot._fxLegendQualiayEx = null;
										}
										if (slot._fxLegendQualiayEx == null)
										{
											slot._fxLegendQualiayEx = GameObject.Instantiate(fxEfxBase.loaded, slot._icon.transform.parent);
										}
										slot._fxLegendQualiayEx.SetActive(true);
									}
								}
								else if (slot._fxLegendQualiayEx != null)
								{
									slot._fxLegendQualiayEx.gameObject.SetActive(false);
								}
							}
							else
							{
								if (slot._fxLegendQualiay != null)
									slot._fxLegendQualiay.gameObject.SetActive(false);
								if (slot._fxLegendQualiayEx != null)
									slot._fxLegendQualiayEx.gameObject.SetActive(false);
								slot._quality.gameObject.SetActive(true);
								slot._blank.gameObject.SetActive(true);
							}
							Game_ExEffect.Inst.SetEnchant(slot._icon, itemSaveDragItem._enchant.isNotNull());
							break;
						}
					}
				}
				else
				{
					// At max level a material without a smelt bonus must match the base's quality
					// and level, unless the base is at max quality. Only empty visible slots are
					// used.
					var itemSaveDragItem = Game_ItemEquip_Save.loadStr(itemDataDragItem[1]);
					if (dragItem.rSmeltBonus.isNull() && !Check.isMaxQuality(baseItemSave._quality))
					{
						if (itemSaveDragItem._quality != baseItemSave._quality)
						{
							return false;
						}
						if (itemSaveDragItem._lv != baseItemSave._lv)
						{
							return false;
						}
					}
					for (int i = 0; i < _smeltSlots.Length; i++)
					{
						if (_smeltSlots[i]._userData == null && _smeltSlots[i].gameObject.activeSelf)
						{
							var slot = _smeltSlots[i];
							if (isPlaySnd)
							{
								placeSnd(slot, dragItemStr);
							}
							slot._userData = dragItemStr;
							slot._quality.color = Vals.Inst._itemQuaColorDark.getVal((int)itemSaveDragItem._quality);
							slot._lv.gameObject.to(true);
							ex.textSet(slot._lv, "Lv" + Mathf.Max(itemSaveDragItem._lv, 1));
							slot._icon.sprite = dragItem.rIcon;
							slot._icon.gameObject.to(true);
							if (itemSaveDragItem.rRandPropLegend.isNotNull())
							{
								var fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiay[(int)itemSaveDragItem._quality];
								if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
								{
									Debug.LogError("未找到对应品质的精华属性特效");
								}
								else
								{
									if (slot._fxLegendQualiay != null && fxEfxBase.rResName != slot._fxLegendQualiay.name)
									{
										slot._fxLegendQualiay.safeDestory();
										slot._fxLegendQualiay = null;
									}
									if (slot._fxLegendQualiay == null)
									{
										slot._fxLegendQualiay = GameObject.Instantiate(fxEfxBase.loaded, slot._icon.transform.parent);
									}
									slot._fxLegendQualiay.SetActive(true);
									slot._quality.gameObject.SetActive(false);
									slot._blank.gameObject.SetActive(false);
								}

								if (Vals_LegendProp.Inst.rIsPropMax(itemSaveDragItem))
								{
									fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiayEx[(int)itemSaveDragItem._quality];
									if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
									{
										Debug.LogError("未找到对应品质的精华属性特效");
									}
									else
									{
										if (slot._fxLegendQualiayEx != null && fxEfxBase.rResName != slot._fxLegendQualiayEx.name)
										{
											slot._fxLegendQualiayEx.safeDestory();
											slot._fxLegendQualiayEx = null;
										}
										if (slot._fxLegendQualiayEx == null)
										{
											slot._fxLegendQualiayEx = GameObject.Instantiate(fxEfxBase.loaded, slot._icon.transform.parent);
										}
										slot._fxLegendQualiayEx.SetActive(true);
									}
								}
								else if (slot._fxLegendQualiayEx != null)
								{
									slot._fxLegendQualiayEx.gameObject.SetActive(false);
								}
							}
							else
							{
								if (slot._fxLegendQualiay != null)
									slot._fxLegendQualiay.gameObject.SetActive(false);
								if (slot._fxLegendQualiayEx != null)
									slot._fxLegendQualiayEx.gameObject.SetActive(false);
								slot._quality.gameObject.SetActive(true);
								slot._blank.gameObject.SetActive(true);
							}
							Game_ExEffect.Inst.SetEnchant(slot._icon, itemSaveDragItem._enchant.isNotNull());
							break;
						}
					}
				}
			}
			else
			{
				// Rune base refuses items already in the forge or attached to equipment, then
				// fills the first empty slot.
				if (isInSmelt(dragItemStr))
				{
					return false;
				}
				if (Game_SaveLoad.isGroupRuneAttached(dragItemStr) != -1)
				{
					return false;
				}

				var item = Game_Item.getPfb(dragItemStr.toItemData()[0]);

				int level;
				string[] runeData = dragItemStr.Split('+');
				level = runeData.getVal<int>(2, 1);

				for (int i = 0; i < _smeltSlots.Length; i++)
				{
					if (_smeltSlots[i]._userData == null)
					{
						var slot = _smeltSlots[i];
						if (isPlaySnd)
						{
							placeSnd(slot, dragItemStr);
						}
						slot._userData = dragItemStr;
						slot._quality.to(true);
						slot._quality.color = Vals.Inst._runeFrameColor;
						slot._lv.gameObject.to(true);
						// Smelt items placed on a rune base get an empty level label; runes show
						// "Lv" and their level field.
						ex.textSet(slot._lv, item.rType == eItemType.smelt ? "" : "Lv" + level);
						slot._icon.sprite = item.rIcon;
						slot._icon.gameObject.to(true);
						break;
					}
				}
			}

			// Redraws after any placement so previews and buttons match the new slot contents.
			refresh();
			return true;
		}

		public string getForgeMode()
		{
			// "" for an empty base. Equipment gives "equip" below max level or at max quality, and
			// "equipUpg" at max level below max quality. Any other base gives "rune".
			if (_baseSlot._userData == null)
			{
				return "";
			}

			string[] itemData = (_baseSlot._userData as string).toItemData();
			if (Game_Item.getPfb(itemData[0]).rType == eItemType.equip)
			{
				var baseItemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
				int maxLv = Vals.getItemLvMax(baseItemSave._quality);
				if (baseItemSave._lv < maxLv)
				{
					return "equip";
				}
				else
				{
					if (Check.isMaxQuality(baseItemSave._quality))
					{
						return "equip";
					}
					return "equipUpg";
				}
			}
			return "rune";
		}

		public eItemQuality getBaseItemQuality()
		{
			// Reads the base as equipment; an empty base reports normal quality.
			if (_baseSlot._userData == null)
			{
				return eItemQuality.normal;
			}

			var save = Game_ItemEquip_Save.loadStr((_baseSlot._userData as string).toItemData()[1]);
			return save._quality;
		}

		public bool hasSmeltMat()
		{
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (_smeltSlots[i]._userData != null)
				{
					return true;
				}
			}
			return false;
		}

		bool hasSmeltBonusMat()
		{
			// Decided by the first slot whose material has any bonus. up_quality gives false,
			// anything else gives true, and later slots are not looked at. Example: [up_quality,
			// add_power] returns false.
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (_smeltSlots[i]._userData != null)
				{
					string[] itemData = (_smeltSlots[i]._userData as string).toItemData();
					var item = Game_Item.getPfb(itemData[0]);
					if (item.rSmeltBonus.isNotNull())
					{
						if (item.rSmeltBonus == "up_quality")
						{
							return false;
						}

						return true;
					}
				}
			}
			return false;
		}

		public int getSmeltCost(int baseQuality)
		{
			// Sums a per-material cost from `getItemUpgradeCost`. Equipment uses (base quality,
			// material quality), smelt items (base quality, 0), and other items (max quality + 2,
			// base quality − 1). The rune path passes the rune level as `baseQuality`.
			int allCost = 0;
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (_smeltSlots[i]._userData != null)
				{
					string[] itemData = (_smeltSlots[i]._userData as string).toItemData();
					var item = Game_Item.getPfb(itemData[0]);
					if (item.rType == eItemType.equip)
					{
						var baseItemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
						allCost += Vals.Inst.getItemUpgradeCost(baseQuality, (int)baseItemSave._quality);
					}
					else if (item.rType == eItemType.smelt)
					{
						allCost += Vals.Inst.getItemUpgradeCost(baseQuality, 0);
					}
					else
					{
						allCost += Vals.Inst.getItemUpgradeCost((int)Check.rMaxItemQuality + 2, baseQuality - 1);
					}
				}
			}
			return allCost;
		}

		public float getSmeltPowerAdd(string name, float origPower, float maxPower)
		{
			// Counts add_power sources: same game name, or an add_power bonus. Each power_rate
			// material raises `queezeRelate` by `_equipPower_rateAdd`, and a str_power_rate
			// material switches to flat gains.
			float addRate = 0;
			int cnt = 0;
			int validCount = 0;
			int errCount = 0;
			float queezeRelate = 1;
			bool isStrType = false;
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (_smeltSlots[i]._userData != null)
				{
					string[] itemData = (_smeltSlots[i]._userData as string).toItemData();
					var item = Game_Item.getPfb(itemData[0]);
					if (item.rGameName == name || (item.rSmeltBonus.isNotNull() && item.rSmeltBonus == "add_power"))
					{
						cnt++;
					}
					else if (item.rSmeltBonus.isNotNull() && item.rSmeltBonus == "power_rate")
					{
						queezeRelate += Vals.Inst._exVals._equipPower_rateAdd;
					}
					else if (item.rSmeltBonus == "str_power_rate")
					{
						isStrType = true;
					}
				}
			}

			while (cnt > 0)
			{
				cnt--;
				// In str mode each source adds a flat 0.01. Example: three sources give 0.03 with
				// three successes.
				if (isStrType)
				{
					addRate += 0.01f;
					validCount++;
					continue;
				}
				// Each source rolls from the power as raised so far. The raised `queezeRelate`
				// applies only to the first roll, then resets to 1. Positive and negative results
				// are counted separately.
				var powerUpdateResult = Game_ExFunc.getPowerUpdateResult(origPower + addRate, queezeRelate, maxPower);
				queezeRelate = 1;
				if (powerUpdateResult > 0)
				{
					validCount++;
				}
				else if (powerUpdateResult < 0)
				{
					errCount++;
				}
				addRate += powerUpdateResult;
			}
			if (validCount > 0 || errCount > 0)
			{
				// Reports success and failure counts and the total change as a signed percentage,
				// only if some roll changed power.
				Ex.showTip(string.Format(ex.local("tip_equipPowerUpdate_result"), validCount, errCount, (addRate >= 0 ? "+" : "") + (addRate * 100).ToString()));
			}
			return addRate;
		}

		bool isQualityMatOk(int allowSlotCount)
		{
			// Zero allowed slots never qualifies, so the quality button stays hidden.
			if (allowSlotCount == 0)
			{
				return false;
			}

			for (int i = 0; i < allowSlotCount; i++)
			{
				if (_smeltSlots[i]._userData == null)
				{
					return false;
				}
			}

			return true;
		}

		public int getQualityCost(int baseQuality)
		{
			int allCost = 0;
			// A flat per-material cost from the table row at max quality + 1, charged for every
			// filled slot in the array.
			int costPerStep = Vals.Inst.getItemUpgradeCost((int)Check.rMaxItemQuality + 1, baseQuality);
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (_smeltSlots[i]._userData != null)
				{
					allCost += costPerStep;
				}
			}
			return allCost;
		}

		/// <summary>
		/// 返回该材料在鍛造槽中的索引
		/// </summary>
		/// <param name="itemStr"></param>
		/// <returns>-100是在鍛造基礎内，-1是沒找到，其他返回槽位索引</returns>
		public int getMatIndex(string itemStr)
		{
			// `object.Equals` makes a null `itemStr` match an empty base slot, which returns -100.
			if (object.Equals(_baseSlot._userData as string, itemStr))
			{
				return -100;
			}

			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (object.Equals(itemStr, _smeltSlots[i]._userData as string))
				{
					return i;
				}
			}
			return -1;
		}

		public int getMatPutCount(string itemStr)
		{
			// Counts slots holding exactly this string; `AddSmelt` uses it to let stacked smelt
			// items fill several slots. Example: two owned and two placed allows no more.
			int ret = 0;
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (object.Equals(itemStr, _smeltSlots[i]._userData as string))
				{
					ret++;
				}
			}
			return ret;
		}

		public int getTotalMatExp(Game_ItemEquip_Save baseItemSave)
		{
			// Sums material exp; a null base selects rune mode.
			int totalExp = 0;
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				string strItem = _smeltSlots[i]._userData as string;
				if (!strItem.isNull())
				{
					string[] matData = strItem.toItemData();
					var matItem = Game_Item.getPfb(matData[0]);

					if (matItem.rType == eItemType.equip)
					{
						var matItemSave = Game_ItemEquip_Save.loadStr(matData[1]);
						// Rune mode values equipment materials at level 1 of their quality.
						if (baseItemSave == null)//摧毁模式，只计算装备品质
						{
							totalExp += Vals.Inst.getItemExp(matItemSave._quality, 1);
						}
						else
						{
							// A lower-quality material interpolates between the level-1 exp of its
							// quality and of the next quality by level over max level + 1, with
							// integer division. Example: 100 and 300, level 4, max 9 gives 100 +
							// 200·4/10 = 180.
							if (matItemSave._quality < baseItemSave._quality)//强化模式1，把经验换算成低品质的经验
							{
								int LowExp = Vals.Inst.getItemExp(matItemSave._quality, 1);
								int HighExp = Vals.Inst.getItemExp(matItemSave._quality + 1, 1);
								totalExp += LowExp + ((HighExp - LowExp) * matItemSave._lv) / (Vals.getItemLvMax(matItemSave._quality) + 1);
							}
							else//强化模式2，品质相同或更高，仅计算饰品的等级经验
							{
								totalExp += Vals.Inst.getItemExp(matItemSave._quality, matItemSave._lv);
							}
						}
					}
					else
					{
                        if (matItem.rType == eItemType.smelt)
						{
							var matItemSmelt = (Game_ItemSmelt)matItem;
							if (matItemSmelt.rSmeltBonus == "exp")
							{
								// An "exp" smelt material adds its `rMatBonus` parsed as an
								// integer and skips the rune formula.
								int kk = int.Parse(matItemSmelt.rMatBonus);
								totalExp += kk;
								continue;
							}

						}

						// Any other non-equipment material, including smelt items without the
						// "exp" bonus, is valued by the rune formula from field 2 (default 1) and
						// its runeforced flag.
						var matRuneData = strItem.Split('+');
						int matRuneLv = matRuneData.getVal<int>(2, 1);
						var Rune = matItem as Game_ItemRune;
						totalExp += Vals.Inst.getRuneSmeltExp(matRuneLv, Rune != null ? Rune.rIsRuneforced : false);
					}
				}
			}

			var skillMult = 1f;
			if (onCalSmeltExpAddMulEvent != null)
			{
				// Invokes each subscriber separately so every return value is summed. Calling the
				// multicast delegate directly would keep only the last one's result.
				foreach (var f in onCalSmeltExpAddMulEvent.GetInvocationList())
				{
					skillMult += (float)f.DynamicInvoke();
				}
			}

			// The product is truncated. Example: 180 × 1.3 gives 234.
			totalExp = (int)(totalExp * skillMult);


			return totalExp;
		}

		public void clearMatItem()
		{
			// Empties every slot first, then goes through the indices remembered in
			// `_smeltItemSaveIndexList` and restores those materials where allowed.
			foreach (var slot in _smeltSlots)
			{
				slot._userData = null;
			}

			Dictionary<string, int> _dicItemID = new Dictionary<string, int>();

			ex.loop(_smeltSlots.Length, (i) =>
			{
				bool bNeedReset = true;
				int idx = _smeltItemSaveIndexList.IndexOf(i);
				if (idx >= 0)
				{
					Ui_Forge_SmeltSlot slot = _smeltSlots[i];
					Game_Item gamesave = Game_Item.getPfb(_smeltItemSaveList[idx]);
					// A remembered material comes back only if `checkBonusHint` (end-check mode)
					// does not block it, and only while restored copies stay below the amount
					// owned in any group.
					if (!checkBonusHint(gamesave, true))
					{
						int num = Game_SaveLoad.getItemNumInAnyGroup(_smeltItemSaveList[idx]);

						if (!_dicItemID.ContainsKey(_smeltItemSaveList[idx]))
						{
							_dicItemID.Add(_smeltItemSaveList[idx], 0);
						}

						// `_dicItemID` counts copies restored per string. Example: one item
						// remembered for three slots with two owned puts it back in two slots and
						// resets the third.
						if (_dicItemID[_smeltItemSaveList[idx]] < num)
						{
							_dicItemID[_smeltItemSaveList[idx]] += 1;
							slot._userData = _smeltItemSaveList[idx];
							bNeedReset = false;
						}
					}
				}
				// Slots not restored lose icon, hints, runes, suit, rebuild and power markers.
				if (bNeedReset)
				{
					var slot = _smeltSlots[i];
					slot._icon.sprite = null;
					slot._icon.gameObject.to(false);
					slot._hintMax.gameObject.to(false);
					Game_ExEffect.Inst.SetEnchant(slot._icon, false);
					slot._hintMat.gameObject.to(false);
					foreach (var r in slot._runes)
					{
						r.gameObject.to(false);
					}
					slot.hideSpHint();
					slot._rebuildHint.SetActive(false);
					slot._addPower.to(false);
					slot._userData = null;
				}
			});
		}

		public void ui_btnConfirm()
		{
		}

		public void ui_btnShowProp()
		{
			_propView.Show();
			Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.showPropList);
		}

		public void ui_btnHideProp()
		{
			_propView.Hide();
		}

		public void ClearSmeltItemSave()
		{
			// The two lists are parallel, one entry per remembered material, so they are always
			// cleared together.
			_smeltItemSaveList.Clear();
			_smeltItemSaveIndexList.Clear();
		}

		public void RemoveSmeltItemSave(string item)
		{
			// Removes only the first matching entry from both lists, keeping them aligned.
			int idx = _smeltItemSaveList.IndexOf(item);
			if (idx >= 0)
			{
				_smeltItemSaveList.RemoveAt(idx);
				_smeltItemSaveIndexList.RemoveAt(idx);
			}

		}

		/// <summary>
		/// Parallel lists: the slot index and string of each smelt material used in the last smelt
		/// or quality-up. `clearMatItem` restores from them.
		/// </summary>
		List<int> _smeltItemSaveIndexList = new List<int>();
		List<string> _smeltItemSaveList = new List<string>();
		public void ui_btnSmelt()
		{
			// Ignored while the shared "btn" lock is held; the lock is taken for one second.
			if (ex.isLocked("btn", 1))
			{
				return;
			}
			if (_baseSlot._userData == null)
			{
				return;
			}

			string baseItemStr = _baseSlot._userData as string;
			string[] baseItemData = baseItemStr.toItemData();
			var baseItem = Game_Item.getPfb(baseItemData[0]);
			if (baseItem.rType == eItemType.equip)
			{
				var baseItemSave = Game_ItemEquip_Save.loadStr(baseItemData[1]);
				bool hasBonus = false;
				var smeltBonusList = new Queue<KeyValuePair<Game_Item, string>>(8);
				// The remembered list is rebuilt from the current slots for this smelt.
				ClearSmeltItemSave();
				bool isRebuild = false;
				bool isLegendEssence = false;
				ex.loop(_smeltSlots.Length, (i) =>
				{
					var slot = _smeltSlots[i];
					if (slot._userData != null)
					{
						string slotData = slot._userData as string;
						var item = Game_Item.getPfb(slotData.toItemData()[0]);
						if (item.rType == eItemType.smelt)
						{
							// Rebuild materials are not remembered, so they are never restored
							// after the smelt; they only raise `isRebuild` for the confirmation
							// below.
							if (item.rSmeltBonus != "rebuild" && item.rSmeltBonus != "rebuild_double")
							{
								_smeltItemSaveList.Add(slotData);
								_smeltItemSaveIndexList.Add(i);
							}
							else
							{
								isRebuild = true;
							}

							if (item.rSmeltBonus == "legendEssence")
							{
								isLegendEssence = true;
							}
						}

						// Non-add_power bonuses are queued for the detail popup, and every bonus
						// material reports a use-smelt task event. A same-name plain material also
						// counts as a bonus.
						if (item.rSmeltBonus.isNotNull())
						{
							hasBonus = true;
							if (item.rSmeltBonus != "add_power")
							{
								smeltBonusList.Enqueue(Vals.pair<Game_Item, string>(item, item.rSmeltBonus));
							}
							Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.useSmelt, 0, -1, 1);
						}
						else if (baseItem.rGameName == item.rGameName)
						{
							hasBonus = true;
						}
					}
				});

				// With any bonus the smelt runs after a login check and saves to the server.
				// LegendEssence and rebuild each add a confirmation dialog, chained when both are
				// present.
				if (hasBonus)
				{
					Action goSmelt = () =>
					{
						Ex_DataNetOp.checkIsLogin(() =>
						{
							doSmelt(smeltBonusList, hasBonus);
						});
					};

					if (isRebuild && isLegendEssence)
					{
						Game_ExFunc.popMsgBox("hint", "ui_hint_legendEssenceConfirm", "ok", false, () =>
						{
							Game_ExFunc.popMsgBox("hint", "ui_hint_rebuildConfirm", "ok", false, () =>
							{
								goSmelt();
							});
						});
					}
					else if (isLegendEssence)
					{
						Game_ExFunc.popMsgBox("hint", "ui_hint_legendEssenceConfirm", "ok", false, () =>
						{
							goSmelt();
						});
					}
					else if (isRebuild)
					{
						Game_ExFunc.popMsgBox("hint", "ui_hint_rebuildConfirm", "ok", false, () =>
						{
							goSmelt();
						});
					}
					else
					{
						goSmelt();
					}
					return;
				}

				// Without bonuses the smelt runs at once and saves locally only.
				doSmelt(null, false);
				return;
			}
			else
			{
				// Rune smelt: level from field 2 (default 1), exp from field 3 (default 0).
				string[] runeData = (_baseSlot._userData as string).Split('+');

				int runeLv = runeData.getVal<int>(2, 1);
				int runeExp = runeData.getVal<int>(3, 0);

				int smeltCost = getSmeltCost(runeLv);

				Game_ExFunc.goldPurchase(smeltCost, () =>
				{
					// Exp is totalled before the loop empties the slots, because `getTotalMatExp`
					// reads the slot strings.
					int totalMatExp = getTotalMatExp(null);
					int levelAdd = 0;
					int taskEventCount = 0;

					ex.loop(_smeltSlots.Length, (i) =>
					{
						var slot = _smeltSlots[i];
						if (slot._userData != null)
						{
							Game_Item item = Game_Item.getPfb((slot._userData as string).toItemData()[0]);
							if (item.rType == eItemType.smelt && item.rSmeltBonus == "up_runeLv")
							{
								levelAdd++;
							}
							// Each material is consumed once from inventory and its slot emptied;
							// up_runeLv materials are counted as they go.
							Game_SaveLoad.addItem(slot._userData as string, -1, true);
							slot._userData = null;
							taskEventCount++;
						}
					});

					int oldLevel = runeLv;

					var rune = Game_Item.getPfb(((string)_baseSlot._userData).toItemData()[0]) as Game_ItemRune;
					var info = Vals.Inst.getRuneUpgradeInfo(runeLv, runeExp, totalMatExp, rune != null ? rune.rIsRuneforced : false);
					runeLv = info.getVal<int>(0, -1);
					// The achievement counts only a rune that crosses to level 5 in this smelt.
					if (oldLevel < runeLv && runeLv >= 5)
					{
						Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.MaxLvRuneCnt, 1);
					}

					Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.forgeEquip, 0, -1, taskEventCount);

					runeExp = info.getVal<int>(1, -1);
					// Level-add materials apply after the exp result and zero the exp; the level
					// is then capped at 5.
					if (levelAdd > 0)
					{
						runeLv += levelAdd;
						runeExp = 0;
					}

					runeLv = Mathf.Min(runeLv, 5);

					Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.intensifyRune, 0, -1, 1);
					if (oldLevel < runeLv)
					{
						Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.upgradeRune, runeLv, -1, 1);
					}

					// If the rune is not on a piece of equipment, the old inventory entry is
					// swapped for the new string.
					string newRuneStr = Game_ItemRune.updateRuneData(runeData, runeLv, runeExp);
					if (!UiEvt.updateRuneOnEquip(baseItemStr, newRuneStr))
					{
						Game_SaveLoad.addItem(baseItemStr, -1, true);
						Game_SaveLoad.addItem(newRuneStr, 1, true);
					}

					// Re-basing on the new string clears materials and redraws before saving.
					setBaseItem(newRuneStr, false);
					Game_SaveLoad.save();

					_flameSpine.AnimationState.SetAnimation(0, "cf", false);
					_flameSpine.AnimationState.AddAnimation(0, "xh2", true, 0);
					_fxSmeltOk.gameObject.to(true);
					_fxSmeltOk.Simulate(Time.unscaledDeltaTime, true, true);

					// Input is locked for 0.6 s while the effect plays, then the detail popup
					// opens unless the forge has been destroyed.
					Game_GlbFunc.screenLock("", true, eScreenLock.none);
					ex.delayCallAbsLite(0.6f, () =>
					{
						Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
						if (this == null || gameObject == null)
						{
							return;
						}
						var details = Instantiate(_uiForgeDetail.loaded).GetComponent<Ui_ForgeDetail>();
						details.init(newRuneStr, baseItem, null, null, () =>
						{
							if (_fxSmeltOk != null)
							{
								_fxSmeltOk.gameObject.to(false);
							}
						});
						Glb<Ui_Backpack>.Inst.refresh(true);
					});
				}, GA_itemType.upgrade, "smelt", true);
			}
		}

		void doSmelt(Queue<KeyValuePair<Game_Item, string>> smeltBonusList = null, bool needSaveToServer = false)
		{
			// Takes the old level to detect level-ups. The cost is priced from the base quality
			// before purchase.
			string baseItemStr = _baseSlot._userData as string;
			string[] baseItemData = baseItemStr.toItemData();
			var baseItem = Game_Item.getPfb(baseItemData[0]);
			var baseItemSave = Game_ItemEquip_Save.loadStr(baseItemData[1]);

			int oldEquipLv = baseItemSave._lv;

			int smeltCost = getSmeltCost((int)baseItemSave._quality);

			Game_ExFunc.goldPurchase(smeltCost, () =>
			{
				// The level result is capped at the quality's max level.
				int totalExp = getTotalMatExp(baseItemSave);
				int baseEquipLevel = Vals.getItemLvMax(baseItemSave._quality);
				var info = Vals.Inst.getItemUpgradeInfo(baseItemSave, totalExp);
				baseItemSave._lv = info.getVal<int>(0, -1);
				baseItemSave._lv = Mathf.Min(baseEquipLevel, baseItemSave._lv);
				baseItemSave._exp = info.getVal<int>(1, -1);
				// Power must be rolled before materials are consumed, since `getSmeltPowerAdd`
				// reads the slots.
				float addPower = getSmeltPowerAdd(baseItem.rGameName, baseItemSave._rEquipPower, baseItemSave.rMaxEquipPower);
				if (addPower != 0)
				{
					// A non-zero change gets ±0.0001 jitter and is kept at least 0.0001.
					float newPower = Mathf.Max(baseItemSave._rEquipPower + addPower + UnityEngine.Random.Range(-0.0001f, 0.0001f), 0.0001f);
					baseItemSave.setEquipPower(newPower);
				}

				int taskEventCount = 0;
				ex.loop(_smeltSlots.Length, (i) =>
				{
					var slot = _smeltSlots[i];
					if (slot._userData != null)
					{
						Game_SaveLoad.addItem(slot._userData as string, -1, true);
						slot._userData = null;
						taskEventCount++;
					}
				});
				Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.forgeEquip, 0, -1, taskEventCount);

				// This redraw still shows the old base string; `saveNewEquip` below re-bases on
				// the updated one.
				refresh();
				if (Glb<Ui_Backpack>.hasInst)
				{
					Glb<Ui_Backpack>.Inst.refresh(true);
				}

				_flameSpine.AnimationState.SetAnimation(0, "cf", false);
				_flameSpine.AnimationState.AddAnimation(0, "xh2", true, 0);
				_fxSmeltOk.gameObject.to(true);
				_fxSmeltOk.Simulate(Time.unscaledDeltaTime, true, true);

				Game_GlbFunc.screenLock("", true, eScreenLock.none);
				// Writes the changed save into a new item string, which may differ from
				// `baseItemStr`.
				string newItemStr = saveNewEquip(baseItemStr, baseItemSave, needSaveToServer);
				string[] newItemData = newItemStr.toItemData();
				Game_ItemEquip newItem = Game_Item.getPfb(newItemData[0]) as Game_ItemEquip;
				Game_ItemEquip_Save newItemSave = Game_ItemEquip_Save.loadStr(newItemData[1]);
				Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.intensifyEquip, 0, -1, 1);
				if (oldEquipLv < newItemSave._lv)
				{
					Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.upgradeEquip, newItemSave._lv, -1, 1);
					// Level-ups report a general upgrade event, then a weapon event for
					// one-handed, off-hand and two-handed types, or an armour event otherwise.
					if (newItem.rEquipType == eItemEquipType.hand_one ||
						newItem.rEquipType == eItemEquipType.hand_other ||
						newItem.rEquipType == eItemEquipType.hand_two)
					{
						Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.upgradeWeaponEquip, newItemSave._lv, -1, 1);
					}
					else
					{
						Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.upgradeArmourEquip, newItemSave._lv, -1, 1);
					}
				}

				ex.delayCallAbsLite(0.6f, () =>
				{
					Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
					if (this == null || gameObject == null)
					{
						return;
					}
					var details = Instantiate(_uiForgeDetail.loaded).GetComponent<Ui_ForgeDetail>();
					details.init(newItemStr, newItem, newItemSave, smeltBonusList, () =>
					{
						if (_fxSmeltOk != null)
						{
							_fxSmeltOk.gameObject.to(false);
						}
						// When the popup closes, a base item no longer owned in any group and not
						// equipped is cleared from the base slot, along with the remembered
						// materials.
						string curBaseItemStr = _baseSlot._userData as string;
						if (curBaseItemStr.isNull() || Game_SaveLoad.getItemNumInAnyGroup(curBaseItemStr) <= 0)
						{
							if (Game_SaveLoad.FindGroupEquipID(curBaseItemStr) == -1)
							{
								_baseSlot._icon.sprite = null;
								_baseSlot._userData = null;
								ClearSmeltItemSave();
								Game_ExEffect.Inst.SetEnchant(_baseSlot._icon, false);
								refresh();
							}
						}
					});
				});
			}, GA_itemType.upgrade, "smelt", true);
		}

		public void ui_btnQuality()
		{
			// Uses the shared "btn" lock for half a second. The screen is locked before the login
			// check.
			if (ex.isLocked("btn", 0.5f))
			{
				return;
			}
			if (_baseSlot._userData == null)
			{
				return;
			}

			Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
			Ex_DataNetOp.checkIsLogin(() =>
			{
				doQualityUp();
			});
		}

		void doQualityUp()
		{
			string baseItemStr = _baseSlot._userData as string;
			string[] baseItemData = baseItemStr.toItemData();
			Game_ItemEquip baseItem = Game_Item.getPfb(baseItemData[0]) as Game_ItemEquip;
			var baseItemSave = Game_ItemEquip_Save.loadStr(baseItemData[1]);
			int qualityUpCost = getQualityCost((int)baseItemSave._quality);
			Game_ExFunc.goldPurchase(qualityUpCost, () =>
			{
				// The popup queue starts with the base item tagged "add", followed by each
				// material's non-add_power bonus.
				Queue<KeyValuePair<Game_Item, string>> smeltBonusList = new Queue<KeyValuePair<Game_Item, string>>(8);
				smeltBonusList.Enqueue(Vals.pair<Game_Item, string>(baseItem, "add"));
				ClearSmeltItemSave();
				ex.loop(_smeltSlots.Length, (i) =>
				{
					var slot = _smeltSlots[i];
					if (slot._userData != null)
					{
						string slotData = slot._userData as string;
						var item = Game_Item.getPfb(slotData.toItemData()[0]);
						if (item.rType == eItemType.smelt)
						{
							_smeltItemSaveList.Add(slotData);
							_smeltItemSaveIndexList.Add(i);
						}
						if (item.rSmeltBonus.isNotNull() && item.rSmeltBonus != "add_power")
						{
							smeltBonusList.Enqueue(Vals.pair<Game_Item, string>(item, item.rSmeltBonus));
						}
					}
				});

				// Quality goes up one enum step; level resets to 1 and exp to 0.
				baseItemSave._quality = (eItemQuality)(((int)(baseItemSave._quality)) + 1);
				baseItemSave._lv = 1;
				baseItemSave._exp = 0;
				// Season achievements count reaching legend quality and reaching max quality.
				if (baseItemSave._quality == eItemQuality.legend)
				{
					Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.LegendEquipCnt, 1);
				}
				if (Check.isMaxQuality(baseItemSave._quality))
				{
					Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.UniqueEquipCnt, 1);
				}
				float addPower = getSmeltPowerAdd(baseItem.rGameName, baseItemSave._rEquipPower, baseItemSave.rMaxEquipPower);
				if (addPower != 0)
				{
					float newPower = Mathf.Max(baseItemSave._rEquipPower + addPower + UnityEngine.Random.Range(-0.0001f, 0.0001f), 0.0001f);
					baseItemSave.setEquipPower(newPower);
				}
				int taskEventCount = 0;
				ex.loop(_smeltSlots.Length, (i) =>
				{
					var slot = _smeltSlots[i];
					if (slot._userData != null)
					{
						Game_SaveLoad.addItem(slot._userData as string, -1, true);
						slot._userData = null;
						taskEventCount++;
					}
				});
				Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.forgeEquip, 0, -1, taskEventCount);
				refresh();
				if (Glb<Ui_Backpack>.hasInst)
				{
					Glb<Ui_Backpack>.Inst.refresh(true);
				}

				// Quality-up always saves to the server.
				string newItemStr = saveNewEquip(baseItemStr, baseItemSave, true);
				string[] newItemData = newItemStr.toItemData();
				Game_ItemEquip newItem = Game_Item.getPfb(newItemData[0]) as Game_ItemEquip;
				Game_ItemEquip_Save newItemSave = Game_ItemEquip_Save.loadStr(newItemData[1]);

				_flameSpine.AnimationState.SetAnimation(0, "cf", false);
				_flameSpine.AnimationState.AddAnimation(0, "xh2", true, 0);
				_fxSmeltOk.gameObject.to(true);
				_fxSmeltOk.Simulate(Time.unscaledDeltaTime, true, true);

				Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.eqiupUpgradeQuality, (int)newItemSave._quality);
				Game_GlbFunc.screenLock("", true, eScreenLock.none);
				ex.delayCallAbsLite(0.6f, () =>
				{
					Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
					if (this == null || gameObject == null)
					{
						return;
					}
					var details = Instantiate(_uiForgeDetail.loaded).GetComponent<Ui_ForgeDetail>();
					details.init(newItemStr, newItem, newItemSave, smeltBonusList, () =>
					{
						_fxSmeltOk.gameObject.to(false);
					});
				});
			}, GA_itemType.upgrade, "qualityUp", true);
		}

		public string saveNewEquip(string baseItemStr, Game_ItemEquip_Save newItemSave, bool saveToServer = false)
		{
			// An unchanged string is returned as is, and inventory is not touched.
			string newItemStr = Game_ItemEquip.updateSaveData(baseItemStr, newItemSave);
			if (newItemStr == baseItemStr)
			{
				return newItemStr;
			}

			// The cache entry for the old save part is dropped before the item is replaced.
			Game_ItemEquip_Save.removeCache(baseItemStr.toItemData()[1]);
			return changeToNewItem(baseItemStr, newItemStr, saveToServer);
		}

		public void changeVariantEquip(string baseItemStr, string newItemStr, bool saveToServer = false)
		{
			// Same as `saveNewEquip`'s replacement, flagged as a variant change.
			changeToNewItem(baseItemStr, newItemStr, saveToServer, true);
		}

		private string changeToNewItem(string baseItemStr, string newItemStr, bool saveToServer = false, bool isVariant = false)
		{
			// Swaps the stored item, re-bases the forge (which clears materials), refreshes the
			// backpack and saves; returns `newItemStr`.
			Check.UpdateEquipSave(baseItemStr, newItemStr, isVariant);

			setBaseItem(newItemStr, false);
			refresh();
			Glb<Ui_Backpack>.Inst.refresh(true);
			Game_SaveLoad.save(saveToServer);

			return newItemStr;
		}

		public bool checkDoQuality(Game_Item item, bool isShowHint)
		{
			// Returns false to refuse. With an empty base, non-equipment base or base below max
			// level, everything is allowed.
			if (_baseSlot._userData == null)
			{
				return true;
			}
			string[] itemData = (_baseSlot._userData as string).toItemData();
			if (Game_Item.getPfb(itemData[0]).rType == eItemType.equip)
			{
				var baseItemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
				int baseLevelMax = Vals.getItemLvMax(baseItemSave._quality);
				if (baseItemSave._lv >= baseLevelMax)
				{
					// At max level, equipment cannot join placed smelt items (with a tip when
					// asked), and smelt items cannot join placed equipment (silently).
					if (item.rType == eItemType.equip)
					{
						for (int i = 0; i < _smeltSlots.Length; i++)
						{
							if (_smeltSlots[i]._userData != null)
							{
								string[] itemDataDragItem = (_smeltSlots[i]._userData as string).toItemData();
								var dragItem = Game_Item.getPfb(itemDataDragItem[0]);
								if (dragItem.rType == eItemType.smelt)
								{
									if (isShowHint)
									{
										Ex.showTip(ex.local(dragItem.rSmeltBonus == "legendEssence" ? "ui_hint_doQualityNotPutEquip_legendEssence" : "ui_hint_doQualityNotPutEquip"), Color.red);
									}
									return false;
								}
							}
						}
					}
					else if (item.rType == eItemType.smelt)
					{
						for (int i = 0; i < _smeltSlots.Length; i++)
						{
							if (_smeltSlots[i]._userData != null)
							{
								string[] itemDataDragItem = (_smeltSlots[i]._userData as string).toItemData();
								var dragItem = Game_Item.getPfb(itemDataDragItem[0]);
								if (dragItem.rType == eItemType.equip)
								{
									return false;
								}
							}
						}
					}
				}
			}
			return true;
		}

		public bool checkBonusHint(Game_Item itemBonus, bool isEndCheck = false)
		{
			// Returns true to block placing `itemBonus`, usually after a tip. With `isEndCheck`
			// some tips are skipped, and the swap rune dialog is not shown; `clearMatItem` uses
			// this mode.
			if (_baseSlot._userData == null)
			{
				return false;
			}
			var smeltBonus = itemBonus.rSmeltBonus;
			bool checkBonus;
			// Only listed bonus keys get the per-key checks below; the exclusivity rule at the end
			// covers every item.
			switch (smeltBonus)
			{
				case "add_suit":
				case "str_suit_new":
				case "refresh_suit":
				case "add":
				case "sel_silver":
				case "sel_golden":
				case "up_lvAdd":
				case "up_quality":
				case "up_runeLv":
				case "sel_randomProp":
				case "rebuild":
				case "rebuild_double":
				case "rebuild_new":
				case "rebuild_max":
				case "sel_ref":
				case "str_ref":
				case "swap":
				case "legendEssence":
					checkBonus = true;
					break;
				default:
					checkBonus = false;
					break;
			}
			string[] baseItemData = (_baseSlot._userData as string).toItemData();
			var baseItem = Game_Item.getPfb(baseItemData[0]);
			if (baseItem.rType == eItemType.equip)
			{
				var baseItemSave = Game_ItemEquip_Save.loadStr(baseItemData[1]);
				if (checkBonus)
				{
					switch (smeltBonus)
					{
						// add_suit is blocked if the base has a suit, its quality cannot generate
						// suits, another add_suit is placed, or it has extra random props.
						case "add_suit":
							string hintAdd = "";
							if (baseItemSave._suitName.isNotNull())
							{
								hintAdd = "ui_hint_suitMultAdd";
							}
							else if (Vals.Inst._suitCfgs.getGenSuitRate(baseItemSave._quality) <= 0)
							{
								hintAdd = "ui_hint_suitLowQuaAdd";
							}
							else if (getSameBounsCount(smeltBonus) > 0)
							{
								hintAdd = "ui_hint_suitRepeatAdd";
							}
							else if (baseItemSave.getExRandPropNum() > 0)
							{
								hintAdd = "ui_hint_suitReBuildAdd";
							}
							if (hintAdd.isNotNull())
							{
								Ex.showTip(ex.local(hintAdd), Color.yellow, true);
								return true;
							}
							break;
						case "str_suit_new":
							if (!baseItemSave.rHasSuit)
							{
								Ex.showTip(ex.local("ui_hint_suitNoneRefresh"), Color.yellow, true);
								return true;
							}
							break;
						// swap is blocked with legendEssence placed or while the base is equipped.
						// Runes on the base only trigger a warning dialog.
						case "swap":
							for (int i = 0; i < _smeltSlots.Length; i++)
							{
								if (_smeltSlots[i]._userData != null)
								{
									var newItem = Game_Item.getPfb((_smeltSlots[i]._userData as string).toItemData()[0]);
									if (newItem.rSmeltBonus == "legendEssence")
									{
										Ex.showTip(ex.local("ui_hint_cantLegendEssence3"), Color.yellow, true);
										return true;
									}
								}
							}

							if (Game_SaveLoad.isGroupEquiped(_baseSlot._userData as string) != -1)
							{
								if (!isEndCheck)
									Ex.showTip(ex.local("ui_hint_equipedCantSwap"), Color.yellow, true);
								return true;
							}

							if (isEndCheck)
							{
								break;
							}

							var devRunes = baseItemSave._rune;
							bool hasRune = false;
							for (int i = 0; i < devRunes.Length; ++i)
							{
								var itemRune = devRunes[i];
								if (itemRune.isNull())
								{
									continue;
								}
								var tar = (Game_Item.getPfb(itemRune.Split('+')[0]) as Game_ItemRune);
								if (tar != null)
								{
									hasRune = true;
									break;
								}
							}
							if (hasRune)
							{
								Game_ExFunc.popMsgBox("hint", "ui_smeltSwapMsg_hasRune", "ok", true, () => { });
							}
							break;
						case "refresh_suit":
							if (!baseItemSave.rHasSuit)
							{
								Ex.showTip(ex.local("ui_hint_suitNoneRefresh"), Color.yellow, true);
								return true;
							}
							break;
						case "add":
							// Free prop room is max − current − add items placed. Example: max 4,
							// current 3, one placed gives 0, so it is blocked.
							if (baseItemSave.getRandPropNumMax(false) - baseItemSave.getRandProps().Count - getSameBounsCount(smeltBonus) <= 0)
							{
								Ex.showTip(ex.local("ui_hint_randPropRepeatAdd"), Color.yellow);
								return true;
							}
							break;
						case "sel_silver":
							var propAttrs = baseItemSave.getRandProps();
							int value = 0;
							foreach (var attr in propAttrs)
							{
								// The second-to-last field of a random prop marks silver (0) or
								// golden (1). There must be more such props than matching
								// selectors already placed. Example: two silver props and two
								// sel_silver placed blocks a third.
								if (attr.getVal<int>(attr.Length - 2) == 0)
								{
									value++;
								}
							}
							if (value < 1)
							{
								Ex.showTip(ex.local("ui_hint_randPropNeedSilverProp"), Color.yellow, true);
								return true;
							}
							else if (value <= getSameBounsCount(smeltBonus))
							{
								Ex.showTip(ex.local("ui_hint_randPropNeedMoreSilverProp"), Color.yellow, true);
								return true;
							}
							break;
						case "sel_golden":
							var goldenAttrs = baseItemSave.getRandProps();
							value = 0;
							foreach (var attr in goldenAttrs)
							{
								if (attr.getVal<int>(attr.Length - 2) == 1)
								{
									value++;
								}
							}
							if (value < 1)
							{
								Ex.showTip(ex.local("ui_hint_randPropNeedGoldenProp"), Color.yellow, true);
								return true;
							}
							else if (value <= getSameBounsCount(smeltBonus))
							{
								Ex.showTip(ex.local("ui_hint_randPropNeedMoreGoldenProp"), Color.yellow, true);
								return true;
							}
							break;
						case "up_lvAdd":
							int maxLvAdd = Vals.getItemLvMax(baseItemSave._quality);
							// up_lvAdd has nothing to do at max level.
							if (baseItemSave._lv >= maxLvAdd)
							{
								Ex.showTip(ex.local("ui_hint_lvMaxExisted"), Color.yellow, true);
								return true;
							}
							break;
						case "up_quality":
							int maxLevel = Vals.getItemLvMax(baseItemSave._quality);
							// up_quality needs max level, a base below max quality, and no
							// equipment materials.
							if (baseItemSave._lv < maxLevel)
							{
								Ex.showTip(ex.local("ui_hint_notFullLevel"), Color.yellow, true);
								return true;
							}
							if (Check.isMaxQuality(baseItemSave._quality))
							{
								Ex.showTip(ex.local("ui_hint_alreadyMaxQuality"), Color.yellow, true);
								return true;
							}
							for (int i = 0; i < _smeltSlots.Length; i++)
							{
								if (_smeltSlots[i]._userData != null)
								{
									Game_Item item = Game_Item.getPfb((_smeltSlots[i]._userData as string).toItemData()[0]);
									if (item.rType == eItemType.equip)
									{
										Ex.showTip(ex.local("ui_hint_notOnlyType"), Color.yellow, true);
										return true;
									}
								}
							}
							break;
						case "sel_randomProp":
							int maxRandSize = baseItemSave.getRandPropNumMax(false);
							bool isAllRandMax = baseItemSave.getRandProps().Count >= maxRandSize;
							if (isAllRandMax)
							{
								Ex.showTip(ex.local("ui_hint_randPropRepeatAdd"), Color.yellow);
								return true;
							}
							break;
						case "rebuild_new":
							bool allRebuildNew = false;
							// rebuild_new needs at least one rebuild prop on the base.
							if (baseItemSave._rebuildProps != null && baseItemSave._rebuildProps.Length > 0)
							{
								allRebuildNew = true;
							}
							if (!allRebuildNew)
							{
								if (!isEndCheck)
									Ex.showTip(ex.local("ui_hint_noRebuildRefresh"), Color.yellow, true);
								return true;
							}
							break;
						case "rebuild_max":
							if (baseItemSave._rebuildProps == null || baseItemSave._rebuildProps.Length == 0)
							{
								if (!isEndCheck)
									Ex.showTip(ex.local("ui_hint_noRebuildMaxRefresh"), Color.yellow, true);
								return true;
							}

							bool allRebuildMax = false;
							// Skips three excluded rebuild ids and formats each remaining
							// description with 0 and with 1. A difference means the text carries a
							// value placeholder, which is enough to allow rebuild_max.
							foreach (var str in baseItemSave._rebuildProps)
							{
								if (str == rebuildId.ex_suit.ToString() || str == rebuildId.dataMainChange_wp.ToString() || str == rebuildId.ex_randPropPool.ToString())
								{
									continue;
								}
								string buildStr = ex.local("rb_desc_" + str);
								int index1 = 0;
								int index2 = 1;
								var curBuildStr = string.Format(
									buildStr.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"),
									index1);

								var nextBuildStr = string.Format(
									buildStr.Replace("{", "<color=#ee4604>{").Replace("}", "}</color>"),
									index2);

								if (curBuildStr != nextBuildStr)
								{
									allRebuildMax = true;
								}
							}

							if (allRebuildMax)
							{
								break;
							}

							if (!isEndCheck)
								Ex.showTip(ex.local("ui_hint_noRebuildMaxRefresh"), Color.yellow, true);
							return true;
						case "rebuild":
						case "rebuild_double":
							// A rebuildable base is required, and only one rebuild or
							// rebuild_double material may be placed.
							if (!baseItemSave.rCanRebuild)
							{
								Ex.showTip(ex.local("ui_hint_cantRebuild"), Color.yellow, true);
								return true;
							}
							for (int i = 0; i < _smeltSlots.Length; i++)
							{
								if (_smeltSlots[i]._userData != null)
								{
									var item = Game_Item.getPfb((_smeltSlots[i]._userData as string).toItemData()[0]);
									if (item.rType == eItemType.smelt)
									{
										if (item.rSmeltBonus == "rebuild" || item.rSmeltBonus == "rebuild_double")
										{
											Ex.showTip(ex.local("ui_hint_cantRebuild2"), Color.yellow, true);
											return true;
										}
									}
								}
							}
							break;
						case "str_ref":
							var randPropQuailty = baseItemSave._quality;
							var baseEquip = (Game_ItemEquip)baseItem;
							var randPropTag = (itemBonus as Game_ItemSmelt).rRandPropTag;
							// str_ref is allowed while some prop in the tagged pool is not yet on
							// the base.
							var pool = Vals.Inst.getAllItemRandProps(baseItemSave.getRandPropAllowType(baseEquip), randPropQuailty, new string[0], randPropTag);
							bool queryRandPropExist = false;
							if (pool != null)
							{
								foreach (var p in pool)
								{
									if (baseItemSave.getRandProp(p._id) == null)
									{
										queryRandPropExist = true;
										break;
									}
								}
							}
							if (!queryRandPropExist)
							{
								if (!isEndCheck)
									Ex.showTip(ex.local("ui_hint_noStrRandPProp"), Color.yellow, true);
								return true;
							}
							break;
						case "sel_ref":
							var selRefbaseItem = baseItem as Game_ItemEquip;
							var equipQuality = baseItemSave._quality;
							var ignoreIds = baseItemSave.getIgnoreIds();
							var strList = new List<string>(ignoreIds);
							// Simulates one pick per placed tag-specific sel_ref, adding each
							// result to the ignore list. It blocks if any simulated pick finds
							// nothing, then checks one more pick exists for this item unless this
							// is an end check.
							for (var i = 0; i < _smeltSlots.Length; ++i)
							{
								if (_smeltSlots[i]._userData != null)
								{
									var item = Game_Item.getPfb((_smeltSlots[i]._userData as string).toItemData()[0]);
									if (item.rSmeltBonus == "sel_ref" && (item as Game_ItemSmelt).rRandPropTag != eSmeltRandPropTag.all)
									{
										var select = Vals.Inst.genItemRandProps(baseItemSave.getRandPropAllowType(selRefbaseItem), equipQuality, ignoreIds, (itemBonus as Game_ItemSmelt).rRandPropTag);
										if (select != null)
										{
											strList.Add(select._id);
											ignoreIds = strList.ToArray();
										}
										else
										{
											Ex.showTip(string.Format(ex.local("ui_hint_noneRandProp"), ex.local("smeltTagDesc_" + (itemBonus as Game_ItemSmelt).rRandPropTag)), Color.yellow, true);
											return true;
										}
									}
								}
							}

							if (isEndCheck || Vals.Inst.genItemRandProps(baseItemSave.getRandPropAllowType(selRefbaseItem), equipQuality, ignoreIds, (itemBonus as Game_ItemSmelt).rRandPropTag) != null)
								break;
							Ex.showTip(string.Format(ex.local("ui_hint_noneRandProp"), ex.local("smeltTagDesc_" + (itemBonus as Game_ItemSmelt).rRandPropTag)), Color.yellow, true);
							return true;
						case "legendEssence":
							// legendEssence needs a base without a legendary prop and no smelt
							// material placed.
							if (baseItemSave.rRandPropLegend.isNotNull())
							{
								Ex.showTip(ex.local("ui_hint_cantLegendEssence1"), Color.yellow, true);
								return true;
							}
							for (int i = 0; i < _smeltSlots.Length; i++)
							{
								if (_smeltSlots[i]._userData != null)
								{
									var item = Game_Item.getPfb((_smeltSlots[i]._userData as string).toItemData()[0]);
									if (item.rSmeltBonus == "legendEssence")
									{
										Ex.showTip(ex.local("ui_hint_cantLegendEssence2"), Color.yellow, true);
										return true;
									}

									if (item.rSmeltBonus == "swap")
									{
										Ex.showTip(ex.local("ui_hint_cantLegendEssence3"), Color.yellow, true);
										return true;
									}

									if (item.rType == eItemType.smelt)
									{
										Ex.showTip(ex.local("ui_hint_cantLegendEssence4"), Color.yellow, true);
										return true;
									}
								}
							}
							break;
					}
				}
				bool isOnlySmlet = false;
				string msgHint = "";
				// legendEssence, rebuild and rebuild_double must be the only material. Placing one
				// into any filled forge is blocked, as is placing anything next to one. Example: a
				// rebuild item next to equipment shows the rebuild-only tip.
				Action<Game_Item> CheckMsgHint = (Game_Item item) =>
				{
					if (item.rSmeltBonus == "legendEssence")
					{
						isOnlySmlet = true;
						msgHint = "ui_hint_cantLegendEssence4";
					}
					else if (item.rSmeltBonus == "rebuild_double")
					{
						isOnlySmlet = true;
						msgHint = "ui_hint_cantRebuild3";
					}
					else if (item.rSmeltBonus == "rebuild")
					{
						isOnlySmlet = true;
						msgHint = "ui_hint_cantRebuild3";
					}
				};
				CheckMsgHint(itemBonus);
				bool itemBonusCancelled = isOnlySmlet;
				for (int i = 0; i < _smeltSlots.Length; i++)
				{
					if (_smeltSlots[i]._userData != null)
					{
						var item = Game_Item.getPfb((_smeltSlots[i]._userData as string).toItemData()[0]);
						CheckMsgHint(item);
						if (isOnlySmlet || itemBonusCancelled)
						{
							Ex.showTip(ex.local(msgHint), Color.yellow, true);
							return true;
						}
					}
				}
			}
			else if (baseItem.rType == eItemType.smelt)
			{
				int runeLv;
				string[] runeData = (_baseSlot._userData as string).Split('+');
				runeLv = runeData.getVal<int>(2, 1);
				if (smeltBonus == "up_runeLv" && 5 == runeLv)
				{
					Ex.showTip(ex.local("ui_hint_runeLvMaxExisted"), Color.yellow, true);
					return true;
				}
			}

			return false;
		}

		int getSameBounsCount(string keyBonus)
		{
			int ret = 0;
			for (int i = 0; i < _smeltSlots.Length; i++)
			{
				if (_smeltSlots[i]._userData != null)
				{
					string[] itemDataDragItem = (_smeltSlots[i]._userData as string).toItemData();
					var dragItem = Game_Item.getPfb(itemDataDragItem[0]);
					if (dragItem.rSmeltBonus == keyBonus)
					{
						ret++;
					}
				}
			}
			return ret;
		}

		public void OnPointerClick(PointerEventData eventData, Ui_Forge_BaseSlot baseSlot)
		{
			// Slot clicks and drops are forwarded to the shared UI event handlers with the slot's
			// game object as the target.
			UiEvt.onClick(baseSlot.gameObject);
		}

		public void OnDrop(PointerEventData eventData, Ui_Forge_BaseSlot baseSlot)
		{
			UiEvt.onDrop(eventData.pointerDrag, baseSlot.gameObject);
		}

		public void OnDrag(PointerEventData eventData, Ui_Forge_BaseSlot baseSlot)
		{
			// Drags from an empty base slot are ignored. Otherwise the drag image follows the
			// pointer, converted from screen to this panel's UI space.
			if (baseSlot._icon.sprite == null)
			{
				return;
			}
			var cam = Glb<Game_CamMgr>.Inst.rCam;
			_dragImg.rectTransform.anchoredPosition = eventData.position.screenToUi(cam, rRectTrans);
		}

		public void OnBeginDrag(PointerEventData eventData, Ui_Forge_BaseSlot baseSlot)
		{
			if (baseSlot._icon.sprite == null)
			{
				return;
			}
			_dragImg.gameObject.to(true);
			_dragImg.sprite = baseSlot._icon.sprite;
		}

		public void OnEndDrag(PointerEventData eventData, Ui_Forge_BaseSlot baseSlot)
		{
			_dragImg.gameObject.to(false);
		}

		public void OnPointerClick(PointerEventData eventData, Ui_Forge_SmeltSlot smeltSlot)
		{
			UiEvt.onClick(smeltSlot.gameObject);
		}

		public void OnDrop(PointerEventData eventData, Ui_Forge_SmeltSlot smeltSlot)
		{
			UiEvt.onDrop(eventData.pointerDrag, smeltSlot.gameObject);
		}

		public void OnDrag(PointerEventData eventData, Ui_Forge_SmeltSlot smeltSlot)
		{
			// Same drag handling for material slots: nothing happens when the slot has no icon.
			if (smeltSlot._icon.sprite == null)
			{
				return;
			}
			var cam = Glb<Game_CamMgr>.Inst.rCam;
			_dragImg.rectTransform.anchoredPosition = eventData.position.screenToUi(cam, rRectTrans);
		}

		public void OnBeginDrag(PointerEventData eventData, Ui_Forge_SmeltSlot smeltSlot)
		{
			if (smeltSlot._icon.sprite == null)
			{
				return;
			}
			_dragImg.gameObject.to(true);
			_dragImg.sprite = smeltSlot._icon.sprite;
		}

		public void OnEndDrag(PointerEventData eventData, Ui_Forge_SmeltSlot smeltSlot)
		{
			_dragImg.gameObject.to(false);
		}

		public void OnDrop(PointerEventData eventData)
		{
			// A drop on the forge background is forwarded with the forge itself as the target.
			UiEvt.onDrop(eventData.pointerDrag, gameObject);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
		}

		void IUi_topNavBarTab.ShowTab()
		{
		}
		void IUi_topNavBarTab.HideTab()
		{
			// Closing the tab destroys the forge, clears its global and hides the backpack. The
			// null check covers a forge already destroyed.
			if (this == null)
			{
				return;
			}
			gameObject.safeDestory();
			Glb<Ui_Forge>.Inst = null;
			if (Glb<Ui_Backpack>.hasInst)
			{
				Glb<Ui_Backpack>.Inst.gameObject.to(false);
			}
			Game_ExFunc.closeAllDesc();
		}

		public void ui_btnAutoGiveOut()
		{
			// Needs a base with a known prefab; otherwise shows a red tip.
			if (_baseSlot._userData == null)
			{
				Ex.showTip(ex.local("ui_forge_noBaseItem"), Color.red);
				return;
			}

			var pfb = Game_Item.getPfb((_baseSlot._userData as string).toItemData()[0]);
			if (pfb == null)
			{
				Ex.showTip(ex.local("error"), Color.red);
				return;
			}

			// Returns every material to the backpack and drops its remembered-smelt entry by the
			// old string before clearing it.
			foreach (var slot in rSmeltSlots)
			{
				slot._icon.sprite = null;
				slot._icon.gameObject.to(false);
				slot._quality.to(false);
				slot._lv.gameObject.to(false);
				slot._ui.RemoveSmeltItemSave((string)slot._userData);
				slot._userData = null;
				Game_ExEffect.Inst.SetEnchant(slot._icon, false);
			}
			refresh();
			if (Glb<Ui_Backpack>.hasInst)
			{
				Glb<Ui_Backpack>.Inst.refresh(true);
			}
			Ex.fmod_play("", Vals_Audio.Inst["onUnEquipItem"], default);
		}

		public void ui_btnAutoPutIn()
		{
			if (_baseSlot._userData == null)
			{
				Ex.showTip(ex.local("ui_forge_noBaseItem"), Color.red);
				return;
			}

			string[] baseItemData = (_baseSlot._userData as string).toItemData();
			Game_Item baseItem = Game_Item.getPfb(baseItemData[0]);

			if (baseItem == null)
			{
				Ex.showTip(ex.local("error"), Color.red);
				return;
			}

			AutoPutInItem(baseItem, baseItemData);
		}

		/// <summary>
		/// 根据基础道具开始二次排列背包数据，并且向鍛造中塞入最佳材料
		/// </summary>
		/// <param name="baseItem"></param>
		/// <param name="baseItemData"></param>
		private void AutoPutInItem(Game_Item baseItem, string[] baseItemData)
		{
			// Candidates come from the base type's backpack group, with the base item itself
			// removed.
			List<string> addItem;

			var bagItems = Game_SaveLoad.GetPureItems(Bp_dataHelper.getGroupKey(baseItem.rType == eItemType.rune ? ItemGroup.Rune : ItemGroup.Equip));

			List<string> rawStings = new List<string>();
			foreach (var r in bagItems.Keys)
			{
				if (r as string == _baseSlot._userData as string)
				{
					continue;
				}

				rawStings.Add(r as string);
			}

			// Fills up to every slot, or quality + 1 slots when the base is at max level below max
			// quality.
			int autoAllCount = rSmeltSlots.Length;
			int countAdd = 0;

			if (baseItem.rType == eItemType.equip)
			{
				var baseEqItemSave = Game_ItemEquip_Save.loadStr(baseItemData[1]);
				bool isFullLevel = Vals.getItemLvMax(baseEqItemSave._quality) <= baseEqItemSave._lv;
				bool isMaxQuality = Check.isMaxQuality(baseEqItemSave._quality);
				List<string> hasRuneTempList = new List<string>();
				if (isFullLevel && !isMaxQuality)
				{
					autoAllCount = (int)baseEqItemSave._quality + 1;
				}

				List<Dictionary<int, List<string>>> rtDic = new List<Dictionary<int, List<string>>>();
				List<string> needReplaceList = new List<string>();

				// One level-keyed bucket per declared quality, indexed by the quality's integer
				// value.
				foreach (eItemQuality _ in Enum.GetValues(typeof(eItemQuality)))
				{
					Dictionary<int, List<string>> one = new Dictionary<int, List<string>>();
					rtDic.Add(one);
				}

				foreach (var item in rawStings)
				{
					// Skips items equipped in a group, non-equipment, unknown prefabs and locked
					// saves. Items carrying runes are noted so a rune-loss confirmation can be
					// shown.
					if (Game_SaveLoad.isGroupEquiped(item) >= 0)
					{
						continue;
					}

					string[] matData = item.toItemData();
					var matItem = Game_Item.getPfb(matData[0]);

					if (matItem == null)
					{
						continue;
					}

					if (matItem.rType != eItemType.equip)
					{
						continue;
					}

					var matItemSave = Game_ItemEquip_Save.loadStr(matData[1]);

					if (matItemSave == null)
					{
						continue;
					}

					if (matItemSave._isLocked)
					{
						continue;
					}

					if (matItemSave.hasRune())
					{
						hasRuneTempList.Add(item);
					}

					// 如果是已经满级满品质装备强化，放入与装备一致的道具
					if (isFullLevel && isMaxQuality)
					{
						// At max level and max quality only same-name items qualify.
						if (matItem.rGameName != baseItem.rGameName)
						{
							continue;
						}
					}
					else if (isFullLevel)//如果是满级强化，放入同等级与品质的道具
					{
						// At max level below max quality only items of the base's exact quality
						// and level qualify.
						if (matItemSave._quality != baseEqItemSave._quality || matItemSave._lv != baseEqItemSave._lv)
						{
							continue;
						}
					}

					// 第一名永远是一样的材料
					if (matData[0] == baseItemData[0] && !needReplaceList.Contains(item))
					{
						// Copies of the base's own prefab are queued to be placed first.
						needReplaceList.Add(item);
					}

					// 按Lv分组
					if (rtDic[(int)matItemSave._quality].ContainsKey(matItemSave._lv))
					{
						// Groups candidates by quality, then level, without duplicates.
						var temp = rtDic[(int)matItemSave._quality][matItemSave._lv];
						if (temp.IndexOf(item) < 0)
						{
							temp.Add(item);
						}
						rtDic[(int)matItemSave._quality][matItemSave._lv] = temp;
					}
					else
					{
						List<string> range = new List<string>();
						range.Add(item);
						rtDic[(int)matItemSave._quality].Add(matItemSave._lv, range);
					}
				}

				addItem = new List<string>();

				{
					bool isHasRuneTemp = false;
					foreach (string item in needReplaceList)
					{
						if (countAdd >= autoAllCount)
						{
							break;
						}

						if (!addItem.Contains(item))
						{
							addItem.Add(item);

							if (!isHasRuneTemp)
							{
								if (hasRuneTempList.Contains(item))
								{
									isHasRuneTemp = true;
								}
							}

							countAdd++;
						}
					}

					foreach (Dictionary<int, List<string>> item in rtDic)
					{
						if (countAdd >= autoAllCount)
						{
							break;
						}

						if (item.Count > 0)
						{
							// Lower qualities come first, and levels ascend within each quality.
							// Example: (q0, lv3), (q0, lv1), (q1, lv1) gives q0 lv1, q0 lv3, q1
							// lv1.
							foreach (KeyValuePair<int, List<string>> temp_item in item.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value))
							{
								if (countAdd >= autoAllCount)
								{
									break;
								}
								List<string> list = temp_item.Value;

								if (list.Count > 0)
								{
									foreach (string temp_item2 in list)
									{
										if (countAdd >= autoAllCount)
										{
											break;
										}

										if (!addItem.Contains(temp_item2))
										{
											addItem.Add(temp_item2);

											if (!isHasRuneTemp)
											{
												if (hasRuneTempList.Contains(temp_item2))
												{
													isHasRuneTemp = true;
												}
											}

											countAdd++;
										}
									}
								}
							}
						}
					}

					// If any chosen item carries runes, placement waits for a rune-loss
					// confirmation.
					if (isHasRuneTemp)
					{
						Game_ExFunc.popMsgBox("hint", "ui_msgBox_msg_runeLostConfirm", "ok", false, () =>
						{
							LastAutoPutIn(addItem, autoAllCount, baseItem.rType);
						});

						return;
					}

					LastAutoPutIn(addItem, autoAllCount, baseItem.rType);
					return;
				}
			}
			else if (baseItem.rType == eItemType.rune)
			{
				Dictionary<int, List<string>> rtDic = new Dictionary<int, List<string>>();
				foreach (var item in rawStings)
				{
					Game_Item matItem = Game_Item.getPfb((item).toItemData()[0]);
					if (matItem == null)
					{
						continue;
					}

					if (matItem.rType != eItemType.rune)
					{
						continue;
					}

					// Runes attached to equipment and locked runes are skipped.
					if (Game_SaveLoad.isGroupRuneAttached(item) >= 0)
					{
						continue;
					}

					var matItemSave = new Game_ItemRune_Save(item);
					if (matItemSave._isLocked)
					{
						continue;
					}

					if (rtDic.ContainsKey((int)matItemSave._lv))
					{
						var temp = rtDic[(int)matItemSave._lv];
						if (temp.IndexOf(item) < 0)
						{
							temp.Add(item);
						}
						rtDic[(int)matItemSave._lv] = temp;
					}
					else
					{
						List<string> range = new List<string>();
						range.Add(item);
						rtDic.Add((int)matItemSave._lv, range);
					}
				}

				// Runes are ordered by ascending level and taken until the slot limit.
				rtDic = rtDic.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
				{
					addItem = new List<string>();

					foreach (var item in rtDic)
					{
						if (countAdd >= autoAllCount)
						{
							break;
						}

						List<string> list = item.Value;
						if (list.Count > 0)
						{
							foreach (var temp_item in list)
							{
								if (countAdd >= autoAllCount)
								{
									break;
								}

								addItem.Add(temp_item);
								countAdd++;
							}
						}
					}
					LastAutoPutIn(addItem, autoAllCount, baseItem.rType);
				}
			}
		}

		/// <summary>
		///  将获取的数据放入鍛造位置，并且刷新背包等
		/// </summary>
		/// <param name="addItem"></param>
		/// <param name="autoAllCount"></param>
		private void LastAutoPutIn(List<string> addItem, int autoAllCount, eItemType type)
		{
			// Starts from `clearMatItem`, then writes the list into slots from 0 upward,
			// overwriting anything it restored there. An empty list only shows a tip before the
			// redraw.
			clearMatItem();

			if (addItem.Count <= 0)
			{
				Ex.showTip(ex.local("ui_forge_autoPutIntLack"), Color.red);
			}

			for (int i = 0; i < addItem.Count; i++)
			{
				string[] des = addItem[i].toItemData();
				Game_Item item = Game_Item.getPfb(des[0]);

				rSmeltSlots[i]._userData = addItem[i];

				rSmeltSlots[i]._quality.to(true);
				rSmeltSlots[i]._lv.gameObject.to(true);

				rSmeltSlots[i]._icon.sprite = item.rIcon;
				rSmeltSlots[i]._icon.gameObject.to(true);

				rSmeltSlots[i]._blank.gameObject.SetActive(true);
				if (rSmeltSlots[i]._fxLegendQualiay != null)
					rSmeltSlots[i]._fxLegendQualiay.SetActive(false);
				if (rSmeltSlots[i]._fxLegendQualiayEx != null)
					rSmeltSlots[i]._fxLegendQualiayEx.SetActive(false);

				if (type == eItemType.equip)
				{
					var save = Game_ItemEquip_Save.loadStr(des[1]);

					// Equipment gets its quality colour, a level label of at least 1, and
					// legendary fx set up the same way as in `refresh`.
					rSmeltSlots[i]._quality.color = Vals.Inst._itemQuaColorDark.getVal((int)save._quality);
					ex.textSet(rSmeltSlots[i]._lv, $"Lv{Mathf.Max(save._lv, 1)}", LangPack.rFontL);

					if (save.rRandPropLegend.isNotNull())
					{
						var fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiay[(int)save._quality];
						if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
						{
							Debug.LogError("未找到对应品质的精华属性特效");
						}
						else
						{
							if (rSmeltSlots[i]._fxLegendQualiay != null && fxEfxBase.rResName != rSmeltSlots[i]._fxLegendQualiay.name)
							{
								rSmeltSlots[i]._fxLegendQualiay.safeDestory();
								rSmeltSlots[i]._fxLegendQualiay = null;
							}
							if (rSmeltSlots[i]._fxLegendQualiay == null)
							{
								rSmeltSlots[i]._fxLegendQualiay = GameObject.Instantiate(fxEfxBase.loaded, rSmeltSlots[i]._icon.transform.parent);
							}
							rSmeltSlots[i]._fxLegendQualiay.SetActive(true);
							rSmeltSlots[i]._quality.gameObject.SetActive(false);
							rSmeltSlots[i]._blank.gameObject.SetActive(false);
						}

						if (Vals_LegendProp.Inst.rIsPropMax(save))
						{
							fxEfxBase = Vals_LegendProp.Inst._fxForgeIconQualiayEx[(int)save._quality];
							if (fxEfxBase == null || fxEfxBase.rwAssetPath.isNull())
							{
								Debug.LogError("未找到对应品质的精华属性特效");
							}
							else
							{
								if (rSmeltSlots[i]._fxLegendQualiayEx != null && fxEfxBase.rResName != rSmeltSlots[i]._fxLegendQualiayEx.name)
								{
									rSmeltSlots[i]._fxLegendQualiayEx.safeDestory();
									rSmeltSlots[i]._fxLegendQualiayEx = null;
								}
								if (rSmeltSlots[i]._fxLegendQualiayEx == null)
								{
									rSmeltSlots[i]._fxLegendQualiayEx = GameObject.Instantiate(fxEfxBase.loaded, rSmeltSlots[i]._icon.transform.parent);
								}
								rSmeltSlots[i]._fxLegendQualiayEx.SetActive(true);
							}
						}
					}
					else
					{
						rSmeltSlots[i]._quality.gameObject.SetActive(true);
						rSmeltSlots[i]._blank.gameObject.SetActive(true);
					}
				}
				else if (type == eItemType.rune)
				{
					var save = new Game_ItemRune_Save(addItem[i]);

					// Runes use the rune frame colour and a level label of at least 1.
					rSmeltSlots[i]._quality.color = Vals.Inst._runeFrameColor;
					ex.textSet(rSmeltSlots[i]._lv, $"Lv{Mathf.Max((int)save._lv, 1)}", LangPack.rFontL);
				}
			}

			Glb<Ui_Backpack>.Inst.refresh(true);

			refresh();
		}

		protected void GroupChange(ItemGroup itemGroup)
		{
			// Leaving the equipment group only hides auto put-in; returning to it redraws, which
			// decides again whether to show it.
			if (itemGroup != ItemGroup.Equip)
			{
				_btn_autoPutIn.gameObject.SetActive(false);
				return;
			}

			refresh();
		}

		public void BtnChangeQuickAccessState()
		{
			// Flips quick access and updates its state object at once, without a full refresh.
			_isQuickAccess = !_isQuickAccess;

			_quickAccessState.Change(_isQuickAccess ? "open" : "notOpened");
		}

		public void AddSmelt(string itemData)
		{
			// Adds one item chosen outside the forge; empty input does nothing.
			if (itemData.isNull())
			{
				return;
			}

			var des = itemData.toItemData();
			string id = des[0];
			Game_Item dragItem = Game_Item.getPfb(id);
			Ui_Backpack uiBackPack = Glb<Ui_Backpack>.Inst;


			if (dragItem.rType == eItemType.equip)
			{
				// Equipment already in the forge, blocked by a bonus rule, or conflicting with
				// quality-up materials is refused.
				if (getMatIndex(itemData) != -1)
				{
					return;
				}
				if (checkBonusHint(dragItem, false))
				{
					return;
				}
				if (!checkDoQuality(dragItem, true))
				{
					return;
				}

				// Places the item and, on success, re-pages the backpack by forge status:
				// equipment, rune, or both when unset.
				Action next = () =>
				{
					if (autoPlaceItem(itemData))
					{
						if (Game_ExFunc.rwForgeStatue == "equip")
						{
							uiBackPack.showPage(eItemType.equip.toBit(), true, false, canBeSmeltMat, isInSmelt, SeasonRaceCheckBack);
						}
						else if (Game_ExFunc.rwForgeStatue == "rune")
						{
							uiBackPack.showPage(eItemType.rune.toBit(), true, false, canBeSmeltMat, isInSmelt, SeasonRaceCheckBack);
						}
						else
						{
							uiBackPack.showPage(eItemType.equip.toBit() | eItemType.rune.toBit(), true, false, canBeSmeltMat, isInSmelt, SeasonRaceCheckBack);
						}
						uiBackPack.refresh(true);
					}
					uiBackPack.notifyHint(null);
				};
				var save = Game_ItemEquip_Save.loadStr(des[1]);
				// A rune-carrying item other than the base needs a rune-loss confirmation, unless
				// it is equipped (silently refused) or locked (tip).
				if (rwBaseItem.isNotNull() && rwBaseItem != itemData && save.hasRune())
				{
					if (Game_SaveLoad.isGroupEquiped(itemData) != -1)
					{
						return;
					}
					if (save._isLocked)
					{
						Ex.showTip(ex.local("ui_hint_lockItemSmelt"), Color.yellow, true);
						return;
					}
					Game_ExFunc.popMsgBox("hint", "ui_msgBox_msg_runeLostConfirm", "ok", false, next);
					return;
				}
				else if (rwBaseItem.isNotNull() && !canBeSmeltMat(itemData))
				{
					return;
				}

				// With a base set, locked items are refused. Non-rebuildable and legendary items
				// only show warnings. With no base the item becomes the base and these checks are
				// skipped.
				if (rwBaseItem.isNotNull())
				{
					if (save._isLocked)
					{
						Ex.showTip(ex.local("ui_hint_lockItemSmelt"), Color.yellow, true);
						return;
					}
					if (!save.rCanRebuild)
					{
						Ex.showTip(ex.local("ui_hint_rebuildItemSmelt"), Color.yellow);
					}
					if (save.rRandPropLegend.isNotNull())
					{
						Ex.showTip(ex.local("ui_hint_randPropLegendItemSmelt"), Color.yellow);
					}
				}
				next();
			}
			else if (dragItem.rType == eItemType.smelt)
			{
				// Smelt items need a base.
				if (ex.isNull(rwBaseItem))
				{
					return;
				}
				if (getMatIndex(itemData) != -1)
				{
					if (dragItem.rType == eItemType.smelt)
					{
						int itemNum;
						int canPutCount = 0;
						canPutCount = getMatPutCount(itemData);
						itemNum = Game_SaveLoad.getItemNum(itemData, ItemGroup.Smelt);

						// An already placed smelt item can go into another slot only while owned
						// copies exceed placed ones.
						if (itemNum - canPutCount < 1)
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
				// up_runeLv skips the bonus checks.
				if (dragItem.rType == eItemType.smelt && dragItem.rSmeltBonus != "up_runeLv" && checkBonusHint(dragItem))
				{
					return;
				}

				Action onOk = () =>
				{
					// Fills the first empty slot with the smelt item, using the rune frame colour
					// and no level label.
					for (int i = 0; i < _smeltSlots.Length; i++)
					{
						if (_smeltSlots[i]._userData == null)
						{
							Ui_Forge_SmeltSlot slot = _smeltSlots[i];
							slot._icon.sprite = dragItem.rIcon;
							slot._quality.gameObject.SetActive(true);
							slot._icon.gameObject.to(true);
							ex.textSet(slot._lv, "");
							slot._quality.color = Vals.Inst._runeFrameColor;
							foreach (var r in slot._runes)
							{
								r.gameObject.SetActive(false);
							}
							slot._ui.placeSnd(slot, itemData);
							slot._userData = itemData;
							slot._ui.refresh();
							refresh();
							break;
						}
					}
					uiBackPack.refresh(true);
				};
				// If smelt items would conflict with placed equipment at max level, a confirmation
				// removes all equipment materials before placing.
				if (!checkDoQuality(dragItem, false))
				{
					string msgKey = dragItem.rSmeltBonus == "legendEssence" ? "ui_msgbox_forgeCheckAdvanced_legendEssence" : "ui_msgbox_forgeCheckAdvanced";

					Game_ExFunc.popMsgBox("hint", msgKey, "ok", false, () =>
					{
						for (int i = 0; i < rSmeltSlots.Length; i++)
						{
							Ui_Forge_SmeltSlot slot = rSmeltSlots[i];
							if (slot._userData != null)
							{
								string[] temp_itemData = (slot._userData as string).toItemData();
								if (Game_Item.getPfb(temp_itemData[0]).rType == eItemType.equip)
								{
									slot._icon.sprite = null;
									slot._icon.gameObject.to(false);
									slot._hintMax.gameObject.to(false);
									Game_ExEffect.Inst.SetEnchant(slot._icon, false);
									slot._hintMat.gameObject.to(false);
									foreach (var r in slot._runes)
									{
										r.gameObject.to(false);
									}
									slot.hideSpHint();
									slot._rebuildHint.SetActive(false);
									slot._addPower.to(false);
									slot._userData = null;
								}
							}
						}

						onOk();
					});
					return;
				}

				onOk();
			}
			else
			{
				if (getMatIndex(itemData) != -1)
				{
					return;
				}

				// With a base set, locked runes are refused; the save is built from the full item
				// string.
				if (ex.isNotNull(rwBaseItem))
				{
					if (dragItem.rType == eItemType.rune)
					{
						var save = new Game_ItemRune_Save(itemData);
						if (save != null && save._isLocked)
						{
							Ex.showTip(ex.local("ui_hint_lockItemSmelt"), Color.yellow, true);
							return;
						}
					}
					else
					{
						// For non-rune, non-smelt items a lock shows a tip, and the item is not
						// placed.
						if (Game_SaveLoad.IsItemLocked(des[0]))
						{
							Ex.showTip(ex.local("ui_hint_lockItemSmelt"), Color.yellow, true);
							return;
						}
					}
				}

				if (autoPlaceItem(itemData))
				{
					if (Game_ExFunc.rwForgeStatue == "equip")
					{
						uiBackPack.showPage(eItemType.equip.toBit(), true, false, canBeSmeltMat, isInSmelt, SeasonRaceCheckBack);
					}
					else if (Game_ExFunc.rwForgeStatue == "rune")
					{
						uiBackPack.showPage(eItemType.rune.toBit(), true, false, canBeSmeltMat, isInSmelt, SeasonRaceCheckBack);
					}
					else
					{
						uiBackPack.showPage(eItemType.equip.toBit() | eItemType.rune.toBit(), true, false, canBeSmeltMat, isInSmelt, SeasonRaceCheckBack);
					}
					uiBackPack.notifyHint(null);
					uiBackPack.refresh(true);
				}
			}
		}

		public void RemoveSmelt(string itemStr)
		{
			// Material slots are searched first; only if none holds the string is the base slot
			// compared.
			Ui_Forge_SmeltSlot from = _smeltSlots.find(val => (val._userData as string) == itemStr);
			if (from != null)
			{
				RemoveSmelt(from);
			}
			else if (object.Equals(_baseSlot._userData as string, itemStr))
			{
				RemoveSmelt(_baseSlot);
			}
		}

		public void RemoveSmelt(Ui_Forge_BaseSlot from)
		{
			if (from == null)
			{
				return;
			}

			// Removing the base clears the remembered materials and forge status, then reopens the
			// backpack on equipment plus runes.
			from._icon.sprite = null;
			from._userData = null;
			from._ui.ClearSmeltItemSave();
			Game_ExEffect.Inst.SetEnchant(from._icon, false);
			from._ui.refresh();
			Game_ExFunc.rwForgeStatue = "";

			if (Glb<Ui_Backpack>.hasInst)
			{
				Glb<Ui_Backpack>.Inst.showPage(eItemType.equip.toBit() | eItemType.rune.toBit(), true, false, from._ui.canBeSmeltMat, from._ui.isInSmelt, from._ui.SeasonRaceCheckBack);
			}
			Ex.fmod_play("", Vals_Audio.Inst["onUnEquipItem"], default);
		}

		public void RemoveSmelt(Ui_Forge_SmeltSlot from)
		{
			if (from == null)
			{
				return;
			}

			// Hides the slot's visuals and drops its remembered entry by the current string before
			// clearing it. The forge and backpack then redraw.
			from._icon.sprite = null;
			from._icon.gameObject.to(false);
			from._quality.to(false);
			from._lv.gameObject.to(false);
			from._ui.RemoveSmeltItemSave((string)from._userData);
			from._userData = null;
			Game_ExEffect.Inst.SetEnchant(from._icon, false);
			from._ui.refresh();

			if (Glb<Ui_Backpack>.hasInst)
			{
				Glb<Ui_Backpack>.Inst.refresh(true);
			}
			Ex.fmod_play("", Vals_Audio.Inst["onUnEquipItem"], default);
		}
	}
}
