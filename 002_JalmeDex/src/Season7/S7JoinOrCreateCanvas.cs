/*
 * Drives the screen where the player chooses to create or join a gang. The two tab buttons only
 * report clicks; this canvas decides the selection, shows the matching enter button, and
 * crossfades both the selection animator and the shared fog-and-light animation. Clicking an
 * already selected tab returns to the neutral state. Entering hides the neutral view and opens the
 * create or join panel, whose hide callback restores the neutral state.
 */
using CommonCode;
using DataNet;
using UnityEngine;

namespace Season7 {
    [Season2.Path("Canvas_S7/S7JoinOrCreateCanvas", true, true)]
    public class S7JoinOrCreateCanvas : AS7ComCanvas<S7JoinOrCreateCanvas> {
        public S7CreatePanel createPanel;
        public S7JoinPanel joinPanel;
        public Transform normalRoot;
        public Animator selAni;

        public S7JoinOrCreateTabBtt createTabBtt;
        public S7JoinOrCreateTabBtt joinTabBtt;
        public GameObject enterCreateBtt;
        public GameObject enterJoinBtt;
        public S7JoinOrCreateGuide guide;


        /// <summary>
        /// The tab callbacks are wired once in Start, after base setup; OnEnable does not rewire
        /// them.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            createTabBtt.onClick = OnCreateTabBttClick;
            joinTabBtt.onClick = OnJoinTabBttClick;
        }

        /// <summary>
        /// Each time the canvas is enabled, it returns to the neutral view with both panels closed.
        /// Play snaps the animator to "normal" right after ShowAsNormal's crossfade, so it does not
        /// fade in from an old state.
        /// </summary>
        private void OnEnable()
        {
            ShowAsNormal();
            createPanel.gameObject.SetActive(false);
            joinPanel.gameObject.SetActive(false);
            selAni.Play("normal");
            guide.GuidEnter(null);
        }

        /// <summary>
        /// Neutral state: no tab is selected, both descriptions are visible and neither enter
        /// button is shown. This method also serves as the hide callback of both panels.
        /// </summary>
        private void ShowAsNormal()
        {
            normalRoot.gameObject.SetActive(true);
            createTabBtt.Select(false);
            joinTabBtt.Select(false);
            createTabBtt.ShowDes(true);
            joinTabBtt.ShowDes(true);
            enterCreateBtt.SetActive(false);
            enterJoinBtt.SetActive(false);
            selAni.CrossFade("normal", 0.2f);
            S7FogAndLight.instance.PlayAni("joinOrCreate", 0.2f);
        }
        /// <summary>
        /// The tab's own isSelect is read before anything changes, so a second click on the
        /// selected tab toggles back to neutral instead of selecting it again.
        /// </summary>
        private void OnCreateTabBttClick(S7JoinOrCreateTabBtt btt)
        {
            if (btt.isSelect)
            {
                ShowAsNormal();
                return;
            }
            createTabBtt.Select(true);
            joinTabBtt.Select(false);

            createTabBtt.ShowDes(false);
            joinTabBtt.ShowDes(false);
            enterCreateBtt.SetActive(true);
            enterJoinBtt.SetActive(false);
            selAni.CrossFade("selCreate", 0.2f);
            S7FogAndLight.instance.PlayAni("joinOrCreate_selCreate", 0.2f);
        }
        private void OnJoinTabBttClick(S7JoinOrCreateTabBtt btt)
        {
            if (btt.isSelect)
            {
                ShowAsNormal();
                return;
            }
            createTabBtt.Select(false);
            joinTabBtt.Select(true);

            createTabBtt.ShowDes(false);
            joinTabBtt.ShowDes(false);
            enterCreateBtt.SetActive(false);
            enterJoinBtt.SetActive(true);
            selAni.CrossFade("selJoin", 0.2f);
            S7FogAndLight.instance.PlayAni("joinOrCreate_selJoin", 0.2f);
        }



        public void UI_EnterJoinBttClick()
        {
            S7FogAndLight.instance.PlayAni("joinOrCreate_list", 0.2f);
            joinPanel.Show();
            // The callback is assigned after Show on every entry and replaces any earlier one, so
            // closing the panel brings the tabs back.
            joinPanel.onHideEvent = ShowAsNormal;
            normalRoot.gameObject.SetActive(false);
            enterCreateBtt.SetActive(false);
            enterJoinBtt.SetActive(false);
        }

        public void UI_EnterCreateBttClick()
        {
            createPanel.Show();
            createPanel.onHideEvent = ShowAsNormal;
            normalRoot.gameObject.SetActive(false);
            enterCreateBtt.SetActive(false);
            enterJoinBtt.SetActive(false);
        }
    }
}
