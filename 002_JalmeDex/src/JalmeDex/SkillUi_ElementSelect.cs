/*
 * Element selector UI with a toggle button (_subMenu) that slides out and then unfolds the element
 * buttons one after another. The layout is vertical and upward for phase2_inDia, and horizontal
 * and leftward otherwise. Picking a button marks it chosen, copies its icon into the tip, raises
 * _evt with its index, and closes the menu 0.5 s later. _allowClick blocks input while an
 * animation runs: opening unlocks at the end of its coroutine, and closing unlocks when the
 * sub-menu tween completes. init must run first so that _chooseType is a valid button index; Start
 * records the rest positions that reset and OnEnable restore.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class SkillUi_ElementSelect : Ui_Generic
    {
        [SerializeField] private Button _subMenu;
        [SerializeField] private Button[] _buttonList;
        [SerializeField] private GameObject _tip;
        [SerializeField] private GameObject _backLight;

        [SerializeField] private Color chooseBackColor;
        [SerializeField] private Color unchooseBackColor;

        /// <summary>
        /// These are in anchored-position units, and _speed is in units per second, because every
        /// tween duration is a distance divided by _speed.
        /// </summary>
        [SerializeField] private float _gap;
        [SerializeField] private float _speed;
        [SerializeField] private float _offset;

        private int _chooseType;
        private bool _subMenuState;
        private float _buttonWide;
        private Vector2 _tipInitPosition;
        private Vector2 _subMenuInitPosition;
        private Vector2 _buttonInitPosition;
        /// <summary>
        /// Unity calls OnEnable before Start on first activation, so this flag keeps reset from
        /// running before the rest positions are recorded.
        /// </summary>
        private bool isStart;
        private bool _allowClick = true;
        private versionType _currVersion;
        
        public event Action<int> _evt;

        void Start()
        {
            // phase2_inDia puts the sub-menu at (-20, 200) rotated -90 degrees for the vertical
            // layout. Every other version uses (-190, 0) unrotated.
            _currVersion = Vals_Version.Inst._versionType._curVersion;
            if (_currVersion == versionType.phase2_inDia)
            {
                _subMenuInitPosition = new Vector2(-20, 200);
                _subMenu.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, -90);
            }
            else
            {
                _subMenuInitPosition = new Vector2(-190, 0);
                _subMenu.GetComponent<RectTransform>().localEulerAngles = Vector3.zero;
            }
            _subMenu.GetComponent<RectTransform>().anchoredPosition = _subMenuInitPosition;
            _tipInitPosition = _tip.GetComponent<RectTransform>().anchoredPosition;
            // Every button shares the first button's start position and width. With an empty list
            // both stay zero.
            if (_buttonList.Length > 0)
            {
                _buttonInitPosition = _buttonList[0].GetComponent<RectTransform>().anchoredPosition;
                _buttonWide = _buttonList[0].GetComponent<RectTransform>().sizeDelta.x;
            }
            isStart = true;
        }

        private void OnEnable()
        {
            if (!isStart)
                return;
            
            _allowClick = true;
            reset();
        }

        #region 【外部呼叫API】
        /// <summary>
        /// initType indexes _buttonList without a range check, so an out-of-range value throws at
        /// changeTip. The color tints both the sub-menu and the back light, and all buttons start
        /// hidden.
        /// </summary>
        public void init(int initType, Color c)
        {
            _currVersion = Vals_Version.Inst._versionType._curVersion;
            _chooseType = initType;
            _subMenu.GetComponent<Image>().color = c;
            _backLight.GetComponent<Image>().color = c;
            _backLight.SetActive(false);

            foreach (var btn in _buttonList)
            {
                btn.gameObject.SetActive(false);
            }

            changeTip(_buttonList[_chooseType]);
        }

        /// <summary>
        /// Snaps everything to the rest positions without tweens and marks the menu closed.
        /// _allowClick is left unchanged here; OnEnable sets it.
        /// </summary>
        public void reset()
        {
            _currVersion = Vals_Version.Inst._versionType._curVersion;
            foreach (var btn in _buttonList)
            {
                btn.GetComponent<RectTransform>().anchoredPosition = _buttonInitPosition;
                btn.gameObject.SetActive(false);
            }
            _backLight.SetActive(false);
            _tip.GetComponent<RectTransform>().anchoredPosition = _tipInitPosition;
            _subMenu.GetComponent<RectTransform>().anchoredPosition = _subMenuInitPosition;
            _subMenuState = false;
        }
        #endregion

        #region 【按鈕回呼】
        /// <summary>
        /// Flips the open state and locks input until the started animation unlocks it.
        /// </summary>
        public void clickSubMenu()
        {
            if (!_allowClick)
            {
                return;
            }

            _allowClick = false;
            _subMenuState = !_subMenuState;
            if (_subMenuState)
            {
                StartCoroutine(openMenuAnimation());
            }
            else
            {
                StartCoroutine(closeMenuAnimation());
            }
        }

        /// <summary>
        /// Picking a new type first restores the old button to its unchosen look. Picking the same
        /// type just reapplies the chosen look. The delayed clickSubMenu toggles the menu, which
        /// closes it because it is open while buttons can be clicked.
        /// </summary>
        public void clickTypeButton(int type)
        {
            if (!_allowClick)
            {
                return;
            }

            if (_chooseType != type)
            {
                var button = _buttonList[_chooseType];
                cancelType(button);
                _chooseType = type;
            }

            var subMenuButton = _buttonList[_chooseType];
            chooseType(subMenuButton);
            changeTip(subMenuButton);
            if (_evt != null)
                _evt(_chooseType);

            Ex.delayCall(this, 0.5f, () => { clickSubMenu(); });
        }
        #endregion

        #region 【submenu內部運用】
        //選中該按鈕
        private void chooseType(Button button)
        {
            // The chosen button is made non-interactable so it cannot be picked again, and the
            // back light jumps to its world position.
            button.GetComponent<Image>().color = this.chooseBackColor;
            button.interactable = false;
            _backLight.transform.position = button.transform.position;
        }

        //取消選中該按鈕
        private void cancelType(Button button)
        {
            button.GetComponent<Image>().color = this.unchooseBackColor;
            button.interactable = true;
        }
        
        private void changeTip(Button button)
        {
            // Depends on child order: the tip's first child shows the sprite of the button's
            // second child.
            _tip.transform.GetChild(0).GetComponent<Image>().sprite = button.transform.GetChild(1).GetComponent<Image>().sprite;//tip
        }
        #endregion

        #region 【動畫與Coroutine】
        private IEnumerator openMenuAnimation()
        {
            hideTip(true);
            var childCount = _buttonList.Length;
            var subMenuPosition = _subMenuInitPosition;
            var selectBtnPosition = Vector3.zero;
            // The sub-menu travels past every button plus the gaps and the offset. For example, 4
            // buttons, width 100, gap 10, offset 20 give 400 + 50 + 20 = 470 units, which takes
            // 0.47 s at speed 1000.
            var distance = childCount * _buttonWide + (childCount + 1) * _gap + _offset;
            if (_currVersion == versionType.phase2_inDia)
            {
                selectBtnPosition = new Vector3(subMenuPosition.x, subMenuPosition.y + distance);
            }
            else
            {
                selectBtnPosition = new Vector3(subMenuPosition.x - distance, subMenuPosition.y);
            }
            _subMenu.GetComponent<RectTransform>().DOAnchorPos(selectBtnPosition, distance / _speed)
                .SetEase(Ease.Linear);

            // Waits the time of one gap of travel before the first button appears.
            yield return new WaitForSeconds(_gap / _speed);

            _backLight.SetActive(true);
            for (var i = 0; i < childCount; i++)
            {
                _buttonList[i].gameObject.SetActive(true);
                // Button i travels (n - i) × (width + gap) + offset. With the numbers above,
                // button 0 moves 460 and button 3 moves 130, so buttons land width + gap apart at
                // the same speed. Each starts (gap + width) / speed after the previous one.
                distance = (childCount - i) * _buttonWide + (childCount - i) * _gap + _offset;
                subMenuPosition = _buttonList[i].GetComponent<RectTransform>().anchoredPosition;
                if (_currVersion == versionType.phase2_inDia)
                {
                    selectBtnPosition = new Vector3(subMenuPosition.x, subMenuPosition.y + distance);
                }
                else
                {
                    selectBtnPosition = new Vector3(subMenuPosition.x - distance, subMenuPosition.y);
                }
                // The back light tweens to the chosen button's target with the same duration, so
                // it stays under that button.
                if (i == _chooseType)
                {
                    var button = _buttonList[i];

                    button = _buttonList[_chooseType];
                    chooseType(button);
                    changeTip(button);
                    _backLight.GetComponent<RectTransform>().DOAnchorPos(selectBtnPosition, distance / _speed)
                        .SetEase(Ease.Linear);
                }

                _buttonList[i].GetComponent<RectTransform>().DOAnchorPos(selectBtnPosition, distance / _speed)
                    .SetEase(Ease.Linear);
                yield return new WaitForSeconds((_gap + _buttonWide) / _speed);
            }

            _allowClick = true;
        }

        /// <summary>
        /// Retracts in reverse order. Each button moves back by the same distance it travelled out,
        /// e.g. button 3 moves 130 toward the sub-menu in the example above.
        /// </summary>
        private IEnumerator closeMenuAnimation()
        {
            hideTip(false);
            var childCount = _buttonList.Length;
            for (var i = childCount - 1; i > -1; i--)
            {
                var distance = (childCount - i) * _buttonWide + (childCount - i) * _gap + _offset;
                Vector2 backToPosition = _buttonList[i].GetComponent<RectTransform>().anchoredPosition;
                Vector2 buttonSelectPosition;
                if (_currVersion == versionType.phase2_inDia)
                {
                    buttonSelectPosition = new Vector3(backToPosition.x, backToPosition.y - distance);
                }
                else
                {
                    buttonSelectPosition = new Vector3(backToPosition.x + distance, backToPosition.y);
                }

                if (i == _chooseType)
                {
                    _backLight.GetComponent<RectTransform>().DOAnchorPos(buttonSelectPosition, distance / _speed)
                        .SetEase(Ease.Linear);
                }

                _buttonList[i].GetComponent<RectTransform>().DOAnchorPos(buttonSelectPosition, distance / _speed)
                    .SetEase(Ease.Linear);
                yield return new WaitForSeconds((_gap + _buttonWide) / _speed);
            }

            // Keeps the sub-menu at the shared speed, measuring the distance along x only.
            float distanceOfSubMenu = Mathf.Abs(_subMenuInitPosition.x - _subMenu.GetComponent<RectTransform>().anchoredPosition.x);
            _subMenu.GetComponent<RectTransform>().DOAnchorPos(_subMenuInitPosition, distanceOfSubMenu / _speed).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    _allowClick = true;
                    foreach (var btn in _buttonList)
                    {
                        btn.gameObject.SetActive(false);
                    }

                    _backLight.SetActive(false);
                });
        }

        private void hideTip(bool hide)
        {
            if (hide)
            {
                // Moves the tip 60 units along both axes while the menu is open. The else branch
                // returns it to rest.
                _tip.GetComponent<RectTransform>().DOAnchorPos(new Vector3(_tipInitPosition.x + 60, _tipInitPosition.y + 60), 0.5f);
            }
            else
            {
                _tip.GetComponent<RectTransform>().DOAnchorPos(_tipInitPosition, 0.5f);
            }
        }
        #endregion
    }
}
