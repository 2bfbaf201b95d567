/*
 * Shows a popup for one cavalier entity: a level-and-name title plus one row per property, each
 * with its number and a fill bar scaled against the entity's maximum property value. Show places
 * the popup either at a fixed right-side spot or next to a world position, flipping its inner view
 * to the left past an x threshold, and shows the arrow matching the layout. The end callback
 * passed to Show is invoked once, on close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;
using Season2;

namespace JalmeDex
{
    /// <summary>
    /// The widgets of one property row, serializable so they can be assigned in the inspector.
    /// </summary>
    [Serializable]
    public class GhostDataDesc_Info
    {
        public Text propertyType;

        public Text value;

        public Image bar;
    }

    public class Ui_Shop_GhostDataDesc : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _view;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private GhostDataDesc_Info[] _info;

        [SerializeField]
        private GameObject _jianTou1;

        [SerializeField]
        private GameObject _jianTou2;

        [SerializeField]
        private GameObject _jianTou3;

        [SerializeField]
        private Vector3 rightPos;

        [SerializeField]
        private Vector3 _viewRightPos;

        [SerializeField]
        private Vector3 _viewLeftPos;

        /// <summary>
        /// Anchored x threshold. Beyond it, the view opens to the left of the target.
        /// </summary>
        private float _maxPosX = 438;

        private Action _onEndFunc;

        /// <summary>
        /// With isRight, pos is ignored and rightPos is used.
        /// </summary>
        public void Show(CavalierEntity ghost, Action onEndFunc, Vector3 pos,bool isRight = false)
        {
            if(isRight)
            {
                (transform as RectTransform).anchoredPosition = rightPos;
                _jianTou1.SetActive(true);
                _jianTou2.SetActive(false);
                _jianTou3.SetActive(false);
            }
            else
            {
                transform.position = pos;
                // For example, an anchored x of 500 exceeds 438, which gives the left view
                // position and _jianTou3. An x of 300 gives the right view position and _jianTou2.
                var left = (transform as RectTransform).anchoredPosition.x > _maxPosX;
                _view.anchoredPosition = left ? _viewLeftPos : _viewRightPos;
                _jianTou2.SetActive(!left);
                _jianTou3.SetActive(left);
                _jianTou1.SetActive(false);
            }
            // Replaces any earlier callback without invoking it.
            _onEndFunc = onEndFunc;

            _title.textSet($"Lv{ghost.nameSet.lv} {ghost.GetLocalName()}");
            TextBestFitExtention.MyBestFit(_title);
            InitInfo(ghost);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Row i is cast to CavalierPropertyType, so the order of _info must follow the enum order.
        /// </summary>
        public void InitInfo(CavalierEntity ghost)
        {
            for(int i = 0; i < _info.Length; i++)
            {
                var value = ghost.property.GetValue((Season2.CavalierPropertyType)i);
                var maxValue = ghost.GetMaxPropertyValue();
                _info[i].propertyType.textSetLocal(Season2.CavalierPropertyTypeUtil.GetLocalKey((Season2.CavalierPropertyType)i));
                _info[i].value.textSet(value.ToString());
                // The ratio is limited to at most 1. For example, value 30 with max 120 fills
                // 0.25.
                var f = Ex.min((float)value / maxValue, 1);
                _info[i].bar.fillAmount = f;
                var valueNumRect = _info[i].value.rectTransform;
                var anchoredPosition = valueNumRect.anchoredPosition;
                var barWidth = ((RectTransform)_info[i].bar.transform).sizeDelta.x;
                // The label sits near the fill end, clamped to the range 20 to barWidth - 70. For
                // example, with a bar width of 300, a fill of 0.25 gives 35, while a fill of 1
                // gives 260, clamped to 230.
                anchoredPosition.x = barWidth * f - 40;
                if (anchoredPosition.x < 20)
                {
                    anchoredPosition.x = 20;
                }
                else if (anchoredPosition.x > barWidth - 70)
                {
                    anchoredPosition.x = barWidth - 70;
                }
                valueNumRect.anchoredPosition = anchoredPosition;

                // Rows with a zero value turn off their shadow and outline.
                var shadow = _info[i].value.GetComponent<Shadow>();
                if (shadow != null)
                {
                    shadow.enabled = value != 0;
                }
                var Outline = _info[i].value.GetComponent<CustomOutline>();
                if (Outline != null)
                {
                    Outline.enabled = value != 0;
                }
                
            }
        }

        /// <summary>
        /// The callback is cleared after it runs, so a second close does not invoke it again.
        /// </summary>
        public void ui_btnClose()
        {
            _onEndFunc?.Invoke();
            _onEndFunc = null;
            gameObject.SetActive(false);
        }
    }
}
