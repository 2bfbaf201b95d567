/*
 * Fills and shows one help panel out of _viewList, chosen by an index. Refresh hides every panel,
 * always fills the Pro and Sme sections, runs the fill method that its switch maps to the index,
 * and then shows _viewList[index]. List sections clone a prototype object under that prototype's
 * own parent for each missing entry. The clones are kept in lists that only grow, so later calls
 * reuse them. Fixed sections write into Text references set in the inspector. Each fill method
 * schedules a parent layout rebuild 0.1 seconds later through Ex.delayCallAbsLite, and most also
 * start RectTextRefreshSize, which resizes the title's parent half a second later.
 */
using System;
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Rewired;

namespace JalmeDex
{
    /// <summary>
    /// Inspector arrays are paired by index. Each fill method reads a string array at every index
    /// of its Text array or clone list, so a string array shorter than its partner throws
    /// IndexOutOfRangeException.
    /// </summary>
    public class Ui_Settings_Help : MonoBehaviour
    {
        #region 全局属性

        /// <summary>
        /// One RectTransform per help panel. The panel shown is _viewList[index] while the content
        /// filled comes from the switch in Refresh, so this order must follow the case numbers
        /// there.
        /// </summary>
        [Header("---全局基础属性---")]
        [SerializeField] private RectTransform[] _viewList;

        #endregion

        #region Buff

        /// <summary>
        /// _buffItem is the prototype cloned for each buff row. _buffItemIcons and _buffItemMsg
        /// pair by index, and the shorter of the two sets how many rows are built.
        /// </summary>
        [Header("---BUFF---")]
        [SerializeField] private GameObject _buffItem;
        [SerializeField] private Text _buffTitleText;
        [SerializeField] private string _buffTitle;
        [SerializeField] private Sprite[] _buffItemIcons;
        [SerializeField] private string[] _buffItemMsg;
        /// <summary>
        /// Clones made so far. This list is never cleared, so calling Refresh again reuses the
        /// existing rows.
        /// </summary>
        private List<GameObject> buffItems = new List<GameObject>();

        #endregion

        #region DeBuff

        /// <summary>
        /// Paired by index like the buff fields. The prototype is switched off before cloning, so
        /// clones start in that state until the fill loop turns them on.
        /// </summary>
        [Header("---DeBUFF---")]
        [SerializeField] private GameObject _debuffItem;
        [SerializeField] private Text _debuffTitleText;
        [SerializeField] private string _debuffTitle;
        [SerializeField] private Sprite[] _debuffItemIcons;
        [SerializeField] private string[] _debuffItemMsg;
        private List<GameObject> debuffItems = new List<GameObject>();

        #endregion

        #region Sum召唤物

        /// <summary>
        /// _sumItem must carry a UI_Settings_VersionsItem, because each clone is read through
        /// GetComponent and filled with InitSet(title, message).
        /// </summary>
        [Header("---召唤物---")]
        [SerializeField] private GameObject _sumItem;
        [SerializeField] private Text _sumTitleText;
        [SerializeField] private string _sumTitle;
        [SerializeField] private string[] _sumItemTitle;
        [SerializeField] private string[] _sumItemMsg;
        private List<UI_Settings_VersionsItem> sumItems = new List<UI_Settings_VersionsItem>();

        #endregion

        #region Pro随机属性

        /// <summary>
        /// Fixed Texts with no cloning. _proMsgTitle1 needs at least as many strings as
        /// _proMsgTitle1Text has entries.
        /// </summary>
        [Header("---随机属性---")]
        [SerializeField] private Text _proTitleText;
        [SerializeField] private string _proTitle;

        [SerializeField] private Text _proMsgTitleText;
        [SerializeField] private string _proMsgTitle;

        [SerializeField] private Text[] _proMsgTitle1Text;
        [SerializeField] private string[] _proMsgTitle1;

        [SerializeField] private Text _proMsgText;
        [SerializeField] private string _proMsg;

        #endregion

        #region Eq装备

        /// <summary>
        /// _eqMsg pairs with _eqMsgText, and _eqItemSp pairs with _eqItemMsg for the cloned _eqItem
        /// rows. Those rows look up a child named _text, not _msg.
        /// </summary>
        [Header("---装备---")]
        [SerializeField] private Text _eqTitleText;
        [SerializeField] private string _eqTitle;

        [SerializeField] private Text _eqMsgTitleText1;
        [SerializeField] private string _eqMsgTitle1;
        [SerializeField] private Text[] _eqMsgText;
        [SerializeField] private string[] _eqMsg;

        [SerializeField] private Text _eqMsgTitleText2;
        [SerializeField] private string _eqMsgTitle2;
        [SerializeField] private GameObject _eqItem;
        [SerializeField] private Sprite[] _eqItemSp;
        [SerializeField] private string[] _eqItemMsg;
        private List<GameObject> eqItems = new List<GameObject>();

        #endregion

        #region Sme熔炼

        /// <summary>
        /// Fixed Texts. _smeItemTitle and _smeItemMsg must be at least as long as their Text
        /// arrays, and _smeItemMsgText needs at least one entry, because the delayed rebuild reads
        /// element 0.
        /// </summary>
        [Header("---熔炼---")]
        [SerializeField] private Text _smeTitleText;
        [SerializeField] private string _smeTitle;

        [SerializeField] private Text[] _smeItemTitleText;
        [SerializeField] private string[] _smeItemTitle;

        [SerializeField] private Text[] _smeItemMsgText;
        [SerializeField] private string[] _smeItemMsg;

        #endregion

        #region Har伤害计算

        /// <summary>
        /// Cloned rows use UI_Settings_VersionsItem, in the same way as the Sum fields.
        /// </summary>
        [Header("---伤害计算---")]
        [SerializeField] private Text _harTitleText;
        [SerializeField] private string _harTitle;
        [SerializeField] private GameObject _harItem;
        [SerializeField] private string[] _harItemTitle;
        [SerializeField] private string[] _harItemMsg;
        private List<UI_Settings_VersionsItem> harItems = new List<UI_Settings_VersionsItem>();

        #endregion

        #region 陷阱 Pit

        /// <summary>
        /// Same row scheme as Har, but RefreshPit never resizes the title's parent.
        /// </summary>
        [Header("---陷阱---")]
        [SerializeField] private Text _pitTitleText;
        [SerializeField] private string _pitTitle;
        [SerializeField] private GameObject _pitItem;
        [SerializeField] private string[] _pitItemTitle;
        [SerializeField] private string[] _pitItemMsg;
        private List<UI_Settings_VersionsItem> pitItems = new List<UI_Settings_VersionsItem>();
        #endregion
        #region 图腾 Tot
        /// <summary>
        /// Same row scheme as Pit, and the title's parent is also left unresized.
        /// </summary>
        [Header("---图腾---")]
        [SerializeField] private Text _totTitleText;
        [SerializeField] private string _totTitle;
        [SerializeField] private GameObject _totItem;
        [SerializeField] private string[] _totItemTitle;
        [SerializeField] private string[] _totItemMsg;
        private List<UI_Settings_VersionsItem> totItems = new List<UI_Settings_VersionsItem>();

        #endregion

        #region 元素 Ele
        /// <summary>
        /// Icon and message rows in the same layout as buff. The row count is the shorter of
        /// _eleItemMsg and _eleItemIcons.
        /// </summary>
        [Header("---元素伤害---")]
        [SerializeField] private GameObject _eleItem;
        [SerializeField] private Text _eleTitleText;
        [SerializeField] private string _eleTitle;
        /// <summary>
        /// 元素图标
        /// </summary>
        [SerializeField] private Sprite[] _eleItemIcons;
        [SerializeField] private string[] _eleItemMsg;
        private List<GameObject> eleItems = new List<GameObject>();
        #endregion
        #region 圣灵
        /// <summary>
        /// Title and message rows built through UI_Settings_VersionsItem. The row count is the
        /// shorter of the two string arrays.
        /// </summary>
        [Header("---元素球---")]
        [SerializeField] private GameObject _elementChargesItem;
        [SerializeField] private Text _elementChargesTitleText;
        [SerializeField] private string _elementChargesTitle;
        
        [SerializeField] private string[] _elementChargesItemTitle;
        [SerializeField] private string[] _elementChargesItemMsg;
        private List<UI_Settings_VersionsItem> _elementChargesItems = new List<UI_Settings_VersionsItem>();

        #endregion

        #region 加成规则
        /// <summary>
        /// Unlike the other row sections, these items are placed in the inspector and never cloned.
        /// The title and message arrays must match or exceed _additionRuleItems in length, and at
        /// least one item is needed for the delayed rebuild.
        /// </summary>
        [Header("---加成规则---")]
        [SerializeField] private Text _additionRuleTitleText;
        [SerializeField] private string _additionRuleTitle;
        [SerializeField] private UI_Settings_VersionsItem[] _additionRuleItems;
        [SerializeField] private string[] _additionRuleItemTitle;
        [SerializeField] private string[] _additionRuleItemMsg;

        #endregion


        /// <summary>
        /// Every panel is switched off with to(false) each time the object is enabled, so nothing
        /// is shown until Refresh picks one.
        /// </summary>
        private void OnEnable()
        {
            for (int i = 0; i < _viewList.Length; i++)
            {
                _viewList[i].gameObject.to(false);
            }
        }


        /// <summary>
        /// Shows the panel at index after filling its content. An index of _viewList.Length or more
        /// returns early and leaves the current panels as they are.
        /// </summary>
        public void Refresh(int index)
        {
            if (index >= _viewList.Length)
                return;
            // Everything is switched off first, so exactly one panel ends up shown.
            for (int i = 0; i < _viewList.Length; i++)
            {
                _viewList[i].gameObject.to(false);
            }
            // Pro and Sme are filled on every call whatever the index. As a result, cases 1 and 2
            // run their method a second time.
            RefreshPro();
            RefreshSme();
            // The mapping is 0 Eq, 1 Pro, 2 Sme, 3 Sum, 4 Pit, 5 Tot, 6 Har, 7 AdditionRule, 8
            // Ele, 9 ElementCharges, 10 Buff, 11 Debuff. An index of 12 or more that still fits
            // _viewList only shows the panel and fills nothing.
            switch (index)
            {
                case 0:
                    RefreshEq();
                    break;
                case 1:
                    RefreshPro();
                    break;
                case 2:
                    RefreshSme();
                    break;
                case 3:
                    RefreshSum();
                    break;
                case 4:
                    RefreshPit();
                    break;
                case 5:
                    RefreshTot();
                    break;
                case 6:
                    RefreshHar();
                    break;
                case 7:
                    RefreshAdditionRule();
                    break;
                case 8:
                    RefreshEle();
                    break;
                case 9:
                    RefreshElementCharges();
                    break;
                case 10:
                    RefreshBuff();
                    break;
                case 11:
                    RefreshDebuff();
                    break;
            }

            _viewList[index].gameObject.to(true);
        }

        /// <summary>
        /// Builds the buff list. It tops up the clone pool, fills each row's _icon and _msg
        /// children, sizes each row to its text, then schedules the parent rebuild and the title
        /// resize.
        /// </summary>
        private void RefreshBuff()
        {
            // This takes the smaller length. With 5 messages and 4 icons, leng is 4, so the fifth
            // message is never shown.
            int leng = _buffItemMsg.Length <= _buffItemIcons.Length ? _buffItemMsg.Length : _buffItemIcons.Length;
            _buffTitleText.textSetLocal(_buffTitle);
            if (buffItems.Count < leng)
            {
                // Only the shortfall is cloned. With 2 clones and leng 4, two more are made. Once
                // the pool reaches leng, no further clones are made.
                leng -= buffItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_buffItem, _buffItem.transform.parent);
                    buffItems.Add(g);
                }
            }

            // The loop runs over the pool size, not leng. The arrays must therefore stay at least
            // as long as the pool built by earlier calls.
            for (int i = 0; i < buffItems.Count; i++)
            {
                buffItems[i].uiImage("_icon").sprite = _buffItemIcons[i];
                buffItems[i].uiImage("_icon").SetNativeSize();
                buffItems[i].uiText("_msg").textSetLocal(_buffItemMsg[i]);
                buffItems[i].to(true);
                // The row's layout is rebuilt before preferredHeight is read, so the height is
                // measured with the row's current width.
                LayoutRebuilder.ForceRebuildLayoutImmediate(buffItems[i].GetComponent<RectTransform>());
                buffItems[i].uiText("_msg").uiUpdateGeometry();
                // Row height is the text height plus 15. A message that wraps to a preferredHeight
                // of 48 gives a row 63 high.
                float a = buffItems[i].uiText("_msg").preferredHeight + 15;
                var sizeDelta = buffItems[i].GetComponent<RectTransform>().sizeDelta;
                sizeDelta.y = a;
                buffItems[i].GetComponent<RectTransform>().sizeDelta = sizeDelta;
            }
            // The parent list is rebuilt once more a tenth of a second later, after all rows have
            // their new heights.
            Ex.delayCallAbsLite(0.1f, () =>
            {
                // Unity's overloaded == reports a destroyed component as null. This stops the
                // delayed callback from touching objects that no longer exist.
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_buffItem.transform.parent.GetComponent<RectTransform>());
            });
            // The title's parent takes the title's size plus 20 in height, applied half a second
            // later by RectTextRefreshSize.
            StartCoroutine(RectTextRefreshSize(_buffTitleText.transform.parent.GetComponent<RectTransform>(), _buffTitleText.transform.GetComponent<RectTransform>()));
        }
        /// <summary>
        /// Same steps as RefreshBuff, but the prototype row is kept switched off, so only the
        /// clones show.
        /// </summary>
        private void RefreshDebuff()
        {
            _debuffItem.gameObject.to (false);
            int leng = _debuffItemMsg.Length <= _debuffItemIcons.Length ? _debuffItemMsg.Length : _debuffItemIcons.Length;
            _debuffTitleText.textSetLocal(_debuffTitle);
            if (debuffItems.Count < leng)
            {
                leng -= debuffItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_debuffItem, _debuffItem.transform.parent);
                    debuffItems.Add(g);
                }
            }

            for (int i = 0; i < debuffItems.Count; i++)
            {
                debuffItems[i].uiImage("_icon").sprite = _debuffItemIcons[i];
                debuffItems[i].uiImage("_icon").SetNativeSize();
                debuffItems[i].uiText("_msg").textSetLocal(_debuffItemMsg[i]);
                debuffItems[i].to(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(debuffItems[i].GetComponent<RectTransform>());
                debuffItems[i].uiText("_msg").uiUpdateGeometry();
                float a = debuffItems[i].uiText("_msg").preferredHeight + 15;
                var sizeDelta = debuffItems[i].GetComponent<RectTransform>().sizeDelta;
                sizeDelta.y = a;
                debuffItems[i].GetComponent<RectTransform>().sizeDelta = sizeDelta;
            }

            // The prototype is switched off again after filling, so it never shows among the rows.
            _debuffItem.gameObject.to(false);
            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_debuffItem.transform.parent.GetComponent<RectTransform>());
            });
            StartCoroutine(RectTextRefreshSize(_debuffTitleText.transform.parent.GetComponent<RectTransform>(), _debuffTitleText.transform.GetComponent<RectTransform>()));
        }
        /// <summary>
        /// The prototype is switched on before cloning so the clones start on. It is switched off
        /// again after filling, so only the clones show.
        /// </summary>
        private void RefreshSum()
        {
            _sumItem.gameObject.to(true);
            _sumTitleText.textSetLocal(_sumTitle);
            int leng = _sumItemMsg.Length <= _sumItemTitle.Length ? _sumItemMsg.Length : _sumItemTitle.Length;
            if (sumItems.Count < leng)
            {
                leng -= sumItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_sumItem, _sumItem.transform.parent);
                    sumItems.Add(g.GetComponent<UI_Settings_VersionsItem>());
                }
            }

            for (int i = 0; i < sumItems.Count; i++)
            {
                // InitSet is given the title and message for each pooled row. The pool is bounded
                // by the shorter of the two string arrays.
                sumItems[i].InitSet(_sumItemTitle[i], _sumItemMsg[i]);
            }

            _sumItem.gameObject.to(false);
            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_sumItem.transform.parent.GetComponent<RectTransform>());
            });
            StartCoroutine(RectTextRefreshSize(_sumTitleText.transform.parent.GetComponent<RectTransform>(), _sumTitleText.transform.GetComponent<RectTransform>()));
        }

        /// <summary>
        /// Fills the fixed Pro texts and switches each one on. Only _proMsgText is resized to its
        /// own text height, with no padding added.
        /// </summary>
        private void RefreshPro()
        {
            _proTitleText.textSetLocal(_proTitle);
            _proTitleText.gameObject.to(true);

            _proMsgTitleText.textSetLocal(_proMsgTitle);
            _proMsgTitleText.gameObject.to(true);

            for (int i = 0; i < _proMsgTitle1Text.Length; i++)
            {
                _proMsgTitle1Text[i].textSetLocal(_proMsgTitle1[i]);
                _proMsgTitle1Text[i].gameObject.to(true);
            }
            _proMsgText.textSetLocal(_proMsg);
            _proMsgText.gameObject.to(true);
            // The height is set straight from preferredHeight. A message measuring 120 gives the
            // Text a height of exactly 120.
            float a = _proMsgText.preferredHeight;
            var sizeDelta = _proMsgText.GetComponent<RectTransform>().sizeDelta;
            sizeDelta.y = a;
            _proMsgText.GetComponent<RectTransform>().sizeDelta = sizeDelta;

            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_proTitleText.transform.parent.GetComponent<RectTransform>());
            });
            StartCoroutine(RectTextRefreshSize(_proTitleText.transform.parent.GetComponent<RectTransform>(), _proTitleText.transform.GetComponent<RectTransform>()));
        }

        /// <summary>
        /// Fills the Eq titles and messages, fits each message Text to its text height, and then
        /// tops up and fills the cloned icon rows.
        /// </summary>
        private void RefreshEq()
        {
            _eqTitleText.textSetLocal(_eqTitle);

            _eqMsgTitleText1.textSetLocal(_eqMsgTitle1);
            
            _eqMsgTitleText2.textSetLocal(_eqMsgTitle2);
            

            // The loop runs over the Text array. Every _eqMsgText entry needs a matching _eqMsg
            // string.
            for (int i = 0; i < _eqMsgText.Length; i++)
            {
                _eqMsgText[i].textSetLocal(_eqMsg[i]);
                float a = _eqMsgText[i].preferredHeight;
                var sizeDelta = _eqMsgText[i].GetComponent<RectTransform>().sizeDelta;
                sizeDelta.y = a;
                _eqMsgText[i].GetComponent<RectTransform>().sizeDelta = sizeDelta;
            }

            // Row count is the smaller of sprites and messages, as in RefreshBuff. Rows keep their
            // prototype height, because only the fixed message Texts are resized.
            int leng = _eqItemSp.Length <= _eqItemMsg.Length ? _eqItemSp.Length : _eqItemMsg.Length;
            if (eqItems.Count < leng)
            {
                leng -= eqItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_eqItem, _eqItem.transform.parent);
                    eqItems.Add(g);
                }
            }

            for (int i = 0; i < eqItems.Count; i++)
            {
                eqItems[i].uiImage("_icon").sprite = _eqItemSp[i];
                eqItems[i].uiImage("_icon").SetNativeSize();
                eqItems[i].uiText("_text").textSetLocal(_eqItemMsg[i]);
                eqItems[i].to(true);
            }

            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_eqItem.transform.parent.GetComponent<RectTransform>());
            });
            StartCoroutine(RectTextRefreshSize(_eqTitleText.transform.parent.GetComponent<RectTransform>(), _eqTitleText.transform.GetComponent<RectTransform>()));
        }

        /// <summary>
        /// Fills the Sme titles and messages. Each message is set while switched off, passed to
        /// MyBestFit, then switched on, and its parent layout is rebuilt right away.
        /// </summary>
        private void RefreshSme()
        {
            _smeTitleText.textSetLocal(_smeTitle);

            // Title Texts and message Texts are looped separately, so the two arrays may differ in
            // length.
            for (int i = 0; i < _smeItemTitleText.Length; i++)
            {
                _smeItemTitleText[i].textSetLocal(_smeItemTitle[i]);
            }

            for (int i = 0; i < _smeItemMsgText.Length; i++)
            {
                _smeItemMsgText[i].gameObject.to(false);
                _smeItemMsgText[i].textSetLocal(_smeItemMsg[i]);
                _smeItemMsgText[i].MyBestFit();
                _smeItemMsgText[i].gameObject.to(true);
                // The same parent is rebuilt twice in a row for each message, before the next
                // message is processed.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_smeItemMsgText[i].transform.parent.GetComponent<RectTransform>());
                LayoutRebuilder.ForceRebuildLayoutImmediate(_smeItemMsgText[i].transform.parent.GetComponent<RectTransform>());
            }

            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                // Only the parent of the first message Text is rebuilt in the delayed pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_smeItemMsgText[0].transform.parent.GetComponent<RectTransform>());
            });
        }

        #region 伤害计算

        /// <summary>
        /// Tops up and fills the Har rows through InitSet, then schedules the parent rebuild and
        /// the title resize.
        /// </summary>
        private void RefreshHar()
        {
            _harTitleText.textSetLocal(_harTitle);
            int leng = _harItemTitle.Length <= _harItemMsg.Length ? _harItemTitle.Length : _harItemMsg.Length;
            if (harItems.Count < leng)
            {
                leng -= harItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_harItem, _harItem.transform.parent);
                    harItems.Add(g.GetComponent<UI_Settings_VersionsItem>());
                }
            }

            for (int i = 0; i < harItems.Count; i++)
            {
                harItems[i].InitSet(_harItemTitle[i], _harItemMsg[i]);
            }

            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_harItem.transform.parent.GetComponent<RectTransform>());
            });
            StartCoroutine(RectTextRefreshSize(_harTitleText.transform.parent.GetComponent<RectTransform>(), _harTitleText.transform.GetComponent<RectTransform>()));
        }

        #endregion

        #region 陷阱
        /// <summary>
        /// Same pooling as RefreshHar, but no title resize is started.
        /// </summary>
        private void RefreshPit()
        {
            _pitTitleText.textSetLocal(_pitTitle);
            int leng = _pitItemTitle.Length <= _pitItemMsg.Length ? _pitItemTitle.Length : _pitItemMsg.Length;
            if (pitItems.Count < leng)
            {
                leng -= pitItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_pitItem, _pitItem.transform.parent);
                    pitItems.Add(g.GetComponent<UI_Settings_VersionsItem>());
                }
            }

            for (int i = 0; i < pitItems.Count; i++)
            {
                pitItems[i].InitSet(_pitItemTitle[i], _pitItemMsg[i]);
            }
            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_pitItem.transform.parent.GetComponent<RectTransform>());
            });
        }
        #endregion

        #region 图腾
        /// <summary>
        /// Same pooling as RefreshPit, also with no title resize.
        /// </summary>
        private void RefreshTot()
        {
            _totTitleText.textSetLocal(_totTitle);
            int leng = _totItemTitle.Length <= _totItemMsg.Length ? _totItemTitle.Length : _totItemMsg.Length;
            if (totItems.Count < leng)
            {
                leng -= totItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_totItem, _totItem.transform.parent);
                    totItems.Add(g.GetComponent<UI_Settings_VersionsItem>());
                }
            }

            for (int i = 0; i < totItems.Count; i++)
            {
                totItems[i].InitSet(_totItemTitle[i], _totItemMsg[i]);
            }
            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_totItem.transform.parent.GetComponent<RectTransform>());
            });
        }
        #endregion

        #region 元素
        /// <summary>
        /// Builds the Ele icon rows. Unlike RefreshBuff, clones are not switched on or rebuilt one
        /// by one; they take the prototype's state, which is switched on just above.
        /// </summary>
        private void RefreshEle()
        {
            _eleItem.gameObject.to(true);
            int leng = _eleItemMsg.Length <= _eleItemIcons.Length ? _eleItemMsg.Length : _eleItemIcons.Length;
            _eleTitleText.textSetLocal(_eleTitle);
            if (eleItems.Count < leng)
            {
                leng -= eleItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_eleItem, _eleItem.transform.parent);
                    eleItems.Add(g);
                }
            }

            for (int i = 0; i < eleItems.Count; i++)
            {
                eleItems[i].uiImage("_icon").sprite = _eleItemIcons[i];
                eleItems[i].uiImage("_icon").SetNativeSize();
                eleItems[i].uiText("_msg").textSetLocal(_eleItemMsg[i]);
                eleItems[i].uiText("_msg").uiUpdateGeometry();
                // Row height is the message height plus 15, as in RefreshBuff.
                float a = eleItems[i].uiText("_msg").preferredHeight + 15;
                var sizeDelta = eleItems[i].GetComponent<RectTransform>().sizeDelta;
                sizeDelta.y = a;
                eleItems[i].GetComponent<RectTransform>().sizeDelta = sizeDelta;
            }

            // The prototype is hidden after the clones are filled, so it does not show among them.
            _eleItem.gameObject.to(false);
            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_eleItem.transform.parent.GetComponent<RectTransform>());
            });
            StartCoroutine(RectTextRefreshSize(_eleTitleText.transform.parent.GetComponent<RectTransform>(), _eleTitleText.transform.GetComponent<RectTransform>()));
        }
        #endregion

        #region 圣灵
        /// <summary>
        /// Same steps as RefreshSum, using the element-charges prototype, strings and pool.
        /// </summary>
        private void RefreshElementCharges()
        {
            _elementChargesItem.gameObject.to(true);
            _elementChargesTitleText.textSetLocal(_elementChargesTitle);
            int leng = _elementChargesItemMsg.Length <= _elementChargesItemTitle.Length ? _elementChargesItemMsg.Length : _elementChargesItemTitle.Length;
            if (_elementChargesItems.Count < leng)
            {
                leng -= _elementChargesItems.Count;
                for (int i = 0; i < leng; i++)
                {
                    GameObject g = Instantiate(_elementChargesItem, _elementChargesItem.transform.parent);
                    _elementChargesItems.Add(g.GetComponent<UI_Settings_VersionsItem>());
                }
            }

            for (int i = 0; i < _elementChargesItems.Count; i++)
            {
                _elementChargesItems[i].InitSet(_elementChargesItemTitle[i], _elementChargesItemMsg[i]);
            }
            
            _elementChargesItem.gameObject.to(false);
            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_elementChargesItem.transform.parent.GetComponent<RectTransform>());
            });
            StartCoroutine(RectTextRefreshSize(_elementChargesTitleText.transform.parent.GetComponent<RectTransform>(), _elementChargesTitleText.transform.GetComponent<RectTransform>()));
        }
        #endregion

        #region 加成规则
        /// <summary>
        /// Fills the inspector-placed items directly, with no pool. The loop runs over
        /// _additionRuleItems, so each item needs a title and a message at its index.
        /// </summary>
        private void RefreshAdditionRule()
        {
            _additionRuleTitleText.textSetLocal(_additionRuleTitle);
            for (int i = 0; i < _additionRuleItems.Length; i++)
            {
                _additionRuleItems[i].InitSet(_additionRuleItemTitle[i], _additionRuleItemMsg[i]);
            }
            Ex.delayCallAbsLite(0.1f, () =>
            {
                if(this == null) return;
                // Rebuilds the parent of the first item only, which assumes all items share that
                // parent.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_additionRuleItems[0].transform.parent.GetComponent<RectTransform>());
            });
        }
        #endregion
        
        /// <summary>
        /// After a delay, copies toRect's width and height into rect, adding 20 to the height. It
        /// runs as a coroutine on this component, so deactivating the object during the wait means
        /// the resize is never applied.
        /// </summary>
        IEnumerator RectTextRefreshSize(RectTransform rect, RectTransform toRect,float time = 0.5f)
        {
            // The wait uses real time, so it still ends when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(time);
            var sizeDelta = toRect.sizeDelta;
            // A title of 600 by 40 gives its parent 600 by 60. The width is copied as well, not
            // just the height.
            sizeDelta.y += 20;
            rect.sizeDelta = sizeDelta;
        }
    }
}
