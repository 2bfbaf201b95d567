/*
 * Tab bar of four buttons, each opening one floating Season 7 canvas. The panel remembers the
 * selected button and the canvas it opened. Clicking the selected tab again closes that canvas.
 * Clicking a different tab hides the current canvas and opens the new one. Canvases are opened
 * with OnFloatCanvasHide as their callback, so closing one from its own UI clears the tab
 * highlight.
 */
using CommonCode;
using UnityEngine;

namespace Season7
{
    public class S7BattleDayBttsPanel : MonoBehaviour
    {
        /// <summary>
        /// Array position becomes the button index: 0 rank, 1 battle record, 2 member info, 3 chat;
        /// any extra button gets an index with no matching case and only toggles its highlight.
        /// </summary>
        public S7UITabBtt[] btts = new S7UITabBtt[4];
        private S7UITabBtt _nowSelectBtt;
        private IS7Canvas _nowCanvas;

        public void Show()
        {
            // Resets selection, closes any open canvas and rewires every button, so Show can be
            // called again each time the screen opens.
            _nowSelectBtt = null;
            if (_nowCanvas != null)
            {
                _nowCanvas.Hide();
            }
            _nowCanvas = null;
            for (var i = 0; i < btts.Length; i++)
            {
                var btt = btts[i];
                btt.Select(false);
                btt.index = i;
                btt.onClickEvent = OnBttClick;
            }
        }

        private void OnBttClick(S7UITabBtt btt)
        {
            // A second click on the active tab acts as a close toggle.
            if (_nowSelectBtt == btt)
            {
                _nowSelectBtt.Select(false);
                _nowSelectBtt = null;
                if (_nowCanvas != null)
                {
                    _nowCanvas.Hide();
                    _nowCanvas = null;
                }
                return;
            }

            if (_nowSelectBtt != null)
            {
                _nowSelectBtt.Select(false);
            }

            // If this canvas calls OnFloatCanvasHide while hiding, it runs before the new button
            // is stored below, so the new selection is not cleared.
            if (_nowCanvas != null)
            {
                _nowCanvas.Hide();
            }

            _nowSelectBtt = btt;
            _nowSelectBtt.Select(true);
            switch (btt.index)
            {
                case 0:
                    ShowRankPanel();
                    break;
                case 1:
                    ShowBattleRecordPanel();
                    break;
                case 2:
                    ShowMemberInfoPanel();
                    break;
                case 3:
                    ShowChatPanel();
                    break;
            }
        }

        private void ShowRankPanel()
        {
            S7RankCanvas.instance.Show(OnFloatCanvasHide);
            _nowCanvas = S7RankCanvas.instance;
        }
        private void ShowBattleRecordPanel()
        {
            S7BattleRecordCanvas.instance.Show(OnFloatCanvasHide);
            _nowCanvas = S7BattleRecordCanvas.instance;
        }
        private void ShowMemberInfoPanel()
        {
            S7FloatMemberInfoCanvas.instance.Show(OnFloatCanvasHide);
            _nowCanvas = S7FloatMemberInfoCanvas.instance;
            // Opening member info also hides the set canvas.
            S7BDSetCanvas.instance.Hide();
        }

        /// <summary>
        /// Clears only the highlight; _nowCanvas keeps pointing at the closed canvas, and a later
        /// Hide call on it is harmless.
        /// </summary>
        private void OnFloatCanvasHide()
        {
            if (_nowSelectBtt != null)
            {
                _nowSelectBtt.Select(false);
                _nowSelectBtt = null;
            }
        }

        private void ShowChatPanel()
        {
            S7FloatChatCanvas.instance.Show(OnFloatCanvasHide);
            _nowCanvas = S7FloatChatCanvas.instance;
        }
    }
}
