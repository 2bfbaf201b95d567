/*
 * Skill extra button that forwards clicks to the assignable _exBtnClick action. Its init method
 * tints the frame and turns off the mask and cooldown text.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Skill_ExBtn : Ui_Generic
    {
        public Image _frameImage;
        public Image _icon;
        public Image _mask;
        public Text _cdTime;
        public Action _exBtnClick;

        public void clickExBtn()
        {
            _exBtnClick?.Invoke();
        }

        /// <summary>
        /// Each reference is optional, and unassigned ones are skipped.
        /// </summary>
        public void init(Color c)
        {
            if (_frameImage)
            {
                _frameImage.color = c;
            }

            if (_mask)
            {
                _mask.to(false);
            }

            if (_cdTime)
            {
                _cdTime.to(false);
            }
        }
    }
}
