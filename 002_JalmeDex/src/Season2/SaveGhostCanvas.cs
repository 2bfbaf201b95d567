/*
 * Shows a confirmation dialog whose text states the save cost for a ghost's level. The choice goes
 * back through a bool callback: true from Ok, or false when the panel is disabled first.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    [Path("Canvas_S2/SaveGhostCanvas", true, true)]
    public class SaveGhostCanvas : AComCanvas<SaveGhostCanvas>
    {
        string desKey = "s2_saveGhost_des";
        public Text desTxt;
       
        System.Action<bool> _onOkCb;
        public void Show(CavalierEntity ghostEntity, System.Action<bool> okCb)
        {
            gameObject.SetActive(true);
            this._onOkCb = okCb;
            
            int lv = ghostEntity.lv;
            int cost = SingletonConfig<Season2Config>.instance.data.saveCost.GetCost(lv);
            string tip = desKey.local();
            // For example, a configured cost of 50 turns "${count}" in the localized text into
            // "50".
            tip = tip.Replace("${count}", cost.ToString());
            desTxt.text = tip;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Any way of closing other than Ok reaches here with the callback still set, so the caller
        /// hears back once, with false.
        /// </summary>
        private void OnDisable()
        {
            if (this._onOkCb!=null)
            {
                _onOkCb(false);
                _onOkCb = null;
            }
        }
        /// <summary>
        /// Clearing the callback before Hide stops OnDisable from sending false after true has
        /// already been sent.
        /// </summary>
        public void Ok()
        {
            _onOkCb?.Invoke(true);
            _onOkCb = null;
            Hide();
        }
    }
}
