/*
 * Shows a paged info box that nearly freezes game time while it is open. Start creates one dot per
 * page by cloning the hidden _yuan template, then calls Refresh to show page 0. The left and right
 * buttons move _index by one within bounds, recolour the arrows and call Refresh again, which
 * swaps the visible page and highlights the current dot. Destroying the box resets the time scale
 * to 1 only when it is the last open UI.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SeasonReturnBox : Ui_Generic_ex
    {
        [SerializeField]
        private GameObject[] _view;
        [SerializeField]
        private Image _yuan;
        [SerializeField]
        private Image _leftBtn;
        [SerializeField]
        private Image _rightBtn;

        /// <summary>
        /// Index 0 is the usable-arrow colour and index 1 the blocked-arrow colour; the left arrow
        /// starts at 1 because page 0 cannot go back.
        /// </summary>
        [SerializeField]
        private Color[] _btnColor;
        /// <summary>
        /// Index 0 marks the current page's dot and index 1 every other dot.
        /// </summary>
        [SerializeField]
        private Color[] _yuanColor;

        private float timeScale;
        private int _index;
        private GameObject _curView;
        private Image _curYuan;
        private List<Image> _yuanList = new List<Image>();

        public void Start()
        {
            //--- datas ---
            timeScale = Time.timeScale;
            // Slows game time to near zero rather than exactly zero.
            Game_ExFunc.timeScaleSet(0.00001f);
            _yuan.gameObject.SetActive(false);
            _index = 0;
            _leftBtn.color = _btnColor[1];

            for (int i = 0; i < _view.Length; i++)
            {
                // Dots are siblings of the hidden template under the same parent, one per page, so
                // _yuanList indexes match _view.
                var go = Instantiate(_yuan, _yuan.transform.parent);
                go.gameObject.SetActive(true);
                go.color = _yuanColor[1];
                _yuanList.Add(go);
            }

            Refresh();
        }

        public override void ui_destroy()
        {
            base.ui_destroy();

            if (Game_SaveLoad.IsLastUI(this.gameObject))
            {
                Game_ExFunc.timeScaleSet(1);
            }
        }


        public void Refresh()
        {
            // The previous page is hidden only when it differs from the new one, so the first call
            // just shows page 0.
            if (_curView != null && _curView != _view[_index])
            {
                _curView.gameObject.SetActive(false);
            }
            _curView = _view[_index];
            _curView.gameObject.SetActive(true);

            // Resets the previous dot before the new current dot is highlighted.
            if (_curYuan)
            {
                _curYuan.color = _yuanColor[1];
            }

            _curYuan = _yuanList[_index];
            _curYuan.color = _yuanColor[0];

            _yuanList[_index].gameObject.SetActive(true);
        }

        public void ui_btnClick(bool isLeft)
        {
            // With three pages at index 2, pressing right gives 3 and is ignored, while pressing
            // left gives 1, which is neither end, so both arrows get the usable colour.
            int value = _index + (isLeft ? -1 : 1);
            if (value < 0 || value >= _view.Length)
            {
                return;
            }
            //--- color ---
            if(value == 0)
            {
                _leftBtn.color = _btnColor[1];
            }
            else
            {
                _leftBtn.color = _btnColor[0];
            }
            
            if (value >= _view.Length -1)
            {
                _rightBtn.color = _btnColor[1];
            }
            else
            {
                _rightBtn.color = _btnColor[0];
            }

            _index = value;
            
            Refresh();
        }
    }
}
