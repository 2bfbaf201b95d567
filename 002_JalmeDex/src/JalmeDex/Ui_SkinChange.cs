/*
 * Runs the skin-changing window. Worn skins sit in a row of equip slots that mirrors the saved
 * worn array Game_SaveLoad.rSkins, and owned skins fill a pooled, scrollable pack grid. Dragging
 * or clicking moves item strings between that worn array and the saved pack table. Each change
 * follows the same order: edit the saved data, call refresh to rebuild the suit name, equip row
 * and pack grid, push the worn set to the player and the 3D preview, then save. A break-up panel
 * adds a selection mode whose sell list is kept in step with the visible pack slots.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using DG.Tweening;
namespace JalmeDex
{
    // 皮肤
    public class Ui_SkinChange : Ui_Generic_ex, IDropHandler
    {
   
        /// <summary>
        /// Worn-skin slots. SkinEquiprefresh pairs element i with rSkins[i], and showPlaceHint
        /// indexes this array by eItemEquipType, so its order has to follow the equip type order.
        /// </summary>
        [SerializeField] Ui_SkinChange_Slot[] _SkinSlots;           // 装备槽
        [SerializeField] RectTransform _dragTrans;                  //拖动容器
        [SerializeField] Image _dragImg;                            //拖动图片
        [SerializeField] Image _dragImgShadow;                      //拖动图片
        /// <summary>
        /// Quality backgrounds for the equip row. Index 0 is used for an empty slot, and index
        /// Quality + 1 is used for a worn skin.
        /// </summary>
        [SerializeField] Sprite[] _itemSprites;                     //拖动图片
        [SerializeField] Color _colorItemNull;                      //无装备颜色
        [SerializeField] Ui_SkinChange_Filtrate _filtrate;          //分类
        [SerializeField] GameObject _breakUpstatus;                 //分解模式状态名

        [Header("——装备区——")]
        public Material defaultIconMat;
        [SerializeField] ScrollRect _scrollRect;                    //背包滚动控件
        [SerializeField] RectTransform _content;                    //物品容器
        [SerializeField] Ui_Skinpack_Slot _slotProto;               //物品预设
        [SerializeField] Vector2I _wh;                              //横纵格数
        [SerializeField] GameObject _nullSkinDesc;                  //没有装备时显示
        [SerializeField] Vector3 _slotScaleOnSel;                   //升级或分解界面点击的时候放大
        [SerializeField] Vector3 _slotOffsetOnSel;                   //升级或分解界面点击的时候偏移
        [SerializeField] Vector3 _shadowScaleOnSel;                 //升级或分解界面点击的时候放大

        /// <summary>
        /// Pack frame sprites. A single skin uses index Quality, and a suit entry always uses index
        /// 1.
        /// </summary>
        [SerializeField] Sprite[] _packSprites;                     //物品品质资源
        [SerializeField] Toggle _toggleIsShowSuit;
        /// <summary>
        /// Releasing a dragged pack item over this object counts as a drop on the equip slot of the
        /// item's own type, so the user does not need to aim at that exact slot.
        /// </summary>
        [SerializeField] GameObject _dragMask;
        [Header("——分解区——")]
        public Ui_SkinChange_breakup mSkinBreakUp;

        [Header("——测试——")]
        public bool mDebug_AddItems;

        [Header("——皮肤展示去区——")]
        public Ui_SkinChange_3DEnvironment m3DEnvironment;

        /// <summary>
        /// Current filter. It starts at all (0) and changes only through ChangeFiltrateType, which
        /// the filter bar calls.
        /// </summary>
        eSkinFiltrateType _curType;
        bool _isInit;
        /// <summary>
        /// Break-up mode has no flag of its own. It is read from whether the break-up panel is
        /// active in the hierarchy, so showing or hiding that panel switches every break-up branch
        /// in this class.
        /// </summary>
        public bool isInBreakUp
        {
            get
            {
                return mSkinBreakUp.gameObject.activeInHierarchy;
            }
        }
        /// <summary>
        /// Pool of pack slots reused across rebuilds. It only grows, and slots that are not needed
        /// are deactivated rather than destroyed.
        /// </summary>
        List<Ui_Skinpack_Slot> mPackSlots;
        /// <summary>
        /// Recomputed in OnEnable from the screen aspect ratio.
        /// </summary>
        float minY;
        int maxY = 130;
        /// <summary>
        /// Hides the slot prototype and the break-up panel before the first frame, and sets the
        /// suit toggle from the saved flag so the toggle starts out matching the save.
        /// </summary>
        void Awake()
        {
            base.Awake();
            Ex_GameObject.to(_slotProto.gameObject, false);
            Ex_GameObject.to(mSkinBreakUp.gameObject, false);
            _toggleIsShowSuit.isOn = Game_SaveLoad.rwIsShowSuitSkins;
        }

        /// <summary>
        /// Builds a synchronized table with one entry per normal skin, each with count 1. The key
        /// is the resource name, a plus sign, then the save string of an unlocked save; MyGetItems
        /// and sendGASuitUse read item strings in this same name-first layout.
        /// </summary>
        protected static Hashtable TestPutSkins()
        {

            Hashtable skins = (new Hashtable(5)).sync();
            foreach (RefGameObject refEqu in Vals_Skins.Inst._NormalSkins)
            {
                Game_ItemSkin_Save skinSave = new Game_ItemSkin_Save();
                skinSave._isLocked = false;
                string itemStr = refEqu.rResName + "+" + Game_ItemSkin_Save.saveStr(skinSave);
                skins[itemStr] = 1;
            }
            return skins;
        }
        protected override void onInit()
        {
        }
        void Start()
        {
            // Registers this window as the global instance that other UI code reaches through Glb,
            // and that onMsg serves.
            Glb<Ui_SkinChange>.Inst = this;
            Ex_GameObject.to(_dragTrans.gameObject, false);
            _dragImg.preserveAspect = true;
            _opOnInterrupt = ui_destroy;



            // Clamped to at least 1 because showPack divides the item count and each index by
            // _wh.x. The row count also gets nine added on top of its clamp.
            _wh.x = Mathf.Max(1, _wh.x);
            _wh.y = Mathf.Max( 1, _wh.y) +9;

            // Runs the OnEnable setup once more before the filter callback is wired and the filter
            // bar is set to the current type.
            OnEnable();
            _filtrate.onChangeType =  ChangeFiltrateType;
            _filtrate.ShowType(_curType);

            _isInit = true;

            // Hides the break-up panel again so the window always opens in normal mode, whatever
            // state the panel was left in.
            Ex_GameObject.to(mSkinBreakUp.gameObject, false);

            m3DEnvironment.Init();
    


        }
        /// <summary>
        /// Stores the new filter and rebuilds. The suit filter hides the break-up status label. If
        /// the break-up panel is open it is hidden through its own Hide call instead of a direct
        /// refresh here; every other filter shows the label and refreshes at once.
        /// </summary>
        private void ChangeFiltrateType(eSkinFiltrateType type)
        {
            _curType = type;
            if (_curType == eSkinFiltrateType.suit)
            {
                _breakUpstatus.gameObject.SetActive(false);
                if (mSkinBreakUp.gameObject.activeInHierarchy)
                {
                    mSkinBreakUp.Hide();
                }
                else
                {
                    refresh();
                }
            }
            else
            {
                _breakUpstatus.gameObject.SetActive(true);
                refresh();
            }
        }
        /// <summary>
        /// Runs the base teardown and closes any open descriptions, without the break-up check or
        /// the battle-UI restore done in CloseUI.
        /// </summary>
        public void HideTable()
        {
            base.ui_destroy();
            //窗口关掉
            HideToDestory();
        }
        /// <summary>
        /// Acts as a back step. With the break-up panel open, only the panel is hidden and the
        /// window stays. Otherwise the base teardown runs and CloseUI restores time scale, audio
        /// and the battle UI.
        /// </summary>
        public override void ui_destroy()
        {
            //返回
            if (mSkinBreakUp.gameObject.activeInHierarchy)
            {
                mSkinBreakUp.Hide();

            }
            else
            {
                base.ui_destroy();
                CloseUI();
            }
        }
        void HideToDestory()
        {
            Game_ExFunc.closeAllDesc();
        }
        public Ui_SkinChange_Slot[] rSkinsSlots
        {
            get
            {
                return _SkinSlots;
            }
        }
        /// <summary>
        /// Linear search by the slot's own equip type. It returns the first match, or null when no
        /// slot has that type.
        /// </summary>
        public Ui_SkinChange_Slot GetSkinSlotsByType(eSkinEquipType _type)
        {
            for (int i = 0; i < _SkinSlots.Length; i++)
            {
                if (_SkinSlots[i]._equipTpye == _type)
                    return _SkinSlots[i];
            }
            return null;
        }

        /// <summary>
        /// Handles the "showPlaceHint" message, with the dragged item string at index 1. A missing
        /// string defaults to empty, which clears all hints. Every message gets null back.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            string evt = rawData.getVal<string>(0, "");

            if (evt == "showPlaceHint")
            {
                string itemStr = rawData.getVal<string>(1, "");
                showPlaceHint(itemStr);
            }
            return null;
        }
        /// <summary>
        /// The suit name goes first because pack suit entries built later read _curSuitName to mark
        /// the chosen suit.
        /// </summary>
        public void refresh()
        {
            RfreshCurSuitName();
            SkinEquiprefresh();
            SkinPackrefresh();
        }
        string _curSuitName = "";
        /// <summary>
        /// Sets _curSuitName only when every worn slot holds a skin and all of them share the same
        /// non-empty suit name. For example, four worn skins of suit X give "X". One empty slot, a
        /// skin without a suit, or a second suit name returns early and leaves the name empty.
        /// </summary>
        public void RfreshCurSuitName()
        {
            object[] curSkins = Game_SaveLoad.rSkins;
            _curSuitName = "";
            string suitName = "";
            foreach (object obj in curSkins)
            {
                string str = obj as string;
                if (str.isNull())
                    return;
                Game_ItemSkin gameSkin = getSkinPfb(Ex.toItemData(str)[0]);
                if (gameSkin == null)
                    return;
                if (gameSkin.SuitName.isNull())
                    return;
                if (suitName.isNull())
                {
                    suitName = gameSkin.SuitName;
                }
                else if (suitName != gameSkin.SuitName)
                    return;
            }
            _curSuitName = suitName;
        }
        // 丢掉当前所有装备
        void testDelAllSkin()
        {
            // Empties both the worn array and the pack, then saves at once.
            Game_SaveLoad.ClearSkinEquip();
            Game_SaveLoad.clearSkinItem();
            Game_SaveLoad.save(false, null, null);
            return;
        }
        // 拖拽过程中，显示可放置放置点
        void showPlaceHint(string dragItemStr)
        {
            // Clears every hint and shake first, so a null or empty string simply turns all hints
            // off.
            foreach (Ui_SkinChange_Slot slot in _SkinSlots)
            {
                slot._placeHint.gameObject.to(false);
                slot.shake(false);
            }

            if (dragItemStr.isNull())
                return;

            string[] itemInfos = Ex.toItemData(dragItemStr);

            // A rune being dragged lights every occupied slot unless equipment is locked. Nothing
            // lights while the equip description is open, and an open rune description is closed
            // first.
            if (Game_Item.getPfb(itemInfos[0]) as Game_ItemRune != null)
            {

                if (Glb<Ui_Desc_ItemEquip>.hasInst && Glb<Ui_Desc_ItemEquip>.Inst.isActiveAndEnabled)
                    return;
                if (Glb<Ui_Desc_ItemRune>.hasInst)
                    Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();

                foreach (Ui_SkinChange_Slot slot in _SkinSlots)
                {
                    // Empty slots and a locked equipment state are skipped.
                    if (slot._userData == null || Check.isLockEquip())
                        continue;
                    slot._placeHint.gameObject.to(true);
                    slot.shake(true);
                }

                return;
            }
            // For an equipment item, only the slot matching its equip type lights up. Locked
            // equipment lights nothing.
            Game_ItemEquip skin = Game_Item.getPfb(itemInfos[0]) as Game_ItemEquip;
            if (skin == null)
                return;
            if (Check.isLockEquip())
                return;

            //判断哪种类型的槽要亮
            if (skin.rEquipType == eItemEquipType.hand_two)
            {
                // A two-handed item lights both hand slots. The enum values are used directly as
                // array indices.
                Ui_SkinChange_Slot slot = _SkinSlots[(int)eItemEquipType.hand_one];
                slot._placeHint.gameObject.to(true);
                slot.shake(true);

                slot = _SkinSlots[(int)eItemEquipType.hand_other];
                slot._placeHint.gameObject.to(true);
                slot.shake(true);

            }
            else
            {
                Ui_SkinChange_Slot slot = _SkinSlots[(int)skin.rEquipType];
                slot._placeHint.gameObject.to(true);
                slot.shake(true);
            }
        }
        /// <summary>
        /// Rebuilds the equip row from rSkins, pairing slot i with entry i, and clears all place
        /// hints.
        /// </summary>
        public void SkinEquiprefresh()
        {
            if (_dragTrans != null)
                _dragTrans.gameObject.to(false);

            showPlaceHint(null);

            //安装槽
            object[] skins = Game_SaveLoad.rSkins;
            for (int i = 0; i < _SkinSlots.Length; i++)
            {
                Ui_SkinChange_Slot slot = _SkinSlots[i];
                if (slot == null)
                    continue;

                string itemStr = skins[i] as string;
                slot._quality.to(true);
                // A null entry shows an empty slot: the icons are hidden, quality sprite 0 is
                // shown, and _userData is cleared. Drag and click handlers treat a null _userData
                // as empty.
                if (itemStr == null)
                {
                    slot._icon.to(false);
                    slot._enchant.to(false);
                    slot._iconShadow.to(false);
                    slot._quality.sprite = _itemSprites[0];
                    slot._slotImg.to(true);
                    slot._userData = null;
                    slot._spHint.gameObject.to(false);
                }
                else
                {
                    slot._slotImg.to(false);
                    string[] saveInfos = Ex.toItemData(itemStr);

                    // If the prefab or save string fails to load, the slot is left as it is, apart
                    // from the slot image being hidden just above.
                    Game_ItemSkin gameSkin = getSkinPfb(saveInfos[0]);
                    if (gameSkin == null)
                        continue;
                    Game_ItemSkin_Save skinSave = Game_ItemSkin_Save.loadStr(saveInfos[1]);
                    if (skinSave == null)
                        continue;
                    slot._icon.to(true);
                    slot._iconShadow.to(true);
                    slot._icon.sprite = gameSkin.rIcon;
                    slot._icon.SetNativeSize();
                    slot._icon.color = Color.white;

                    slot._iconShadow.sprite = gameSkin.rIcon;
                    slot._iconShadow.SetNativeSize();

                    // The sprite index is offset by one because sprite 0 means empty. Quality 0
                    // gives sprite 1, quality 2 gives sprite 3.
                    slot._quality.sprite = _itemSprites[(int)gameSkin.Quality + 1];
                    string suitName = gameSkin.SuitName;
                    // Skins that belong to a suit show that suit's icon in the corner hint.
                    if (suitName.isNotNull())
                    {
                        slot._spHint.gameObject.to(true);
                        Sprite icon = Vals_Skins.Inst.GetSuitIcon(suitName);
                        if (icon != null)
                        {
                            slot._spHint.sprite = icon;
                            slot._spHint.SetNativeSize();
                        }
                    }
                    else
                    {
                        slot._spHint.gameObject.to(false);
                    }

                    // The slot keeps the raw item string, the loaded prefab and the save, and
                    // other methods read all three later.
                    slot._userData = itemStr;

                   slot.mGameSkin = gameSkin;
                    slot.mSkinSvae = skinSave;
                }
            }
        }


        /// <summary>
        /// Sets minY to -2058.3333 times height over width. For example, 1920 wide by 1080 high
        /// gives a ratio of 0.5625, so minY is about -1157.8. Also hides the boss status UI.
        /// </summary>
        void OnEnable()
        {
            // 校验minY/Y ，在不同设备上获得更好的体验
            minY = -2058.3333f * Screen.height / Screen.width;
            //boss状态反正出了
            if (Glb<Ui_BossStatus>.hasInst)
            {
                Ex_GameObject.to(Glb<Ui_BossStatus>.Inst.gameObject, false);
            }

            // Stores the prototype's icon transform as the normal pose. Each pack slot reused from
            // the pool is reset to this pose, so a slot enlarged or moved earlier does not carry
            // that state over.
            _slotScaleNormal = _slotProto._icon.transform.localScale;
            _slotOffsetNormal = _slotProto._icon.transform.localPosition;
            _shadowScaleNormal = _slotProto._iconShadow.transform.localScale;
            Ex_GameObject.to(_slotProto.gameObject, false);
            Ex_GameObject.to(_dragTrans.gameObject, false);
            _dragImg.preserveAspect = true;
            _dragImgShadow.preserveAspect = true;
            // Scrolls the pack back to the top each time the window is shown.
            _scrollRect.content.anchoredPosition = Vector2.zero;

            // Culling is turned off here and turned back on in OnDisable, so the two must stay
            // paired.
            Glb<Game_CamMgr>.Inst.setCull(false);
            mSkinBreakUp.HideExplainBox();
        }
        /// <summary>
        /// Forces a garbage collection, then stops if the game is quitting. Otherwise it sends
        /// usage analytics, drops icon sprite references, clears _isInit and restores camera
        /// culling if the camera manager still exists.
        /// </summary>
        void OnDisable()
        {
            GC.Collect();
            if (Glb._isQuiting)
                return;
            sendGASuitUse();
            clearSlots();
            _isInit = false;
            if (Glb<Game_CamMgr>.hasInst)
            {
                Glb<Game_CamMgr>.Inst.setCull(true);
            }
        }
        /// <summary>
        /// Sends one analytics event per worn skin, using the name before the first '+', then one
        /// suit event. The suit name stays "none" when suit display is off or the first slot is
        /// empty. Otherwise it takes the first worn skin's suit name.
        /// </summary>
        void sendGASuitUse()
        {
            bool isSuit = Game_SaveLoad.rwIsShowSuitSkins;
            string suitName = noSuit;
            foreach (Ui_SkinChange_Slot slot in _SkinSlots)
            {
                if (slot._userData == null)
                {
                    isSuit = false;
                    continue;
                }
                if (isSuit)
                {
                    if (slot.mGameSkin.SuitName.isNull())
                    {
                        isSuit = false;
                    }
                    if (suitName == noSuit)
                    {
                        suitName = slot.mGameSkin.SuitName;
                    }
                    if (suitName != slot.mGameSkin.SuitName)
                    {
                        isSuit = false;
                    }
                }

                string skinName = slot._userData as string;
                if (skinName != null && skinName.Length > 0)
                {
                    // Only the part before the first '+' is sent, for example "hatA" from
                    // "hatA+...".
                    Game_ExFunc.sendGa("game", "SkinUse", "singleSkin", skinName.Split('+')[0]);
                }
            }
            Game_ExFunc.sendGa("game", "SkinUse", "suitSkin", suitName);
        }
        /// <summary>
        /// Drops the icon sprite references of all equip slots while the window is hidden.
        /// SkinEquiprefresh sets them again on the next refresh.
        /// </summary>
        void clearSlots()
        {
            for (int i = 0; i < _SkinSlots.Length; i++)
            {
                var slot = _SkinSlots[i];
                slot._icon.sprite = null;
                slot._iconShadow.sprite = null;
            }
        }
        const string noSuit = "none";
        void Update()
        {
        }


        /// <summary>
        /// Does nothing while this object is inactive. The pool is created on first use, and the
        /// equip-area height option is on only outside break-up mode.
        /// </summary>
        public void SkinPackrefresh()
        {
            if (!gameObject.activeSelf)
                return;
            if (mPackSlots == null)
            {
                mPackSlots = new List<Ui_Skinpack_Slot>();
            }

            // 实现显示
            showPack(_curType, !isInBreakUp);
        }


        List<string> _itemKeys = new List<string>();
        List<int> _itemOrders = new List<int>();

        HashSet<string> _itemStrLoaded = new HashSet<string>();
        /// <summary>
        /// Builds the ordered item strings for a filter into the reused _itemKeys. Suit mode
        /// returns one combined string per complete suit. Other modes return suited skins sorted by
        /// sort order, then suitless skins sorted by their strings.
        /// </summary>
        string[] MyGetItems(eSkinFiltrateType type)
        {
            _itemKeys.Clear();
            _itemOrders.Clear();

            // Works on a copy of the pack table, so adding worn skins below never changes the
            // saved pack.
            Hashtable items1 = new Hashtable();
            foreach (DictionaryEntry entry in Game_SaveLoad.GetSkinPackItems())
            {
                items1.Add(entry.Key, entry.Value);
            }

            // Worn skins count as owned here, so a suit that is partly or fully equipped still
            // shows up.
            if (type == eSkinFiltrateType.suit)
            {
                foreach (object obj in Game_SaveLoad.rSkins)
                {
                    string str = obj as string;
                    if (str.isNull())
                        continue;
                    // In suit mode the worn skins count as owned, so a suit that is partly or
                    // fully equipped can still be listed. A worn string that equals a pack key
                    // is kept once.
                    items1[str] = 1;
                }
            }

            List<string> others = new List<string>();
            Dictionary<string, string[]> suitItems = new Dictionary<string, string[]>();

            foreach (string itemStr in items1.Keys)
            {
                Game_ItemSkin item = getSkinPfb(Ex.toItemData(itemStr)[0]);
                if (type == eSkinFiltrateType.suit)
                {
                    if (item.SuitName.isNull())
                        continue;

                    string[] tempSkins = null;
                    if (!suitItems.ContainsKey(item.SuitName))
                    {
                        // One entry per eSkinEquipType name, indexed by the item's equip type.
                        tempSkins = new string[System.Enum.GetNames(typeof(eSkinEquipType)).Length];
                        suitItems.Add(item.SuitName, tempSkins);
                    }
                    if (tempSkins == null)
                    {
                        tempSkins = suitItems[item.SuitName];
                    }

                    // Only the first item found for each type is kept, in the table's enumeration
                    // order.
                    if (tempSkins[(int)item._EquipType].isNull())
                    {
                        tempSkins[(int)item._EquipType] = itemStr;
                    }
                    continue;
                }

                // Type filters match by enum name, so the head filter keeps items whose equip type
                // is also named head.
                if (type != eSkinFiltrateType.all)
                {
                    if (type.ToString() != item._EquipType.ToString())
                        continue;
                }

                if (item.SuitName.isNull())//没有属于任何一套装
                {
                    others.Add(itemStr);
                }
                else
                {
                    // Sorted insert placed before the first strictly larger order. For example,
                    // orders [2, 5] plus a new 5 give [2, 5, 5], so equal orders keep the order
                    // they were found in.
                    int itemOrder = item.getSortOrder(null);
                    int idx = _itemOrders.Count;
                    for (int i = 0; i < _itemOrders.Count; i++)
                    {
                        if (itemOrder < _itemOrders[i])
                        {
                            idx = i;
                            break;
                        }
                    }
                    _itemOrders.Insert(idx, itemOrder);
                    _itemKeys.Insert(idx, itemStr);
                }
            }


            if (type == eSkinFiltrateType.suit)
            {

                // A suit is listed only if every type has an item. Any gap sets result and drops
                // the suit.
                Dictionary<string, string> suitItems2 = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string[]> kv in suitItems)
                {
                    bool result = false;
                    string t = kv.Key;
                    foreach (string s in kv.Value)
                    {
                        if (s.isNull())
                        {
                            result = true;
                            break;
                        }

                        // Builds "Name|a|b|c|d", where part i + 1 is the item for type index i.
                        // OnPointerClick relies on this layout.
                        t += "|" + s;
                    }
                    if (!result)
                    {
                        suitItems2.Add(kv.Key, t);
                    }
                }

                //按照suitSkins.xml的顺序把套装物品加入_itemKeys
                foreach (SkinSuitsCfg cfg in Vals_Skins.Inst._Suits)
                {
                    // Suits are added in the order of the suit configuration list, and suits
                    // missing from that list never appear.
                    if (suitItems2.ContainsKey(cfg._SuitName))
                    {
                        _itemKeys.Add(suitItems2[cfg._SuitName]);
                    }
                }
            }
            else
            {
                //其他物品直接按名称排序
                others.Sort();

                // Suitless items come after all suited ones.
                foreach (string str in others)
                {
                    _itemKeys.Insert(_itemKeys.Count, str);
                }
            }
            return _itemKeys.ToArray();

        }

        /// <summary>
        /// Returns the pooled slot at this index, or null when the pool is not that large yet.
        /// </summary>
        Ui_Skinpack_Slot getSlot(int _length)
        {
            if (_length >= mPackSlots.Count)
                return null;
            return mPackSlots[_length];
        }
        /// <summary>
        /// Creates a new pack slot under the scroll content and resets its rotation, scale and
        /// position so it doesn't keep the prototype's offsets.
        /// </summary>
        Ui_Skinpack_Slot CreateOneSkinPack()
        {
            Ui_Skinpack_Slot slot = Instantiate<Ui_Skinpack_Slot>(_slotProto, _scrollRect.content);
            slot.gameObject.to(true);
            slot.rRectTrans.localEulerAngles = Vector3.zero;
            slot.rRectTrans.localScale = Vector3.one;
            slot.rRectTrans.anchoredPosition3D = Vector3.zero;
            return slot;
        }
        /// <summary>
        /// Deactivates every pooled slot. showPack then turns on only as many as it needs.
        /// </summary>
        void ClearAllSlots()
        {
            for (int i = 0; i < mPackSlots.Count; i++)
            {
                mPackSlots[i].gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Resets the grid in the same call and leaves the content to coShow. First it hides all
        /// slots and sizes the content to fit the rows. Then it activates and blanks exactly one
        /// slot per item, growing the pool when needed.
        /// </summary>
        void showPack(eSkinFiltrateType type, bool _isShowEquip = false)
        {
            ClearAllSlots();
            // -----
            // 重新计算 ： 空
            // -----
            GridLayoutGroup _packLayout = _scrollRect.content.GetComponent<GridLayoutGroup>();
            string[] itemStrs = MyGetItems(type);


            // The "no skins" text shows only when the filter returns no items.
            _nullSkinDesc.gameObject.SetActive(itemStrs.Length == 0);
            // Row count is items / columns + 1. For example, 12 items at 5 per row gives 3 rows,
            // and 10 items also gives 3.
            int col = itemStrs.Length / _wh.x + 1;

            Vector2 cellSize = _packLayout.cellSize;
            Vector2 spacing = _packLayout.spacing;
            // Height is rows times (cell + spacing) plus 120, and 100 more when the equip area is
            // not shown, as in break-up mode.
            float height = (cellSize.y + spacing.y) * col;
            height += 120;
            if (!_isShowEquip)
            {
                height += 100;
            }
            Vector2 sizeDelta = _scrollRect.content.sizeDelta;
            _scrollRect.content.sizeDelta = new Vector2(sizeDelta.x, height);


            // -----
            // 刷新；显示实际的列表
            // -----
            int _length = itemStrs.Length;
            for (int i = 0; i < _length; i++)
            {
                Ui_Skinpack_Slot slot = getSlot(i);
                if (slot == null)
                {
                    slot = CreateOneSkinPack();
                    mPackSlots.Add(slot);
                }
                int curColumn = i / _wh.x;
                slot.gameObject.SetActive(curColumn < col);
                slot.ShowFrame(false);

                slot.HideIcon();
                slot._icon.sprite = null;

                slot.HideIconCover();
                slot._iconCover.sprite = null;

                slot._iconShadow.sprite = null;

                slot._hintNew.gameObject.SetActive(false);
                slot._hintEquiped.gameObject.SetActive(false);
                slot._hintChoosed.gameObject.SetActive(false);
                slot._textName.gameObject.SetActive(false);
                slot._hintSuitChoosed.gameObject.SetActive(false);
                slot._spHint.gameObject.to(false);
                // Clears the item string so stale selections can't match while the coroutine has
                // not reached this slot.
                if (slot._userData != null)
                    slot._userData = null;

                slot._lockIcon.SetActive(false);
            }
            // Stops a fill still running from an earlier rebuild, so it can't write old items into
            // slots that were just reset.
            if (_coShow != null)
            {
                StopCoroutine(_coShow);
            }
            StartCoroutine(_coShow = coShow(itemStrs, _curType == eSkinFiltrateType.suit));
        }
        IEnumerator _coShow;
        /// <summary>
        /// Fills slot i with item i, pausing one frame after every tenth slot. For example, 25
        /// items take three frames. Break-up selection is applied only once all slots are filled.
        /// </summary>
        IEnumerator coShow(string[] itemStrs, bool isSuit)
        {
            // 重新计算 ： 内容
            for (int i = 0; i < itemStrs.Length; i++)
            {
                Ui_Skinpack_Slot slot = mPackSlots[i];

                // Only the first ten items are checked against the worn set. Items after that
                // always show the equipped hint off.
                if (i < 10)
                {
                    if (Game_SaveLoad.isSkinEquiped(itemStrs[i]) != -1)
                    {
                        slot._hintEquiped.gameObject.SetActive(true);
                    }
                    else slot._hintEquiped.gameObject.SetActive(false);
                }
                else
                    slot._hintEquiped.gameObject.SetActive(false);
                if (!isSuit)
                {
                    coSetSlotIcon(slot, itemStrs[i]);
                }
                else
                {
                    coSetSuitSlot(slot, itemStrs[i]);
                }
                if (i % 10 == 9)
                    yield return null;
            }
            ReshreBreakUp();
        }

        // 获取皮肤等级颜色（带字体）
        public static Color GetSkinQualityColorGlow(bool _isSuit)
        {
            // Returns one color when the flag is true and another when it is false. coSetSlotIcon
            // passes whether the skin is masterwork quality.
            if (!_isSuit)
                return @"#00F0F3ff".strColor();
            else
                return @"#FFA800ff".strColor();
        }
        /// <summary>
        /// Fills a pack slot for a combined suit string. It shows the suit's configured icon and
        /// localized name, and marks the slot when the suit matches _curSuitName. If the suit name
        /// has no configuration, the slot stays blank.
        /// </summary>
        void coSetSuitSlot(Ui_Skinpack_Slot slot, string itemStr)
        {
            string[] itemInfos = itemStr.Split('|');
            SkinSuitsCfg skinSuit = Vals_Skins.Inst.GetSuit(itemInfos[0]);
            if (skinSuit == null)
                return;
            slot.ShowIcon(skinSuit._icon);
            slot._icon.transform.localScale = _slotScaleNormal;
            slot._icon.transform.localPosition = _slotOffsetNormal;
            slot._iconShadow.transform.localScale = _shadowScaleNormal;

            slot.ShowFrame(true);
            slot._frame.sprite = _packSprites[1];
            slot._frame.color = Color.white;

            slot._lockIcon.SetActive(false);

            slot._spHint.gameObject.to(false);

            // Looks up the localized name under the key "ui_skinSuitName_" followed by the suit
            // name.
            slot._textName.textSetLocal("ui_skinSuitName_" + itemInfos[0]);
            slot._textName.MyBestFit();
            slot._textName.gameObject.SetActive(true);
            slot._hintSuitChoosed.gameObject.SetActive(_curSuitName.isNotNull() && _curSuitName == itemInfos[0]);
            slot._userData = itemStr;
        }
        /// <summary>
        /// Fills a pack slot for one skin: icon in its normal pose, frame by quality, lock state
        /// from the save, suit hint and new-item hint. It also stores the string and equip type
        /// that the drag code reads later.
        /// </summary>
        void coSetSlotIcon(Ui_Skinpack_Slot slot, string itemStr)
        {
            string[] itemInfos = Ex.toItemData(itemStr);
            Game_ItemSkin item = getSkinPfb(itemInfos[0]);
            if (item == null)
                return;

            slot.ShowIcon(item.rIcon);
            slot._icon.transform.localScale = _slotScaleNormal;
            slot._icon.transform.localPosition = _slotOffsetNormal;
            slot._iconShadow.transform.localScale = _shadowScaleNormal;
            Color color = slot._icon.color;
            slot._icon.color = color;

            slot._qualityId = 0;
            Game_ItemSkin_Save skinSave = Game_ItemSkin_Save.loadStr(itemInfos[1]);


            slot.ShowFrame(true);
            slot._qualityId = (int)item.Quality;

            // The glow color set here is the masterwork color for masterwork skins and the other
            // color for all the rest.
            slot._qualityColor = GetSkinQualityColorGlow(item.Quality == eSkinQuality.masterwork);

            slot._frame.sprite = _packSprites[slot._qualityId];
            slot._frame.color = Color.white;

            if (slot._lockIcon != null)
            {
                // Lock state comes from the save string part of the item data.
                slot._lockIcon.SetActive(skinSave._isLocked);
            }


            // 皮肤特殊提示
            string suitName = item.SuitName;
            if (suitName.isNotNull())
            {
                slot._spHint.gameObject.to(true);
                Sprite icon = Vals_Skins.Inst.GetSuitIcon(suitName);
                if (icon != null)
                {
                    slot._spHint.sprite = icon;
                }
            }
            else
            {
                slot._spHint.gameObject.to(false);
            }

            // The "new" marker comes from the saved hint state for this exact item string.
            slot._hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(itemStr));

            slot._userData = itemStr;
            slot._equipTpye = item._EquipType;

        }
        /// <summary>
        /// Variant of coSetSlotIcon that takes the glow color from the global dark quality palette,
        /// falling back to the default color when that index is missing. It also shows the chosen
        /// marker, and it does not store the equip type.
        /// </summary>
        void setSlotIcon(Ui_Skinpack_Slot slot, string itemStr)
        {
            string[] itemInfos = Ex.toItemData(itemStr);
            Game_ItemSkin item = Game_Item.getPfb(itemInfos[0]) as Game_ItemSkin;

            slot.ShowIcon(item.rIcon);
            slot._icon.transform.localScale = _slotScaleNormal;
            slot._icon.transform.localPosition = _slotOffsetNormal;
            slot._iconShadow.transform.localScale = _shadowScaleNormal;
            Color color = slot._icon.color;
            slot._icon.color = color;
            slot._hintChoosed.gameObject.SetActive(true);

            slot._qualityId = 0;
            Game_ItemSkin_Save skinSave = Game_ItemSkin_Save.loadStr(itemInfos[1]);


            slot.ShowFrame(true);
            slot._qualityId = (int)item.Quality;
            Color qualityColor = Vals.Inst._itemQuaColorDark.getVal<Color>(slot._qualityId, default(Color));
            slot._qualityColor = qualityColor;
            slot._frame.sprite = _packSprites[slot._qualityId];

            if (slot._lockIcon != null)
            {
                slot._lockIcon.SetActive(skinSave._isLocked);
            }

            // 皮肤特殊提示
            string suitName = item.SuitName;
            if (suitName.isNotNull())
            {
                slot._spHint.gameObject.to(true);
                Sprite icon = Vals_Skins.Inst.GetSuitIcon(suitName);
                if (icon != null)
                {
                    slot._spHint.sprite = icon;
                }
            }
            else
            {
                slot._spHint.gameObject.to(false);
            }

            slot._hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(itemStr));

            slot._userData = itemStr;
        }
        /// <summary>
        /// Normal icon pose read from the prototype in OnEnable.
        /// </summary>
        Vector3 _slotScaleNormal;
        Vector3 _slotOffsetNormal;
        Vector3 _shadowScaleNormal;

        /// <summary>
        /// Clicking an occupied equip slot opens the explain box. The second argument is true
        /// outside break-up mode.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData, Ui_SkinChange_Slot equipSlot)
        {
            if (equipSlot._userData == null)
                return;
            mSkinBreakUp.m_explainBox.Show(equipSlot, !isInBreakUp);
            Ex.fmod_play("", "event:/UI/popup_show");
        }

        public void OnDrop(PointerEventData eventData, Ui_SkinChange_Slot equipSlot)
        {
        }

        /// <summary>
        /// Starts dragging a worn skin. A copy of its icon follows the pointer, and the original
        /// icon dims to 30% alpha until OnEndDrag.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData, Ui_SkinChange_Slot equipSlot)
        {
            if (equipSlot._userData == null)
                return;
            _dragTrans.gameObject.to(true);
            _dragImg.sprite = equipSlot._icon.sprite;
            _dragImg.SetNativeSize();
            _dragImgShadow.sprite = equipSlot._icon.sprite;
            _dragImgShadow.SetNativeSize();
            equipSlot._icon.color = new Color(1f, 1f, 1f, .3f);
        }

        /// <summary>
        /// Converts the pointer's screen position into this window's UI space using the game
        /// camera.
        /// </summary>
        public void OnDrag(PointerEventData eventData, Ui_SkinChange_Slot equipSlot)
        {
            Camera cam = Glb<Game_CamMgr>.Inst.rCam;
            _dragTrans.anchoredPosition = Ex.screenToUi(eventData.position, cam, rRectTrans);
        }

        /// <summary>
        /// Restores the icon, then unequips only when released over a pack slot, a scroll rect, or
        /// a direct child of a scroll rect.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData, Ui_SkinChange_Slot equipSlot)
        {
            _dragTrans.gameObject.to(false);
            equipSlot._icon.color = new Color(1f, 1f, 1f, 1f);
            GameObject go = eventData.pointerEnter;
            if (go == null)
                return;
            ScrollRect scrollRect = go.GetComponent<ScrollRect>();
            if (scrollRect == null)
            {
                scrollRect = go.transform.parent.gameObject.GetComponent<ScrollRect>();
            }
            // Checks both the pointer target's drop handler and the scroll rect found above;
            // either one counts as a drop on the pack.
            if (eventData.pointerEnter.GetComponent<IDropHandler>() as Ui_Skinpack_Slot == null &&
                scrollRect == null)
                return;
            onDrop_SkinSlot_SkinFrame(equipSlot);
        }
        /// <summary>
        /// Moves the worn skin of the slot's type back into the pack, clears the worn entry, and
        /// plays the unequip sound. It then refreshes, updates the player, and saves.
        /// </summary>
        protected void onDrop_SkinSlot_SkinFrame(Ui_SkinChange_Slot drag)
        {
            Ui_SkinChange_Slot slot = drag;
            if (slot == null)
                return;
            if (slot._userData == null)
                return;
            object slotSelect = slot._userData;
            int type = (int)slot._equipTpye;

            object[] skins = Game_SaveLoad.rSkins;

            if (skins[type] != null)
            {
                Game_SaveLoad.addSkinItem(skins[type] as string);
                skins[type] = null;
                // 将装备取下的打击感
                Ex.fmod_play("", Vals_Audio.Inst["skin_unequipped"]);
            }

            refresh();
            refreshRtSkin();
            Game_SaveLoad.save(false, null, null);
        }
        public void OnDrop(PointerEventData eventData)
        {
        }
        /// <summary>
        /// Applies the saved worn array to the live player and then to the 3D preview.
        /// </summary>
        void refreshRtSkin()
        {
            Game_Level.rwInst.rPlayer.setSkins(Game_SaveLoad.rSkins, true);
            m3DEnvironment.UpdatePlayerSkin();
        }

        /// <summary>
        /// In suit mode a click equips the whole suit. Otherwise it toggles break-up selection and
        /// opens the explain box.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData, Ui_Skinpack_Slot equipSlot)
        {
            if (_curType == eSkinFiltrateType.suit)
            {
                string itemStr = equipSlot._userData as string;
                // The item string has the "Name|a|b|..." layout built in MyGetItems.
                string[] datas = itemStr.Split('|');

                // Clicking the suit that is already worn does nothing.
                if (_curSuitName == datas[0])
                    return;

                object[] curSkins = Game_SaveLoad.rSkins;
                foreach (object obj in curSkins)
                {
                    string str = obj as string;
                    if (str.isNull())
                        continue;
                    // Every worn skin goes back to the pack first, so nothing is lost when it is
                    // overwritten below.
                    Game_SaveLoad.addSkinItem(str);
                }

                // Part i goes into worn slot i - 1 and leaves the pack. For example, "X|h|m|f|b"
                // puts h in slot 0 and b in slot 3.
                for (int i = 1; i < datas.Length; i++)
                {
                    curSkins[i - 1] = datas[i];
                    Game_SaveLoad.delSkinItem(datas[i]);
                }

                // 装备套装的打击感
                Ex.fmod_play("", Vals_Audio.Inst["skin_transform"]);

                refresh();
                refreshRtSkin();
                Game_SaveLoad.save(false, null, null);
                return;
            }

            HandleBreakUp_PackSlot_Click(equipSlot);
            mSkinBreakUp.m_explainBox.Show(equipSlot, !isInBreakUp);
        }

        public void OnDrop(PointerEventData eventData, Ui_Skinpack_Slot equipSlot)
        {
            // Hands the drop to the shared UI event helper, passing the dragged object and this
            // slot.
            UiEvt.onDrop(eventData.pointerDrag, equipSlot.gameObject);
        }

        /// <summary>
        /// Follows the pointer only during an item drag outside suit mode. Any other drag scrolls
        /// the pack.
        /// </summary>
        public void OnDrag(PointerEventData eventData, Ui_Skinpack_Slot equipSlot)
        {
            if (_isDragItem && _curType != eSkinFiltrateType.suit)
            {
                Camera cam = Glb<Game_CamMgr>.Inst.rCam;
                _dragTrans.anchoredPosition = Ex.screenToUi(eventData.position, cam, rRectTrans);
            }
            else
            {
                _scrollRect.OnDrag(eventData);
            }
        }
        bool _isDragItem;
        /// <summary>
        /// Decides at drag start whether this is an item drag or a scroll, and forwards scrolls to
        /// the scroll rect so the pack still scrolls when a drag starts on a slot.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData, Ui_Skinpack_Slot equipSlot)
        {
            Vector2 v2Drag = eventData.delta;
            // A mostly horizontal start counts as an item drag. For example, delta (5, 2) drags
            // the item, while (1, 4) scrolls.
            _isDragItem = Mathf.Abs(v2Drag.x) * 1 > Mathf.Abs(v2Drag.y);
            if (_isDragItem && _curType != eSkinFiltrateType.suit)
            {
                if (equipSlot._userData == null)
                    return;
                _dragTrans.gameObject.to(true);
                _dragImg.sprite = equipSlot._icon.sprite;
                _dragImg.SetNativeSize();
                _dragImgShadow.sprite = equipSlot._icon.sprite;
                _dragImgShadow.SetNativeSize();
                equipSlot._icon.color = new Color(1f, 1f, 1f, .3f);

                string[] itemInfos = Ex.toItemData(equipSlot._userData as string);
                Game_ItemSkin item = getSkinPfb(itemInfos[0]);
                Game_ItemSkin_Save itemSave = Game_ItemSkin_Save.loadStr(itemInfos[1]);
                // Shakes the equip slots of the item's type, unless the item is locked.
                foreach (Ui_SkinChange_Slot solt in _SkinSlots)
                {
                    if (itemSave._isLocked)
                        continue;
                    if (item._EquipType == solt._equipTpye)
                    {
                        solt.shake(true);
                    }
                }
                mSkinBreakUp.m_explainBox.Hide();
            }
            else
            {
                _scrollRect.OnBeginDrag(eventData);
            }
        }

        /// <summary>
        /// Stops all shaking and the drag image. The drop is valid over the drag mask, which picks
        /// the slot of the item's type, or over any equip slot.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData, Ui_Skinpack_Slot equipSlot)
        {
            if (_isDragItem && _curType != eSkinFiltrateType.suit)
            {
                foreach (Ui_SkinChange_Slot solt in _SkinSlots)
                {
                    solt.shake(false);
                }
                _dragTrans.gameObject.to(false);
                equipSlot._icon.color = new Color(1f, 1f, 1f, 1f);
                bool isValid = false;
                Ui_SkinChange_Slot skinSlot = null;
                if (_dragMask == eventData.pointerEnter)
                {
                    isValid = true;
                    skinSlot = GetSkinSlotsByType(equipSlot._equipTpye);
                }
                else if (eventData.pointerEnter != null)
                {
                    IDropHandler slot = eventData.pointerEnter.GetComponent<IDropHandler>();

                    if (slot != null)
                    {
                        skinSlot = slot as Ui_SkinChange_Slot;
                        if (skinSlot != null)
                        {
                            isValid = true;
                        }
                        else
                        {
                            isValid = false;
                        }
                    }
                }
                if (isValid)
                {
                    onDrop_backpackSlot_SkinFrame(equipSlot, skinSlot);
                }
            }
            else
            {
                _scrollRect.OnEndDrag(eventData);
                // Also hides the drag image here, in case an earlier item drag left it visible.
                _dragTrans.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Equips only when the item's type matches the target slot's type. Otherwise, or if the
        /// prefab fails to load, nothing changes.
        /// </summary>
        protected void onDrop_backpackSlot_SkinFrame(Ui_Skinpack_Slot drag,
                                                Ui_SkinChange_Slot drop)
        {
            Ui_Skinpack_Slot packSlot = drag;
            Ui_SkinChange_Slot skinSlot = drop;

            if (packSlot == null)
                return;
            if (skinSlot == null)
                return;
            if (packSlot._userData == null)
                return;

            Game_ItemSkin item = getSkinPfb(Ex.toItemData(packSlot._userData as string)[0]);
            if (item != null)
            {
                if (item._EquipType != drop._equipTpye)
                    return;
                onDrop_backpackSlot_SkinSlot(packSlot, drop);
            }
        }
        /// <summary>
        /// Swaps the pack item into the worn slot. The old worn skin goes back to the pack and the
        /// new one leaves it. Then it saves, plays the equip sound, refreshes and updates the
        /// player.
        /// </summary>
        protected void onDrop_backpackSlot_SkinSlot(Ui_Skinpack_Slot drag, Ui_SkinChange_Slot drop)
        {
            Ui_Skinpack_Slot packSlot = drag;
            Ui_SkinChange_Slot EquipSlot = drop;

            // Dropping the same item string that the slot already holds does nothing.
            if (packSlot._userData.Equals(EquipSlot._userData))
                return;

            string packItemStr = packSlot._userData as string;

            Game_ItemSkin item = getSkinPfb(Ex.toItemData(packItemStr)[0]);
            int type = (int)EquipSlot._equipTpye;
            object[] skins = Game_SaveLoad.rSkins;
            if (skins[type] != null)
            {
                Game_SaveLoad.addSkinItem(skins[type] as string);
            }
            Game_SaveLoad.delSkinItem(packItemStr);
            skins[type] = packItemStr;
            Game_SaveLoad.save(false, null, null);

            // 装备皮肤的打击感
            Ex.fmod_play("", Vals_Audio.Inst["skin_equipped"]);
            refresh();
            refreshRtSkin();
        }

        #region breakUp
        /// <summary>
        /// Select-all in break-up mode. It clears the sell list, then clicks every visible slot
        /// with the toast turned off, so every unlocked item ends up selected and locked ones are
        /// skipped silently.
        /// </summary>
        public void HandleBreakUp_PackSlot_AllSelect()
        {
            if (isInBreakUp)
            {

                mSkinBreakUp.ClearAllSell();
                foreach (Ui_Skinpack_Slot slot in mPackSlots)
                {
                    if (slot.gameObject.activeInHierarchy)
                    {
                        slot.SetSelect(false);
                        HandleBreakUp_PackSlot_Click(slot, false);
                    }
                }
            }
        }
        /// <summary>
        /// Runs after each grid fill. It drops sell-list entries that no pack slot shows. Then it
        /// marks each slot whose item is still listed, except locked ones, and updates the coin
        /// total.
        /// </summary>
        public void ReshreBreakUp()
        {
            if (isInBreakUp)
            {
                List<string> removeItemKey = new List<string>();
                foreach (string item in mSkinBreakUp.sellList)
                {
                    // Entries that no longer appear in any pack slot, for example after a filter
                    // change, are removed from the sell list.
                    if (mPackSlots.FindIndex(val => { return (string)val._userData == item; }) < 0)
                    {
                        removeItemKey.Add(item);
                    }
                }
                foreach (string item in removeItemKey)
                {
                    mSkinBreakUp.sellList.Remove(item);
                }

                foreach (Ui_Skinpack_Slot slot in mPackSlots)
                {
                    string itemStr = slot._userData as string;
                    if (mSkinBreakUp.sellList.FindIndex(val => val == itemStr) >= 0)
                    {
                        string[] itemInfos = Ex.toItemData(itemStr);
                        // Items with a save part read the lock from the save. Other items use the
                        // saved lock table.
                        if (itemInfos.Length > 1)
                        {
                            getSkinPfb(itemInfos[0]);
                            if (Game_ItemSkin_Save.loadStr(itemInfos[1])._isLocked)
                            {
                                slot.SetSelect(false);
                                continue;
                            }
                        }
                        else
                        {
                            if (Game_SaveLoad.IsItemLocked(itemStr))
                            {
                                slot.SetSelect(false);
                                continue;
                            }

                        }
                        slot.SetSelect(true);
                    }
                    else
                    {
                        mSkinBreakUp.sellList.Remove(itemStr);
                        slot.SetSelect(false);
                    }
                }

                mSkinBreakUp.refreshCoinAdd();
            }
        }

        /// <summary>
        /// In break-up mode it toggles the item in the sell list and updates the coin total. Locked
        /// items are refused with a toast unless isHint is false. Outside break-up mode it only
        /// plays the popup sound.
        /// </summary>
        protected void HandleBreakUp_PackSlot_Click(Ui_Skinpack_Slot equipSlot, bool isHint = true)
        {
            if (isInBreakUp)
            {
                // 添加/取消出售分解物品
                string itemStr = equipSlot._userData as string;
                // A second click on a selected item removes it from the sell list.
                if (mSkinBreakUp.sellList.Contains(itemStr))
                {
                    mSkinBreakUp.sellList.Remove(itemStr);
                    mSkinBreakUp.refreshCoinAdd();
                    equipSlot.SetSelect(false);
                    return;
                }

                string[] itemInfos = Ex.toItemData(itemStr);
                // The toast is wrapped so both lock checks share it and select-all can keep it
                // quiet.
                System.Action ToastLockItemCantBreakUp = () =>
                {
                    if (isHint)
                    {
                        Ex.showTip("ui_hint_lockItemCantBreakUp".local(), Color.yellow);
                    }
                };

                if (itemInfos.Length > 1)
                {

                    getSkinPfb(itemInfos[0]);
                    if (Game_ItemSkin_Save.loadStr(itemInfos[1])._isLocked)
                    {
                        ToastLockItemCantBreakUp();
                        return;
                    }
                }
                else
                {
                    //先用原来的方法判断上锁
                    if (Game_SaveLoad.IsItemLocked(itemStr))
                    {
                        ToastLockItemCantBreakUp();
                        return;
                    }

                }
                mSkinBreakUp.sellList.Add(itemStr);
                mSkinBreakUp.refreshCoinAdd();
                equipSlot.SetSelect(true);
            }
            else
            {
                Ex.fmod_play("", "event:/UI/popup_show");
            }
        }
        /// <summary>
        /// Hides the chosen markers on all pack slots and empties the sell list.
        /// </summary>
        public void HandleBreakUp_CancelAllSelect()
        {
            foreach (Ui_Skinpack_Slot slot in mPackSlots)
            {
                slot._hintChoosed.gameObject.SetActive(false);
            }
            mSkinBreakUp.ClearAllSell();
        }
        /// <summary>
        /// Clears the selection and rebuilds the pack for normal mode.
        /// </summary>
        public void HandleBreakUp_hidePanel()
        {
            HandleBreakUp_CancelAllSelect();
            SkinPackrefresh();
        }
        /// <summary>
        /// Collects the visible slots whose items are listed and passes them to the break-up panel
        /// before those items are deleted from the pack, while the slots still hold their item
        /// strings. It then clears the list, refreshes and saves.
        /// </summary>
        public void DoBreakupSelectSkins()
        {
            if (isInBreakUp)
            {
                if (mSkinBreakUp.sellList.Count <= 0)
                    return;
                //有选中的装备
                List<Ui_Skinpack_Slot> selectedSlots = new List<Ui_Skinpack_Slot>();
                Hashtable skinPackItems = Game_SaveLoad.GetSkinPackItems();

                for (int i = 0; i < mPackSlots.Count; i++)
                {
                    var _slotIt = mPackSlots[i];
                    string itemStr = _slotIt._userData as string;
                    if (_slotIt.gameObject.activeSelf && mSkinBreakUp.sellList.Contains(itemStr))
                    {
                        selectedSlots.Add(_slotIt);
                    }
                }

                mSkinBreakUp.DoHandleBreakUp(selectedSlots);
                for (int i = 0; i < selectedSlots.Count; i++)
                {
                    Game_SaveLoad.delSkinItem(selectedSlots[i]._userData as string);
                }
                selectedSlots.Clear();
                mSkinBreakUp.ClearAllSell();
                mSkinBreakUp.refreshAll();
                refresh();
                // The first argument here is true, unlike the other saves in this class, which
                // pass false.
                Game_SaveLoad.save(true, null, null);
            }

        }
        #endregion
        /// <summary>
        /// Loads a skin prefab from the path "pfb/skin/" plus the name. A null or empty name
        /// returns null without loading anything.
        /// </summary>
        public static Game_ItemSkin getSkinPfb(string pfbName)
        {
            if (pfbName.isNull())
                return null;
            return ResLoader.Load<Game_ItemSkin>(string.Format("pfb/skin/{0}", pfbName));
        }

        #region NavBtn_BEGIN

        /// <summary>
        /// Restores normal time scale, music volume and tween speed, and turns loot time cost back
        /// on. It re-shows the battle UI if one exists and closes any open descriptions.
        /// </summary>
        public void CloseUI()
        {
            Game_ExFunc.timeScaleSet(1);
            Ex.fmod_volume("bgm", 1);
            DOTween.timeScale = 1;
            HideToDestory();
            Game_GlbRtData._gStopLootTimeCost = false;
            if (Glb<Ui_Battle>.hasInst)
            {
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }
            Game_ExFunc.closeAllDesc();
        }

        /// <summary>
        /// Goes back to the backpack and equipment windows instead of the battle UI. It expects
        /// both of those windows to exist.
        /// </summary>
        public void ReturnToPackClick()
        {
            base.ui_destroy();
            HideToDestory();
            Ex_GameObject.to(Glb<Ui_Backpack>.Inst.gameObject, true);
            Ex_GameObject.to(Glb<Ui_EquipChange>.Inst.gameObject, true);

        }
        /// <summary>
        /// Shows the break-up panel first, so the refresh runs with isInBreakUp true and the grid
        /// gets the taller layout.
        /// </summary>
        public void BreakUpModeClick()
        {
            mSkinBreakUp.Show();
            SkinPackrefresh();
        }
        #endregion

        /// <summary>
        /// Saves the suit-display toggle, then refreshes both the UI and the player.
        /// </summary>
        public void ui_btnToggle()
        {
            // Clicks within half a second of the last one are refused, and the toggle snaps back
            // to the saved value so the UI and the save stay in agreement.
            if (CommonCode.Ex.isLocked("btnToggle", .5f))
            {
                _toggleIsShowSuit.isOn = Game_SaveLoad.rwIsShowSuitSkins;
                return;
            }
            Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);

            Game_SaveLoad.rwIsShowSuitSkins = _toggleIsShowSuit.isOn;
            Game_SaveLoad.save(false, null, null);
            refresh();
            refreshRtSkin();
        }

        /// <summary>
        /// Closes through ui_destroy, then opens the battle UI's shop with argument 3. With the
        /// break-up panel open, that call only hides the panel.
        /// </summary>
        public void OnBtnJumpShop()
        {
            ui_destroy();
            Glb<Ui_Battle>.Inst.ui_btnShop(3);
        }

        /// <summary>
        /// Filter types. Apart from all and suit, the names are compared by string against equip
        /// type names in MyGetItems, so renaming one breaks that filter.
        /// </summary>
        public enum eSkinFiltrateType
        {
            all = 0,
            suit = 1,
            head = 2,
            misc = 3,
            feet = 4,
            body = 5,
        }
    }
}
