/*
 * Runs one material slot of a forge panel. ShowLock shows the slot empty and clears its button
 * handlers. ShowUnlock fills it with an item and a two-number count and, for the intensify system,
 * adds a progress bar and add/sub buttons. _curProgressVal, _addProgressVal and _curAddNum are the
 * shared state: BtnAdd and BtnSub move the count, RefreshIntensifyProgress redraws from that
 * state, and the new count goes to the callback that ShowUnlock stored. Hide turns the slot off
 * and drops that callback.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using UnityEngine.EventSystems;
using JalmeDex;
using Spine.Unity;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine.Events;

namespace JalmeDex
{
    public class Ui_LegendPropForge_SmeltSlot: MonoBehaviour
    {
        public CustomUiState _uiState;
        public Image _itemIcon;
        public Text _textItemName;
        public Text _textItemNum;
        public Button _btnAdd;
        public Button _btnSub;
        public Button _btnItem;

        public CustomUiState _btnAddState;
        public CustomUiState _btnSubState;

        public Image _addProgress;
        public Image _curProgress;
        public Text _textPower;
        public Text _textNum;

        /// <summary>
        /// Adequate reads index 0 and LazyWeight reads index 1, so the array needs at least two
        /// entries.
        /// </summary>
        public Color[] _itemNumColor;

        protected float _curProgressVal;
        protected float _addProgressVal;

        /// <summary>
        /// Multiplier applied to _addProgressVal. ShowUnlock resets it to 1 and BtnSub never lets
        /// it fall below 1.
        /// </summary>
        private int _curAddNum = 1;
        private Action<int> _onChangeNum;
        private Game_Item _item;

        public void ShowLock(LegendPropForgeUiBase.eSystemType stystemType)
        {
            _uiState.Change("lock");

            if(stystemType == LegendPropForgeUiBase.eSystemType.intensify)
            {
                _uiState.Change("intensify");
                _btnAddState.Change("gray");
                _btnSubState.Change("gray");

                // Zeroing both bars keeps a locked slot from showing progress left over from an
                // earlier ShowUnlock.
                _addProgress.fillAmount = 0.0f;
                _curProgress.fillAmount = 0.0f;
            }
            else
            {
                _uiState.Change("notIntensify");
            }

            CommonCode.Ex.textSet(_textPower, "");
            CommonCode.Ex.textSet(_textNum, "");

            gameObject.SetActive(true);

            // With the listeners cleared, clicks on a locked slot do nothing, even when a previous
            // ShowUnlock had wired them.
            _btnAdd.onClick.RemoveAllListeners();
            _btnSub.onClick.RemoveAllListeners();
            _btnItem.onClick.RemoveAllListeners();
        }

        public void ShowUnlock(LegendPropForgeUiBase.eSystemType stystemType, 
            Game_Item item, int maxNum, int curNum = 1, float val = 0.0f, 
            float addVal = 0.0f, Action<int> onChangeNum = null)
        {
            _item = item;
            _onChangeNum = onChangeNum;
            _uiState.Change("unlock");
            // The count goes back to 1 on every unlock, and _onChangeNum is not invoked for this
            // reset.
            _curAddNum = 1;
            CommonCode.Ex.textSet(_textNum, _curAddNum.ToString());
            _textNum.MyBestFit();

            _itemIcon.sprite = item.rIcon;
            CommonCode.Ex.textSetLocal(_textItemName, item.rGameName, CommonCode.LangPack.rFontS);
            _textItemName.MyBestFit();


            _btnItem.onClick.RemoveAllListeners();
            _btnItem.onClick.AddListener(BtnItem);

            // Picks the colour of the left number in "maxNum/curNum". For example, 5 and 3 gives
            // "adequate" with colour 0, while 2 and 3 gives "lazyWeight" with colour 1.
            if (maxNum >= curNum)
            {
                Adequate(maxNum, curNum);
            }
            else
            {
                LazyWeight(maxNum, curNum);
            }

            if (stystemType == LegendPropForgeUiBase.eSystemType.intensify)
            {
                _curProgressVal = val;
                _addProgressVal = addVal;

                _uiState.Change("intensify");
                // Removing before adding stops repeated ShowUnlock calls from stacking handlers
                // that would step the count several times per click.
                _btnAdd.onClick.RemoveAllListeners();
                _btnSub.onClick.RemoveAllListeners();

                _btnAdd.onClick.AddListener(BtnAdd);
                _btnSub.onClick.AddListener(BtnSub);


                RefreshIntensifyProgress();
                // _curProgress is set only here; RefreshIntensifyProgress updates only the
                // _addProgress bar.
                _curProgress.fillAmount = val;
            }
            else
            {
                _uiState.Change("notIntensify");
            }

            gameObject.SetActive(true);
        }

        public void Adequate(int leftNum, int rightNum)
        {
            _uiState.Change("adequate");
            CommonCode.Ex.textSet(_textItemNum, $"{CommonCode.Ex.rich(leftNum.ToString(), _itemNumColor[0])}/{rightNum}");
            _textItemNum.MyBestFit();
        }

        public void LazyWeight(int leftNum, int rightNum)
        {
             _uiState.Change("lazyWeight");
            CommonCode.Ex.textSet(_textItemNum, $"{CommonCode.Ex.rich(leftNum.ToString(), _itemNumColor[1])}/{rightNum}");
            _textItemNum.MyBestFit();
        }

        public void BtnAdd()
        {
            // Refuses once the projected total reaches the full bar. With cur 0.6 and add 0.15, a
            // count of 2 gives 0.9, so the count rises to 3. The next press sees 1.05 and returns,
            // which means the count can overshoot 1.0 by one step.
            if(_curProgressVal + _addProgressVal * _curAddNum >= 1.0f)
            {
                return;
            }

            _curAddNum++;
            RefreshIntensifyProgress();

            _onChangeNum?.Invoke(_curAddNum);
        }

        public void BtnSub()
        {
            // Keeps the count at 1 or more.
            if(_curAddNum-1 < 1)
            {
                return;
            }

            _curAddNum--;
            RefreshIntensifyProgress();

            _onChangeNum?.Invoke(_curAddNum);
        }

        public void BtnItem()
        {
            Game_ExFunc.popItemDesc(_item.name, "shop");
        }

        public void RefreshIntensifyProgress()
        {
            string curStr = (_curProgressVal * 100.0f).ToString("0.0") + '%';
            // The shown gain is clipped to what fills the bar. With count 3 in the example above,
            // 0.45 becomes 0.4, the text reads "60.0%+40.0%" and the bar is full.
            float addVal = _addProgressVal * _curAddNum;
            if (addVal + _curProgressVal > 1.0f)
            {
                addVal = 1.0f - _curProgressVal;
            }

            string addStr = '+' + (addVal * 100.0f).ToString("0.0") + '%';
            addStr = CommonCode.Ex.rich(addStr, "D412FDff");

            curStr += addStr;

            _addProgress.fillAmount = addVal + _curProgressVal;

            // The localized string is a format pattern, and curStr fills its first placeholder.
            CommonCode.Ex.textSet(_textPower, string.Format(CommonCode.Ex.local("ui_legendProp_smeltSlot_powerName"), curStr));
            _textPower.MyBestFit();

            CommonCode.Ex.textSet(_textNum, _curAddNum.ToString());
            _textNum.MyBestFit();


            // Uses the same test as BtnAdd, so the add button turns gray exactly when a press
            // would be ignored.
            if(_curProgressVal + _addProgressVal * _curAddNum >= 1.0f)
            {
                _btnAddState.Change("gray");
            }
            else
            {
                _btnAddState.Change("yellow");
            }

            if(_curAddNum-1 >= 1)
            {
                _btnSubState.Change("yellow");
            }
            else
            {
                _btnSubState.Change("gray");
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            // BtnAdd and BtnSub still work after this but report to nobody until the next
            // ShowUnlock supplies a callback.
            _onChangeNum = null;
        }
    }

}
