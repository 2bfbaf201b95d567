/*
 * Drives one input slot of the forge panel, which can be locked, waiting for a selection, or
 * showing a chosen essence with its count. Each Show method first sets the main state on _uiState,
 * then the intensify or notIntensify variant on both state components, then a localized title
 * built from the system type name. A click reaches OnClick through _eventTrigger, and OnClick
 * calls whatever _onClick holds. Only ShowAdd sets _onClick, and ShowLock and Hide clear it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;


namespace JalmeDex
{
    public class Ui_LegendPropForge_PropSlot : MonoBehaviour
    {
        public CustomUiState _uiState;
        public Image _icon;
        public Text _textNum;
        public Text _textName;
        public Text _textHintDesc; 
        public RectTransform _hintDescBg;//自适应的TextBg
        public EventTrigger _eventTrigger;
        public Color _bgNoneNumColor;//有属性精华但数量不足等于0时图标的渐变颜色

        [Space]
        public GameObject _propDesc;
        public CustomUiState uiState;
        public CustomUiState _propDescState;
        public Image _propDescBg;
        public Text _textPropDesc;

        public Color[] _numColor;//0:充足 1:数量不足

        /// <summary>
        /// Set only by ShowAdd. ShowLock and Hide clear it, so clicks then do nothing but play the
        /// sound.
        /// </summary>
        private System.Action _onClick;

        public void ShowLock(LegendPropForgeUiBase.eSystemType stystemType)
        {
            _uiState.Change("lock");

            if (stystemType == LegendPropForgeUiBase.eSystemType.intensify)
            {
                _uiState.Change("intensify");
                _propDescState.Change("intensify");
            }
            else
            {
                _uiState.Change("notIntensify");
                _propDescState.Change("notIntensify");
            }

            // The key comes from the enum name, so mintmark gives "ui_legendProp_title_mintmark".
            CommonCode.Ex.textSetLocal(_textName, "ui_legendProp_title_" + stystemType.ToString());
            _textName.MyBestFit();
            _propDesc.gameObject.SetActive(false);
            _hintDescBg.gameObject.SetActive(false);

            gameObject.SetActive(true);

            // Both the action and the trigger entries are removed so a locked slot no longer
            // reacts to clicks.
            _onClick = null;
            _eventTrigger.triggers.Clear();
        }

        public void ShowAdd(LegendPropForgeUiBase.eSystemType stystemType, bool isCanAdd, System.Action onClick)
        {
            _onClick = onClick;

            _uiState.Change("add");

            if (stystemType == LegendPropForgeUiBase.eSystemType.intensify)
            {
                _uiState.Change("intensify");
                _propDescState.Change("intensify");
            }
            else
            {
                _uiState.Change("notIntensify");
                _propDescState.Change("notIntensify");
            }

            CommonCode.Ex.textSetLocal(_textName, "ui_legendProp_title_" + stystemType.ToString());
            _textName.MyBestFit();

            // The hint keys are the mintmark ones whatever system type is passed.
            _uiState.Change(isCanAdd ? "canAdd" : "notAdd");
            SetPropHint(isCanAdd ? "hint_legendProp_selectProp_mintmark" : "hint_legendProp_noProp_mintmark");

            if (isCanAdd)
            {
                // Existing entries are removed first so repeated ShowAdd calls do not stack click
                // listeners.
                _eventTrigger.triggers.Clear();

                // 创建一个UnityAction的实例，并绑定一个方法作为响应UI事件的处理逻辑
                UnityEngine.Events.UnityAction<BaseEventData> callback = new UnityEngine.Events.UnityAction<BaseEventData>(OnClick);
                // 创建一个UI事件条目，并将上述创建的EventTrigger.TriggerEvent添加到其中
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerClick;
                entry.callback.AddListener(callback);
                // 将UI事件条目添加到Button的EventTrigger中
                _eventTrigger.triggers.Add(entry);
            }

            _propDesc.gameObject.SetActive(false);

            gameObject.SetActive(true);
        }

        //descMsg为空时不显示描述
        public void ShowUnlock(LegendPropForgeUiBase.eSystemType stystemType, int maxNum, Color iconBgColor, string descMsg = null, int curNum = 1)
        {
            // Also hides the hint background that ShowAdd used.
            _uiState.Change("unlock");
            _hintDescBg.gameObject.SetActive(false);

            if (stystemType == LegendPropForgeUiBase.eSystemType.intensify)
            {
                _uiState.Change("intensify");
                _propDescState.Change("intensify");
            }
            else
            {
                _uiState.Change("notIntensify");
                _propDescState.Change("notIntensify");
            }

            CommonCode.Ex.textSetLocal(_textName, "ui_legendProp_title_" + stystemType.ToString());
            _textName.MyBestFit();

            // For example, with maxNum 0 and curNum 1 the slot shows "0/1" in the shortage colour,
            // and the icon colour is blended halfway toward _bgNoneNumColor.
            if (maxNum >= curNum)
            {
                Adequate(maxNum, curNum);
                _icon.color = iconBgColor;
            }
            else
            {
                LazyWeight(maxNum, curNum);

                _icon.color = Color.Lerp(iconBgColor, _bgNoneNumColor, 0.5f);
            }

            // A null or empty descMsg hides the description box.
            if (CommonCode.Ex.isNotNull(descMsg))
            {
                CommonCode.Ex.textSet(_textPropDesc, descMsg, CommonCode.LangPack.rFontS);
                _textPropDesc.MyBestFit();
                _propDescBg.color = iconBgColor;
                _propDesc.gameObject.SetActive(true);
            }
            else
            {
                _propDesc.gameObject.SetActive(false);
            }

            gameObject.SetActive(true);
        }

        public void SetPropHint(string msg)
        {
            CommonCode.Ex.textSetLocal(_textHintDesc, msg, CommonCode.LangPack.rFontS);
            var sizeDelta = _hintDescBg.sizeDelta;
            // The background width is the text's preferred width plus 40 padding, so 200 becomes
            // 240.
            sizeDelta.x = _textHintDesc.preferredWidth + 40;
            _hintDescBg.sizeDelta = sizeDelta;
        }

        public void OnClick(BaseEventData eventData)
        {
            // The click sound plays even when no action is registered.
            _onClick?.Invoke();

            Ex.fmod_play("", "event:/UI/click_buttom");
        }

        public void Hide()
        {
            gameObject.SetActive(false);

            _hintDescBg.gameObject.SetActive(false);
            _propDesc.gameObject.SetActive(false);

            // Trigger entries are kept, but with _onClick null a click only plays the sound.
            _onClick = null;
        }


        public void Adequate(int leftNum, int rightNum)
        {
            // Only the left number is coloured, with _numColor[0]. For example, (3, 1) gives "3/1"
            // with the 3 tinted.
            CommonCode.Ex.textSet(_textNum, string.Format("{0}/{1}", CommonCode.Ex.rich(leftNum.ToString(), _numColor[0]), rightNum));
            _textNum.MyBestFit();
        }

        public void LazyWeight(int leftNum, int rightNum)
        {
            // Same layout as Adequate, but coloured with the shortage colour _numColor[1].
            CommonCode.Ex.textSet(_textNum, string.Format("{0}/{1}", CommonCode.Ex.rich(leftNum.ToString(), _numColor[1]), rightNum));
            _textNum.MyBestFit();
        }
    }
}
