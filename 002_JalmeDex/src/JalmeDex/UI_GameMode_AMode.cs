/*
 * Abstract base for one game-mode entry: Ui_GameMode orders entries by GetUnlockState, clears
 * _isSelect on the previous choice, and calls btnSelect and ui_btnGo during the guide.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public abstract class Ui_GameMode_AMode : Ui_Generic
    {
        public virtual bool _isSelect { get; set; }
        public abstract void Refresh();
        public abstract bool GetUnlockState();
        public abstract void btnSelect();
        public abstract eGameMode rMode { get; }

        public abstract string rModeName { get; }

        public abstract GameObject rBtnOk { get; }
        public abstract void ui_btnGo();
    }
}
