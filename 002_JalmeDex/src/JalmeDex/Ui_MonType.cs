/*
 * Fills and places a floating property panel for a role: a name line, one cell per entry of
 * _MonTypes, an arrow or shadow chosen by posId, and a row of status icons. Two SetPropertiesShow
 * overloads share the same cell logic. The scene overload reads a live Game_Role and remembers
 * bosses in _boss so Show can rebuild icons. The backpack overload takes a property array and
 * always uses monster icon filtering. Cells are cloned from the _monCell template when too few
 * exist and reused on later calls, with properties split across the two _monFrame columns.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    public class Ui_MonType : MonoBehaviour
    {
        /// <summary>
        /// Index 0 is shown for posId 0. Index 1 is shown for other positions, where it is moved to
        /// endP and rotated from its offset to _monPot.
        /// </summary>
        [SerializeField] GameObject[] ui_arrows;
        [SerializeField] Transform _monPot;

        /// <summary>
        /// Per-posId panel position; an index past the array end leaves the position as it is.
        /// _panelRot below works the same way for rotation.
        /// </summary>
        [SerializeField] Vector3[] _panelPos;
        [SerializeField] Quaternion[] _panelRot;


        /// <summary>
        /// Two cell columns. In [0], child 0 is never filled and properties 0–6 go to children 1–7.
        /// In [1], properties from 7 on go to children 0 upward.
        /// </summary>
        [SerializeField] private RectTransform[] _monFrame;

        [SerializeField] private RectTransform _exStatusCell;

        /// <summary>
        /// Key-to-sprite table used by showIcon.
        /// </summary>
        [SerializeField] ExStatusType[] _statusTypeIcons;

        private List<RectTransform> _listCell = new List<RectTransform>();
        /// <summary>
        /// Icon cells cloned by showIcon and destroyed at the start of its next call.
        /// </summary>
        private List<GameObject> _exStatusCells = new List<GameObject>();

        [System.Serializable]
        private class ExStatusType
        {
            public eExShowUIStatus type;
            public Sprite sprite;
        }

        [SerializeField] RectTransform _propPanel;
        [SerializeField] GameObject _shadow;
        [SerializeField] RectTransform _monCell;
        [SerializeField] Text _name;
        /// <summary>
        /// Properties to display, in order; its length decides how many cells must exist.
        /// </summary>
        [SerializeField] eRolePropType[] _MonTypes;

        /// <summary>
        /// 场景中显示角色属性
        /// </summary>
        /// <param name="role"></param>
        /// <param name="endP"></param>
        /// <param name="posId"></param>
        public void SetPropertiesShow(Game_Role role, Vector3 endP, int posId = 0)
        {
            // Scene variant: values come from role.getFData(false) and Ex.getProp with the role
            // itself. Here the object is passed to Ex_GameObject.to with false, whereas the
            // backpack variant activates itself; Show passes true.
            Game_Role_Property[] Data = role.getFData(false);
            string name = role.rGameName;

            CommonCode.Ex_GameObject.to(base.gameObject, false);
            //创建角色属性UI显示框
            if (this._monFrame[0].childCount + this._monFrame[1].childCount < this._MonTypes.Length)
            {
                // The "- 1" discounts the template from the existing count. Example: 12 types,
                // frame 0 holding only the template and frame 1 empty gives no = 12. Seven clones
                // bring frame 0 to 8 children and no down to 5, and five clones then go into frame
                // 1. The while loop only advances if _monCell.parent is _monFrame[0], since only
                // then does that child count grow.
                int no = this._MonTypes.Length - (this._monFrame[0].childCount + this._monFrame[1].childCount - 1);
                CommonCode.Ex_GameObject.to(this._monCell.gameObject, false);
                while (this._monFrame[0].childCount < 8)
                {
                    UnityEngine.Object.Instantiate(this._monCell.gameObject, this._monCell.parent);
                    no--;
                }
                for (int i = 0; i < no; i++)
                {
                    UnityEngine.Object.Instantiate(this._monCell.gameObject, this._monFrame[1].transform);
                }
            }

            CommonCode.Ex.textSetLocal(this._name, name, LangPack.rFontS);
            CommonCode.Ex.uiUpdateGeometry(this._name);

            for (var i = 0; i < this._MonTypes.Length; i++)
            {
                eRolePropType type = this._MonTypes[i];
                // Each type's localized name splits on '$' into a label and a format string.
                // Without a second part the format defaults to "{0:#0}", so 1234.6 shows as
                // "1235". A type with no name is logged and its cell left untouched this call.
                float val = Ex.getProp(Data, type, role);
                string typeName = Vals_PropDesc.Inst.getPropTypeName(type.ToString());
                if (CommonCode.Ex.isNull(typeName))
                {
                    CommonCode.Ex.log(type.ToString(), default);
                    continue;
                }
                string[] pathParts = CommonCode.Ex.local(typeName).Split('$');

                // i from 0 to 6 maps to _monFrame[0] children 1–7, and i from 7 up maps to
                // _monFrame[1] children 0 up; e.g. i = 9 uses _monFrame[1].GetChild(2).
                var monCell = (i < 7) ? this._monFrame[0].GetChild(i + 1) : this._monFrame[1].GetChild(i - 7);
                CommonCode.Ex.textSet(CommonCode.Ex.uiText(monCell, "name"), pathParts[0], LangPack.rFontS);
                // Values above one billion are cast to long and shortened by toKMBStr before
                // formatting; smaller values are formatted as float.
                if (val > 1000000000)
                {
                    CommonCode.Ex.textSet(CommonCode.Ex.uiText(monCell, "val"), string.Format(pathParts.getVal(1, "{0:#0}"), CommonCode.Ex.toKMBStr((long)val)), LangPack.rFontS);
                }
                else
                {
                    CommonCode.Ex.textSet(CommonCode.Ex.uiText(monCell, "val"), string.Format(pathParts.getVal(1, "{0:#0}"), val), LangPack.rFontS);
                }
                CommonCode.Ex.uiUpdateGeometry(CommonCode.Ex.uiText(monCell, "name"));
                CommonCode.Ex.uiUpdateGeometry(CommonCode.Ex.uiText(monCell, "val"));

                monCell.gameObject.SetActive(true);
            }

            // Rebuilds both columns now so their sizes reflect the new texts within this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this._monFrame[0]);
            LayoutRebuilder.ForceRebuildLayoutImmediate(this._monFrame[1]);

            // posId 0 places the panel at anchored position endP with the shadow and arrow 0.
            if (posId == 0)
            {

                _shadow.SetActive(true);

                if (_panelPos.Length > posId)
                {
                    this._propPanel.localPosition = _panelPos[posId];
                }
                if (_panelRot.Length > posId)
                {
                    this._propPanel.localRotation = _panelRot[posId];
                }
                base.transform.GetComponent<RectTransform>().anchoredPosition = endP;
                if (ui_arrows.Length > posId)
                {
                    CommonCode.Ex_GameObject.to(ui_arrows[1], false);
                }
                if (ui_arrows.Length > posId)
                {
                    CommonCode.Ex_GameObject.to(ui_arrows[0], true);
                }

            }
            else
            {
                _shadow.SetActive(false);

                // Arrow 1 is placed at world position endP, and its anchored offset from _monPot
                // gives dir, with ang = -(90 + SignedAngle(dir, left)). A dir pointing left gives
                // -90. A dir pointing up gives SignedAngle 90 and so -180.
                ui_arrows[1].transform.position = endP;
                var dir = (ui_arrows[1].transform as RectTransform).anchoredPosition - (this._monPot as RectTransform).anchoredPosition;
                var left = Vector2.left;
                float ang = (90 + Vector2.SignedAngle(dir, left)) * -1;
                ui_arrows[1].transform.localEulerAngles = new Vector3(0, 0, ang);

                if (_panelPos.Length > posId)
                {
                    this._propPanel.localPosition = _panelPos[posId];
                }
                if (_panelRot.Length > posId)
                {
                    this._propPanel.localRotation = _panelRot[posId];
                }
                if (ui_arrows.Length > posId)
                {
                    CommonCode.Ex_GameObject.to(ui_arrows[1], true);
                }
                if (ui_arrows.Length > posId)
                {
                    CommonCode.Ex_GameObject.to(ui_arrows[0], false);
                }
            }

            // _boss keeps the last boss shown so Show can rebuild its icons; a non-boss role
            // clears it.
            if (role.rMisc._roleType == eRoleType.boss)
            {
                this._boss = role;
            }
            else
            {
                this._boss = null;
            }
            showIcon(role.rMisc._roleType);
        }

        private Game_Role _boss = null;

        /// <summary>
        /// 背包显示角色属性
        /// </summary>
        /// <param name="roleData"></param>
        /// <param name="name"></param>
        /// <param name="endP"></param>
        /// <param name="posId"></param>
        public void SetPropertiesShow(Game_Role_Property[] roleData, string name, Vector3 endP, int posId)
        {
            // Backpack variant: activates itself and reads values with GetPropType.noLimit and no
            // role. Cell creation, formatting and index mapping match the scene variant.
            base.gameObject.SetActive(true);
            //创建角色属性UI显示框
            if (this._monFrame[0].childCount + this._monFrame[1].childCount < this._MonTypes.Length)
            {
                int no = this._MonTypes.Length - (this._monFrame[0].childCount + this._monFrame[1].childCount - 1);
                CommonCode.Ex_GameObject.to(this._monCell.gameObject, false);
                while (this._monFrame[0].childCount < 8)
                {
                    UnityEngine.Object.Instantiate(this._monCell.gameObject, this._monCell.parent);
                    no--;
                }
                for (int i = 0; i < no; i++)
                {
                    UnityEngine.Object.Instantiate(this._monCell.gameObject, this._monFrame[1].transform);
                }
            }
            CommonCode.Ex.textSetLocal(this._name, name, LangPack.rFontS);
            CommonCode.Ex.uiUpdateGeometry(this._name);

            for (var i = 0; i < this._MonTypes.Length; i++)
            {
                eRolePropType type = this._MonTypes[i];
                float val = Ex.getProp(roleData, type, GetPropType.noLimit, null);

                string typeName = Vals_PropDesc.Inst.getPropTypeName(type.ToString());
                if (CommonCode.Ex.isNull(typeName))
                {
                    CommonCode.Ex.log(type.ToString(), default);
                    continue;
                }
                string[] pathParts = CommonCode.Ex.local(typeName).Split('$');
                var monCell = (i < 7) ? this._monFrame[0].GetChild(i + 1) : this._monFrame[1].GetChild(i - 7);
                CommonCode.Ex.textSet(CommonCode.Ex.uiText(monCell, "name"), pathParts[0], LangPack.rFontS);                   // 角色属性名称显示
                if (val > 1000000000)
                {
                    CommonCode.Ex.textSet(CommonCode.Ex.uiText(monCell, "val"), string.Format(pathParts.getVal(1, "{0:#0}"), CommonCode.Ex.toKMBStr((long)val)), LangPack.rFontS); ;
                }
                else
                {
                    CommonCode.Ex.textSet(CommonCode.Ex.uiText(monCell, "val"), string.Format(pathParts.getVal(1, "{0:#0}"), val), LangPack.rFontS); ;
                }
                CommonCode.Ex.uiUpdateGeometry(CommonCode.Ex.uiText(monCell, "name"));
                CommonCode.Ex.uiUpdateGeometry(CommonCode.Ex.uiText(monCell, "val"));
                monCell.gameObject.SetActive(true);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(this._monFrame[0]);
            LayoutRebuilder.ForceRebuildLayoutImmediate(this._monFrame[1]);

            // Only posId above 0 moves anything. With posId 0, the panel, arrows, shadow and endP
            // keep their previous state.
            if (posId > 0)
            {
                _shadow.SetActive(false);
                ui_arrows[1].transform.position = endP;
                var dir = (ui_arrows[1].transform as RectTransform).anchoredPosition - (this._monPot as RectTransform).anchoredPosition;
                var left = Vector2.left;
                float ang = (90 + Vector2.SignedAngle(dir, left)) * -1;
                ui_arrows[1].transform.localEulerAngles = new Vector3(0, 0, ang);

                if (_panelPos.Length > posId)
                {
                    this._propPanel.localPosition = _panelPos[posId];
                }
                if (_panelRot.Length > posId)
                {
                    this._propPanel.localRotation = _panelRot[posId];
                }
                if (ui_arrows.Length > posId)
                {
                    CommonCode.Ex_GameObject.to(ui_arrows[1], true);
                }
                if (ui_arrows.Length > posId)
                {
                    CommonCode.Ex_GameObject.to(ui_arrows[0], false);
                }
            }

            // Icons always use the monster filter here, and _boss is not changed.
            showIcon(eRoleType.mon);
        }

        /// <summary>
        /// Signed angle between the two directions after both are flattened onto the plane
        /// perpendicular to axis. Example: dirA (1,0,0), dirB (0,1,0) and axis (0,0,1) give a cross
        /// product (0,0,1), a positive dot product and so +90; swapping dirA and dirB gives -90.
        /// </summary>
        private float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
        {
            // 从自身移除这些运行的向量，所以我们只
            // 处理垂直于轴的向量。
            dirA = dirA - Vector3.Project(dirA, axis);
            dirB = dirB - Vector3.Project(dirB, axis);

            // 获取这些垂直向量之间的有符号角度，
            // 并返回它。用户选取的轴向量决定了
            // 根据右手规则，什么是正方向，什么是负方向。
            return Vector3.Angle(dirA, dirB) * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
        }

        /// <summary>
        /// Builds one cloned cell per entry of Game_GlbRtData.rwUIShowDict. ghost_mon entries
        /// appear only for monsters and ghost_boss only for bosses, while any other key always gets
        /// a cell. Every Image inside a cell receives the sprite whose _statusTypeIcons entry
        /// matches the key.
        /// </summary>
        private void showIcon(eRoleType roleType)
        {
            foreach (var item in this._exStatusCells)
            {
                CommonCode.Ex_GameObject.safeDestory(item);
            }

            if (Game_GlbRtData.rwUIShowDict.Count > 0)
            {
                using var Enumerator = Game_GlbRtData.rwUIShowDict.GetEnumerator();
                while (Enumerator.MoveNext())
                {
                    var item = Enumerator.Current;

                    switch (item.Key)
                    {
                        case eExShowUIStatus.ghost_mon:
                            if (roleType != eRoleType.mon)
                            {
                                // This continue moves on to the next dictionary entry, skipping
                                // the cell for it.
                                continue;
                            }
                            break;
                        case eExShowUIStatus.ghost_boss:
                            if (roleType != eRoleType.boss)
                            {
                                continue;
                            }
                            break;
                    }

                    GameObject cell = UnityEngine.Object.Instantiate(this._exStatusCell.gameObject, this._exStatusCell.parent);
                    this._exStatusCells.Add(cell);
                    var images = cell.GetComponentsInChildren<Image>();
                    foreach (var image in images)
                    {
                        var icon = CommonCode.Ex.find(_statusTypeIcons, one => one.type == item.Key).sprite;
                        image.sprite = icon;
                    }

                    cell.to(true);
                }
            }
        }

        public void Show()
        {
            // Icons are rebuilt only when the last scene role was a boss; otherwise the existing
            // cells stay.
            if (this._boss)
            {
                showIcon(this._boss.rMisc._roleType);
            }
            
            base.gameObject.to(true);
        }

        public void Hide()
        {
            base.gameObject.to(false);
        }
    }
}
