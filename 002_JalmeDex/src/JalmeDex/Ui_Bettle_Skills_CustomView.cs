/*
 * Runs a panel, shown while game time is nearly stopped, where the player drags equipped skills
 * into a new order. Show loads the saved order for the current equip group, InitData turns that
 * mapping into an ordered skill list, and RefreshItem lays out the tiles. OnEndDrag shifts
 * entries, updates the mapping and tweens the tiles, then rebinds them after the tween. btnUse
 * saves the mapping and restores normal time; BtnClose restores time without saving. The Steam
 * build uses its own tiles and positions captured from the scene, while other builds use the
 * root's layout for four, five or six skills.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// One equip slot: equipIndex is the slot number from 0 to 5, the skill key is equipIndex + 1,
    /// and skill is null for an empty slot.
    /// </summary>
    public class EquipCustomData
    {
        public int equipIndex;
        public Game_RoleSkill skill;
    }

    public class Ui_Battle_Skills_CustomView : MonoBehaviour
    {
        [SerializeField]
        Ui_Battle_Skills _root;
        [SerializeField]
        Ui_Battle_Skills_CustomView_Item[] _items;
       

        [SerializeField]
        Ui_Battle_Skills_CustomView_Item[] _steam_items;
        /// <summary>
        /// Six entries each, one per Steam tile, filled in Awake.
        /// </summary>
        Vector3[] _steamItemPos = new Vector3[6];
        Vector3[] _steamItemAngle = new Vector3[6];
        Vector3[] _steamItemScale = new Vector3[6];
        Text[] _lsTextIndex = new Text[6];

        /// <summary>
        /// Skills in display order with empty slots dropped; its count picks the layout.
        /// </summary>
        List<EquipCustomData> _equipCustomDataList = new List<EquipCustomData>(6);
        [SerializeField]
        RectTransform rRectDrag;

        RectTransform rRectTrans;
        bool _isDrag;
        bool _isAnimating;
        /// <summary>
        /// Indexed by equip slot; each value is that slot's display position, or -1 when it is
        /// unset.
        /// </summary>
        int[] _equipCustomIndex;

        
        void Awake()
        {
            rRectTrans = GetComponent<RectTransform>();

            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
                // The serialized Steam tiles are reversed once. Then each tile's parent position,
                // rotation and scale, and the tile's txt_idx label, are captured in the reversed
                // order.
                _steam_items = _steam_items.Reverse().ToArray();
                for (int i = 0; i < _steam_items.Length; i++)
                {
                    var item = _steam_items[i];
                    var _tr = item.transform.parent;
                    _steamItemPos[i] = _tr.transform.localPosition;
                    _steamItemAngle[i] = _tr.transform.localEulerAngles ;
                    _steamItemScale[i] = _tr.transform.localScale;

                    _lsTextIndex[i] = item.transform.Find("txt_idx").GetComponent<Text>();
                }
            }
        }

        public void Show()
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null)
            {
                return;
            }

            // Time is nearly stopped while the panel is open; the tweens below use SetUpdate(true)
            // so they run on unscaled time.
            Game_ExFunc.timeScaleSet(0.0001f);
            rRectDrag.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
            _isDrag = false;
            _isAnimating = false;
            // The mapping is reloaded from the save on every Show, so unsaved changes from a
            // closed panel are dropped.
            InitData(Game_SaveLoad.GetEquipCustomIndex(Game_SaveLoad.rwCurEquipGroupIndex));
            RefreshItem();
        }

        Ui_Battle_Skills_CustomView_Item[] Get_Ui_Battle_Skills_CustomView_Item()
        {
            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
                return _steam_items;
            }
            return _items;
        }

        Vector3[] GetItemPos()
        {
            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
               return _steamItemPos;
            }
            return Get_Ui_Battle_SkillLayout()._posList;
        }

        Vector3[] GetItemAngle()
        {
            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
                return _steamItemAngle;
            }
            return Get_Ui_Battle_SkillLayout()._angleList;
        }

        Vector3[] GetItemScale()
        {
            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
                return _steamItemScale;
            }
            return Get_Ui_Battle_SkillLayout()._scaleList;
        }

        /// <summary>
        /// Up to four skills use the four-slot layout, five use the five-slot layout, and more use
        /// the six-slot layout. It reads the list count, so it must be called after InitData.
        /// </summary>
        Ui_Battle_SkillLayout Get_Ui_Battle_SkillLayout()
        {
            Ui_Battle_SkillLayout layout = null;
            if (_equipCustomDataList.Count <= 4)
            {
                layout = _root.rBtnLayout4;
            }
            else if (_equipCustomDataList.Count == 5)
            {
                layout = _root.rBtnLayout5;
            }
            else
            {
                layout = _root.rBtnLayout6;
            }

            return layout;
        }

        public void InitData(int[] customData)
        {
            var skills = Game_Level.rwInst.rPlayer.rRtSkills;
            _equipCustomDataList.Clear();

            // A null mapping is replaced with all -1, which leaves every position to the fill
            // pass.
            _equipCustomIndex = customData;
            if (_equipCustomIndex == null)
            {
                _equipCustomIndex = new int[6];
                for (int i = 0; i < _equipCustomIndex.Length; i++)
                {
                    _equipCustomIndex[i] = -1;
                }
            }

            for (int i = 0; i < 6; i++)
            {
                // Skills are keyed 1 to 6; missing keys give null skills, which are kept here and
                // filtered out later.
                var skill = skills.getVal(i + 1, null);
                EquipCustomData data = new EquipCustomData() { equipIndex = i, skill = skill };
                _equipCustomDataList.Add(data);
            }

            var tempList = new EquipCustomData[6];
            for (int i = 0; i < 6; i++)
            {
                // First pass: for display position i, take the slot whose stored position is i, if
                // that slot holds a skill. It is then nulled out so it cannot be placed twice.
                var index = _equipCustomIndex.findIndex((val) => { return val == i; });
                if (index != -1)
                {
                    if (_equipCustomDataList[index] != null && _equipCustomDataList[index].skill != null)
                    {
                        tempList[i] = _equipCustomDataList[index];
                        _equipCustomDataList[index] = null;
                    }
                }
            }

            for (int i = 0; i < 6; i++)
            {
                // Second pass: each position still empty takes the first unplaced skill in slot
                // order, and the loop stops once none remain.
                if (tempList[i] == null || tempList[i].skill == null)
                {
                    var index = _equipCustomDataList.FindIndex((val) => { return val != null && val.skill != null; });
                    if (index > -1)
                    {
                        tempList[i] = _equipCustomDataList[index];
                        _equipCustomDataList[index] = null;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // The last pass compacts the result. Example: the mapping [1,0,-1,-1,-1,-1] with
            // skills in slots 0, 1 and 3 gives slot 1, slot 0, slot 3.
            _equipCustomDataList.Clear();
            for (int i = 0; i < tempList.Length; i++)
            {
                if (tempList[i] != null && tempList[i].skill != null)
                {
                    _equipCustomDataList.Add(tempList[i]);
                }
            }
        }

        public void RefreshItem()
        {
            var pos = GetItemPos();
            var angle = GetItemAngle();
            var scale = GetItemScale();
            var items = Get_Ui_Battle_Skills_CustomView_Item();
            for (int i = 0; i < items.Length; i++)
            {
                // Tiles past the skill count are hidden.
                if (i >= _equipCustomDataList.Count)
                {
                    items[i].gameObject.SetActive(false);
                }
                else
                {
                    items[i].gameObject.SetActive(true);
                    items[i].Show(_equipCustomDataList[i]);

                    Transform tr = items[i].transform.parent;
                    // Running tweens are stopped without completing, so the snap to the layout
                    // below takes effect.
                    tr.DOKill(false);
                    Vector3 p = pos[i];
                    Vector3 a = angle[i];
                    Vector3 s = scale[i];
                    tr.localPosition = p;
                    tr.localEulerAngles = a;
                    tr.localScale = s;

                    if (Vals.Inst._versionType._curVersion == versionType.Steam)
                    {
                        if (_equipCustomDataList[i].skill != null)
                        {
                            // Steam labels show 1-based positions.
                            _lsTextIndex[i].text = (i + 1).ToString();
                        }
                    }
                }
            }
        }

        public void OnBeginDrag(Ui_Battle_Skills_CustomView_Item item, PointerEventData eventData)
        {
            // Only one drag runs at a time; a second pointer's drag is ignored, and no drag starts
            // until the previous reorder has been rebound.
            if (_isDrag || _isAnimating)
            {
                return;
            }
            _isDrag = true;

            // The dragged tile's icon and frame are hidden and copied onto the rRectDrag ghost,
            // which is matched to the tile's rotation and scale.
            rRectDrag.gameObject.SetActive(true);
            item._icon.gameObject.SetActive(false);
            item._quality.gameObject.SetActive(false);
            rRectDrag.uiImage("icon").sprite = item._icon.sprite;
            rRectDrag.uiImage("frame").sprite = item._quality.sprite;
            rRectDrag.transform.eulerAngles = item.transform.parent.eulerAngles;
            rRectDrag.transform.localScale = item.transform.parent.localScale;

        }

        public void OnEndDrag(Ui_Battle_Skills_CustomView_Item item, PointerEventData eventData)
        {
            // Ghost and tile visuals are restored on every drag end. A reorder happens only when
            // the tile is released over another tile and no reorder animation is running.
            _isDrag = false;
            rRectDrag.gameObject.SetActive(false);
            item._icon.gameObject.SetActive(true);
            item._quality.gameObject.SetActive(true);

            if (!_isAnimating && eventData.pointerEnter != null && eventData.pointerEnter.GetComponent<Ui_Battle_Skills_CustomView_Item>())
            {
                if (item.gameObject != eventData.pointerEnter)
                {
                    var eItem = eventData.pointerEnter.GetComponent<Ui_Battle_Skills_CustomView_Item>();
                    var itemData = _equipCustomDataList[item._index];
                    float time = 0.5f;

                    var trDrag = item.transform.parent as RectTransform;
                    // Any running tween on the dragged tile is completed first; then the tile
                    // jumps to the target slot and grows from zero scale.
                    trDrag.DOKill(true);
                    trDrag.anchoredPosition = (eItem.transform.parent as RectTransform).anchoredPosition;
                    trDrag.localEulerAngles = eItem.transform.parent.localEulerAngles;
                    trDrag.localScale = Vector3.zero;
                    trDrag.DOScale(eItem.transform.parent.localScale, time).SetUpdate(true).SetEase(Ease.OutBack);

                    var pos = GetItemPos();
                    var angle = GetItemAngle();
                    var scale = GetItemScale();
                    var items = Get_Ui_Battle_Skills_CustomView_Item();


                    // Moving from a lower to a higher position shifts each entry between them down
                    // by one; the other direction shifts them up. Example: dragging position 1
                    // onto 3 moves entries 2 and 3 to 1 and 2, and the dragged entry lands at 3.
                    if (item._index < eItem._index)
                    {
                        for (int i = item._index + 1; i <= eItem._index; i++)
                        {
                            Transform tr = items[i].transform.parent;
                            tr.DOKill(false);
                            Vector3 p = pos[i - 1];
                            Vector3 a = angle[i - 1];
                            Vector3 s = scale[i - 1];
                            tr.DOLocalMove(p, time).SetUpdate(true).SetEase(Ease.OutBack); ;
                            tr.DOLocalRotate(a, time).SetUpdate(true).SetEase(Ease.OutBack); ;
                            tr.DOScale(s, time).SetUpdate(true).SetEase(Ease.OutBack); ;
                            _equipCustomDataList[i - 1] = _equipCustomDataList[i];
                            // The mapping follows each shifted entry to its new position.
                            _equipCustomIndex[_equipCustomDataList[i - 1].equipIndex] = i - 1;
                        }
                    }
                    else
                    {
                        for (int i = item._index - 1; i >= eItem._index; i--)
                        {
                            Transform tr = items[i].transform.parent;
                            tr.DOKill(false);
                            Vector3 p = pos[i + 1];
                            Vector3 a = angle[i + 1];
                            Vector3 s = scale[i + 1];
                            tr.DOLocalMove(p, time).SetUpdate(true).SetEase(Ease.OutBack); ;
                            tr.DOLocalRotate(a, time).SetUpdate(true).SetEase(Ease.OutBack); ;
                            tr.DOScale(s, time).SetUpdate(true).SetEase(Ease.OutBack); ;
                            _equipCustomDataList[i + 1] = _equipCustomDataList[i];
                            _equipCustomIndex[_equipCustomDataList[i + 1].equipIndex] = i + 1;
                        }
                    }

                    // The dragged entry's slot gets the target position last, after the shifted
                    // entries have been updated.
                    _equipCustomIndex[item._data.equipIndex] = eItem._index;
                    _equipCustomDataList[eItem._index] = itemData;

                    // Blocks new drags and reorders for the tween time; RefreshItem then rebinds
                    // the tiles to the reordered list and snaps them to the layout.
                    _isAnimating = true;
                    Ex.delayCallAbs(time, delegate ()
                    {
                        _isAnimating = false;
                        RefreshItem();
                    });
                }
            }
        }

        public void OnDrag(Ui_Battle_Skills_CustomView_Item item, PointerEventData eventData)
        {
            if (!_isDrag)
            {
                return;
            }

            var camera = Glb<Game_CamMgr>.Inst.rCam;
            // The ghost follows the pointer, converted into the root's rect through the game
            // camera.
            rRectDrag.anchoredPosition = Ex.screenToUi(eventData.position, camera, _root.rRectTrans);
        }

        public void btnUse()
        {
            // Saves the mapping for the current equip group before closing and restoring time
            // scale 1.
            Game_SaveLoad.SetEquipCustomIndex(Game_SaveLoad.rwCurEquipGroupIndex, _equipCustomIndex);
            _root.ui_btn_CloseCustomView();
           
            Game_ExFunc.timeScaleSet(1f);
        }

        public void btnReset()
        {
            // All -1 makes InitData place skills in slot order; nothing is saved until btnUse.
            _equipCustomIndex = new int[6];
            for (int i = 0; i < _equipCustomIndex.Length; i++)
            {
                _equipCustomIndex[i] = -1;
            }

            InitData(_equipCustomIndex);
            RefreshItem();
        }

        public void BtnClose()
        {
            // Closes without saving; the next Show reloads the saved mapping.
            _root.ui_btn_CloseCustomView();
            Game_ExFunc.timeScaleSet(1f);
        }
    }
}
