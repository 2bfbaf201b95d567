/*
 * Shows one legend property entry, filled from the property's config by one of three Init methods.
 * InitMintmark makes the entry clickable, shows a count and a value, and marks it selected when
 * its id matches the passed selection. InitEquipDesc shows the entry without a count or click
 * handler. InitHandBook adds new and red-dot hints and darkens the entry when it is locked. All
 * three share SetQuaColor, SetNumText, SetAllowType and GetPropMsg.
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
    public class Ui_LegendProp_EquipPropItem: MonoBehaviour
    {
        public Text _textMsg;
        public Text _textAllowType;
        public Text _textNum;
        public RectTransform _allowTypeBg;
        public float _allowTypeBgOffWidth;
        public Image _icon;
        public Image _bg;
        public Button _btnSelect;

        public GameObject _redDot;
        public GameObject _hintNew;

        public CustomUiState _uiState;
        public GameObject _lock;

        public Color _textMsgColor;
        public Color _textNumColor;
        public Color _textAllowTypeColor;

        protected string _propId;
        protected Vals_LegendProp.legendProp _propData;
        /// <summary>
        /// Only InitMintmark assigns this; BtnSelect passes it the cached config.
        /// </summary>
        protected Action<Vals_LegendProp.legendProp> _onSelect;

        public string rPropId => _propId;
        public void InitMintmark(string propId, int num, float val, string selectPropId = "", Action<Vals_LegendProp.legendProp> onSelect = null)
        {
            _propId = propId;
            _onSelect = onSelect;
            _propData = Vals_LegendProp.Inst.GetLegendPropCfg(propId);

            _btnSelect.onClick.RemoveAllListeners();
            _btnSelect.onClick.AddListener(BtnSelect);

            SetQuaColor((int)_propData._allowQuality);
            SetNumText(num);

            SetAllowType(_propData._allowType);

            GetPropMsg(propId, val);

            // The entry is selected only when selectPropId passes CommonCode.Ex.isNotNull and
            // equals this entry's id.
            ChangeSelectState(CommonCode.Ex.isNotNull(selectPropId) && selectPropId == propId);
        }

        public void InitEquipDesc(string propId)
        {
            _propId = propId;
            _propData = Vals_LegendProp.Inst.GetLegendPropCfg(propId);

            // The listener is removed and not re-added, so the entry cannot be clicked.
            _btnSelect.onClick.RemoveAllListeners();

            SetQuaColor((int)_propData._allowQuality);
            // -1 hides the count text instead of printing it.
            SetNumText(-1);

            SetAllowType(_propData._allowType);

            GetPropMsg(propId);

            ChangeSelectState(false);
        }

        public void InitHandBook(string propId, int num, float val, bool isLock)
        {
            //新属性
            _redDot.gameObject.SetActive(false);
            _hintNew.gameObject.SetActive(false);
            // Hints apply only to unlocked entries. The new hint takes precedence, so it and the
            // red dot are never shown together.
            if (!isLock)
            {
                if (LegendPropForgeSave.instance.HasNewPropState(propId))
                {
                    _hintNew.gameObject.SetActive(true);   
                }
                else if (LegendPropForgeSave.instance.HasRefreshPropNumState(propId))
                {
                    _redDot.gameObject.SetActive(true);
                }
            }
            _propId = propId;
            _propData = Vals_LegendProp.Inst.GetLegendPropCfg(propId);

            _btnSelect.onClick.RemoveAllListeners();

            // This must run before the lock branch, which darkens the quality colour set here
            // rather than a colour left from earlier use.
            SetQuaColor((int)_propData._allowQuality);
            SetNumText(num);

            SetAllowType(_propData._allowType);

            // The value colour reaches GetPropMsg as a colour string.
            Color valColor = CommonCode.Ex.strColor("#ffea03ff");
            if (isLock)
            {
                // A lerp toward black at 0.5 halves each RGB channel, so (1, 0.8, 0.2) becomes
                // (0.5, 0.4, 0.1).
                _icon.color = Color.Lerp(_icon.color, Color.black, 0.5f);
                _bg.color = Color.Lerp(_bg.color, Color.black, 0.5f);
                valColor = Color.Lerp(valColor, Color.black, 0.5f);
                
                // Text colours are darkened from the stored base colours rather than the current
                // ones, so repeated locked inits do not compound the darkening.
                _textMsg.color = Color.Lerp(_textMsgColor, Color.black, 0.5f);
                _textNum.color = Color.Lerp(_textNumColor, Color.black, 0.5f);
                _textAllowType.color = Color.Lerp(_textAllowTypeColor, Color.black, 0.5f);

                _lock.gameObject.SetActive(true);
            }
            else
            {
                _textMsg.color = _textMsgColor;
                _textNum.color = _textNumColor;
                _textAllowType.color = _textAllowTypeColor;

                _lock.gameObject.SetActive(false);

            }

            GetPropMsg(propId, val, CommonCode.Ex.colorToStr(valColor));
        }

        protected void SetQuaColor(int index)
        {
            // The index comes from the quality enum and must fall within _descBgColor.
            Color col = Vals_LegendProp.Inst._descBgColor[index];
            _icon.color = col;
            _bg.color = col;
        }

        protected void SetNumText(int num = -1)
        {
            if(num != -1)
            {
                CommonCode.Ex.textSet(_textNum, num.ToString());
                _textNum.MyBestFit();
                _textNum.gameObject.SetActive(true);
            }
            else
            {
                _textNum.gameObject.SetActive(false);
            }
        }

        protected void SetAllowType(string allowType)
        {
            // The localization key is "ui_legendTag_" followed by the allow type.
            CommonCode.Ex.textSet(_textAllowType, CommonCode.Ex.local("ui_legendTag_" + allowType), CommonCode.LangPack.rFontS);

            Vector2 sizeDelta = _allowTypeBg.sizeDelta;
            // The badge width is a fixed padding plus the text's preferred width, so 20 plus 64
            // gives 84.
            sizeDelta.x = _allowTypeBgOffWidth + _textAllowType.preferredWidth;
            _allowTypeBg.sizeDelta = sizeDelta;

        }

        protected void GetPropMsg(string propId, float val = -1.0f, string valExMsg = "")
        {
            string propDesc = Vals_LegendProp.Inst.GetRandPropDes(propId, val, false, valExMsg);

            CommonCode.Ex.textSet(_textMsg, propDesc, CommonCode.LangPack.rFontS);
            _textMsg.MyBestFit();
        }

        protected void BtnSelect()
        {
            Ex.fmod_play("", "event:/UI/click_buttom");
            _onSelect?.Invoke(_propData);
        }

        public void ChangeSelectState(bool isSelect)
        {
            // The select visuals are optional; without _uiState, selection only reorders the
            // entry.
            if(_uiState != null)
            {
                _uiState.Change(isSelect ? "select" : "unselected");
            }

            if(isSelect)
            {
                // Unity UI draws later siblings over earlier ones, so the selected entry renders
                // above its neighbours.
                transform.SetAsLastSibling();
            }
        }

    }

}
