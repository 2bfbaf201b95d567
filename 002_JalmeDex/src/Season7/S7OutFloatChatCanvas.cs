/*
 * Floating chat overlay over the battle view. Show connects the chat, plays the show clip and
 * makes Ui_Battle's sub-UI opening hide it; Hide plays the hide clip, then after 0.3 realtime
 * seconds deactivates the object and calls the onHide given to Show. Update hides it once there is
 * no level, no player or the player is dead.
 */
using Season2;
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season7
{
    [Path("Canvas_S7/S7OutFloatChatCanvas", true, true)]
    public class S7OutFloatChatCanvas : AComCanvas<S7OutFloatChatCanvas>
    {
        public Animator ani;
        public S7GangChatPanel chatPanel;

        System.Action _onHide;
        /// <summary>
        /// Guards Hide so the event is unsubscribed and the clip played once per Show, which lets
        /// Update call Hide every frame.
        /// </summary>
        bool _isShow;

        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                _instance.Hide();
            }
        }

        public void Show(System.Action onHide)
        {
            S7ChatDao.ConnectChat();
            _onHide = onHide;
            gameObject.SetActive(true);
            chatPanel.Show();
            ani.Play("show");
            // Cancels a DoWait from an earlier Hide, so reopening during the hide clip does not
            // deactivate the object afterwards.
            StopAllCoroutines();
            _isShow = true;
            if (Ui_Battle.hasInst)
            {
                Ui_Battle.Inst.onOpenSubUIEvent += Hide;
            }
        }

        public void Hide()
        {
            if (!_isShow)
            {
                return;
            }

            if (Ui_Battle.hasInst)
            {
                Ui_Battle.Inst.onOpenSubUIEvent -= Hide;
            }
            _isShow = false;
            ani.Play("hide");
            StopAllCoroutines();
            StartCoroutine(DoWait());
        }

        IEnumerator DoWait()
        {
            yield return new WaitForSecondsRealtime(0.3f);
            gameObject.SetActive(false);
            _onHide?.Invoke();
        }
        // Update is called once per frame
        void Update()
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                Hide();
            }
        }
    }
}
