/*
 * Reveals a batch of bought equipment one slot at a time and builds the single-pick equipment pack
 * slot. Ui_Shop_EquipPackOpen10 reuses a pool of slots cloned from a prototype. A coroutine parses
 * each item string, initializes the matching slot and waits for that slot's ready callback before
 * moving on to the next item. Items whose saved quality equals the given super quality get
 * highlighted and shake the panel. Ui_Shop_EquipPack_Slot shows one equipment choice with its
 * quality colours and drop rate, and switches between a normal look and a selected look. Its
 * effect instances are created lazily and then reused. Awake must run before InitSlot, because it
 * records the icon transform that both states restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Season2;
using CommonCode;

namespace JalmeDex
{
    //购买Equip的 10连开 界面
    public class Ui_Shop_EquipPackOpen10 : Ui_Generic_ex
    {
        /// <summary>
        /// Template slot. Clones are created under the same parent and collected in _slots.
        /// </summary>
        [SerializeField]
        Ui_EquipPack10_Slot _slot_proto;
        [SerializeField]
        GameObject[] _qualityEffects;

        /// <summary>
        /// The pool only grows. Entries are reused by index across calls, so a second ten-item open
        /// clones nothing new.
        /// </summary>
        List<Ui_EquipPack10_Slot> _slots = new List<Ui_EquipPack10_Slot>();
        Action _onClose;
        Action<string> _onIconClick;
        /// <summary>
        /// Stores the callbacks, passes false to `to` for the template and every pooled slot, then
        /// starts the reveal. superQuality is compared with each item's saved quality.
        /// </summary>
        public void InitPackOpen10(string[] itemStrs, eItemQuality superQuality, Action onClose = null, Action<string> onIconClick = null, Action onOpening = null)
        {
            _onClose = onClose;
            _onIconClick = onIconClick;
            _slot_proto.gameObject.to(false);
            foreach (var i in _slots)
            {
                i.gameObject.to(false);
            }
            foreach (var i in _slots_super)
            {
                i.gameObject.to(false);
            }
            // StartCoroutine runs showEquips synchronously up to its first yield. The first slot
            // is therefore initialized before the quality-effect loop below runs.
            StartCoroutine(showEquips(itemStrs, superQuality, onOpening));

            // Effect index i is paired with quality value i + 2. For example, quality 3 matches
            // only _qualityEffects[1], so at most one entry receives true.
            for (var i = 0; i < _qualityEffects.Length; i++)
            {
                _qualityEffects[i].to(i + 2 == (int)superQuality);
            }
        }

        /// <summary>
        /// Walks itemStrs in order. Element i always goes to pooled slot i.
        /// </summary>
        IEnumerator showEquips(string[] itemStrs, eItemQuality superQuality, Action onOpening)
        {
            for (var i = 0; i < itemStrs.Length; i++)
            {
                var str = itemStrs[i];
                // The parsed data is used as a prefab key at index 0 and a saved-equipment string
                // at index 1. The save supplies the quality that is compared below.
                var items_final = str.toItemData();
                var go = Game_Item.getPfb(items_final[0]);
                var save = Game_ItemEquip_Save.loadStr(items_final[1]);
                var equipQuality = save._quality;

                // A slot is cloned only when the index passes the pool size. With 10 items and 7
                // pooled slots, indices 7 to 9 are cloned.
                if (i >= _slots.Count)
                {
                    // Instantiate on a component returns the clone's component of the same type,
                    // which is then fetched again through GetComponent.
                    _slots.Add(Instantiate(_slot_proto, _slot_proto.transform.parent).GetComponent<Ui_EquipPack10_Slot>());
                }
                _slots[i].gameObject.to(true);

                // The slot's callback sets isReady. If the slot never calls it, the loop below
                // waits on that slot for good and later items never show.
                var isReady = false;
                _slots[i].InitSlot(str, i, equipQuality == superQuality, () => isReady = true, _onIconClick);

                // The global DOTween time scale is set to 1, and SetUpdate(true) makes the shake
                // ignore Unity's time scale. The shake runs for 1 second with strength 10, vibrato
                // 10, randomness 90, no snapping and fade-out on.
                if (equipQuality == superQuality)
                {
                    DOTween.timeScale = 1f;
                    GetComponent<RectTransform>().DOShakeAnchorPos(1, 10, 10, 90, false, true).SetUpdate(true);
                }

                // onOpening is invoked once per item, right after that slot is initialized and
                // before waiting for it.
                onOpening?.Invoke();
                while (!isReady)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// _onClose is invoked before `to(false)` is called on this object.
        /// </summary>
        public void btnClose()
        {
            _onClose?.Invoke();
            gameObject.to(false);
        }

        /// <summary>
        /// The destroy path goes through btnClose, so _onClose is invoked there too.
        /// </summary>
        public override void ui_destroy()
        {
            btnClose();
        }

        #region special_quality
        /// <summary>
        /// Cleared alongside _slots at the start of every InitPackOpen10.
        /// </summary>
        List<Ui_EquipPack10_Slot> _slots_super = new List<Ui_EquipPack10_Slot>();
        #endregion
    }

    //购买Equip的 单个界面
    public class Ui_Shop_EquipPack_Slot : MonoBehaviour
    {
        [SerializeField]
        protected Button _button;
        [SerializeField]
        protected Image _icon;
        [SerializeField]
        protected Image _bg;
        [SerializeField]
        protected Text _name;
        [SerializeField]
        protected Text _rate;

        protected Action<string> _onClick;
        protected Action _onClickPopClose;

        /// <summary>
        /// Added to the recorded icon position while the slot is selected.
        /// </summary>
        [SerializeField]
        Vector3 _posOffset;
        /// <summary>
        /// _posOrig and _scaleOrig are captured in Awake and restored whenever the slot is
        /// deselected.
        /// </summary>
        Vector3 _posOrig;
        Vector3 _scaleOrig;
        [SerializeField]
        float _scaleSelect;
        [SerializeField]
        GameObject _arrow;
        [SerializeField]
        RefGameObject[] _effectsNormal;
        [SerializeField]
        RefGameObject[] _effectsSelect;
        /// <summary>
        /// Index into both effect arrays, equal to the quality value minus 2. For example, quality
        /// 4 selects entry 2.
        /// </summary>
        int _packId;
        [SerializeField]
        Animator _animator;
        protected string _itemStr = string.Empty;
        /// <summary>
        /// rate is a fraction, so 0.25 displays as "25%". The colours are looked up by quality
        /// value, with default(Color) as the fallback. Each call ends in the unselected state.
        /// </summary>
        public void InitSlot(Game_Item equip, eItemQuality itemQuality, float rate, int level, Action<string> onClick = null, Action onClickPopClose = null)
        {
            _packId = (int)itemQuality - 2;
            _icon.sprite = equip.rIcon;
            _icon.transform.localScale = _scaleOrig;
            _bg.color = Vals.Inst._itemQuaColorDark.getVal((int)itemQuality, default(Color));
            _name.color = Vals.Inst._itemQuaColorBright.getVal((int)itemQuality, default(Color));

            // The generated item string is what OnClick passes to _onClick.
            _itemStr = Game_ItemEquip.genNewEquip(equip.name, level, itemQuality);
            _onClick = onClick;
            _onClickPopClose = onClickPopClose;
            EquipSelect(false);

            // 0.05f becomes 5. float.ToString may still print extra decimals for values that are
            // not exact.
            rate *= 100;
            _rate.textSet(rate.ToString() + "%");
        }

        /// <summary>
        /// Created on first use for each state, then reused and toggled rather than created again.
        /// </summary>
        GameObject effectNormal;
        GameObject effectSelect;
        public void EquipSelect(bool isSelect)
        {
            if(isSelect)
            {
                _icon.transform.localScale = _scaleOrig * _scaleSelect;
                _icon.transform.localPosition = _posOrig + _posOffset;

                // The glow material is loaded on every select, but it is assigned and tinted with
                // the background quality colour only while the icon still uses its default
                // material.
                var tmp0 = ResLoader.Load<Material>("uiItemGlow");
                if (_icon.material == _icon.defaultMaterial)
                {
                    _icon.material = tmp0;
                    _icon.material.SetColor("_TintColor", _bg.color);
                }
                
                // The first select clones the effect for _packId under this slot. Later selects
                // reactivate that same instance.
                if (effectSelect == null)
                {
                    effectSelect = Instantiate(_effectsSelect[_packId].loaded, transform);
                    effectSelect.transform.localPosition = Vector2.zero;
                    effectSelect.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    effectSelect.to(true);
                }

                if(effectNormal != null)
                {
                    effectNormal.to(false);
                }
            }
            else
            {
                _icon.transform.localScale = _scaleOrig;
                _icon.transform.localPosition = _posOrig;
                // Clearing the material puts the Graphic back on its default material, so the next
                // select applies the glow again.
                _icon.material = null;

                // Mirrors the selected branch, using the normal effect array.
                if (effectNormal == null)
                {
                    effectNormal = Instantiate(_effectsNormal[_packId].loaded, transform);
                    effectNormal.transform.localPosition = Vector2.zero;
                    effectNormal.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    effectNormal.to(true);
                }

                if (effectSelect != null)
                {
                    effectSelect.to(false);
                }
            }
            _arrow.to(isSelect);
        }

        /// <summary>
        /// Records the icon's starting position and scale. The animator speed is drawn from 0.9 to
        /// 1.1, so each slot animates at a slightly different rate.
        /// </summary>
        private void Awake()
        {
            _posOrig = _icon.transform.localPosition;
            _scaleOrig = _icon.transform.localScale;
            _animator.speed = Ex.rand(0.9f, 1.1f);
        }

        /// <summary>
        /// Reports the item string first, then switches this slot to selected. Nothing here
        /// deselects other slots.
        /// </summary>
        public void OnClick()
        {
            _onClick?.Invoke(_itemStr);
            EquipSelect(true);
        }

        /// <summary>
        /// Hands both effect instances to safeDestory.
        /// </summary>
        public void cleanEffect()
        {
            var self = this;
            CommonCode.Ex_GameObject.safeDestory(self.effectNormal);
            CommonCode.Ex_GameObject.safeDestory(self.effectSelect);
        }
    }
}
