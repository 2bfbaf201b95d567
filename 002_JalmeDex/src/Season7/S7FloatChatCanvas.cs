/*
 * Floating chat window that shows the gang chat panel and runs an optional callback when hidden.
 * The callback is cleared after running, so it fires once.
 */
using Season2;
using UnityEngine;

namespace Season7
{
    [Path("Canvas_S7/S7FloatChatCanvas", true, true)]
    public class S7FloatChatCanvas : AS7ComCanvas<S7FloatChatCanvas>
    {
        public S7GangChatPanel chatPanel;
        System.Action _onHide;
        public override void Hide()
        {
            base.Hide();
            _onHide?.Invoke();
            _onHide = null;
        }
        public void Show(System.Action onHide)
        {
            _onHide = onHide;
            Show();
        }
        public override void Show()
        {
            base.Show();
            chatPanel.Show();
        }
    }
}
