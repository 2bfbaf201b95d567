/*
 * Drives one selectable row in a property list with two levels of selection: a highlighted row and
 * a confirmed row. Both live in static fields of the closed generic type, so every bar of one
 * subclass shares them while different subclasses keep separate selections. A click highlights a
 * row and raises onSelectEvent, and the OK button confirms it, plays an effect and raises
 * onCompleteSelectEvent. HighLight maps the pair of statics to the visible state object, and the
 * onIsLock callback blocks clicks and sets the lock state.
 */
using System;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Shimmer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
    public abstract class AComPropertyBar<T> : MonoBehaviour, IPointerClickHandler where T : AComPropertyBar<T>
    {
        private static T _nowCompleteSelectItem;
        private static T _nowSelectItem;
        public static T nowSelectItem
        {
            get { return _nowSelectItem; }
        }

        /// <summary>
        /// The setter lets a panel clear the confirmed row before it selects again.
        /// </summary>
        public static T nowCompleteSelectItem
        {
            get { return _nowCompleteSelectItem; }
            set { _nowCompleteSelectItem = value; }
        }

        public Action<T> onSelectEvent;
        public Action<T> onCompleteSelectEvent;
        public Action onResetSelect;
        public Func<bool> onIsLock;

        public GameObject normal;
        public GameObject normalActive;
        public GameObject select;
        public GameObject readySelect;

        public Image[] _selectBg;

        public Text label1;
        public Text label2;
        public Text label3;
        public Text label4;

        public Text des1;
        public Text des2;
        public Text des3;
        public Text des4;

        public CustomUiState uiState;

        [NonSerialized] public string id;

        /// <summary>
        /// Labels are optional and null-checked, while all four description texts and every select
        /// background image must be assigned.
        /// </summary>
        public void Init(string labelStr, string desStr, Color selectBgColor)
        {
            if (label1 != null)
            {
                label1.text = labelStr;
            }

            if (label2 != null)
            {
                label2.text = labelStr;
            }
            
            if (label3 != null)
            {
                label3.text = labelStr;
            }
            
            if (label4 != null)
            {
                label4.text = labelStr;
            }

            des1.text = desStr;
            des2.text = desStr;
            des3.text = desStr;
            des4.text = desStr;

            foreach (var image in _selectBg)
            {
                image.color = selectBgColor;
            }

            // A bar re-initialised while it is the shared highlighted item keeps its highlighted
            // look; any other bar is drawn unhighlighted.
            if (_nowSelectItem != this)
            {
                HighLight(false);
            }
            else
            {
                HighLight(true);
            }

            RefreshLockState();
        }

        public void RefreshLockState()
        {
            if (uiState)
            {
                // With no lock callback the bar counts as unlocked.
                uiState.Change(onIsLock != null && onIsLock.Invoke() ? "lock" : "unlock");
            }
        }

        public void CompleteSelect()
        {
            var oldCompleteItem = _nowCompleteSelectItem;
            // The confirmed item is set before Select, so HighLight(true) shows select rather than
            // readySelect. The previous confirmed item is unhighlighted afterwards, when it no
            // longer matches, so it falls back to normal instead of normalActive.
            _nowCompleteSelectItem = (T)this;
            
            Select(true);
            
            if (oldCompleteItem != null)
            {
                oldCompleteItem.HighLight(false);
            }
        }

        public virtual void Select(bool value)
        {
            // Only one bar of type T is highlighted at a time: the previous one is unhighlighted
            // before this bar takes its place.
            if (_nowSelectItem != null)
            {
                if (_nowSelectItem != this)
                {
                    _nowSelectItem.HighLight(false);
                }
            }

            _nowSelectItem = (T)this;
            
            HighLight(true);
        }

        public void HighLight(bool value)
        {
            // Four visual states: highlighted and confirmed shows select, highlighted only shows
            // readySelect, confirmed only shows normalActive, and neither shows normal.
            if (value)
            {
                normal.SetActive(false);

                
                if (_nowCompleteSelectItem == this)
                {
                    select.SetActive(true);
                    readySelect.SetActive(false);
                }
                else
                {
                    select.SetActive(false);
                    readySelect.SetActive(true);
                }
            }
            else
            {
                if (_nowCompleteSelectItem == this)
                {
                    normal.SetActive(false);
                    normalActive.SetActive(true);
                }
                else
                {
                    normalActive.SetActive(false);
                    normal.SetActive(true);
                }

                select.SetActive(false);
                readySelect.SetActive(false);
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // A locked bar ignores the click entirely, so neither the highlight nor onSelectEvent
            // changes.
            if (onIsLock != null)
            {
                if (onIsLock.Invoke())
                {
                    return;
                }
            }
            
            Select(true);
            OnClick();
            if (onSelectEvent != null)
            {
                onSelectEvent.Invoke((T)this);
            }
        }

        protected virtual void OnClick()
        {
        }

        public void OnOKBtt()
        {
            // Runs the same confirm steps as CompleteSelect after the sound and the OnOkBttClick
            // effect, and also notifies onCompleteSelectEvent, which CompleteSelect does not.
            JalmeDex.Ex.fmod_play("", "event:/ghost/dept_effect_confirmed", Vector3.zero);
            
            OnOkBttClick();
            
            var oldCompleteItem = _nowCompleteSelectItem;
            _nowCompleteSelectItem = (T)this;
            
            Select(true);

            if (oldCompleteItem != null)
            {
                oldCompleteItem.HighLight(false);
            }
            
            
            if (onCompleteSelectEvent != null)
            {
                onCompleteSelectEvent.Invoke((T)this);
            }
        }
        
        public void OnResetSelectBtt()
        {
            if (onResetSelect != null)
            {
                onResetSelect.Invoke();
            }
        }

        protected virtual void OnOkBttClick()
        {
            // Plays the pooled effect at the select object's position, parented under this bar's
            // root transform.
            AMonoPool<ComSkillDepPItemSelectEffect, CommonObjEffect>.instance
                .PlayEffectAtPos(select.transform.position, transform.root);
        }

        protected virtual void OnDestroy()
        {
            // Kills tweens that target this transform, such as the position tweens a panel starts
            // on it.
            transform.DOKill();
        }
    }
}
