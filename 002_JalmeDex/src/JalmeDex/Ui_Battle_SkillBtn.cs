/*
 * Runs one skill slot in the battle HUD. Pointer down, up and drag events go to the parent
 * `Ui_Battle_Skills`, either with this slot's `_index` or with an index supplied by the caller.
 * `Awake` caches the RectTransform and the CanvasGroup that `rwAlpha` uses, clears the frame and
 * icon sprites, and hides every hint. The remaining members handle visuals: an enchant overlay
 * cloned from the icon, special hint images, a durability fill and percentage, and a 1-based mark
 * number.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using Rewired;
using JalmeDex;
using CommonCode;
namespace JalmeDex
{
    public class Ui_Battle_SkillBtn : MonoBehaviour, IDragHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler
    {
        public Ui_Battle_Skills _parrentUi;
        /// <summary>
        /// The slot number sent to the parent whenever no override index is given.
        /// </summary>
        public int _index;
        public SpriteRenderer _frame;
        public SpriteRenderer _enchant;
        public SpriteRenderer _icon;
        public SpriteRenderer _iconShadow;
        public Image _mask;
        public Image _hintActive;
        public ParticleSystem _hintParActive;
        public ParticleSystem _hintPress;
        public ParticleSystem _hintPressOk;
        public ParticleSystem _hintCdOk;
        public Text _cdTime;
        public GameObject _iconTotem;
        public GameObject _iconTrap;
        public GameObject _iconPortal;
        public Image[] _runes;
        public Image[] _spHints;
        public GameObject _rebuildHint;
        public GameObject mDurabilityRoot;
        public Image mDurabilityImg;
        public Text mDurabilityTxt;
        public Text MarkIndex;
        public object _userdata;
        /// <summary>
        /// Stays -1 until `SetMarkIndex` runs, and then holds the shown number, which is one higher
        /// than the index passed in.
        /// </summary>
        private int _skillBtnIndex = -1;

        private RectTransform _rectTrans;
        private CanvasGroup _grp;
        /// <summary>
        /// A reused buffer for the remapped pointer position in type-2 drags.
        /// </summary>
        private Vector2 _posOnDrag = Vector2.zero;
        public RectTransform rRectTrans{get{return _rectTrans;}}
        /// <summary>
        /// Reads and writes the CanvasGroup found in `Awake`, so this needs a CanvasGroup on the
        /// same object.
        /// </summary>
        public float rwAlpha{get{return _grp.alpha;} set{_grp.alpha = value;}}

        private SpriteRenderer _nowEnchant;
        public GameObject _fxLegendQualiay;
        public GameObject _fxLegendQualiayEx;
        public CustomUiState _skillTagState;
        void Test() { _skillTagState = transform.Find("skillTag").GetComponent<CustomUiState>(); }
        void Awake()
        {
            _rectTrans = transform as RectTransform;
            _grp = GetComponent<CanvasGroup>();
            _frame.sprite = null;
            _icon.sprite = null;
            _hintParActive.gameObject.to(false);
            _hintPress.gameObject.to(false);
            _hintPressOk.gameObject.to(false);
            _hintCdOk.gameObject.to(false);
            hideSpHints();
            _rebuildHint.SetActive(false);
        }

        public void ShowEnchant(bool isShow)
        {
            if (isShow)
            {
                if (_nowEnchant == null)
                {
                    // The overlay is a clone of the icon under the same parent. It is created
                    // once, reused, and given the icon's current sprite on every show so it
                    // matches a changed icon.
                    _nowEnchant = GameObject.Instantiate(_icon, _icon.transform.parent);
                    _nowEnchant.material = Game_ExEffect.Inst._rEnchantMaterial;
                    _nowEnchant.color = Game_ExEffect.Inst._rEnchantColor;
                }
                _nowEnchant.sprite = _icon.sprite;
                _nowEnchant.gameObject.SetActive(true);
            }
            else
            {
                if (_nowEnchant!=null)
                {
                    // Turning the overlay off destroys the clone instead of hiding it, so the next
                    // show rebuilds it with the enchant material and colour.
                    GameObject.Destroy(_nowEnchant.gameObject);
                    _nowEnchant = null;
                }
            }
        }

        public void SetMarkIndex(int idx)
        {
            // An idx of 0 displays "1", and `GetMarkIndex` returns that shown number, not idx.
            _skillBtnIndex = idx + 1;
            MarkIndex.text = _skillBtnIndex.ToString();
        }

        public int GetMarkIndex() 
        {
            return _skillBtnIndex;
        }

        public void OnDrag(PointerEventData eventData,int typ,int idx = -1)
        {
            Camera rCamera = Glb<Game_CamMgr>.Inst.rCam;
            if (typ==2)
            {
                // For type 2, the pointer position is replaced by a point near the icon's screen
                // position. The offset is the pointer's distance from screen centre, scaled to
                // between -64 and 64 pixels per axis. For example, a width of 1920 and a pointer x
                // of 1440 give (1440-960)/1920*128 = 32, so x becomes the icon's x + 32. The same
                // event object is changed before it is forwarded.
                Vector2 posScreenVec2 = RectTransformUtility.WorldToScreenPoint(rCamera, _icon.transform.position);
                _posOnDrag.x = posScreenVec2.x + (eventData.position.x - CommonData.deviceResolutionW/2f)/CommonData.deviceResolutionW*128;
                _posOnDrag.y = posScreenVec2.y + (eventData.position.y - CommonData.deviceResolutionH/2f)/CommonData.deviceResolutionH*128;

                eventData.position = _posOnDrag;
            }

            // An idx of -1 means this slot's own `_index`.
            if (idx == -1) _parrentUi.ui_btnSkill_Drag(_index, eventData);
            else _parrentUi.ui_btnSkill_Drag(idx, eventData);
        }

        /// <summary>
        /// The EventSystem calls the single-argument handlers, and C# also binds one-argument calls
        /// here rather than to the optional-index overloads. Those overloads let other code route
        /// an event to a different slot.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            _parrentUi.ui_btnSkill_Drag(_index, eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _parrentUi.ui_btnSkill_Down(_index, eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _parrentUi.ui_btnSkill_Up(_index, eventData);
        }

        public void OnDrag(PointerEventData eventData, int idx = -1)
        {
            if (idx == -1) _parrentUi.ui_btnSkill_Drag(_index, eventData);
            else _parrentUi.ui_btnSkill_Drag(idx, eventData);
        }

        public void OnPointerDown(PointerEventData eventData, int idx = -1)
        {
            if (idx == -1)  _parrentUi.ui_btnSkill_Down(_index, eventData);
            else _parrentUi.ui_btnSkill_Down(idx, eventData);
        }

        public void OnPointerUp(PointerEventData eventData, int idx = -1)
        {
            if (idx == -1)  _parrentUi.ui_btnSkill_Up(_index, eventData);
            else _parrentUi.ui_btnSkill_Up(idx, eventData);
        }

        public void SetDurabilityRootVisible(bool _isvisible)
        {
            mDurabilityRoot.SetActive(_isvisible);
        }

        public void SetDurabilityValue(int _value)
        {
            _value = _value.min(100);
            _value = _value.max(0);
            // A value of 45 that passes both calls unchanged gives a fill of 0.45 and the text
            // "45%".
            float _fvalue = _value / 100f;
            mDurabilityImg.fillAmount = _fvalue;
            mDurabilityTxt.text = _value.ToString() + "%";
        }

        public void hideSpHints()
        {
            // Every hint slot loses its sprite and is hidden.
            Image[] arrImg = _spHints;
            foreach (Image img in arrImg)
            {
                img.sprite = null;
                img.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// `id` must be a valid index into `_spHints`. A null icon hides that slot, and the slot's
        /// sprite is set to `icon` in both cases.
        /// </summary>
        public void showSpHint(int id, Sprite icon)
        {
            if (icon == null)
            {
                _spHints[id].gameObject.SetActive(false);
            }
            else
            {
                _spHints[id].gameObject.SetActive(true);
                _spHints[id].SetNativeSize();
            }
            _spHints[id].sprite = icon;
        }
    }
}
