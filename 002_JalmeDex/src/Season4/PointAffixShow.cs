/*
 * One expandable affix row: Show fills the name, description and icon, starts the row expanded and
 * measures the expanded height from the description text. Expand and SwitchExpand toggle the
 * description and resize the row between closeHeight and that measured height, telling
 * onExpandEvent so a parent can lay the rows out again.
 */
using CommonCode;
using JalmeDex;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class PointAffixShow : MonoBehaviour
    {
        public Action<PointAffixShow> onExpandEvent;
        public Image affixIcon;
        public Text affixDesTxt;
        public Text affixNameTXt;

        public float closeHeight = 100;
        public float heightAdd;
        public bool isExpand;
        /// <summary>
        /// Set only by CalHeight, so it stays 0 until Show has run once.
        /// </summary>
        private float _expandHeight;

        public void Expand(bool value)
        {
            isExpand = value;
            affixDesTxt.gameObject.SetActive(isExpand);
            // The listener runs before the rect is resized; GetHeight still returns the new value
            // because it reads isExpand, not the rect.
            if(onExpandEvent != null)
            {
                onExpandEvent(this);
            }
            RectTransform rt = transform as RectTransform;
            Vector2 ds = rt.sizeDelta;
            if (value)
            {
                ds.y = _expandHeight;
            }
            else
            {
                ds.y = closeHeight;
            }
            rt.sizeDelta = ds;
        }

        public float GetHeight()
        {
            if (isExpand)
            {
                return _expandHeight;
            }
            else
            {
                return closeHeight;
            }
        }

        public void Show(AS4NodeAffix affix)
        {
            affixNameTXt.text = CommonCode.Ex.local(affix.rGameName);
            affixDesTxt.text = CommonCode.Ex.local(affix.rDesc);
            affixIcon.sprite = affix.icon;
            affixIcon.SetNativeSize();
            isExpand = true;
            CalHeight();

            affixDesTxt.gameObject.SetActive(isExpand);
        }

        [ContextMenu("CalHeight")]
        private void CalHeight()
        {
            // Example: a description preferredHeight of 60 with heightAdd 40 gives an expanded
            // height of 100.
            _expandHeight = affixDesTxt.preferredHeight + heightAdd;

            RectTransform rt = transform as RectTransform;
            Vector2 ds = rt.sizeDelta;
            if (isExpand)
            {
                ds.y = affixDesTxt.preferredHeight + heightAdd;
            }
            else
            {
                ds.y = closeHeight;
            }
            rt.sizeDelta = ds;
        }

        public void SwitchExpand()
        {
            Expand(!isExpand);
        }
    }
}
