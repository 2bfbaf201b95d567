/*
 * Shows one active buff or debuff as an icon with a remaining count, and plays effects and sounds
 * when it is gained or used up. The owner calls Init to fill the slot, then AddBuff with positive
 * or negative amounts. When the count reaches zero or below, RemoveBuff hides the slot, tells the
 * owner through onRemove, and deactivates the object after a short delay. Pressing and holding the
 * icon asks the owner to show an info popup at the item's position, and releasing it hides the
 * popup.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_BuffItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public GameObject _root;
        public Image _icon;
        public Text _num;
        public ParticleSystem _addFx;
        public ParticleSystem _removeFx;

        private Action<Vector3, WheelDiscContestPropDataConfig> _onPopBox;
        private Action _onHidePopBox;

        private WheelDiscContestPropDataConfig _cfg;
        private int _curNum;

        public int rCurNum { get { return _curNum; } }
        public WheelDiscContestPropDataConfig rCfg { get { return _cfg; } }

        /// <summary>
        /// Both effect objects start hidden each time the item is enabled, so a reused item does
        /// not show old effects.
        /// </summary>
        private void OnEnable()
        {
            _addFx.gameObject.SetActive(false);
            _removeFx.gameObject.SetActive(false);
        }

        public void Init(Sprite icon, int num, WheelDiscContestPropDataConfig cfg, Action<Vector3, WheelDiscContestPropDataConfig> onPopBox, Action onHidePopBox)
        {
            _root.gameObject.SetActive(true);
            _onPopBox = onPopBox;
            _onHidePopBox = onHidePopBox;
            _cfg = cfg;
            _curNum = num;
            _icon.sprite = icon;
            _icon.SetNativeSize();
            // Level-type buffs hide their count text; other round types show the number and shrink
            // the font to fit.
            if (_cfg._roundType == eWheelDiscContestRoundType.Level)
            {
                _num.textSet("");
            }
            else
            {
                _num.textSet(_curNum.ToString());
                _num.MyBestFit();
            }
        }

        /// <summary>
        /// num may be negative to consume the buff; the count shown follows _curNum either way.
        /// </summary>
        public void AddBuff(int num, Action<Ui_GActivity_WheelDiscContest_BuffItem> onRemove)
        {
            _curNum += num;
            if (_cfg._roundType == eWheelDiscContestRoundType.Level)
            {
                _num.textSet("");
            }
            else
            {
                _num.textSet(_curNum.ToString());
                _num.MyBestFit();
            }
            // Positive amounts only play the gain effect. A zero or negative amount removes the
            // buff once the total is 0 or less; for example, a count of 2 followed by AddBuff(-2)
            // gives 0 and triggers removal.
            if (num > 0)
            {
                PlayAddFx();
            }
            else if (_curNum <= 0)
            {
                RemoveBuff(onRemove);
            }
        }

        public void PlayAddFx()
        {
            _addFx.gameObject.SetActive(true);
            _addFx.Play();
            if (_cfg._isGain)
            {
                "".fmod_eventPlay("UI/ui_monopoly_buff");
            }
            else
            {
                "".fmod_eventPlay("UI/ui_monopoly_debuff");
            }
        }

        public void RemoveBuff(Action<Ui_GActivity_WheelDiscContest_BuffItem> onRemove)
        {
            if (_cfg._isGain)
            {
                "".fmod_eventPlay("UI/ui_monopoly_buff_end");
            }
            else
            {
                "".fmod_eventPlay("UI/ui_monopoly_debuff_end");
            }
            // Clearing the config marks the slot as empty; a press after this point passes a null
            // config to the popup callback.
            _cfg = null;
            _removeFx.gameObject.SetActive(true);
            _removeFx.Play();
            // Only the inner root is hidden here; the item's own GameObject stays active until the
            // delayed call below.
            _root.gameObject.SetActive(false);
            onRemove?.Invoke(this);
            // After 0.5 seconds the object is deactivated. The check on `this == null` uses
            // Unity's overloaded equality, so the callback does nothing if the item was destroyed
            // meanwhile or has already been deactivated.
            CommonCode.Ex.delayCallAbs(0.5f, () =>
            {
                if (this == null || gameObject == null)
                {
                    return;
                }
                if (!gameObject.activeSelf)
                {
                    return;
                }
                gameObject.SetActive(false);
            });
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Passes the item's world position so that the popup can be placed next to this icon.
            _onPopBox?.Invoke(transform.position, _cfg);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _onHidePopBox?.Invoke();
        }
    }
}
