/*
 * Keeps at most one right-side floating canvas current at a time. Show registers the canvas with
 * RightFloatCanasManager, which hides whichever different canvas was current. Hide fires and
 * clears onHideEvent, clears the manager's slot if it still points at this canvas, then runs the
 * subclass hook.
 */
using System;
using UnityEngine;
// ReSharper disable once CheckNamespace
namespace Season2
{
    public static class RightFloatCanasManager
    {
        public static IRightFloatCanvas _nowcanvas;

        public static IRightFloatCanvas nowCanvas
        {
            get { return _nowcanvas; }
        }

        public static void OnShow(IRightFloatCanvas canvas)
        {
            // Hiding the previous canvas runs its Hide, which already clears the slot through
            // OnHide before the slot is set to the new canvas.
            if (_nowcanvas != canvas && _nowcanvas != null)
            {
                _nowcanvas.Hide();
            }

            _nowcanvas = canvas;
        }

        public static void OnHide(IRightFloatCanvas canvas)
        {
            if (_nowcanvas == canvas)
            {
                _nowcanvas = null;
            }
        }

        public static void HideNowCanvas()
        {
            if (_nowcanvas != null)
            {
                _nowcanvas.Hide();
                _nowcanvas = null;
            }
        }
    }

    public abstract class ARightFloatCanvas<T> : AComCanvas<T>,IRightFloatCanvas where T : AComCanvas<T>
    {
        public event Action onHideEvent;

        public void Hide()
        {
            if(onHideEvent != null)
                onHideEvent.Invoke();
            onHideEvent = null;
            
            RightFloatCanasManager.OnHide(this);//Hide回调始终得在前面
            
            OnHideCanvas();
            
        }

        public void Show()
        {
            RightFloatCanasManager.OnShow(this);//Hide回调始终得在前面
            OnShowCanvas();
            
        }
        

        /// <summary>
        /// While the canvas is enabled, Hide is registered with Game_SaveLoad as this GameObject's
        /// callback.
        /// </summary>
        protected virtual void OnEnable()
        {
            JalmeDex.Game_SaveLoad.addUIItem(gameObject, Hide);
        }

        protected virtual void OnDisable()
        {
            JalmeDex.Game_SaveLoad.removeUIItem(gameObject);
        }

        protected virtual void OnShowCanvas()
        {
           
        }

        protected virtual void OnHideCanvas()
        {
            
        }
    }
    
    
}
