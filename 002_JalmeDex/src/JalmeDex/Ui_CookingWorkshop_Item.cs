/*
 * Represents one gift jar in the cooking workshop grid. Init takes a GiftBoxData, shows the jar
 * opened or closed from the activity's saved open state, and loads either a prize item icon or a
 * goal icon scaled to fit a 128-unit square. Open reveals the icon and plays the open animation
 * only the first time, and can call back after _aniOpenTime. Clicks go to the Ui_CookingWorkshop
 * singleton, which decides what happens. Select does nothing once the jar is open.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using static JalmeDex.Game_ActivityCookingWorkshop;

namespace JalmeDex
{
    public class Ui_CookingWorkshop_Item : MonoBehaviour
    {
        public Image rIcon { get => _icon; }

        [SerializeField]
        private Image _jar;
        [SerializeField]
        private GameObject _select;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Transform _gou;
        [SerializeField]
        private Image _highTicketBox;
        [SerializeField]
        private Sprite[] _boxIcon;
        [SerializeField]
        private ParticleSystem _fxOpen;
        [SerializeField]
        private float _aniOpenTime = 0.5f;
        [SerializeField]
        private Animator _ani;

        [HideInInspector]
        public bool _isOpen;
        [HideInInspector]
        public bool _isSelect;
        [HideInInspector]
        public GiftBoxData _giftBoxData;
        /// <summary>
        /// Only one of these is set: _itemData for prize jars and _goalData for goal jars. Init
        /// clears both so a reused item keeps nothing from its previous jar.
        /// </summary>
        private CompositeItemData _itemData;
        private GActivity_CookingWorkshop.GoalData _goalData;

        private void Awake()
        {
            _fxOpen.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            _fxOpen.gameObject.SetActive(false);
        }

        public void Init(GiftBoxData giftBoxData)
        {
            _giftBoxData = giftBoxData;
            _itemData = null;
            _goalData = null;
            _isSelect = false;
            _select.gameObject.SetActive(false);
            // The integer Range excludes its upper bound, so each jar gets a random tilt from -8
            // to 7 degrees.
            _jar.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-8, 8));
            // Picks one random sprite for the high ticket box, which stays hidden until
            // ShowHighTicketBox(true).
            _highTicketBox.sprite = _boxIcon[UnityEngine.Random.Range(0, _boxIcon.Length)];
            _highTicketBox.gameObject.SetActive(false);

            if (GActivity_CookingWorkshop.rInfo.rIsOpen(_giftBoxData._index))
            {
                _isOpen = true;
                _jar.gameObject.SetActive(false);
                _icon.gameObject.SetActive(true);
                _gou.gameObject.SetActive(true);
            }
            else
            {
                _isOpen = false;
                _jar.gameObject.SetActive(true);
                _icon.gameObject.SetActive(false);
                _gou.gameObject.SetActive(false);
            }

            if (_giftBoxData._giftData._type == eGiftBoxType.prize)
            {
                var cfg = CommonCode.Ex.find(GActivity_CookingWorkshop.rInfo._prizePool, val => val._prizeId == _giftBoxData._giftData._id);
                _itemData = cfg._item;
                const float size = 128f;

                var itemInfo = _itemData.GetItemInfo();
                _icon.sprite = itemInfo._icon;
                _icon.SetNativeSize();
                var iconRect = _icon.transform as RectTransform;
                // Scales the native sprite so its longer side becomes 128. A 256x128 sprite gives
                // a ratio of 0.5 and ends at 128x64.
                float ratio = size / CommonCode.Ex.max(iconRect.sizeDelta.x, iconRect.sizeDelta.y);
                // Gold, gem and coin rewards are drawn smaller, so the same 256x128 sprite ends at
                // about 89.6x44.8.
                if (_itemData.rwType == Game_CompositeItem.eCompositeItem.gold || _itemData.rwType == Game_CompositeItem.eCompositeItem.gem || _itemData.rwType == Game_CompositeItem.eCompositeItem.coin)
                {
                    ratio *= 0.7f;
                }
                iconRect.sizeDelta *= ratio;
            }
            else if (_giftBoxData._giftData._type == eGiftBoxType.goal)
            {
                _goalData = GActivity_CookingWorkshop.instance._goalIcons[_giftBoxData._giftData._id];
                _icon.sprite = _goalData._icon;
                _icon.SetNativeSize();
                var iconRect = _icon.transform as RectTransform;
                // Goal icons use the same fit-to-128 rule, then shrink to 85%, so their longer
                // side ends at 108.8.
                float ratio = 128f / CommonCode.Ex.max(iconRect.sizeDelta.x, iconRect.sizeDelta.y);
                ratio *= 0.85f;
                iconRect.sizeDelta *= ratio;
            }

            gameObject.SetActive(true);
        }

        public void Open(Action onEnd = null, bool isPlaySound = true)
        {
            _fxOpen.gameObject.SetActive(true);
            _fxOpen.Play();

            // The effect plays on every call, but the reveal and the open animation happen only on
            // the first open.
            if (!_isOpen)
            {
                _isOpen = true;
                _icon.gameObject.SetActive(true);
                _gou.gameObject.SetActive(true);
                _jar.gameObject.SetActive(false);
                _ani.Play("open", 0, 0f);
            }

            if (onEnd != null)
            {
                // The callback waits a fixed _aniOpenTime rather than the animation's actual end.
                CommonCode.Ex.delayCallAbs(_aniOpenTime, onEnd);
            }
            if (isPlaySound)
                Ex.fmod_eventPlay("", "UI/ui_alchemy_hit", default(Vector3), null);
        }

        public void Select(bool isSelect)
        {
            // Opened jars ignore selection changes, so their _isSelect keeps its last value.
            if (_isOpen)
            {
                return;
            }
            _select.gameObject.SetActive(isSelect);
            _isSelect = isSelect;
        }

        public void ShowHighTicketBox(bool isShow)
        {
            _highTicketBox.gameObject.SetActive(isShow);
        }

        public void BtnClick()
        {
            CommonCode.Glb<Ui_CookingWorkshop>.Inst.BtnClickItem(this);
        }

        public void BtnShowItemDesc()
        {
            // Only prize jars have _itemData, so goal jars show no description.
            if (_giftBoxData._giftData._type == eGiftBoxType.prize)
            {
                _itemData.ShowItemDesc("shop", null, true, 0, false, null);
            }
        }
    }
}
