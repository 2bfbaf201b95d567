/*
 * A rune socket passes its pointer and drag events to the owning Ui_Desc_ItemEquip. It sends
 * itself along, so the owner can tell which slot was used. Press and release are always passed on.
 * Drop, drag, begin-drag and end-drag are dropped while the owner is in lock mode. Drag,
 * begin-drag and end-drag are also dropped when Check.isLockEquip() is true, and begin-drag shows
 * a tip in that case. Awake caches the optional CustomUiState and TweenColor_uGui components, and
 * the setters do nothing with a component that is missing.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using UnityEngine.EventSystems;
using Rewired;

namespace JalmeDex
{
    /// <summary>
    /// 符文件孔
    /// </summary>
    public class Ui_Desc_ItemEquip_RuneSlot : MonoBehaviour
        , IPointerDownHandler, IPointerUpHandler
        , IDropHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        public Ui_Desc_ItemEquip _ui;

        public Image _lock;
        public Image _icon;
        public Image _icMax;
        public Text _lv;
        public GameObject _textRecommend;
        public GameObject _add;
        public GameObject _placeHint;
        public GameObject _placeHintNone;

        CustomUiState _textRecommendState;
        CommonCode.TweenColor_uGui _iconTween;

        /// <summary>
        /// 格子索引，从0开始
        /// </summary>
        [HideInInspector]
        public int _index;

        /// <summary>
        /// 符文编号
        /// </summary>
        public object _userData;

        /// <summary>
        /// 符文编号
        /// </summary>
        public object _recommendUserData;

        void Awake()
        {
            _icon.preserveAspect = true;
            // Either lookup may come back null, so SetIconTween and SetRecommendState check before
            // using them.
            _textRecommendState = _textRecommend.GetComponent<CustomUiState>();
            _iconTween = _icon.GetComponent<CommonCode.TweenColor_uGui>();
        }

        public void SetIconTween(bool enabled)
        {
            if (_iconTween)
            {
                _iconTween.enabled = enabled;
            }
            // The color is reset to white whether the tween is being turned on or off, so a tween
            // stopped partway does not leave the icon tinted.
            _icon.color = Color.white;
        }

        public void SetRecommendState(string id)
        {
            if (_textRecommendState)
            {
                _textRecommendState.Change(id);
            }
        }

        #region IHandler
        public void OnPointerDown(PointerEventData eventData)
        {
            _ui.OnPointerDown(eventData, this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _ui.OnPointerUp(eventData, this);
        }

        /// <summary>
        /// Only lock mode is checked here, not Check.isLockEquip(), so a drop still reaches the
        /// owner while the equipment lock is on.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            // 列表锁定模式，不响应
            if(_ui.rIsLockMode)
            {
                return;
            }
            _ui.OnDrop(eventData, this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Check.isLockEquip())
            {
                return;
            }
            // 列表锁定模式，不响应
            if(_ui.rIsLockMode)
            {
                return;
            }
            _ui.OnDrag(eventData, this);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // 解锁界面存在，开始拖拽符文时，消息提示
            if (Check.isLockEquip())
            {
                // The tip appears only at drag start. OnDrag and OnEndDrag return silently for the
                // rest of that gesture, so the tip shows once per drag.
                Ex.showTip(Ex.local("tip_breakup_lockItem"), Color.yellow, true, false, default(Color));
                return;
            }
            // 列表锁定模式，不响应
            if(_ui.rIsLockMode)
            {
                return;
            }
            _ui.OnBeginDrag(eventData, this);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (Check.isLockEquip())
            {
                return;
            }
            // 列表锁定模式，不响应
            if(_ui.rIsLockMode)
            {
                return;
            }
            _ui.OnEndDrag(eventData, this);
        }
        #endregion
    }
}
