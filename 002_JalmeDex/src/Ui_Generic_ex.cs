/*
 * Two panel variants that register their GameObject with Game_SaveLoad on awake, passing a
 * callback that calls ui_destroy, and unregister it in ui_close. The sub-UI variant also fires a
 * serialized close event and then either destroys itself or calls gameObject.to(false). It ignores
 * close requests while the screen is locked.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class Ui_Generic_ex : Ui_Generic
{
    public override void onAwake_Ex()
    {
        Game_SaveLoad.addUIItem(gameObject, () => { ui_destroy(); });
    }
    /// <summary>
    /// Replaces the base close, so timers and the messenger group are released only by OnDestroy.
    /// </summary>
    public override void ui_close()
    {
        Game_SaveLoad.removeUIItem(gameObject);
    }
}

/// <summary>
/// subui
/// </summary>
public class Ui_Generic_ex_subUI : Ui_Generic
{
    [Serializable]
    public class onCloseEvent : UnityEvent { }
    [FormerlySerializedAs("onClose")]
    [SerializeField]
    private onCloseEvent m_OnClose = new onCloseEvent();
    [SerializeField]
    private bool isDestroy;
    #region unity
    public override void onAwake_Ex()
    {
        Game_SaveLoad.addUIItem(gameObject, () => { ui_destroy(); });
    }
    #endregion

    #region method
    public override void ui_close()
    {
        Game_SaveLoad.removeUIItem(gameObject);
    }
    public override void ui_destroy()
    {
        // While the screen is locked, the close request is dropped and the close event does not
        // fire.
        if (Game_GlbFunc.isScreenLocked()) return;
        m_OnClose?.Invoke();
        if (isDestroy)
        {
            // base.ui_destroy calls the overridden ui_close, so the GameObject is unregistered
            // before it is destroyed.
            base.ui_destroy();
            return;
        }
        gameObject.to(false);
    }
    #endregion
}
