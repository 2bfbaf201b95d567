/*
 * Shows one backpack grid cell through sprite renderers and hint objects that the show, hide and
 * refresh methods switch on and off. Pointer click, drag and drop events are passed, together with
 * this slot, to the owning Ui_Backpack. The "new" marker is tied to the save data through
 * _userData, read as a string key: it is cleared on click or disable and checked again on enable.
 * Legend effect objects are pooled by name in a static cache that every slot shares.
 */
using System;
using Spine.Unity;
using UnityEngine;
using CommonCode;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System.Collections.Generic;

namespace JalmeDex
{
    /// <summary>
    /// ui Slot格子
    /// </summary>
    public class Ui_Backpack_Slot : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler
    {
        /// <summary>
        /// Static, so one pool serves all slots: each key is an effect object's name, and its stack
        /// holds deactivated objects ready for reuse.
        /// </summary>
        protected static Dictionary<string, Stack<GameObject>> _cacheLegendFx = new Dictionary<string, Stack<GameObject>>();

        public Ui_Backpack _ui;
        public RectTransform bgRt;
        public SpriteRenderer _frame;                   //外框
        public SpriteRenderer _icon;                    //图标
        public Sprite[] _booksp;
        public SpriteRenderer _iconShadow;              //图标阴影
        public Text _lv;                                //等级        
        
        public SpriteRenderer _hintMax;                 //满级提示
        public GameObject _hintNew;                     //new
        public GameObject _hintEquiped;                 //已装备
        public SpriteRenderer _hintChoosed;             //已选中
        public Text _num;                               //数量
        public Image[] _runes;                          //符文
        public SpriteRenderer[] _spHint;                //符文提示
        public GameObject _rebuildHint;                 //重铸——专属武器提示
        public Text _addPower;                //提升比例
        [HideInInspector]
        public GameObject _fxLegendQualiay;             //传说武器光效
        [HideInInspector]
        public GameObject _fxLegendQualiayEx;             //传说武器光效
        [HideInInspector]
        public GameObject _fxLegendSmelt;               //传说武器光效
        public GameObject _enchant;                     //附魔
        public SpriteRenderer _iconCover;               //图标封面
        /// <summary>
        /// Read only as a string key for saved item hints; the "as" cast gives null for any value
        /// that is not a string.
        /// </summary>
        public object _userData;
        public bool _isEmpty = true;                    //是否空格子
        public Color _qualityColor;
        public int _qualityId;
        public GameObject _lockIcon;                    // 转职降级锁状态图标
        public GameObject[] _breakUpHints;
        public GameObject bdRecommend;
        public Text _seasonLimit;
        RectTransform _rectTrans;
        SpriteRenderer _nowEnchant;

        protected void Awake()
        {
            // Cached once for rRectTrans; it stays null if this object has no RectTransform.
            _rectTrans = transform as RectTransform;

            // The equipped and chosen markers always start hidden, whatever the prefab's state.
            _hintEquiped.gameObject.to(false);
            _hintChoosed.gameObject.to(false);
            _hintChoosed.color = Color.black;
        }

        protected void OnDisable()
        {
            // Clears the saved hint for this slot's key, so OnEnable will not show the marker
            // again for that key.
            if (_hintNew.gameObject.activeSelf && _userData != null)
            {
                Game_SaveLoad.clearItemHint(_userData as string);
            }
        }

        protected void OnEnable()
        {
            // Checks only when the marker is already active; a hidden marker stays hidden here
            // even if the saved hint is set.
            if (_hintNew.gameObject.activeSelf && _userData != null)
            {
                _hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(_userData as string));
            }
        }

        public RectTransform rRectTrans
        {
            get
            {
                return _rectTrans;
            }
        }

        public void showSlot(bool isShow)
        {
            // Toggles the frame's parent, so everything under that parent shows or hides together.
            _frame.transform.parent.gameObject.SetActive(isShow);
        }

        public void refreshBreakUpHints(int hintCount)
        {
            for (int i = 0; i < _breakUpHints.Length; i++)
            {
                // hintCount is a bit mask in which bit i shows hint i; for example, 5 (binary 101)
                // shows hints 0 and 2 and hides the others, and bits past the array length are
                // ignored.
                _breakUpHints[i].SetActive((hintCount & (1 << i)) != 0);
            }
        }

        public void refreshRecommend(bool isShow)
        {
            // Both branches leave the object active exactly when isShow is true.
            if (!isShow)
            {
                bdRecommend.SetActive(false);
            }
            else
            {
                bdRecommend.SetActive(isShow);
            }
        }

        public void refreshSeasonLimit(bool isShow)
        {
            if(!isShow)
            {
                _seasonLimit.gameObject.SetActive(false);
            }
            else
            {
                _seasonLimit.gameObject.SetActive(isShow);
            }
        }

        public void ShowFrame(bool value)
        {
            _frame.gameObject.SetActive(value);
        }

        public void ShowIcon(Sprite sprite)
        {
            _icon.sprite = sprite;
            _icon.gameObject.SetActive(true);
            // The shadow takes the same sprite so it matches the icon's shape.
            _iconShadow.sprite = sprite;
            _iconShadow.gameObject.SetActive(true);
        }

        public void HideIcon()
        {
            _icon.gameObject.SetActive(false);
            _iconShadow.gameObject.SetActive(false);
        }

        public void ShowIconCover(Sprite sprite)
        {
            _iconCover.sprite = sprite;
            _iconCover.gameObject.SetActive(true);
        }

        public void HideIconCover()
        {
            _iconCover.gameObject.SetActive(false);
        }

        public void ShowEnchant(bool isShow)
        {
            if (isShow)
            {
                // The enchant overlay is a clone of the icon renderer, made on the first show and
                // reused afterwards, with the shared enchant material and color.
                if (_nowEnchant == null)
                {
                    _nowEnchant = Instantiate(_icon, _icon.transform.parent);
                    _nowEnchant.material = Game_ExEffect.Inst._rEnchantMaterial;
                    _nowEnchant.color = Game_ExEffect.Inst._rEnchantColor;
                }
                // Copied on every show so the overlay follows icon changes made since the clone
                // was created.
                _nowEnchant.sprite = _icon.sprite;
                _nowEnchant.gameObject.SetActive(true);
            }
            else
            {
                // Hiding before any show does nothing, because no overlay exists yet.
                if (_nowEnchant != null)
                {
                    _nowEnchant.gameObject.SetActive(false);
                }
            }
        }

        public void AddCacheFx(GameObject fx)
        {
            // The pool key is the object's current name, so GetCacheFx must be asked with that
            // exact name.
            if (!_cacheLegendFx.ContainsKey(fx.name))
                _cacheLegendFx.Add(fx.name, new Stack<GameObject>());

            _cacheLegendFx[fx.name].Push(fx);
            fx.SetActive(false);
        }

        public GameObject GetCacheFx(string fxName)
        {
            if (_cacheLegendFx.ContainsKey(fxName) && _cacheLegendFx[fxName].Count > 0)
            {
                GameObject go = _cacheLegendFx[fxName].Pop();
                // Returns null when the name is unknown or its stack is empty; if the popped entry
                // is a destroyed object, null is returned rather than the next entry.
                if (go != null)
                    return go;
            }

            return null;
        }

        public void hideSpHint()
        {
            for (int i = 0; i < _spHint.Length; i++)
            {
                _spHint[i].sprite = null;
                _spHint[i].gameObject.SetActive(false);
            }
        }

        public void hideSpHint(int id)
        {
            // Ids outside the array are ignored instead of throwing; showSpHint does the same.
            if (id < 0 || id >= _spHint.Length)
            {
                return;
            }
            _spHint[id].sprite = null;
            _spHint[id].gameObject.SetActive(false);
        }

        public void showSpHint(int id, Sprite icon)
        {
            if (id < 0 || id >= _spHint.Length)
            {
                return;
            }
            _spHint[id].gameObject.SetActive(true);
            _spHint[id].sprite = icon;
        }
        #region 鼠标事件
        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks are ignored while the backpack reports a drag in progress.
            if (_ui.rIsDrag)
            {
                return;
            }

            // Clicks are gated by a shared lock keyed "onSlotClick" with the value 0.1; OnDrag
            // calls the same key with an extra true argument.
            if (Ex.isLocked("onSlotClick", 0.1f))
            {
                return;
            }

            _ui.OnPointerClick(eventData, this);

            // After the backpack handles the click, the saved hint is cleared and the marker is
            // set from the saved state again.
            if (_hintNew.gameObject.activeSelf && _userData != null)
            {
                Game_SaveLoad.clearItemHint(_userData as string);
                _hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(_userData as string));
            }
        }

        public void OnDrop(PointerEventData eventData)
        {
            _ui.OnDrop(eventData, this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Uses the same lock key as OnPointerClick, so dragging affects whether a following
            // click passes the lock check.
            Ex.isLocked("onSlotClick", 0.1f, true);
            _ui.OnDrag(eventData, this);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _ui.OnBeginDrag(eventData, this);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _ui.OnEndDrag(eventData, this);
        }
        #endregion
    }
}
