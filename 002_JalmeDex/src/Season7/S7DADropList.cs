/*
 * A dropdown for choosing a defense affix from the S7Config list, with a leading "no affix" entry
 * at index -1. Show rebuilds every entry from the item prefab and stacks them downward in
 * contentRt at fixed itemH spacing. It then sizes the content to fit and sets the header text and
 * icon for the current choice. Clicking an entry closes the list, updates the header and reports
 * the new index through onChangeValueEvent. Description panels for the header or for any entry go
 * through ShowDesPanelAt. Opening the list and the arrow icon are both gated by canChangeValue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using CommonCode;

namespace Season7
{
    public class S7DADropList : MonoBehaviour
    {
        public Action<int> onChangeValueEvent;
        public Text nowSelTypeTxt;
        public RectTransform dropRoot;
        public RectTransform contentRt;
        /// <summary>
        /// Vertical step between entries. Entries are placed by code, so the content height is
        /// computed from this too.
        /// </summary>
        public float itemH = 100;
        public float topAdd;
        public float bottomAdd;
        public Image selAffixIcon;
        public GameObject arrowIcon;
        /// <summary>
        /// Template copied for every entry. It is hidden in Start, and each copy is activated by
        /// its own Show.
        /// </summary>
        public S7DADropListItem itemPre;
        public GameObject desPanel;
        public Text desTxt;

        /// <summary>
        /// Entries created by the last Show. They are destroyed and cleared at the start of the
        /// next Show.
        /// </summary>
        List<S7DADropListItem> _items = new List<S7DADropListItem>();
        /// <summary>
        /// A negative value means no affix is chosen.
        /// </summary>
        int _nowAffixIndex;
        bool _canChangeValue;

        /// <summary>
        /// Setting this also shows or hides the arrow, so the arrow signals whether ShowDropList
        /// will open the list.
        /// </summary>
        public bool canChangeValue
        {
            get
            {
                return _canChangeValue;
            }
            set
            {
                _canChangeValue = value;
                arrowIcon.SetActive(value);
            }
        }

        public int nowAffixIndex
        {
            get
            {
                return _nowAffixIndex;
            }
        }


        void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rebuilds all entries from scratch and leaves the list closed, with the header set for
        /// affixIndex.
        /// </summary>
        public void Show(int affixIndex)
        {
            _nowAffixIndex = affixIndex;
            desPanel.SetActive(false);
            gameObject.SetActive(true);
            dropRoot.gameObject.SetActive(false);
            foreach (var item in _items)
            {
                GameObject.Destroy(item.gameObject);
            }
            _items.Clear();

            float posYV = topAdd;

            // A non-negative index is wrapped into range, so 5 with 3 affixes becomes 2. Negative
            // indices are kept and mean "no affix".
            if (_nowAffixIndex >= 0 && SingletonConfig<S7Config>.instance.data.defenseAffixs.Count > 0)
            {
                _nowAffixIndex %= SingletonConfig<S7Config>.instance.data.defenseAffixs.Count;
            }
            // The header name stays empty when a non-negative index is given but the config has no
            // affixes.
            string nowSelAffixNameStr = "";
            //---添加一个空白项
            var noneItem = Instantiate(itemPre, contentRt);
            noneItem.dropList = this;
            var localNoneAffix = CommonCode.Ex.local("s7_pointNoAffix");
            if (_nowAffixIndex < 0)
            {
                nowSelAffixNameStr = localNoneAffix;
            }
            // The "no affix" entry uses index -1 and has no icon.
            noneItem.Show(-1, localNoneAffix);
            noneItem.onClickEvent = (clickedItem) =>
            {
                OnItemClick(clickedItem);
            };
            (noneItem.transform as RectTransform).anchoredPosition = new Vector2(0, -posYV);
            posYV += itemH;
            _items.Add(noneItem);
            //---其他
            Sprite nowSelSprite = null;
            for (int i = 0; i < SingletonConfig<S7Config>.instance.data.defenseAffixs.Count; i++)
            {
                var af = SingletonConfig<S7Config>.instance.data.defenseAffixs[i].affix.loaded.GetComponent<AS7Affix>();
                var item = Instantiate(itemPre, contentRt);
                item.dropList = this;
                item.icon = af.icon;
                var nameStr = CommonCode.Ex.local(af.rGameName);
                // Entry i is created with config index i. That index is the value OnItemClick
                // later reports.
                if (i == _nowAffixIndex)
                {
                    nowSelAffixNameStr = nameStr;
                    nowSelSprite = af.icon;
                }
                item.Show(i, nameStr);
                item.onClickEvent = (clickedItem) =>
                 {
                     OnItemClick(clickedItem);
                 };
                (item.transform as RectTransform).anchoredPosition = new Vector2(0, -posYV);
                posYV += itemH;
                _items.Add(item);
            }
            // Content height is topAdd + itemH * (affix count + 1) + bottomAdd. With 3 affixes,
            // itemH 100, topAdd 10 and bottomAdd 20, that gives 430.
            posYV += bottomAdd;

            //---补充自动布局
            var sv = contentRt.sizeDelta;
            sv.y = posYV;
            contentRt.sizeDelta = sv;
            dropRoot.gameObject.SetActive(false);
            nowSelTypeTxt.text = nowSelAffixNameStr;
            // The icon is hidden when "no affix" is selected, or when the index matches no affix.
            if (nowSelSprite != null)
            {
                selAffixIcon.gameObject.SetActive(true);
                selAffixIcon.sprite = nowSelSprite;
                selAffixIcon.SetNativeSize();
            }
            else
            {
                selAffixIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clicking the current choice returns early. The list stays open and no event is raised.
        /// </summary>
        void OnItemClick(S7DADropListItem item)
        {
            if (_nowAffixIndex == item.index) { return; }
            dropRoot.gameObject.SetActive(false);
            _nowAffixIndex = item.index;
            nowSelTypeTxt.text = item.affixNameStr;
            // The "no affix" entry has no icon, so picking it hides the header icon.
            if (item.icon != null)
            {
                selAffixIcon.gameObject.SetActive(true);
                selAffixIcon.sprite = item.icon;
                selAffixIcon.SetNativeSize();
            }
            else
            {
                selAffixIcon.gameObject.SetActive(false);
            }
            onChangeValueEvent?.Invoke(item.index);
        }

        /// <summary>
        /// Toggles the list open or closed, and does nothing while canChangeValue is false.
        /// </summary>
        public void ShowDropList()
        {
            if (!canChangeValue) { return; }
            if (dropRoot.gameObject.activeInHierarchy)
            {
                dropRoot.gameObject.SetActive(false);
            }
            else
            {
                dropRoot.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Describes the current selection and places the panel at the header icon's position.
        /// </summary>
        public void ShowDesPanel(bool value)
        {
            ShowDesPanelAt(_nowAffixIndex, value, selAffixIcon.transform.position);
        }

        public void ShowDesPanelAt(int affixIndex, bool value, Vector3 pos)
        {
            // The panel is moved even when it is being hidden.
            desPanel.transform.position = pos;
            desPanel.SetActive(value);
            if (value)
            {
                string nowDes = null;
                if (affixIndex >= 0)
                {
                    var da = SingletonConfig<S7Config>.instance.GetDefenseAffixSet(affixIndex);
                    if (da != null && da.affix != null)
                    {
                        var af = da.affix.loaded;
                        if (af != null)
                        {
                            var sA = af.GetComponent<AS7Affix>();
                            if (sA != null)
                            {
                                nowDes = CommonCode.Ex.local(sA.rDesc);
                            }
                        }
                    }
                }
                // Falls back to the "no affix" text for a negative index, or when any link from
                // config set to loaded object to AS7Affix is missing.
                if (nowDes == null)
                {
                    nowDes = CommonCode.Ex.local("s7_pointNoAffix");
                }
                desTxt.text = nowDes;
            }
        }
    }
}
