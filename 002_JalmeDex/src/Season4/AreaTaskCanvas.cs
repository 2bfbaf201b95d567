/*
 * Runs a right-side floating panel of task areas: three tab buttons above one shared content
 * panel. Show(onHide) stores a callback, and OnHideCanvas runs it once before destroying the
 * panel's object. Each time the panel is shown, every tab gets its index and click handler, tab 0
 * is selected and its content is shown. Later tab clicks move the selection and swap the content.
 * Reward events from the content panel are passed on through onReceiveEvent.
 */
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;
using Season2;

namespace Season4
{
    [Path("Canvas_S4/AreaTaskCanvas", true, true)]
    public class AreaTaskCanvas : ARightFloatCanvas<AreaTaskCanvas>
    {
        public S4UITaskAreaTabBtt[] tabBtts = new S4UITaskAreaTabBtt[3];
        public Action onReceiveEvent;
        public HorizontalLayoutGroup tabtBttLayout;
        public S4UITaskContentPanel contentPanel;

        ComTabBtt _nowBtt;
        private Action _onHide;

        public void Show(Action onHide)
        {
            gameObject.SetActive(true);
            _onHide = onHide;
            Show();
        }

        protected override void OnHideCanvas()
        {
            base.OnHideCanvas();
            _onHide?.Invoke();
            _onHide = null;
            Destroy(gameObject);
        }

        protected override void OnShowCanvas()
        {
            base.OnShowCanvas();

            for (int i = 0; i < tabBtts.Length;i++)
            {
                // index is set before Select because the tab's Select uses it to pick that area's
                // tasks for its badge.
                tabBtts[i].index = i;
                tabBtts[i].onClickEvent = OnTabClick;
                tabBtts[i].Select(i == 0);
            }

            _nowBtt = tabBtts[0];

            contentPanel.Show(0);

            // Turning the layout group off and on makes it lay the tabs out again after their
            // selection state has changed.
            tabtBttLayout.enabled = false;
            tabtBttLayout.enabled = true;

            // The lambda reads onReceiveEvent only when it fires, so a handler assigned after
            // Show, as S4TaskShowBtt does, is still reached.
            contentPanel.onReceiveEvent = () => { onReceiveEvent?.Invoke(); };
        }

        void OnTabClick(ComTabBtt btt)
        {
            if (btt == _nowBtt)
            {
                return;
            }

            if (_nowBtt != null)
            {
                _nowBtt.Select(false);
            }

            _nowBtt = btt;
            _nowBtt.Select(true);

            contentPanel.Show(_nowBtt.index);

            tabtBttLayout.enabled = false;
            tabtBttLayout.enabled = true;
        }
    }
}
