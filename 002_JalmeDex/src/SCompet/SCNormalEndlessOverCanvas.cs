/*
 * End-of-run panel for normal endless mode: Show stores a callback, and Hide destroys the panel
 * and then calls it.
 */
using System;
using Season2;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SCompet
{
    [Path("Canvas_SCompet/SCNormalEndlessOverCanvas", true, true)]
    public class SCNormalEndlessOverCanvas : AComCanvas<SCNormalEndlessOverCanvas>
    {
        private Action _onHide;

        public void Show(Action onHide)
        {
            _onHide = onHide;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Destroy takes effect at the end of the frame, so the callback below still runs this
            // frame.
            GameObject.Destroy(gameObject);
            _onHide?.Invoke();
        }
    }
}
