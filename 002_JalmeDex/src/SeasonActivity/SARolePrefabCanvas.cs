/*
 * Lets the player choose a preset loadout before entering a season-activity mode. Show looks up a
 * loot entry by id, gathers its presets, and puts the player's own setup in front at index 0.
 * _curSelRoleIndex then selects one entry, and Refresh redraws its name, description, equipment
 * slots, perks and three role previews. BtnChangeRole steps the selection. BtnEnter starts the
 * mode through SABattleManager with the chosen id and closes this panel and the activity panel,
 * while BtnCancel only closes this one.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace SeasonActivity
{
    [Season2.Path("ui/SARolePrefabCanvas",true,true)]
    public class SARolePrefabCanvas : Season2.AComCanvas<SARolePrefabCanvas>
    {
        private eSADifficultyMode _difficultyMode;
        private eSAGameMode _mode;
        /// <summary>
        /// Presets for the current loot, with the self entry inserted at index 0; every refresh
        /// step reads the entry at _curSelRoleIndex.
        /// </summary>
        private List<SARolePrefabData> _prefabDataList;
        /// <summary>
        /// Index into _prefabDataList. Show resets it to 0, and BtnChangeRole rejects any step that
        /// would leave the list.
        /// </summary>
        private int _curSelRoleIndex;
        
        [SerializeField] private Text _textLeftName;
        [SerializeField] private Text _textRightName;
        [SerializeField] private SAUiRoleSkinChange _leftRoleChange;
        [SerializeField] private SAUiRoleSkinChange _rightRoleChange;
        [SerializeField] private GameObject _leftView;
        [SerializeField] private GameObject _rightView;
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private SAUiRoleSkinChange _centerRoleChange;
        /// <summary>
        /// Slot views matched by index to the equip array, which must not be longer than this
        /// array.
        /// </summary>
        [SerializeField] private Ui_Arena_PanelRole_EquipSlot[] _slots;
        [SerializeField] private Text _textTitle;
        [SerializeField] private Text _textDesc;
        [SerializeField] private CustomUiState _leftBtnState;
        [SerializeField] private CustomUiState _rightBtnState;
        //天赋
        [SerializeField] private Transform[] _perksTitle;
        /// <summary>
        /// Hidden template for perk cells. Its clones live in _perkItemList and are placed under
        /// the headings in _perksTitle, of which the first three serve as tiers.
        /// </summary>
        [SerializeField] private Ui_Arena_ComCell _perkItem;
        private List<Ui_Arena_ComCell> _perkItemList = new List<Ui_Arena_ComCell>();

        /// <summary>
        /// Closes item-description popups when the panel is disabled, so none are left over the
        /// scene.
        /// </summary>
        private void OnDisable()
        {
            Game_ExFunc.closeAllDesc();
        }

        protected override void onInit()
        {
            base.onInit();
            // Registered so Game_SaveLoad can tear the panel down through ui_destroy, which
            // removes the entry again.
            Game_SaveLoad.addUIItem(gameObject, ui_destroy);
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            Game_SaveLoad.removeUIItem(gameObject);
        }

        public void Show(string loot, eSAGameMode mode, eSADifficultyMode difficultyMode)
        {
            gameObject.SetActive(true);
            var loots = SingletonConfig<SARolePrefabInfo>.instance._loot;
            var lootConfig = Ex.find(loots, val => val._lootId == loot);
            // An unknown loot id logs an error and closes the panel at once.
            if (lootConfig == null)
            {
                Debug.LogError("角色预设Loot未找到，请检测配置是否异常！");
                BtnCancel();
                return;
            }

            var prefabConfig = new List<SARolePrefabData>();
            var data = SingletonConfig<SARolePrefabInfo>.instance._data;
            // Preset ids with no matching data entry are skipped, so the list can be shorter than
            // _prefabId.
            foreach (var dataId in lootConfig._prefabId)
            {
                var config = Ex.find(data,val => val._id == dataId);
                if (config != null)
                {
                    prefabConfig.Add(config);
                }
            }
            
            if (prefabConfig.Count <= 0)
            {
                Debug.LogError("角色预设Loot未找到，请检测配置是否异常！");
                BtnCancel();
            }

            _mode = mode;
            _difficultyMode = difficultyMode;
            this._prefabDataList = prefabConfig;
            // The player's own entry gets fixed name and description keys before it is put first
            // in the list.
            var selfData = SingletonConfig<SARolePrefabInfo>.instance.GetSelfRoleInfo();
            selfData._nameLangId = "saRolePrefab_selfName";
            selfData._descLangId = "saRolePrefab_selfDesc";
            _prefabDataList.Insert(0, selfData);
            _curSelRoleIndex = 0;
            Refresh();
        }

        /// <summary>
        /// Redraws every section for the current index; each section reads
        /// _prefabDataList[_curSelRoleIndex] on its own.
        /// </summary>
        private void Refresh()
        {
            RefreshName();
            RefreshDesc();
            RefreshEquip();
            RefreshPerks();
            RefreshRoleInfo();
        }

        private void RefreshName()
        {
            var data = _prefabDataList[_curSelRoleIndex];
            Ex.textSetLocal(_textTitle,data._nameLangId);
            _textTitle.MyBestFit();
        }

        private void RefreshDesc()
        {
            var data = _prefabDataList[_curSelRoleIndex];
            Ex.textSetLocal(_textDesc, data._descLangId);
            _textDesc.MyBestFit();
        }

        private void RefreshEquip()
        {
            var config = _prefabDataList[_curSelRoleIndex];
            // Index 0 shows the saved equipment from Game_SaveLoad.rEquips; every other index uses
            // the preset's own equipment.
            var equip = _curSelRoleIndex == 0 ? Game_SaveLoad.rEquips : config.GetEquip();
            for (int i = 0; i < equip.Length; i++)
            {
                var slot = _slots[i];
                var data = equip[i] as string;
                // Resets a slot to its empty look: icon, level, runes, suit and power hints off,
                // the first equipment frame in a dark color, and the slot placeholder image and
                // name on.
                Action notExist = () =>
                {
                    Ex_GameObject.to(slot._icon, false);
                    Ex_GameObject.to(slot._iconShadow, false);
                    slot._quality.sprite = Vals.Inst._equipFrame[0];
                    slot._quality.color = Ex.strColor("#343348ff");
                    slot._quality.gameObject.SetActive(true);
                    Ex_GameObject.to(slot._hintMax.gameObject, false);
                    slot._userData = null;
                    Ex.textSet(slot._lv, "");
                    foreach (var x in slot._runes) Ex_GameObject.to(x.gameObject, false);
                    Ex_GameObject.to(slot._spHint, false);
                    Ex_GameObject.to(slot._addPower, false);

                    Ex_GameObject.to(slot._slotImg, true);
                    Ex_GameObject.to(slot._slotName, true);
            
                    //传说属性
                    if (slot._fxLegendQualiay)
                        slot._fxLegendQualiay.gameObject.SetActive(false);
                };
                // Entries that are not strings also count as empty, because the as cast yields
                // null.
                if (data == null)
                {
                    notExist();
                    continue;
                }

                Ex_GameObject.to(slot._slotImg, false);
                Ex_GameObject.to(slot._slotName, false);
                
                Ex_GameObject.to(slot._icon, true);
                Ex_GameObject.to(slot._iconShadow, true);
                // Element 0 of the split item string picks the equipment prefab, and element 1 is
                // loaded as save data holding quality, level, suit, legend properties, runes and
                // power.
                var item_all = Ex.toItemData(data);
                var item_pfb = Game_Item.getPfb(item_all[0]) as Game_ItemEquip;
                // An id that resolves to no equipment prefab leaves the slot empty.
                if(item_pfb == null) 
                {
                    notExist();
                    continue;
                }
                var item_save = Game_ItemEquip_Save.loadStr(item_all[1]);

                int item_lv_max = Vals.getItemLvMax(item_save._quality);

                slot._icon.sprite = item_pfb.rIcon;
                slot._icon.SetNativeSize();
                slot._icon.color = Color.white;

                slot._iconShadow.sprite = item_pfb.rIcon;
                slot._iconShadow.SetNativeSize();

                slot._quality.sprite = Vals.Inst._equipFrame[(int)item_save._quality];
                slot._quality.color = Color.white;

                // Below the quality's level cap the level is shown, never lower than Lv1, so a
                // saved level 0 reads "Lv1". At or above the cap the max hint shows instead, in
                // the quality's dark color.
                if(item_save._lv < item_lv_max)
                {
                    Ex_GameObject.to(slot._lv.gameObject, true);
                    Ex_GameObject.to(slot._hintMax.gameObject, false);
                    Ex.textSet(slot._lv,"Lv" + Ex.max(item_save._lv, 1));
                }
                else
                {
                    Ex_GameObject.to(slot._lv.gameObject, false);
                    Ex_GameObject.to(slot._hintMax.gameObject, true);
                    slot._hintMax.color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)item_save._quality);
                }
            
                string suitName = item_save._suitName;
                if(Ex.isNotNull(suitName)) 
                {
                    Ex_GameObject.to(slot._spHint, true);
                    // The icon is swapped only when the suit lookup finds one; otherwise the hint
                    // keeps its current sprite.
                    Sprite suitIcon = Vals.Inst._suitCfgs.getSuitIcon(suitName);
                    if(suitIcon != null) 
                    {
                        slot._spHint.GetComponent<Image>().sprite = suitIcon;
                        slot._spHint.GetComponent<Image>().SetNativeSize();
                    }
                }
                else
                {
                    Ex_GameObject.to(slot._spHint, false);
                }

                float rEquipPower = item_save._rEquipPower;
                // The bonus is shown as a whole percent, so 0.12 reads "+12%"; values up to 0.005
                // hide the label.
                if(rEquipPower > 0.005f) 
                {
                    Ex_GameObject.to(slot._addPower, true);
                    Ex.textSet(slot._addPower, string.Format("+{0:0%}", rEquipPower));
                }
                else
                {
                    Ex_GameObject.to(slot._addPower, false);
                }

                //传说属性
                if (Ex.isNotNull(item_save.rRandPropLegend))
                {
                    //ui框
                    var qualiayFx = Vals_LegendProp.Inst._arenaEquipQualiay[(int) item_save._quality];
                    // A missing effect entry or asset path only logs an error; the plain quality
                    // frame is still switched off below.
                    if (qualiayFx == null || Ex.isNull(qualiayFx.rwAssetPath))
                    {
                        Debug.LogError("未找到对应品质的精华属性特效");
                    }
                    else
                    {
                        // An existing effect whose name differs from the effect's resource name is
                        // destroyed, and a new one is created under _fxLegendRoot.
                        if (slot._fxLegendQualiay && qualiayFx.rResName != slot._fxLegendQualiay.name)
                        {
                            Ex_GameObject.safeDestory(slot._fxLegendQualiay);
                            slot._fxLegendQualiay = null;
                        }

                        if (!slot._fxLegendQualiay)
                        {
                            slot._fxLegendQualiay = Instantiate(qualiayFx.loaded, slot._fxLegendRoot.transform);
                        }

                        slot._fxLegendQualiay.SetActive(true);
                    }

                    //关闭原Quality
                    slot._quality.gameObject.SetActive(false);

                    //满传说属性特效
                    if (Vals_LegendProp.Inst.rIsPropMax(item_save))
                    {
                        // When the legend properties are at max, a second effect from the Ex table
                        // is shown as well, handled the same way; otherwise that effect is hidden.
                        qualiayFx = Vals_LegendProp.Inst._arenaEquipQualiayEx[(int) item_save._quality];
                        if (qualiayFx == null || Ex.isNull(qualiayFx.rwAssetPath))
                        {
                            Debug.LogError("未找到对应品质的精华属性特效");
                        }
                        else
                        {
                            if (slot._fxLegendQualiayEx && qualiayFx.rResName != slot._fxLegendQualiayEx.name)
                            {
                                Ex_GameObject.safeDestory(slot._fxLegendQualiayEx);
                                slot._fxLegendQualiayEx = null;
                            }

                            if (!slot._fxLegendQualiayEx)
                            {
                                slot._fxLegendQualiayEx = Instantiate(qualiayFx.loaded, slot._fxLegendRoot.transform);
                            }

                            slot._fxLegendQualiayEx.SetActive(true);
                        }
                    }
                    else
                    {
                        if (slot._fxLegendQualiayEx)
                        {
                            slot._fxLegendQualiayEx.SetActive(false);
                        }
                    }
                }
                else
                {
                    //默认
                    slot._quality.gameObject.SetActive(true);
                    // Without legend properties the plain frame returns and both effects are
                    // hidden, so a slot that last showed a legend item keeps no effect.
                    if (slot._fxLegendQualiay)
                    {
                        slot._fxLegendQualiay.SetActive(false);
                    }

                    if (slot._fxLegendQualiayEx)
                    {
                        slot._fxLegendQualiayEx.SetActive(false);
                    }
                }
            
                // One icon per rune view; an entry that Ex.isNull rejects, or one whose prefab is
                // missing, hides that icon.
                for(int j = 0; j < slot._runes.Length; j++)
                {
                    string rune_str = Ex.getVal<string>(item_save._rune, j);
                
                    if(Ex.isNull(rune_str))
                    {
                        Ex_GameObject.to(slot._runes[j].gameObject, false);
                        continue;
                    }

                    // The rune's prefab id is the text before the first '+' in its rune string.
                    Game_Item rune_pfb = Game_Item.getPfb(rune_str.Substring(0, rune_str.IndexOf('+')));
                    if(rune_pfb == null)
                    {
                        Ex_GameObject.to(slot._runes[j].gameObject, false);
                        continue;
                    }
                
                    Image rune = slot._runes[j];

                    Ex_GameObject.to(rune.gameObject, true);
                    rune.sprite = rune_pfb.rIconTiny;
                
                    Game_ItemRune rune_save = rune_pfb as Game_ItemRune;
                    bool rune_forced = rune_save != null && rune_save.rIsRuneforced;

                    // Forced runes use the second tiny color and a fixed outline; other runes use
                    // the first color and an outline in the item's quality color.
                    if(rune_forced)
                    {
                        rune.color = Vals.Inst._runeTinyColor[1];
                        rune.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
                    }
                    else
                    {
                        rune.color = Vals.Inst._runeTinyColor[0];
                        rune.GetComponent<Outline>().effectColor = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)item_save._quality);
                    }
                }

                // The handler reads _userData when clicked. Listeners are cleared first so that
                // repeated refreshes do not stack handlers on the same button.
                slot._userData = data;
                var button = slot.GetComponent<Button>();
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    Game_ExFunc.popItemDesc((string)slot._userData, "equip");
                });
            }
        }

        private void RefreshRoleInfo()
        {
            RefreshCenterRoleInfo();
            // The side previews show the neighbours at index-1 and index+1.
            RefreshLRRoleInfo(_textLeftName,_leftRoleChange,_curSelRoleIndex - 1, _leftView, _leftBtnState);
            RefreshLRRoleInfo(_textRightName,_rightRoleChange,_curSelRoleIndex + 1, _rightView, _rightBtnState);
        }

        private void RefreshCenterRoleInfo()
        {
            var config = this._prefabDataList[this._curSelRoleIndex];
            _centerRoleChange.RefreshRoleSkin(config.GetEquip());
            _centerRoleChange.SetAbsEnabled(true);
        }

        private void RefreshLRRoleInfo(Text textName,SAUiRoleSkinChange roleChange,int roleDataIndex,GameObject view, CustomUiState state)
        {
            // At either end of the list the missing neighbour's view is hidden and its button set
            // to notClickable; at index 0, for example, the left side is off.
            if (roleDataIndex < 0 || roleDataIndex >= _prefabDataList.Count)
            {
                view.SetActive(false);
                state.Change("notClickable");
                return;
            }
            state.Change("clickable");
            var config = this._prefabDataList[roleDataIndex];
            Ex.textSetLocal(textName, config._nameLangId);
            var equips = config.GetEquip();
            roleChange.RefreshRoleSkin(equips);
            // Side previews use SetAbsEnabled(false), while the center preview uses true.
            roleChange.SetAbsEnabled(false);
            view.SetActive(true);
        }

        private void RefreshPerks()
        {
            _perkItem.gameObject.SetActive(false);
            foreach (var item in _perkItemList)
            {
                item.gameObject.SetActive(false);
            }
            
            // Perks are enumerated as non-generic DictionaryEntry pairs, and only the keys are
            // read, as perk ids.
            var perks = _prefabDataList[_curSelRoleIndex].GetPerks();
            var perkInUse = new HashSet<string>();
            // The headings go back to sibling positions 0 to n-1 in array order and are hidden;
            // each one is shown again only when a perk lands under it.
            for (int i = 0; i < _perksTitle.Length; ++i)
            {
                _perksTitle[i].SetSiblingIndex(i);
                _perksTitle[i].gameObject.SetActive(false);
            }
            int index = 0;
            foreach (System.Collections.DictionaryEntry kv in perks)
            {
                string perkStr = kv.Key as string;
                var perkData = Vals.Inst.getPerk(perkStr);
                // Perks that share a display name appear once, and ids with no perk data are
                // skipped.
                if(perkData != null && !perkInUse.Contains(perkData._gameName))
                {
                    if (_perkItemList.Count <= index)
                    {
                        var item = Instantiate(_perkItem, _perkItem.transform.parent);
                        _perkItemList.Add(item);
                    }
                    _perkItemList[index].SetText(Ex.local(perkData._gameName));

                    perkInUse.Add(perkData._gameName);

                    // The marker text in the icon name picks heading 0, 1 or 2, checked in that
                    // order. Each cell is placed right after its heading, so a later perk sits
                    // above earlier ones under the same heading.
                    if (perkData._icon.Contains("GaoDang"))
                    {
                        _perkItemList[index].transform.SetSiblingIndex(_perksTitle[0].GetSiblingIndex() + 1);
                        //active
                        _perksTitle[0].gameObject.SetActive(true);
                    }
                    else if (perkData._icon.Contains("ZhongDang"))
                    {
                        _perkItemList[index].transform.SetSiblingIndex(_perksTitle[1].GetSiblingIndex() + 1);
                        _perksTitle[1].gameObject.SetActive(true);
                    }
                    else if (perkData._icon.Contains("DiDang"))
                    {
                        _perkItemList[index].transform.SetSiblingIndex(_perksTitle[2].GetSiblingIndex() + 1);
                        _perksTitle[2].gameObject.SetActive(true);
                    }
                    else
                    {
                        // An icon with none of the markers leaves the cell hidden and index
                        // unchanged, so the next perk reuses that cell; the skipped perk's name
                        // still counts as used.
                        continue;
                    }
                    _perkItemList[index].gameObject.SetActive(true);
                    index++;
                }
            }
        }

        public void Hide()
        {
            // ui_destroy unregisters from Game_SaveLoad before Release is called.
            ui_destroy();
            Release();
        }

        public void BtnEquip()
        {
            // Only switches the visible tab; Refresh has already filled both tabs.
            _uiState.Change("selectEquip");
        }

        public void BtnPerk()
        {
            _uiState.Change("selectPerk");
        }

        /// <summary>
        /// num is a step from the current index, such as -1 or 1. A step that would leave the list
        /// is ignored, and a valid one closes open descriptions before redrawing.
        /// </summary>
        public void BtnChangeRole(int num)
        {
            if (_curSelRoleIndex + num < 0 || _curSelRoleIndex + num >= _prefabDataList.Count)
            {
                return;
            }

            _curSelRoleIndex += num;
            Game_ExFunc.closeAllDesc();
            Refresh();
        }

        public void BtnEnter()
        {
            SingletonUnity<SABattleManager>.Instance.EnterMode(_mode,_difficultyMode, _prefabDataList[_curSelRoleIndex]._id);
            // Analytics labels an id that Ex.isNull rejects as "self" and otherwise sends the id
            // itself.
            Game_ExFunc.sendGa("game", "seasonActivity", "rolePrefab", 
                _mode.ToString(), Ex.isNull(_prefabDataList[_curSelRoleIndex]._id) ? "self" : _prefabDataList[_curSelRoleIndex]._id);
            // This panel closes before the activity panel is destroyed.
            Hide();
            Glb<Ui_GameActivity>.Inst.ui_destroy();
        }

        public void BtnCancel()
        {
            Hide();
        }
    }
}
