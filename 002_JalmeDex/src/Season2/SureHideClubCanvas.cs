/*
 * Confirmation canvas that stores one OK callback per Show and activates itself; Ok invokes the
 * callback if set and then hides, and a new Show replaces the old callback.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Season2 {
    [Path("Canvas_S4/SureHideClubCanvas", true, true)]
    public class SureHideClubCanvas : AComCanvas<SureHideClubCanvas>
    {
        private Action _onOkCB;
        public void Show(Action onOkCB)
        {
            _onOkCB = onOkCB;
            gameObject.SetActive(true);
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Ok()
        {
            _onOkCB?.Invoke();
            Hide();
        }
    }
}
