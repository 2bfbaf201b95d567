/*
 * Shows one expandable property row in a list owned by Ui_Forge_PropView, either a random property
 * with value ranges per cell or a rebuild property. Each row's Y is its predecessor's Y plus
 * _offPosY plus that row's TransPosY, the negative of its current height. Expanding or collapsing
 * one row therefore pushes every later row. Show and Hide swap the _hide and _show panels; in
 * random mode the range cells tween while later rows, flagged _isMove, re-place themselves each
 * Update. Init must come first, as it runs the one-time caching.
 */
using CommonCode;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 随机属性每条目
    /// </summary>
    public class Ui_Forge_PropItem : MonoBehaviour
    {
        [SerializeField] Ui_Forge_PropView _uiPropView;
        [SerializeField] RectTransform _hide;
        [SerializeField] RectTransform _show;
        [SerializeField] Text _hideMsg ;//描述
        [SerializeField] Text _showMsg;//描述

        /// <summary>
        /// Range cells whose anchored positions at first Init become the expanded targets; at most
        /// three, the size of _movePos.
        /// </summary>
        [SerializeField] RectTransform[] _cellRect;
        [SerializeField] Text[] _cellMsg;//范围

        [SerializeField] float _initPosY;//初始的Y坐标
        [SerializeField] float _offPosY;//物体之间的偏移

        private RectTransform _rect;
        private List<Tweener> _listTweener = new List<Tweener>();
        /// <summary>
        /// Negative height this row currently takes up; the next row's Move adds it to find its own
        /// Y.
        /// </summary>
        private float _tranPosY;//整体需移动的高度
        /// <summary>
        /// Expanded positions of the range cells, captured once in _Awake.
        /// </summary>
        private Vector3[] _movePos = new Vector3[3];
        private int _selfIndex;//在列表里的下标
        private bool isInit;//是否已初始化
        private string[] _cellMsgTitle = { "ui_help_ProMsgTitle1", "ui_help_ProMsgTitle2", "ui_help_ProMsgTitle3" };
        /// <summary>
        /// False while a random-mode show or hide tween runs; Update then tracks _tranPosY from the
        /// animating cell.
        /// </summary>
        private bool _isOver = true;


        private float tweenTime = 0.3f;

        public float InitPosY { get { return _initPosY; } }
        public float OffPosY { get { return _offPosY; } }
        public float TransPosY { get { return _tranPosY; } }

        private bool _isRebuild;
        [SerializeField] ui_tool_groupChange _uiGroup;

        /// <summary>
        /// Not named Awake, so Unity does not call it; Init runs it lazily so the cached positions
        /// exist before the first Init.
        /// </summary>
        void _Awake()
        {
            for (int i = 0; i < _cellRect.Length; i++)
            {
                _movePos[i] = _cellRect[i].anchoredPosition;
            }
            _tranPosY = -_hide.sizeDelta.y;            
            _rect = GetComponent<RectTransform>();
            isInit = true;
        }

        /// <summary>
        /// index is the row's position in the view's m_listItem and drives which rows Move and
        /// Show/Hide affect.
        /// </summary>
        public void Init(string id, int index, bool isRebuild = false)
        {
            _isRebuild = isRebuild;
            if (!isInit)
            {
                _Awake();
            }
            _selfIndex = index;
            // Resets the collapsed height to 70 on every Init; rebuild mode later resizes it to
            // fit its text.
            _hide.sizeDelta = new Vector2(_hide.sizeDelta.x, 70);
            _tranPosY = -_hide.sizeDelta.y;
            _hide.gameObject.SetActive(true);
            _show.gameObject.SetActive(false);

            // Selects group 1 for rebuild rows and 0 for random rows, together with the matching
            // line spacing and alignment below.
            _uiGroup.changeToID(_isRebuild ? 1 : 0);
            _hideMsg.lineSpacing = _isRebuild ? 1 : 0.8f;
            _showMsg.lineSpacing = _isRebuild ? 1 : 0.8f;

            _hideMsg.alignment = _isRebuild ? TextAnchor.UpperLeft : TextAnchor.MiddleLeft;
            _showMsg.alignment = _isRebuild ? TextAnchor.UpperLeft : TextAnchor.MiddleLeft;

            if (_isRebuild)
            {
                GetRebuildProp(id);
            }
            else
            {
                GetRandPropDes(id);
            }
        }


        /// <summary>
        /// The optional "(a b)" part of the description is removed and parsed as offset a and
        /// factor k = b. Without it, k stays 1 and offset 0.
        /// </summary>
        private void GetRandPropDes(string id)
        {
            var data = Vals.Inst.getItemRandProp(id);
            string desc = data._desc.local();
            float k = 1;
            float offset = 0;
            int index = desc.IndexOf("(");//计算器前缀
            if (index >= 0)//存在
            {
                int index2 = desc.IndexOf(")");//计算器结束
                string s;
                s = desc.Substring(index, index2 - index + 1);//计算公式
                desc = desc.Replace(s, "");
                s = s.Substring(1, s.Length - 2);
                string[] ss = s.Split(' ');
                offset = ss.getVal(0, 0f);
                k = ss.getVal(1, 0f);
            }

            // Each pass takes the first "{...}" placeholder, fills the range cells from it, and
            // replaces every copy of it with a coloured "#". The loop ends when no "{" is left.
            while (true)
            {
                #region 描述
                int index1 = desc.IndexOf("{");//属性值前缀
                if (index1 < 0)
                    break;
                int index2 = desc.IndexOf("}");//属性值结束
                string desc1 = desc.Substring(index1, index2 - index1 + 1);
                string prefix = "";
                // A "+" inside the placeholder is kept in front of the "#"; signs are removed from
                // the format used for the ranges.
                if (desc1.IndexOf("+") >= 0)
                {
                    prefix = "+";
                }
                string s = desc1.Replace("+", "");
                s = s.Replace("-", "");//去掉正负号
                // One cell per value range, up to the number of cells. With offset 5, k 2, range 1
                // to 3 and format "{0}", the cell reads "(7-11)". A later placeholder overwrites
                // the same cells.
                for (int i = 0; i < data._valRange.Length; i++)
                {
                    if (i >= _cellMsg.Length)
                        break;
                    _sb.Clear();
                    var minMax = data._valRange[i];
                    _sb.Append("(");
                    _sb.Append(string.Format(s, offset + minMax._min * k));
                    _sb.Append("-");
                    _sb.Append(string.Format(s, offset + minMax._max * k));
                    _sb.Append(")");
                    CommonCode.Ex.textSet(_cellMsg[i], _sb.ToString(), CommonCode.LangPack.rFontS);
                }
                // Replace swaps every occurrence, so the next IndexOf("{") moves on to a different
                // placeholder.
                desc = desc.Replace(desc1, prefix + "<color=#dd4936>#</color>");
                CommonCode.Ex.textSet(_hideMsg, desc, CommonCode.LangPack.rFontS);
                CommonCode.Ex.textSet(_showMsg, desc, CommonCode.LangPack.rFontS);
                #endregion

            }

            
        }


        /// <summary>
        /// Localizes "rb_desc_" plus id and fills its {0} according to which rebuildId name the id
        /// contains. It then prefixes the localized rebuild title and refits the panels.
        /// </summary>
        private void GetRebuildProp(string id)
        {
            string desc = id;
			desc = ("rb_desc_" + id).local();

            // Suit entries show no value, so the ":{0}" slot is removed.
            if (id.Contains(rebuildId.ex_suit.ToString()))
            {
                desc = desc.Replace(":{0}", "");
            }
            else if (id.Contains(rebuildId.dataMainChange_wp.ToString()))
            {
                // Lists the affected property names: each entry's first comma field becomes
                // "prop_" plus that field, is localized, and is cut at '$'. Names are joined with
                // "、".
                string[] strs = Vals_Rebuild.Inst.GetRebuildProp(id)._typeStrs;
                string s = "";
                for (int j = 0; j < strs.Length; j++)
                {
                    if (j < strs.Length-1)
                    {
                        s += ("prop_" + strs[j].Split(',')[0]).local().Split('$')[0] + "、";
                    }
                    else
                    {
                        s += ("prop_" + strs[j].Split(',')[0]).local().Split('$')[0];
                    }
                }
                desc = desc.Replace("{0}", "<color=#ee4604>" + s + "</color>");
            }
            else if (id.Contains(rebuildId.ex_randPropPool.ToString()))
            {
                // Here each type string is itself the localization key; names are joined with "、".
                string[] strs = Vals_Rebuild.Inst.GetRebuildProp(id)._typeStrs;
                string s = "";
                for (int j = 0; j < strs.Length; j++)
                {
                    if (j < strs.Length - 1)
                    {
                        s += (strs[j]).local() + "、";
                    }
                    else
                    {
                        s += (strs[j]).local();
                    }
                }
                desc = desc.Replace("{0}", "<color=#ee4604>" + s + "</color>");
            }
            else
            {
                //数值显示的
                float min = Vals_Rebuild.Inst.GetPropValForDesc(id, 0);
                float max = Vals_Rebuild.Inst.GetPropValForDesc(id, 1);
                string[] strs = desc.Split('{');
                Dictionary<string, string> _dic = new Dictionary<string, string>();
                //拿出多个{XXX}
                for (int j = 1; j < strs.Length; j++)
                {
                    string format = strs[j].Split('}')[0];
                    format = "{" + format + "}";
                    // The dictionary makes a placeholder that appears more than once get formatted
                    // only once; Replace later covers all its copies.
                    if (!_dic.ContainsKey(format))
                    {
                        string minFormat = String.Format(format, min);
                        string maxFormat = String.Format(format, max);
                        _dic.Add(format, "<color=#ee4604>" + minFormat + "</color>-" + "<color=#ee4604>" + maxFormat + "</color>");
                    }
                }

                foreach (var item in _dic)
                {
                    desc = desc.Replace(item.Key, item.Value);
                }
            }
            desc = ("ui_rebuild_title").local() + ":" + desc;
            CommonCode.Ex.textSet(_hideMsg, desc, CommonCode.LangPack.rFontS);
            CommonCode.Ex.textSet(_showMsg, desc, CommonCode.LangPack.rFontS);
            resetHideSize();
        }

        /// <summary>
        /// Random rows keep their fixed 70 height. Rebuild rows fit the text: collapsed height is
        /// text height + 20, its background 30 taller, and the expanded background is expanded text
        /// height + 70.
        /// </summary>
        private void resetHideSize()
        {
            if (!_isRebuild)
                return;
            _hide.sizeDelta = new Vector2(_hide.sizeDelta.x, _hideMsg.preferredHeight + 20);
            CommonCode.Ex.uiImage(_hide, "bg").rectTransform.sizeDelta = new Vector2(CommonCode.Ex.uiImage(_hide, "bg").rectTransform.sizeDelta.x, _hide.sizeDelta.y+30);
            CommonCode.Ex.uiImage(_show, "bg").rectTransform.sizeDelta = new Vector2(CommonCode.Ex.uiImage(_show, "bg").rectTransform.sizeDelta.x, _showMsg.preferredHeight + 70);            
            // Keeps the spacing for the rows below in step with the new collapsed height.
            _tranPosY = -_hide.sizeDelta.y;

        }

        private float GetValue(float data, string[] descStr)
        {
            if (descStr.Length <= 1)
                return data;
            string[] des = descStr[1].Split(' ');
            float k = des.getVal(0, 0f);
            float offset = des.getVal(1, 0f);
            return k + offset * data;

        }

        /// <summary>
        /// Sets only Y; X is kept.
        /// </summary>
        public void SetPos(float posY)
        {
            _rect.anchoredPosition = new Vector3(_rect.anchoredPosition.x, posY);
        }

        /// <summary>
        /// Skips the click while Ex.isLocked("btn", tweenTime) returns true. The same key guards
        /// ui_btnHide, so show and hide clicks gate each other.
        /// </summary>
        public void ui_btnShow()
        {
            if (Ex.isLocked("btn", tweenTime))
                return;
            _uiPropView.ItemShow(_selfIndex);
            Show();
        }

        private void Show()
        {
            _hide.gameObject.SetActive(false);
            _show.gameObject.SetActive(true);

            // Rebuild rows switch instantly: their new height comes from the expanded text, each
            // later row is moved once, and the view is resized.
            if (_isRebuild)
            {
                _tranPosY = -_showMsg.preferredHeight - 30;
                for (int i = _selfIndex + 1; i < _uiPropView.m_listItem.Count; i++)
                {
                    _uiPropView.m_listItem[i].Move();
                }
                _uiPropView.RefreshSize();
                return;
            }

            _isOver = false;
            for (int i = 0; i < _cellRect.Length; i++)
            {
                var item = _cellRect[i];
                // Each cell starts at zero and tweens out to its cached position; SetUpdate(true)
                // makes the tween ignore Time.timeScale.
                item.anchoredPosition = Vector3.zero;
                var tweener = item.DOLocalMove(_movePos[i], tweenTime).SetEase(Ease.OutSine).SetUpdate(true);
                _listTweener.Add(tweener);
                // All tweens share tweenTime, so only the last one carries the completion
                // callback.
                if (i == _cellRect.Length - 1)
                {
                    // At the end: kills and clears the tweens, fixes _tranPosY to the expanded
                    // panel height, stops the following rows' per-frame moves after one last Move,
                    // and resizes the view.
                    tweener.OnComplete(() =>
                    {
                        for (int j = 0; j < _listTweener.Count; j++)
                        {
                            _listTweener[j].Kill();
                        }
                        _listTweener.Clear();
                        _isOver = true;
                        _tranPosY = -_show.sizeDelta.y;
                        for (int j = _selfIndex + 1; j < _uiPropView.m_listItem.Count; j++)
                        {
                            _uiPropView.m_listItem[j]._isMove = false;
                            _uiPropView.m_listItem[j].Move();
                        }
                        _uiPropView.RefreshSize();
                    });
                }
            }

            // Later rows follow the animation each frame through Update until the completion
            // callback clears the flag.
            for (int i = _selfIndex + 1; i < _uiPropView.m_listItem.Count; i++)
            {
                _uiPropView.m_listItem[i]._isMove = true;
            }
        }

        public void ui_btnHide()
        {
            if (Ex.isLocked("btn", tweenTime))
                return;
            _uiPropView.ItemHide(_selfIndex);
            Hide();
        }

        /// <summary>
        /// Mirrors Show: rebuild rows collapse at once; random rows tween their cells back to zero
        /// before the panels swap.
        /// </summary>
        public void Hide()
        {
            if (_isRebuild)
            {
                _hide.gameObject.SetActive(true);
                _show.gameObject.SetActive(false);
                _tranPosY = -_hide.sizeDelta.y;
                for (int i = _selfIndex + 1; i < _uiPropView.m_listItem.Count; i++)
                {
                    _uiPropView.m_listItem[i].Move();
                }
                _uiPropView.RefreshSize();
                return;
            }
            _isOver = false;
            for (int i = 0; i < _cellRect.Length; i++)
            {
                var tweener = _cellRect[i].DOLocalMove(Vector3.zero, tweenTime).SetEase(Ease.OutSine).SetUpdate(true);
                _listTweener.Add(tweener);
                if (i == _cellRect.Length - 1)
                {
                    tweener.OnComplete(() =>
                    {
                        // The panels swap only after the cells have closed, so the collapse stays
                        // visible while it runs.
                        _hide.gameObject.SetActive(true);
                        _show.gameObject.SetActive(false);
                        for (int j = 0; j < _listTweener.Count; j++)
                        {
                            _listTweener[j].Kill();
                        }
                        _listTweener.Clear();
                        _isOver = true;
                        _tranPosY = -_hide.sizeDelta.y;
                        for (int j = _selfIndex + 1; j < _uiPropView.m_listItem.Count; j++)
                        {
                            _uiPropView.m_listItem[j]._isMove = false;
                            _uiPropView.m_listItem[j].Move();
                        }
                        _uiPropView.RefreshSize();
                    });
                }
            }

            for (int i = _selfIndex + 1; i < _uiPropView.m_listItem.Count; i++)
            {
                _uiPropView.m_listItem[i]._isMove = true;
            }
        }

        /// <summary>
        /// Kills any running tweens so their callbacks do not touch this row after it is destroyed.
        /// </summary>
        void OnDestroy()
        {
            for (int i = 0; i < _listTweener.Count; i++)
            {
                _listTweener[i].Kill();
            }
            _listTweener.Clear();
        }

        void Update()
        {
            if (!_isOver)
            {
                // While animating, the height follows the last cell: the collapsed height minus
                // that cell's current Y, so the rows below slide with it.
                _tranPosY = -_hide.sizeDelta.y + (_isRebuild ? 0 : _cellRect[_cellRect.Length - 1].anchoredPosition.y);
            }
            if (_isMove)
                Move();

        }

        public bool _isMove;

        /// <summary>
        /// Index 0 keeps its own position. Example: predecessor at Y -100 with TransPosY -70 and
        /// _offPosY -10 gives Y -180.
        /// </summary>
        public void Move()
        {
            if (_selfIndex <= 0)
                return;
            var pos = _rect.anchoredPosition;
            pos.y = _uiPropView.m_listItem[_selfIndex-1]._rect.anchoredPosition.y + _offPosY + _uiPropView.m_listItem[_selfIndex-1].TransPosY;
            _rect.anchoredPosition = pos;

        }



        /// <summary>
        /// Reused for every range string so formatting does not allocate a new builder per cell.
        /// </summary>
        System.Text.StringBuilder _sb = new System.Text.StringBuilder();

    }
}
