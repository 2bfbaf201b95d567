/*
 * Runs the equipment screen. It shows each entry of the save's equip list in a fixed slot,
 * highlights the slots that can take an item being dragged, plays first-time guide sequences, and
 * switches to other screens from the top bar. Start registers the instance, wires the top bar and
 * the equip-set page group, and shows the backpack on its equipment group. It then calls refresh,
 * which rebuilds every slot and the suit counts from Game_SaveLoad.rEquips. Drag end, page
 * selection and page purchases call refresh again, and the last two also write the save and push
 * the equips to the player through refreshEquips. _isInit, set at the end of Start, keeps the
 * placement flash from playing during the first build.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
	/// <summary>
	/// 装备穿戴界面。
	/// </summary>
	public class Ui_EquipChange : Ui_Generic_ex, IDropHandler, IUi_topNavBarTab
	{
        /// <summary>
        /// Slot views indexed by equip position. refresh reads entry i for each entry i of
        /// Game_SaveLoad.rEquips, so this array needs at least that many entries. showPlaceHint
        /// indexes it by eItemEquipType cast to int, and lights entries 0 and 1 together for a
        /// two-handed item.
        /// </summary>
        [SerializeField]
        Ui_EquipChange_Slot[] _equipSlots = null;

        /// <summary>
        /// Floating container that follows the pointer while an equipped item is dragged. Start,
        /// refresh and OnEndDrag hide it, OnBeginDrag shows it, and OnDrag positions it.
        /// </summary>
        [SerializeField]
        RectTransform _dragTrans = null;

        /// <summary>
        /// Copy of the dragged slot's icon inside _dragTrans; Start sets preserveAspect on it.
        /// </summary>
        [SerializeField]
        Image _dragImg = null;

        /// <summary>
        /// Shadow copy of the dragged icon, given the same sprite and native size as _dragImg.
        /// </summary>
        [SerializeField]
        Image _dragImgShadow = null;

        [SerializeField]
        Text _hintPerk = null;

        [SerializeField]
        AnimationCurve _hintPosCurve = null;

        /// <summary>
        /// Receives the suit-name counts collected by refresh once every slot has been processed.
        /// </summary>
        [SerializeField]
        Ui_EquipChange_Suit _suitManager = null;

        /// <summary>
        /// Quality frame sprites indexed by the item quality cast to int; index 0 is also the frame
        /// used for an empty slot.
        /// </summary>
        [SerializeField]
        Sprite[] _itemSprites = null;

        [SerializeField]
        Sprite[] _enchantSprites = null;

        /// <summary>
        /// Tint applied to the quality frame of an empty slot; filled slots reset it to white.
        /// </summary>
        [SerializeField]
        Color _colorItemNull;

        /// <summary>
        /// Equip-set tabs. It is built in Start and rebuilt after each purchased set, with
        /// onSelectPageGroup and onAddPageGroup as its callbacks.
        /// </summary>
        [SerializeField]
        Ui_PageGroup _uiPageGroup = null;

        /// <summary>
        /// Label for the current build recommendation, filled by RefreshBdRecommendText.
        /// </summary>
        [SerializeField]
        private Text _textBdRecommend;

        /// <summary>
        /// Created once in onInit, then enabled and disabled together with this component.
        /// </summary>
        UIPackInput _input;
        /// <summary>
        /// False until Start finishes its first refresh; refresh checks it so the placement flash
        /// only plays on later rebuilds.
        /// </summary>
        bool _isInit = false;

        /// <summary>
        /// Records "equip" in Game_ExFunc.rwStayUi and creates the input pack only when none
        /// exists, so repeated init reuses the same one. OnEnable and OnDisable dereference _input,
        /// so this must run before they do.
        /// </summary>
        override protected void onInit()
        {
            Game_ExFunc.rwStayUi = "equip";
            if (_input == null)
            {
                _input = new UIPackInput(this);
            }
        }

        void Start()
        {
            Ui_EquipChange equipChange = this;

            // Stores this instance as Glb<Ui_EquipChange>.Inst so other code can reach the open
            // screen.
            Glb<Ui_EquipChange>.Inst = equipChange;
            Ui_TopNavBar.Inst?.gameObject.to(true);
            // Points the top bar's forge and perk buttons at this screen's handlers, replacing any
            // earlier handlers.
            Ui_TopNavBar.Inst._evtBtnForge = equipChange.ui_openUiForge;
            Ui_TopNavBar.Inst._evtBtnPerk = equipChange.ui_openUiPerks;

            // Builds the page group from the saved current set index, the unlocked set count and
            // the configured maximum.
            _uiPageGroup.Init(onSelectPageGroup, onAddPageGroup, Game_SaveLoad.rwCurEquipGroupIndex, 
                Game_SaveLoad.rwEquipGroupUnlockCount, Vals.Inst.GetEquipPackMaxCount());

            _dragTrans?.gameObject.to(false);
            _dragImg.preserveAspect = true;

            // Shows the backpack on its equipment group. The remaining arguments of showPage are
            // passed as they stand.
            Ui_Backpack backpack = Ui_Backpack.Inst;
            backpack?.gameObject.to(true);
            backpack.showPage(int.MaxValue, false,true,null,null,null,null,true,ItemGroup.Equip);
            // Runs before any guide starts, because guideRune reads rEquipSlots[0]._userData,
            // which refresh fills.
            this.refresh();

            // 引导玩家符文镶嵌
            if (!Game_SaveLoad.isGuideComplete("_guide_rune",false) && Game_SaveLoad.rEquips[0] != null
                && Game_SaveLoad.GetGroupItemCount(ItemGroup.Rune) > 0)
            {
                // At most one guide starts per Start, checked in the order rune, smelt, suit. The
                // rune guide is marked complete as soon as it starts, so leaving partway through
                // does not repeat it.
                StartCoroutine(guideRune());
                Game_SaveLoad.setGuideComplete("_guide_rune");
            }
            // 引导玩家厶解物品
            else if (!Game_SaveLoad.isGuideComplete("_guide_smeltItem",false) && Game_SaveLoad.GetGroupItemCount(ItemGroup.Smelt) > 0)
            {
                // The smelt guide is marked complete only inside its tap callback, so if it ends
                // early it can start again on a later open.
                StartCoroutine(guideSmelt());
            }
            else if (!Game_SaveLoad.isGuideComplete("_guide_suit",false))
            {
                StartCoroutine(guideSuitEquip());
            }
            // Any interrupt while this screen is open closes it through ui_destroy; onAddPageGroup
            // invokes this before opening the shop.
            Ui_Generic._opOnInterrupt = ui_destroy;

            _isInit = true;
        }

        private void OnEnable()
        {
            // Relies on onInit having created _input.
            _input.Enable();
        }

        private void OnDisable()
        {
            _input.Disable();
        }

        /// <summary>
        /// Guides the player to tap a smeltable item. It switches the backpack to the smelt group
        /// and waits one frame when the group actually changed. It then looks up the item's
        /// position and shows a hint that waits for a tap. If no item is found, it ends without
        /// marking the guide complete.
        /// </summary>
        IEnumerator guideSmelt()
        {
            Ui_EquipChange refThis = this;
            // Unity's overloaded equality treats a destroyed component as null, so the coroutine
            // stops if the screen is already gone.
            if (refThis == null) { yield break; }
            if (Ui_Backpack.Inst.TryChangeGroup(ItemGroup.Smelt))
            {
                yield return null;
            }

            // Width and height of the tappable area handed to the guide together with the item
            // position.
            Vector3 opWh = new Vector3(96f, 110f);

            bool isOk = false;
            object getPos = Ui_Backpack.Inst.getSmeltPos();
            if (getPos == null)
            {
                yield break;
            }
            Game_ExFunc.closeAllDesc();

            // Picks the hint side from the item's screen height. With Screen.height 1080, an item
            // at screen y 700 is above 540, so isBelow is true and RightCenter_Down is used; at y
            // 300 it is RightCenter_Up.
            bool isBelow = Game_CamMgr.Inst.rCam.WorldToScreenPoint((Vector3)getPos).y > Screen.height * 0.5f;
            GuideInfos guideIf = new GuideInfos("ui_guide_msg_smelt_1");
            guideIf.posType = isBelow ? GuidePos.RightCenter_Down : GuidePos.RightCenter_Up;
            guideIf.opArea = new Vector3[2] {
                (Vector3)getPos+Vector3.up*0.01f,
                opWh};
            guideIf.onOpSucc = (PointerEventData eventData) =>
            {
                Game_SaveLoad.setGuideComplete("_guide_smeltItem");
                isOk = true;
            };

            Ui_Guide.showGuide(guideIf, EInputAction.None);
            // Keeps the coroutine alive until the tap callback sets isOk.
            while (!isOk)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Walks the player through socketing a rune. It taps a backpack rune twice (messages 1 and
        /// 2), then taps equip slot 0, which opens that item's description. It then taps an empty
        /// rune socket, which calls BtnRuneAdd, and returns the rune to the backpack. Finally it
        /// points at the rune tag area and shows a closing hint. Each step ends the coroutine if
        /// the element it needs cannot be found.
        /// </summary>
        IEnumerator guideRune()
        {
            Ui_EquipChange refThis = this;
            if (refThis == null) { yield break; }
            if (Ui_Backpack.Inst.TryChangeGroup(ItemGroup.Rune))
            {
                yield return null;
            }
            Vector3 opWh = new Vector3(96f, 110f);

            bool isOk = false;

            // isOk is reset on each pass because every tap callback sets the same captured local.
            for (int i = 0; i < 2; ++i)
            {
                isOk = false;
                // The rune position is looked up again on every pass rather than reused from the
                // previous one.
                object getPos = Ui_Backpack.Inst.getRunePos();
                if (getPos == null)
                {
                    yield break;
                }
                Game_ExFunc.closeAllDesc();
                bool isBelow = Game_CamMgr.Inst.rCam.WorldToScreenPoint((Vector3)getPos).y > Screen.height * 0.5f;
                GuideInfos guideIf = new GuideInfos(string.Format("ui_guide_msg_rune_{0}", i + 1));
                guideIf.posType = isBelow ? GuidePos.RightCenter_Down : GuidePos.RightCenter_Up;
                guideIf.opArea = new Vector3[2] {
                    (Vector3)getPos,
                    opWh};
                guideIf.onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                };

                Ui_Guide.showGuide(guideIf, EInputAction.None);
                while (!isOk)
                {
                    yield return null;
                }
            }

            // Realtime waits keep the pacing independent of Time.timeScale.
            yield return new WaitForSecondsRealtime(0.9f);

            // 到镶嵌位置
            {
                isOk = false;

                GuideInfos guideIf = new GuideInfos(string.Format("ui_guide_msg_rune_3"));
                guideIf.posType = GuidePos.RightCenter_Down;
                guideIf.opArea = new Vector3[2] {
                  rEquipSlots[0].rRect.position,
                  opWh};
                // On tap, opens the description of the item stored in slot 0. This relies on
                // refresh having set _userData, which holds for the Start path because the rune
                // guide needs rEquips[0] to be non-null.
                guideIf.onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                    Game_ExFunc.popItemDesc(rEquipSlots[0]._userData as string, "equip", null, false, 0);
                };

                Ui_Guide.showGuide(guideIf, EInputAction.None);
                while (!isOk)
                {
                    yield return null;
                }
            }
            yield return new WaitForSecondsRealtime(0.2f);

            Ui_Desc_ItemEquip ui_equip = Ui_Desc_ItemEquip.Inst;
            // When the description has no empty rune socket, the socket and return-to-backpack
            // steps are skipped and the guide moves on to the rune tags.
            Ui_Desc_ItemEquip_RuneSlot dropSlot = ui_equip.getEmptyRuneSlot();
            if (dropSlot != null)
            {
                isOk = false;
                opWh = new Vector3(60f, 60f);
                GuideInfos guideIf = new GuideInfos(string.Format("ui_guide_msg_rune_4"));
                guideIf.posType = GuidePos.RightCenter_Down;
                guideIf.opArea = new Vector3[2] {
                    dropSlot.transform.position,
                    opWh};
                guideIf.onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                    // The tap performs the socketing through the description panel's own add
                    // button handler.
                    ui_equip.BtnRuneAdd();
                };
                Ui_Guide.showGuide(guideIf, EInputAction.None);
                while (!isOk)
                {
                    yield return null;
                }

                yield return new WaitForSecondsRealtime(1f);

                isOk = false;
                opWh = new Vector3(96f, 110f);

                //再将符文返回背包
                object getPos = Ui_Backpack.Inst.getRunePos();
                if (getPos == null)
                {
                    yield break;
                }
                guideIf = new GuideInfos(string.Format("ui_guide_msg_rune_5"));
                guideIf.posType = GuidePos.RightCenter_Down;
                guideIf.opArea = new Vector3[2] {
                    (Vector3)getPos,
                    opWh};
                guideIf.onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                };
                // Gives the guide a from/to pair, from the backpack rune position to the socket
                // position, in addition to the tap area.
                guideIf.hintPos = new Vector3[2] {
                    (Vector3)getPos,
                    dropSlot.transform.position};
                Ui_Guide.showGuide(guideIf, EInputAction.None);
                // Also waits while the last recorded pointer event is still dragging, so the next
                // step does not start mid-drag.
                while (!isOk || Game_ExFunc.rwLastEvtData.dragging)
                {
                    yield return null;
                }

                yield return new WaitForSecondsRealtime(0.9f);
            }

            //再引导介绍属性符文、通用符文、定制符文
            {
                isOk = false;
                Vector3 getPos = Ui_Desc_ItemEquip.Inst.getRuneTagPos();
                // getRuneTagPos returning Vector3.zero is treated as "not available" and ends the
                // guide.
                if (getPos == Vector3.zero)
                {
                    yield break;
                }
                opWh = new Vector3(300f, 60f);
                GuideInfos guideIf = new GuideInfos(string.Format("ui_guide_msg_rune_6"));
                guideIf.posType = GuidePos.RightUp;
                guideIf.opArea = new Vector3[2] {
                    getPos,
                    opWh};
                guideIf.onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                };

                Ui_Guide.showGuide(guideIf, EInputAction.None);
                while (!isOk)
                {
                    yield return null;
                }
            }
            yield return new WaitForSecondsRealtime(0.2f);

            // The description panel may have been closed by now; without it there is no rune rect
            // to point at.
            if (!Ui_Desc_ItemEquip.hasInst)
            {
                yield break;
            }

            opWh = new Vector3(400f, 80f);
            Vector3 rectPos = Ui_Desc_ItemEquip.Inst.getRuneRectPos();
            {
                GuideInfos guideIf = new GuideInfos(string.Format("ui_guide_msg_rune_7"));
                guideIf.posType = GuidePos.RightUp;
                guideIf.opArea = new Vector3[2] {
                    rectPos+Vector3.up*0.01f,
                    opWh};

                // The final hint has no tap callback and the coroutine ends right after showing
                // it.
                Ui_Guide.showGuide(guideIf, EInputAction.None);
            }
        }

        /// <summary>
        /// Points the player at a suit item in the backpack after a 0.5 s realtime delay. The guide
        /// is marked complete as soon as the hint is shown, before the tap.
        /// </summary>
        IEnumerator guideSuitEquip()
        {
            yield return new WaitForSecondsRealtime(0.5f);
            Ui_EquipChange refThis = this;
            if (refThis == null) { yield break; }
            if (Ui_Backpack.Inst.TryChangeGroup(ItemGroup.Equip))
            {
                yield return null;
            }
            // Checked again because the one-frame wait after switching groups gives the screen
            // another chance to be destroyed.
            if (refThis == null) { yield break; }

            Vector3 opWh = new Vector3(96f, 110f);

            bool isOk = false;
            object getPos = Ui_Backpack.Inst.getSuitEquipPos();
            if (getPos == null)
            {
                yield break;
            }
            Game_ExFunc.closeAllDesc();

            bool isBelow = Game_CamMgr.Inst.rCam.WorldToScreenPoint((Vector3)getPos).y > Screen.height * 0.5f;
            GuideInfos guideIf = new GuideInfos("ui_guide_msg_firstSuitEquip");
            guideIf.posType = isBelow ? GuidePos.RightCenter_Down : GuidePos.RightCenter_Up;
            guideIf.opArea = new Vector3[2] {
                (Vector3)getPos + Vector3.up * 0.01f,
                opWh};
            guideIf.onOpSucc = (PointerEventData eventData) =>
            {
                isOk = true;
            };

            Ui_Guide.showGuide(guideIf, EInputAction.None);
            Game_SaveLoad.setGuideComplete("_guide_suit");
            while (!isOk)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Closes the screen. It hides the backpack and calls the base destroy, then clears the
        /// equip save cache. It sets game time scale, bgm volume and DOTween time scale to 1 and
        /// clears the loot time-cost stop flag. Finally it reshows the battle UI with an immediate
        /// slowUpdate, closes open descriptions and hides the top bar.
        /// </summary>
        public override void ui_destroy()
        {
            if (Ui_Backpack.hasInst)
            {
                Ui_Backpack.Inst?.gameObject.to(false);
            }

            base.ui_destroy();
            Game_ItemEquip_Save.clearCache();
            Game_ExFunc.timeScaleSet(1f);
            Ex.fmod_volume("bgm", 1f);
            DOTween.timeScale = 1f;
            Game_GlbRtData._gStopLootTimeCost = false;
            if (Ui_Battle.hasInst)
            {
                Ui_Battle.Inst?.gameObject.to(true);
                Ui_Battle.Inst.slowUpdate();
            }
            Game_ExFunc.closeAllDesc();
            Ui_TopNavBar.Inst?.gameObject.to(false);
        }

        /// <summary>
        /// 打开符文合成界面。
        /// </summary>
        public void ui_openUiForge()
        {
            // Opening is refused with a red tip while Check.isCantOpenBackpack is true; nothing
            // else changes in that case.
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red, true, false, default(Color));
                return;
            }
            // Destroys this screen before creating the forge screen; unlike the perk and magic
            // book handlers, this one leaves the backpack as it is.
            this.gameObject.safeDestory();
            Vals.Inst._ui_refs._uiForge.loaded.glbInst();
            Game_ExFunc.closeAllDesc();
            if (Ui_ItemBreakup.hasInst)
            {
                Ui_ItemBreakup.Inst.ui_destroy();
            }
            if (Ui_MagicBook.hasInst)
            {
                Ui_MagicBook.Inst?.gameObject.to(false);
            }
        }

        public void ui_openUiPerks()
        {
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red, true, false, default(Color));
                return;
            }
            // Destroys this screen, opens the perk screen, hides the backpack, closes
            // descriptions, closes item breakup and hides the magic book.
            this.gameObject.safeDestory();
            Vals.Inst._ui_refs._uiPerks.loaded.glbInst()?.gameObject.to(true);
            Ui_Backpack.Inst?.gameObject.to(false);
            Game_ExFunc.closeAllDesc();
            if (Ui_ItemBreakup.hasInst)
            {
                Ui_ItemBreakup.Inst.ui_destroy();
            }
            if (Ui_MagicBook.hasInst)
            {
                Ui_MagicBook.Inst?.gameObject.to(false);
            }
        }

        public void ui_openUiMagicBook()
        {
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red, true, false, default(Color));
                return;
            }
            this.gameObject.safeDestory();

            // When no magic book instance exists yet, the screen is locked with a loading message
            // and the instance is created in the lock callback, which then unlocks. Otherwise the
            // existing instance is activated directly.
            if (Vals.Inst._ui_refs._uiMagicBook.loaded.getGlbInst() == null)
            {
                Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () =>
                {
                    Vals.Inst._ui_refs._uiMagicBook.loaded.glbInst()?.gameObject.to(true);
                    Game_GlbFunc.screenLock("ui_loading", false);
                });
            }
            else
            {
                Vals.Inst._ui_refs._uiMagicBook.loaded.glbInst()?.gameObject.to(true);
            }
            Ui_Backpack.Inst?.gameObject.to(false);
            Game_ExFunc.closeAllDesc();
            if (Ui_ItemBreakup.hasInst)
            {
                Ui_ItemBreakup.Inst.ui_destroy();
            }
        }

        public void ui_openUiPlayerProps()
        {
            // Opens the player properties screen on top; this screen stays open.
            Vals.Inst._ui_refs._uiPlayerProps.loaded.glbInst();
        }

        /// <summary>
        /// Read-only access to the slot array; guideRune uses entry 0.
        /// </summary>
        public Ui_EquipChange_Slot[] rEquipSlots
        {
            get
            {
                return _equipSlots;
            }
        }

        /// <summary>
        /// Only the "showPlaceHint" command is handled, with argument 1 as the dragged item's data
        /// string. Any other command is ignored, and the result is always null.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            string cmd = rawData.getVal<string>(0);
            switch (cmd)
            {
                case "showPlaceHint":
                    string dragItemStr = rawData.getVal<string>(1);
                    showPlaceHint(dragItemStr);
                    break;
            }

            return null;
        }

        /// <summary>
        /// Recomputes drag hints. It first clears the hint and shake on every slot, then returns if
        /// the string is empty. For a rune, it lights every slot that holds an item accepting that
        /// rune. For equipment, it lights the slot for its equip type. Items that are neither
        /// produce no hint.
        /// </summary>
        void showPlaceHint(string dragItemStr)
        {
            foreach (var es in _equipSlots)
            {
                es._placeHint.gameObject?.gameObject.to(false);
                es.shake(false);
            }

            if (dragItemStr.isNull())
            {
                return;
            }

            string[] itemData = dragItemStr.toItemData();

            // itemData[0] is used as the prefab key; a null cast means the item is not a rune, and
            // the code falls through to the equipment check.
            Game_ItemRune rune = Game_Item.getPfb(itemData[0]) as Game_ItemRune;
            if (rune != null)
            {
                // 如果符文详细面板打开则不显示提示
                if (Ui_Desc_ItemEquip.hasInst && Ui_Desc_ItemEquip.Inst.isActiveAndEnabled)
                {
                    return;
                }

                if (Ui_Desc_ItemRune.hasInst)
                {
                    Ui_Desc_ItemRune.Inst.ui_destroy();
                }

                foreach (var es in _equipSlots)
                {
                    // Skips empty slots, all slots when equipment is locked, and items that
                    // CheckApplicableRune rejects for this rune.
                    if (es._userData == null || Check.isLockEquip() || !Game_ItemRune.CheckApplicableRune((string)es._userData,dragItemStr,false))
                    {
                        continue;
                    }

                    es._placeHint.gameObject?.gameObject.to(true);
                    es.shake(true);
                }
                return;
            }

            Game_ItemEquip em = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
            if(em == null)
                return;

            if (Check.isLockEquip())
            {
                return;
            }

            // A two-handed item lights both slot 0 and slot 1.
            if (em.rEquipType == eItemEquipType.hand_two)
            {
                //大剑占用双手
                Ui_EquipChange_Slot slot_one = _equipSlots[0];
                slot_one._placeHint.gameObject?.gameObject.to(true);
                slot_one.shake(true);
                Ui_EquipChange_Slot slot_two = _equipSlots[1];
                slot_two._placeHint.gameObject?.gameObject.to(true);
                slot_two.shake(true);
            }
            else
            {
                // Any other type lights the single slot whose index is the enum value, so every
                // other eItemEquipType value must be a valid slot index.
                Ui_EquipChange_Slot slot = _equipSlots[(int)em.rEquipType];
                slot._placeHint.gameObject?.gameObject.to(true);
                slot.shake(true);
            }
        }

        // 刷新界面
        public void refresh()
        {
            _dragTrans?.gameObject.to(false);
            // Passing null only clears the hint and shake on every slot.
            showPlaceHint(null);

            object[] equips = Game_SaveLoad.rEquips;
            // Counts restart on every refresh; each filled slot adds its suit name and extra suit
            // name.
            spSuits.Clear();
            string[] aSuitNames = new string[2];//本来身上的套装数据
            int spSuitCnt = 0;
            for (int i = 0; i < equips.Length; ++i)
            {
                var es = _equipSlots[i];
                string sItemData = equips[i] as string;

                es._quality?.gameObject.to(true);
                if (sItemData.isNull())
                {
                    es._icon?.gameObject.to(false);
                    Game_ExEffect.Inst.SetEnchant(es._icon, false, true);
                    es._enchant?.gameObject.to(false);
                    es._iconShadow?.gameObject.to(false);
                    // Empty slots use quality sprite 0 with the empty tint, and hide any legend
                    // effects left from a previous item.
                    es._quality.sprite = _itemSprites[0];
                    es._quality.color = _colorItemNull;
                    es._slotImg?.gameObject.to(true);

                    if (es._fxLegendQualiay)
                    {
                        es._fxLegendQualiay.gameObject.SetActive(false);
                    }

                    if (es._fxLegendExQualiay)
                    {
                        es._fxLegendExQualiay.gameObject.SetActive(false);
                    }
                    es._quality.gameObject.SetActive(true);
                    es._slotName?.gameObject.to(true);
                    es._hintMax.gameObject?.gameObject.to(false);

                    // Clearing _userData marks the slot as empty for OnBeginDrag, showPlaceHint
                    // and the flash check.
                    es._userData = null;
                    es._lv.textSet("");
                    foreach (var rune in es._runes)
                    {
                        rune.gameObject?.gameObject.to(false);
                    }
                    es.hideSpHint();
                    es._rebuildHint.SetActive(false);
                    es._addPower?.gameObject.to(false);
                }
                else
                {
                    // The icon color is reset to white here, which also undoes the 0.3 alpha set
                    // by OnBeginDrag.
                    es._quality.color = Color.white;
                    es._slotImg?.gameObject.to(false);
                    es._slotName?.gameObject.to(false);
                    es._icon?.gameObject.to(true);
                    es._iconShadow?.gameObject.to(true);

                    string[] itemData = sItemData.toItemData();
                    Game_ItemEquip em = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
                    Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(itemData[1]);
                    // The highest level for the item's quality; reaching it switches the level
                    // text to the max hint.
                    int lvMax = Vals.getItemLvMax(save._quality);

                    es._icon.sprite = em.rIcon;
                    bool enchant = save._enchant.isNotNull();
                    Game_ExEffect.Inst.SetEnchant(es._icon, enchant, true);
                    es._enchant?.gameObject.to(false);
                    es._icon.SetNativeSize();
                    es._icon.color = Color.white;

                    es._iconShadow.sprite = em.rIcon;
                    es._iconShadow.SetNativeSize();
                    es._quality.sprite = _itemSprites[(int)save._quality];

                    if (save._lv < lvMax)
                    {
                        es._lv.gameObject?.gameObject.to(true);
                        es._hintMax.gameObject?.gameObject.to(false);
                        // The shown level is at least 1: a stored level 0 displays "Lv1", level 7
                        // displays "Lv7".
                        es._lv.textSet("Lv" + CommonCode.Ex.max(save._lv, 1));
                    }
                    else
                    {
                        es._lv.gameObject?.gameObject.to(false);
                        es._hintMax.gameObject?.gameObject.to(true);
                        es._hintMax.color = Vals.Inst._itemQuaColorDark.getVal<Color>((int)save._quality);
                    }

                    // 统计套装信息
                    aSuitNames[0] = save._suitName;
                    // If both names are equal, the count for that suit rises by 2 from this single
                    // item.
                    aSuitNames[1] = save._exSuitName;
                    spSuitCnt = 0;
                    for (int iS = 0; iS < 2; ++iS)
                    {
                        if (aSuitNames[iS].isNotNull())
                        {
                            if (spSuits.ContainsKey(aSuitNames[iS]))
                            {
                                spSuits[aSuitNames[iS]] += 1;
                            }
                            else
                            {
                                spSuits.Add(aSuitNames[iS], 1);
                            }
                            Sprite sp = Vals.Inst._suitCfgs.getSuitIcon(aSuitNames[iS]);
                            if (sp != null)
                            {
                                // Suit icon positions fill in order; a name with no configured
                                // icon is still counted but takes no position. If only one icon is
                                // found, position 0 shows it and the loop below clears position 1.
                                es.showSpHint(spSuitCnt++, sp);
                            }
                        }
                    }
                    for (; spSuitCnt < 2; ++spSuitCnt)
                    {
                        es.showSpHint(spSuitCnt, null);
                    }
                    // The rebuild hint is shown when the item cannot be rebuilt.
                    es._rebuildHint.SetActive(!save.rCanRebuild);

                    // 关键属性
                    float keyProp = save._rEquipPower;
                    // Values of 0.005 or less show no bonus. With "{0:0%}", 0.123 shows "+12%" and
                    // 0.006 shows "+1%".
                    if (keyProp > 0.005f)//大于千分之5显示数值提示
                    {
                        es._addPower?.gameObject.to(true);
                        es._addPower.textSet(string.Format("+{0:0%}", keyProp));
                    }
                    else
                    {
                        es._addPower?.gameObject.to(false);
                    }

                    // 已镶嵌的符文
                    for (int j = 0; j < es._runes.Length; ++j)
                    {
                        // One entry per rune image on the slot; a missing or empty entry hides
                        // that image.
                        string runeData = save._rune.getVal<string>(j);
                        if (runeData.isNull())
                        {
                            es._runes[j].gameObject?.gameObject.to(false);
                        }
                        else
                        {
                            // The prefab key is the text before the first '+', so each stored rune
                            // string must contain '+'; Substring throws when IndexOf returns -1.
                            Game_Item runePfb = Game_Item.getPfb(runeData.Substring(0, runeData.IndexOf('+')));
                            // 运行时吞噬了符文则不显示
                            if (runePfb == null)
                            {
                                es._runes[j].gameObject?.gameObject.to(false);
                                continue;
                            }
                            Image rune = es._runes[j];
                            rune.gameObject?.gameObject.to(true);
                            rune.sprite = runePfb.rIconTiny;
                            Game_ItemRune runeItem = runePfb as Game_ItemRune;
                            // Runeforced runes use tiny color 1 with a fixed outline; others use
                            // color 0 with the quality's dark color as outline. Each rune image
                            // needs an Outline component.
                            if (runeItem && runeItem.rIsRuneforced)//强化符文显示白色
                            {
                                rune.color = Vals.Inst._runeTinyColor[1];
                                rune.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
                            }
                            else
                            {
                                rune.color = Vals.Inst._runeTinyColor[0];
                                rune.GetComponent<Outline>().effectColor = Vals.Inst._itemQuaColorDark.getVal<Color>((int)save._quality);
                            }
                        }
                    }

                    // The flash plays only after Start has finished, and only when this slot's
                    // data string differs from the one stored on the previous refresh.
                    if (_isInit && es._userData != sItemData && sItemData.isNotNull())
                    {
                        es._placeTween.replay();// 闪光动画
                    }

                    // An item with a legend property shows an instantiated effect in place of the
                    // plain quality frame. The existing instance is destroyed and recreated when
                    // its name differs from the effect's resource name.
                    if (save.rRandPropLegend.isNotNull())
                    {
                        var fxPrefab = Vals_LegendProp.Inst._fxBattleSkillIconQualiay[(int)save._quality];
                        if (fxPrefab == null || fxPrefab.rwAssetPath.isNull())
                        {
                            Debug.LogError("未找到对应品质的精华属性特效");
                        }
                        else
                        {
                            if (es._fxLegendQualiay != null && fxPrefab.rResName != es._fxLegendQualiay.name)
                            {
                                es._fxLegendQualiay.safeDestory();
                                es._fxLegendQualiay = null;
                            }
                            if (es._fxLegendQualiay == null)
                            {
                                es._fxLegendQualiay = GameObject.Instantiate(fxPrefab.loaded, es.transform);
                            }
                            es._fxLegendQualiay.SetActive(true);
                        }
                        es._quality.gameObject.SetActive(false);

                        // The extra effect is added only when Vals_LegendProp.Inst.rIsPropMax
                        // accepts the save; otherwise any existing extra effect is hidden.
                        if (Vals_LegendProp.Inst.rIsPropMax(save))
                        {
                            fxPrefab = Vals_LegendProp.Inst._fxBattleSkillIconQualiayEx[(int)save._quality];
                            if (fxPrefab == null || fxPrefab.rwAssetPath.isNull())
                            {
                                Debug.LogError("未找到对应品质的精华属性特效");
                            }
                            else
                            {
                                if (es._fxLegendExQualiay != null && fxPrefab.rResName != es._fxLegendExQualiay.name)
                                {
                                    es._fxLegendExQualiay.safeDestory();
                                    es._fxLegendExQualiay = null;
                                }
                                if (es._fxLegendExQualiay == null)
                                {
                                    es._fxLegendExQualiay = GameObject.Instantiate(fxPrefab.loaded, es.transform);
                                }
                                es._fxLegendExQualiay.SetActive(true);
                            }
                        }
                        else if (es._fxLegendExQualiay != null)
                        {
                            es._fxLegendExQualiay.SetActive(false);
                        }
                    }
                    else
                    {
                        es._quality.gameObject.SetActive(true);
                        if (es._fxLegendQualiay != null)
                        {
                            es._fxLegendQualiay.SetActive(false);
                        }
                        if (es._fxLegendExQualiay != null)
                        {
                            es._fxLegendExQualiay.SetActive(false);
                        }
                    }

                    // Stored last so the flash check on the next refresh compares against this
                    // string.
                    es._userData = sItemData;
                }
            }

            _suitManager.refreshSuits(spSuits);
            RefreshBdRecommendText();
        }

        // dictionary套装集合，用来显示主界面套装个数
        Dictionary<string, int> spSuits = new Dictionary<string, int>();

        /// <summary>
        /// Formats the localized "current build" template with the localized name of the saved
        /// recommendation and fits it to the label. An unknown recommendation clears the text.
        /// </summary>
        public void RefreshBdRecommendText()
        {
            var curBD = Vals_BDRecommendation.Inst.GetData(Game_SaveLoad.rwCurBDRecommendation);
            if (curBD != null)
            {
                _textBdRecommend.textSet(string.Format(Ex.local("ui_curBdRecommend"),curBD._nameLangId.local()), LangPack.rFontS);
                _textBdRecommend.MyBestFit();
            }
            else
            {
                _textBdRecommend.textSet("");
            }
        }

        /// <summary>
        /// Slot click and drop are forwarded to UiEvt with the slot's GameObject as the target.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData, Ui_EquipChange_Slot equipSlot)
        {
            UiEvt.onClick(equipSlot.gameObject);
        }

        public void OnDrop(PointerEventData eventData, Ui_EquipChange_Slot equipSlot)
        {
            UiEvt.onDrop(eventData.pointerDrag, equipSlot.gameObject);
        }

        public void OnDrag(PointerEventData eventData, Ui_EquipChange_Slot equipSlot)
        {
            // Converts the pointer's screen position into an anchored position in this screen's
            // rect, using the game camera.
            Camera cam = Game_CamMgr.Inst.rCam;
            _dragTrans.anchoredPosition = eventData.position.screenToUi(cam, rRectTrans);
        }

        /// <summary>
        /// Dragging starts only from a filled slot. The floating copy takes the slot's sprite, and
        /// the original is dimmed to 30% alpha with its shadow hidden until refresh restores them.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData, Ui_EquipChange_Slot equipSlot)
        {
            if (equipSlot._userData == null)
            {
                return;
            }

            _dragTrans?.gameObject.to(true);
            _dragImg.sprite = equipSlot._icon.sprite;
            _dragImg.SetNativeSize();
            _dragImgShadow.sprite = equipSlot._icon.sprite;
            _dragImgShadow.SetNativeSize();
            equipSlot._icon.color = new Color(1f, 1f, 1f, 0.3f);
            equipSlot._iconShadow?.gameObject.to(false);
        }

        public void OnEndDrag(PointerEventData eventData, Ui_EquipChange_Slot equipSlot)
        {
            // refresh restores the dimmed icon and shadow and clears the drag hints.
            _dragTrans?.gameObject.to(false);
            this.refresh();
        }

        #region implement for IDropHandler

        /// <summary>
        /// Drops that land on the screen itself, outside a slot, are forwarded with this screen's
        /// GameObject as the target.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            UiEvt.onDrop(eventData.pointerDrag, this.gameObject);
        }

        #endregion //implement for IDropHandler

        /// <summary>
        /// Called when another top bar tab takes over. The null check covers a screen that was
        /// already destroyed. It then destroys the screen, hides the backpack, closes descriptions
        /// and closes item breakup.
        /// </summary>
        void IUi_topNavBarTab.HideTab()
        {
            if (this == null) { return;}
            this.gameObject.safeDestory();
            if (Ui_Backpack.hasInst)
            {
                Ui_Backpack.Inst?.gameObject.to(false);
            }
            Game_ExFunc.closeAllDesc();
            if (Ui_ItemBreakup.hasInst)
            {
                Ui_ItemBreakup.Inst.ui_destroy();
            }
        }

        void IUi_topNavBarTab.ShowTab()
        {

        }

        #region funcs

        //刷新角色穿戴
        private void refreshEquips()
        {
            var equips = Game_SaveLoad.rEquips;
            var role = Game_Level.rwInst.rPlayer;
            if (role == null)
                return;
            role.setEquips(equips, true);
        }

        /// <summary>
        /// The new index is written and saved before refresh and refreshEquips both read
        /// Game_SaveLoad.rEquips.
        /// </summary>
        private void onSelectPageGroup(int selectGroupID)
        {
            Game_SaveLoad.rwCurEquipGroupIndex = selectGroupID;
            Game_SaveLoad.save();

            refresh();
            refreshEquips();
        }

        /// <summary>
        /// Buys one more equip set. Gold prices come first, one row of _equipGroupGoldCost per
        /// purchase. Once that table is used up, gem prices apply, one row of _equipGroupGemCost
        /// per purchase. With both used up, nothing happens.
        /// </summary>
        private void onAddPageGroup()
        {
            // Shared success path for both gold outcomes. It advances the gold row, selects index
            // rwEquipGroupUnlockCount - 1 and rebuilds the tabs, then saves and refreshes slots
            // and player equips.
            System.Action onGoldSucc = () =>
            {
                Game_SaveLoad.rwEquippackGoldRow++;
                Ui_TopNavBar.Inst.showGemGold();
                Game_SaveLoad.rwCurEquipGroupIndex = Game_SaveLoad.rwEquipGroupUnlockCount - 1;
                _uiPageGroup.Init(onSelectPageGroup, onAddPageGroup, Game_SaveLoad.rwCurEquipGroupIndex,
                    Game_SaveLoad.rwEquipGroupUnlockCount, Vals.Inst.GetEquipPackMaxCount());
                Game_SaveLoad.save();

                refresh();
                refreshEquips();
            };
            //金币单次解锁
            if (Game_SaveLoad.rwEquippackGoldRow < Vals.Inst._exVals._equipGroupGoldCost.Length)
            {
                // The price is the table entry at the current gold row; for example, row 0 uses
                // the first entry.
                var cost = Vals.Inst._exVals._equipGroupGoldCost[Game_SaveLoad.rwEquippackGoldRow];
                string msg = string.Format(Ex.local("ui_msgBox_msg_equipPackConfirm"), cost);
                Game_ExFunc.popMsgBox("ui_msgBox_title_equipPackEx", msg, "ok", false, () =>
                {
                    // isGoldEnough returns 0 when gold covers the cost; any other value is the gem
                    // amount used in the shortfall message and the gem path.
                    int needGem = Game_ExFunc.isGoldEnough(cost);
                    if (needGem == 0)
                    {
                        Game_SaveLoad.rwGold -= cost;

                        onGoldSucc();
                    }
                    else
                    {
                        string lackMsg = string.Format(Ex.local("ui_msgBox_msg_lackGold"), needGem);
                        Game_ExFunc.popMsgBox("ui_msgBox_title_equipPackEx", lackMsg, "ok", false, () =>
                        {
                            // 钻石也不够，弹出购买钻石界面
                            if (needGem > Game_SaveLoad.rwGem)
                            {
                                Game_ExFunc.popMsgBox("ui_msgBox_title_equipPackEx", "ui_msgBox_msg_lackGem", "ok", false, () =>
                                {
                                    Ui_Generic._opOnInterrupt?.Invoke();
                                    Ui_Battle.Inst.ui_btnShop(1);
                                });
                                return;
                            }
                            // 用钻石解锁
                            Game_SaveLoad.rwGold = 0;
                            Game_SaveLoad.rwGem -= needGem;
                            onGoldSucc();
                            Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Sink, needGem, GA_itemType.unknown, "unlockEquipPack_gold");
                        });
                    }
                });
            }
            //钻石一次性全系列解锁
            else if (Game_SaveLoad.rwEquippackGemRow < Vals.Inst._exVals._equipGroupGemCost.Length)
            {
                // Gem tier: the price is the table entry at the current gem row, and each purchase
                // advances that row by one.
                var cost = Vals.Inst._exVals._equipGroupGemCost[Game_SaveLoad.rwEquippackGemRow];
                string msg = string.Format(Ex.local("ui_msgBox_msg_equipPackConfirmGem"), cost);
                Game_ExFunc.popMsgBox("ui_msgBox_title_equipPackEx", msg, "ok", false, () =>
                {
                    // With too few gems, no gems are spent; the box offers the shop after running
                    // the interrupt handler.
                    if (cost > Game_SaveLoad.rwGem)
                    {
                        Game_ExFunc.popMsgBox("ui_msgBox_title_equipPackEx", "ui_msgBox_msg_lackGem", "ok", false, () =>
                        {
                            Ui_Generic._opOnInterrupt?.Invoke();
                            Ui_Battle.Inst.ui_btnShop(1);
                        });
                        return;
                    }
                    Game_SaveLoad.rwGem -= cost;
                    Ui_TopNavBar.Inst.showGemGold();
                    Game_SaveLoad.rwEquippackGemRow++;
                    // Selects the last unlocked set as the current one before rebuilding the tabs,
                    // saving and refreshing.
                    Game_SaveLoad.rwCurEquipGroupIndex = Game_SaveLoad.rwEquipGroupUnlockCount - 1;
                    _uiPageGroup.Init(onSelectPageGroup, onAddPageGroup, Game_SaveLoad.rwCurEquipGroupIndex,
                        Game_SaveLoad.rwEquipGroupUnlockCount, Vals.Inst.GetEquipPackMaxCount());
                    Game_SaveLoad.save();

                    refresh();
                    refreshEquips();
                    Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Sink, cost, GA_itemType.unknown, "unlockEquipPack_gem");
                }, null, 0, TextAnchor.UpperLeft, 1, null, true);
            }
        }

        #endregion
    }
}
