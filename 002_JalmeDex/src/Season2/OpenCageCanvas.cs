/*
 * Shows a popup and keeps a confirm callback. Ok runs that callback and then hides the panel, and
 * showing and hiding are paired with OnUIOpen and OnUIClose.
 */
using UnityEngine;
using JalmeDex;
using CommonCode;

namespace Season2 {
    [Path("Canvas_S2/OpenCageCanvas", true, true)]
    public class OpenCageCanvas : AOutComCanvas<OpenCageCanvas>
    {
        System.Action _onOkCb;
        public void Show(GhostCageGroup cage, System.Action onOkCB)
        {
            gameObject.SetActive(true);
            this._onOkCb = onOkCB;
            OnUIOpen();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            OnUIClose();
        }
        
        public void Ok()
        {
            _onOkCb?.Invoke();
            Hide();
        }
    }

}
