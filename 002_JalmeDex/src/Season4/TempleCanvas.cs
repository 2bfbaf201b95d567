/*
 * Runs the temple confirmation canvas. It plays a sound when shown and reports the outcome to the
 * caller. OnOk passes true and Hide passes false, each after closing and destroying the canvas.
 */
using System;
using TMPro;
using UnityEngine;

namespace Season4
{
    [Season2.Path("Canvas_S4/TempleCanvas", true, true)]
    public class TempleCanvas : Season2.AOutComCanvas<TempleCanvas>
    {
        Action<bool> _onHide;

        public void Show(Action<bool> onHide)
        {
            JalmeDex.Ex.fmod_play("", S4SoundConst.PROTECT_TEMPLE_SHOW, Vector3.zero);
            _onHide = onHide;
            gameObject.SetActive(true);
            OnUIOpen();
        }

        /// <summary>
        /// Clears _instance after hiding, because Hide destroys the canvas object.
        /// </summary>
        public static void HideIfNotNull()
        {
            if(_instance!=null)
            {
                _instance.Hide();
                _instance = null;
            }
        }

        public void OnOk()
        {
            JalmeDex.Ex.fmod_play("", S4SoundConst.PROTECT_TEMPLE_ACTIVE, Vector3.zero);
            DoHide();
            // The callback runs after the canvas is closed and destroyed.
            _onHide?.Invoke(true);
        }

        void DoHide()
        {
            OnUIClose();
            Destroy(gameObject);
        }

        public void Hide()
        {
            DoHide();
            _onHide?.Invoke(false);
            // Cleared after the call, so the callback does not run a second time through this
            // method.
            _onHide = null;
        }
    }
}
