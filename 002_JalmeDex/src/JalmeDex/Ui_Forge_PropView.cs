/*
 * Shows a scrollable list of the random properties that one equipment can roll, filtered by a tag
 * picked from a row of tag buttons. Init must run before the object is enabled, because OnEnable
 * calls RefreshUi, which reads _equip and _equipSave. RefreshUi wires the tag buttons and fills
 * the list for the default tag. ui_btnTag moves the shared select button onto the clicked tag and
 * calls Refresh again. Row views are pooled in m_listItem as clones of the hidden _item template
 * and reused; spare rows are deactivated. ItemShow and ItemHide keep one current row index, so
 * showing a row hides the one shown before it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Ui_Forge_PropView : MonoBehaviour
    {
        [HideInInspector]
        public List<Ui_Forge_PropItem> m_listItem = new List<Ui_Forge_PropItem>();
        [SerializeField]
        private Text _title;
        [SerializeField]
        private RectTransform _item;
        [SerializeField]
        private Transform[] _tagBtns;

        /// <summary>
        /// Index into m_listItem of the row currently shown, or -1 for none; it is reset on enable
        /// and by every Refresh because rows are re-initialised.
        /// </summary>
        private int _curItemIndex = -1;

        [SerializeField]
        private Text[] _tagBtnsText;
        [SerializeField]
        private Transform _selectBtn;
        [SerializeField]
        private Text _selectBtnText;
        
        private Transform _curSelectBtn;

        private Game_ItemEquip _equip;
        private Game_ItemEquip_Save _equipSave;
        private int randCount;

        private void OnEnable()
        {
            _curItemIndex = - 1;
            RefreshUi();
        }

        public void Init(Game_ItemEquip equip, Game_ItemEquip_Save equipSave)
        {
            _equip = equip;
            _equipSave = equipSave;
        }

        public void RefreshUi()
        {
            // Resets DOTween's global time scale to 1 so tweens in this view run at normal speed.
            DOTween.timeScale = 1;
            Ex.textSetLocal(_title, string.Format(Ex.local("ui_forge_propTitle"), Ex.local(_equip.rGameName)), LangPack.rFontL);
            // The template stays hidden; it is only cloned into list rows and never used as a row
            // itself.
            _item.gameObject.SetActive(false);
            Refresh();

            // Button i maps to enum value i + 1, so button 0 is value 1; a button whose value is
            // not defined in eSmeltRandPropTag is hidden and gets no listener.
            for (int i = 0; i < _tagBtns.Length; ++i)
            {
                if (!System.Enum.IsDefined(typeof(eSmeltRandPropTag), i + 1))
                {
                    _tagBtns[i].gameObject.SetActive(false);
                    continue;
                }
                
                // Copies i so each lambda captures its own index; a C# for loop shares one
                // variable across all iterations.
                var id = i;
                Button btn = _tagBtns[i].GetComponent<Button>();
                // Removes old listeners first, or every RefreshUi would add one more handler to
                // the same button.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() =>
                {
                    ui_btnTag(id);
                });

                btn.gameObject.SetActive(true);
                Ex.textSetLocal(_tagBtnsText[i], "smeltTagDesc_" + ((eSmeltRandPropTag) (i + 1)).ToString(), LangPack.rFontS);
            }
            
            // The first tag starts as the selected one: its button, which the loop may have just
            // activated, is hidden, and the select button takes its label and its sibling
            // position.
            _tagBtns[0].gameObject.SetActive(false);
            Ex.textSet(_selectBtnText, _tagBtnsText[0].text, LangPack.rFontS);
            _curSelectBtn = _tagBtns[0];
            _selectBtn.gameObject.SetActive(true);
            _selectBtn.SetSiblingIndex(_tagBtns[0].GetSiblingIndex());
        }
        /// <summary>
        /// Refills the list for one tag: random-property rows come first, then, for atk and rebuild
        /// only, rebuild rows are appended after them. Rows are stacked by adding each row's offset
        /// to a running position.
        /// </summary>
        private void Refresh(eSmeltRandPropTag tag = eSmeltRandPropTag.atk)
        {
            _curItemIndex = -1;
            var quality = _equipSave._quality;
            // 初始词条
            Data_ItemRandProp[] data = Vals.Inst.getAllItemRandProps(_equipSave.getRandPropAllowType(_equip), quality, new string[0], tag);
            // With no data every pooled row is hidden, the content collapses and scrolls to the
            // top, and the method returns, so no rebuild rows are added even for atk or rebuild.
            if (data == null)
            {
                for (int i = 0; i < m_listItem.Count; ++i)
                {
                    m_listItem[i].gameObject.to(false);
                }
                ((RectTransform)_item.parent).GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
                ((RectTransform)_item.parent.parent).GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;


                return;
            }

            // The pool only grows to fit the data and never shrinks; extra rows are deactivated in
            // the loop below.
            if (m_listItem.Count < data.Length)
            {
                int vCount = data.Length - m_listItem.Count;

                for (int i = 0; i < vCount; ++i)
                {
                    RectTransform trans = Instantiate(_item, _item.parent);

                    m_listItem.Add(trans.GetComponent<Ui_Forge_PropItem>());
                }
            }

            var curItem = _item.GetComponent<Ui_Forge_PropItem>();
            // Each row is placed at InitPosY plus the sum of the earlier rows' template OffPosY
            // plus their own TransPosY. For example, with InitPosY -10, OffPosY -5 and a first row
            // whose TransPosY is -40, the second row is placed at -55.
            var curPos = new Vector3(0, curItem.InitPosY, 0);
            var height = 0f;
            for (int i = 0; i < m_listItem.Count; ++i)
            {
                if (i < data.Length)
                {
                    m_listItem[i].Init(data[i]._id, i);
                    m_listItem[i].SetPos(curPos.y);
                    m_listItem[i].gameObject.SetActive(true);

                    curPos.y += curItem.OffPosY + m_listItem[i].TransPosY;
                    height += curItem.OffPosY + m_listItem[i].TransPosY;
                }
                else
                {
                    m_listItem[i].gameObject.SetActive(false);
                }
            }
            // data is known to be non-null here, so randCount is data.Length; rebuild rows are
            // indexed after it.
            randCount = data == null? 0 : data.Length;
            if(tag == eSmeltRandPropTag.atk || tag == eSmeltRandPropTag.rebuild)
            {
                var list = new List<string>();
                List<string> re = Vals_Rebuild.Inst.getValidRebuildIds(_equipSave.getRandPropAllowType(_equip));
                list.AddRange(re);

                // Grows the pool again so it can hold both the random-property rows and the
                // rebuild rows.
                if (m_listItem.Count < list.Count + randCount)
                {
                    int vCount = list.Count + randCount - m_listItem.Count;

                    for (int i = 0; i < vCount; ++i)
                    {
                        RectTransform trans = Instantiate(_item, _item.parent);

                        m_listItem.Add(trans.GetComponent<Ui_Forge_PropItem>());
                    }
                }

                // Starts at randCount so the rows filled above are kept. Slot i maps to list[i -
                // randCount], so with randCount 3, slot 3 shows list[0].
                for (int i = randCount; i < m_listItem.Count; ++i)
                {
                    if (i < list.Count + randCount)
                    {
                        // Passes true as the third argument, unlike the random-property rows.
                        m_listItem[i].Init(list[i - randCount], i, true);
                        m_listItem[i].SetPos(curPos.y);
                        m_listItem[i].gameObject.SetActive(true);

                        curPos.y += curItem.OffPosY + m_listItem[i].TransPosY;
                        height += curItem.OffPosY + m_listItem[i].TransPosY;
                    }
                    else
                    {
                        m_listItem[i].gameObject.SetActive(false);
                    }
                }
            }
            var content = ((RectTransform)_item.parent).GetComponent<RectTransform>();
            // The content height is set to the negated sum of the offsets, and its width to 0.
            content.sizeDelta = new Vector2(0, -height);
            ((RectTransform)content.parent).GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
            // Forces the layout to rebuild at once so the new size and positions apply in this
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(((RectTransform)_item.parent).GetComponent<RectTransform>());
        }

        public void ui_btnTag(int btnId)
        {
            // Clicks are ignored while Ex.isLocked reports the "btn_uiTag" key locked.
            if(Ex.isLocked("btn_uiTag"))
            {
                return;
            }

            // Shows the previously selected tag button again before the new one is hidden behind
            // the select button.
            if(_curSelectBtn)
                _curSelectBtn.gameObject.SetActive(true);

            _tagBtns[btnId].gameObject.SetActive(false);
            _curSelectBtn = _tagBtns[btnId];
            Ex.textSet(_selectBtnText, _tagBtnsText[btnId].text, LangPack.rFontS);
            _selectBtn.SetSiblingIndex(_tagBtns[btnId].GetSiblingIndex());
            // Uses the same index + 1 mapping to the enum as RefreshUi.
            Refresh((eSmeltRandPropTag)(btnId + 1));
        }

        public void ItemShow(int index)
        {
            // Only one row is tracked as shown, so the previous row is hidden first.
            if (_curItemIndex != -1)
            {
                m_listItem[_curItemIndex].Hide();
            }
            _curItemIndex = index;
        }

        /// <summary>
        /// The index is ignored; the current index is cleared whichever row calls this.
        /// </summary>
        public void ItemHide(int index)
        {
            _curItemIndex = -1;
        }
        
        public void Show()
        {
            // Returns early when already active, so the Game_SaveLoad registration below is not
            // made twice.
            if (gameObject.activeSelf)
                return;

            Ex_GameObject.to(gameObject, true);
            // Registers Hide as the callback for this UI item; Hide removes the registration.
            Game_SaveLoad.addUIItem(gameObject, Hide);
        }

        public void Hide()
        {
            Ex_GameObject.to(gameObject, false);
            Game_SaveLoad.removeUIItem(gameObject);

        }

        /// <summary>
        /// Recomputes the content height from the active rows only, using each row's own OffPosY
        /// instead of the template's. It keeps the current width and does not reset the scroll
        /// position or rebuild the layout.
        /// </summary>
        public void RefreshSize()
        {
            var content = ((RectTransform)_item.parent).GetComponent<RectTransform>();
            float height = 0f;
            for (int i = 0; i < m_listItem.Count; i++)
            {
                if (!m_listItem[i].gameObject.activeSelf)
                    continue;
                height += (m_listItem[i].TransPosY + m_listItem[i].OffPosY);
            }
            
            content.sizeDelta = new Vector2(content.sizeDelta.x, -height);
            
        }
    }
}
