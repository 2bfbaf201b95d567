/*
 * Handles one sub-skill button: it reports pointer presses and releases, tagged with its _index,
 * to the parent skills UI. Awake caches the RectTransform and CanvasGroup and blanks the frame,
 * cover and icon sprites until they are assigned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Battle_SkillSubBtn : MonoBehaviour
        , IPointerDownHandler
        , IPointerUpHandler
    {
        public Ui_Battle_Skills _parrentUi;
        public int _index;
        public Image _frame;
        public Image _cover;
        public Image _icon;
        public Image _iconShadow;
        public Image _mask;
        public Text _cdTime;
        public object _userdata;

        RectTransform _rectTrans;

        private CanvasGroup _grp;

        void Awake()
        {
            _rectTrans = transform as RectTransform;
            _grp = GetComponent<CanvasGroup>();

            _frame.sprite =
            _cover.sprite =
            _icon.sprite = null;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _parrentUi.ui_btnSkillSub_Down(_index, eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _parrentUi.ui_btnSkillSub_Up(_index, eventData);
        }

        public RectTransform rRectTrans { get { return _rectTrans; } }
        /// <summary>
        /// Reads and writes the alpha of the CanvasGroup found in Awake, so the button needs a
        /// CanvasGroup on the same GameObject.
        /// </summary>
        public float rwAlpha { get { return _grp.alpha; } set { _grp.alpha = value; } }
    }
}
