/*
 * Popup for picking one of several role slots. InitUI hides the template, stores the callbacks and
 * level data, and builds one slot copy per entry. Selecting a slot stores its index and redraws
 * all slots. The switch button passes that index to the switch callback before closing, while a
 * plain close runs the give-up callback.
 */
using CommonCode;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Settings_AccountSwitch : Ui_Generic_ex
    {
        List<Ui_Settings_RoleSlot> _slots = new List<Ui_Settings_RoleSlot>();

        System.Action<int> _OnSwitch;
        System.Action _OnGiveUp;
        int _id;
        UserInfo[] _levels;

        [SerializeField] Ui_Settings_RoleSlot _slotItem;
        [SerializeField] RectTransform _content;
        [SerializeField] RectTransform _scrollRect;

        private void OnEnable()
        {
            // DOTween runs at normal speed while the popup is open, even if the game is paused.
            DOTween.timeScale = 1f;
        }

        private void OnDisable()
        {
            // If game time is paused, DOTween is frozen again on close so other tweens stay
            // stopped.
            if (Time.timeScale < 0.01f)
                DOTween.timeScale = 0f;
        }

        public void InitUI(UserInfo[] levels, System.Action<int> onSwitch, System.Action onGiveUp = null)
        {
            _slotItem.gameObject.SetActive(false);

            _OnSwitch = onSwitch;
            _OnGiveUp = onGiveUp;
            _levels = levels;
            refreshData();
        }

        void refreshData()
        {
            for (int i = 0; i < _levels.Length; i++)
            {
                // Slot copies persist across refreshes and are only added when there are more
                // levels than slots. Since _id starts at 0, the first slot begins selected.
                if (_slots.Count <= i)
                {
                    Ui_Settings_RoleSlot slot = Instantiate(_slotItem, _slotItem.transform.parent);
                    slot.gameObject.SetActive(true);
                    _slots.Add(slot);
                }

                // A level below 1 marks an empty slot, whose level and name texts are left unset.
                bool isNull = _levels[i]._lv < 1;
                _slots[i].setActive(i == _id, isNull, i, "", OnPlayerChange);
                if (!isNull)
                {
                    _slots[i]._textLv.textSet("Lv" + (isNull ? "-" : _levels[i]._lv.ToString()));
                    _slots[i]._textName.textSet(_levels[i]._userName,LangPack.rFontL);
                    TextBestFitExtention.MyBestFit(_slots[i]._textName);
                }
            }
        }

        public void OnPlayerChange(int id)
        {
            if (_id == id)
                return;
            _id = id;
            refreshData();
        }

        public void OnBtn_Switch()
        {
            _OnSwitch?.Invoke(_id);
            base.ui_destroy();
        }

        public override void ui_destroy()
        {
            _OnGiveUp?.Invoke();
            base.ui_destroy();
        }

        public void ui_btnMove(bool isLeft)
        {
            // Completing any running scroll tween first makes the position below its final value.
            _content.DOKill(true);
            RectTransform nowRect = _slotItem.GetComponent<RectTransform>();
            // The position snaps to whole slot widths (the int cast truncates toward zero), moves
            // three slots, and is clamped between 0 and minus the overflow width. For example,
            // with 100-wide slots at x = -350, snapping gives -300, and moving left gives 0.
            float pos = (int)(((_content.anchoredPosition.x) / nowRect.sizeDelta.x)) * nowRect.sizeDelta.x;
            pos += nowRect.sizeDelta.x * 3f * (isLeft ? 1 : -1);
            _content.DOAnchorPosX(Ex.max(Ex.min(pos, 0f), -(_content.sizeDelta.x - _scrollRect.sizeDelta.x)), 0.5f).SetEase(Ease.InSine).SetUpdate(isIndependentUpdate: true);
        }
    }
}
