/*
 * Shows the use description of a held tip and hides itself each frame while no level, no player or
 * a dead player is present.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    /// <summary>
    /// 词条描述面板，显示词条名
    /// </summary>
    public class SCEItemTipDesPanel : MonoBehaviour
    {
        public Text desTxt;

        public void Show( string desStr)
        {
            this.gameObject.SetActive(true);

            desTxt.text = desStr;
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);

        }

        private void Update()
        {
            // The checks run in order, so a missing level or player is caught before rIsAlive is
            // read.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                Hide();
            }
        }
    }
}
