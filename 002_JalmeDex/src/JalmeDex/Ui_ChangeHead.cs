/*
 * Lets the player pick a head portrait from a list. Show creates the global panel and calls Init,
 * which hides OK, shows Cancel, hides the slot prototype and rebuilds the slots. The rebuild
 * creates a slot with an empty id first, then one per saved head id, and selects the slot matching
 * the current head id or else the empty one. Clicking a slot moves the single selection and
 * reveals OK. OK closes the panel, stores the chosen id and refreshes the user info and battle
 * heads.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using System.Collections.Generic;

namespace JalmeDex
{
    public class Ui_ChangeHead : Ui_Generic
    {
        [SerializeField]
        private GameObject _btnOK;
        [SerializeField]
        private Ui_headChange_HeadSlot _headProto;
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private RectTransform _scrollRect;
        [SerializeField]
        private GameObject _btnCancel;

        private Ui_headChange_HeadSlot _selectSlots;
        private List<Ui_headChange_HeadSlot> _slots = new List<Ui_headChange_HeadSlot>();

        public void Init()
        {
            _btnOK.SetActive(false);
            _btnCancel.to(true);
            
            _headProto.gameObject.SetActive(false);

            UpdateHeads();
        }

        private void UpdateHeads()
        {
            for (int i = 0; i < _slots.Count; i++)
            {
                CommonCode.Ex_GameObject.safeDestory( _slots[i].gameObject);
            }
            _slots.Clear();
            // The selection is cleared along with the destroyed slots, so UIheadClick never tries
            // to deselect a slot that no longer exists.
            _selectSlots = null;

            _btnOK.SetActive(false);

            string headID = Game_SaveLoad.rwHeadIconId;
            // The empty-id slot is always created first and becomes the fallback selection.
            Ui_headChange_HeadSlot slot = CreateOnHead("");


            var save = Game_AccountSaveLoad.GetHeadPortraitSave();
            for (int i = 0; i < save._headID.Count; i++)
            {
                Ui_headChange_HeadSlot s = CreateOnHead(save._headID[i]);
                // If a saved id appears more than once, each match is clicked in turn, so the last
                // one ends up selected.
                if (headID == save._headID[i])
                {
                    UIheadClick(s);
                }
            }
            if(_selectSlots == null)
            {
                UIheadClick(slot);
            }
        }

        private Ui_headChange_HeadSlot CreateOnHead(string _head)
        {
            Ui_headChange_HeadSlot s = GameObject.Instantiate(_headProto, _headProto.transform.parent);
            s.gameObject.SetActive(true);
            s.SetSelect(false);
            s.Init(_head, UIheadClick);
            _slots.Add(s);
            return s;
        }

        private void UIheadClick(Ui_headChange_HeadSlot _slots)
        {
            // Clicking the slot that is already selected changes nothing.
            if (_selectSlots == _slots)
                return;

            if (_selectSlots != null)
            {
                _selectSlots.SetSelect(false);
            }
            _selectSlots = _slots;
            _selectSlots.SetSelect(true);

            // OK stays hidden until some slot is selected. The rebuild always selects one, so OK
            // ends up shown.
            _btnOK.SetActive(true);
        }

        public void ui_btnCancel()
        {
            Ex_GameObject.safeDestory(gameObject);
        }

        public void ui_btnOk()
        {
            Ex_GameObject.safeDestory(gameObject);
            // The selection is read right after the destroy call within this same method.
            if (_selectSlots != null)
            {
                Game_SaveLoad.rwHeadIconId = _selectSlots.headid;

                // Each UI is refreshed only when its global instance exists.
                if (Glb<Ui_UserInfo>.Inst != null)
                {
                    Glb<Ui_UserInfo>.Inst.RefreshHead();
                }

                if (Glb<Ui_Battle>.Inst != null)
                {
                    Glb<Ui_Battle>.Inst.UpdateHead();
                }
            }
        }

        public static void Show()
        {
            GameObject ob = Glb.glbInst(Vals_HeadPortrait.Inst.ui_HeadPortraitBox.loaded);
            ob.GetComponent<Ui_ChangeHead>().Init();
        }

        public static void ApplyHeadToImage(Image _icon)
        {
            Vals_HeadPortrait val = Vals_HeadPortrait.Inst;
            Vals_HeadPortrait.HeadPortraitData _data = val.GetData(Game_SaveLoad.rwHeadIconId);
            // An unknown or empty id falls back to the base portrait, so the image always gets a
            // sprite.
            if (_data == null)
            {
                _data = val.mBaseProtrait;
            }
            _icon.sprite = _data._spriteIcon;
        }
    }
}
