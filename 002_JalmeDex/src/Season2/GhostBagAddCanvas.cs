/*
 * Shows a localized confirmation text with the cost put in place of "${count}", and reports the
 * answer through one stored callback. Ok reports true; disabling the object any other way while a
 * callback is held reports false.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    /// <summary>
    /// 仓库扩容界面
    /// </summary>
    [Path("Canvas_S2/GhostBagAddCanvas", true, true)]
    public class GhostBagAddCanvas : AComCanvas<GhostBagAddCanvas>
    {
        public Text desTxt;
        string desKey = "s2_ghostBagAdd_des";
        private Action<bool> _onOkCb;
        
        public void Show(int cost, Action<bool> okCb)
        {
            gameObject.SetActive(true);
            _onOkCb = okCb;
            string des = desKey.local();
            des = des.Replace("${count}",cost.ToString());
            desTxt.text = des;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if (_onOkCb != null)
            {
                _onOkCb(false);
                _onOkCb = null;
            }
        }

        public void Ok()
        {
            _onOkCb?.Invoke(true);
            // Cleared before Hide, so the OnDisable that hiding triggers does not also report
            // false; each stored callback fires at most once.
            _onOkCb = null;
            Hide();
        }
    }
}
