/*
 * Binds three on/off switches to the Game_SaveLoad flags for showing damage values, buff values
 * and hit HP restore. OnEnable loads each switch from its flag and assigns its change callback,
 * which writes the new value back to the flag. ResetAll restores the defaults: damage on, buff on
 * and HP restore off.
 */
namespace JalmeDex
{
    using System;
    using UnityEngine;

    public class UI_NumDisplayPanel : MonoBehaviour
    {
        public UI_SwitchBtt hurtDisplay;
        public UI_SwitchBtt buffDisplay;
        public UI_SwitchBtt hpRestoreDisplay;

        public void Show()
        {
            base.gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            // Init only sets and redraws the switch without raising its callback, so loading here
            // writes nothing back.
            this.hurtDisplay.Init(Game_SaveLoad.showDamageValue);
            this.buffDisplay.Init(Game_SaveLoad.showBuffValue);
            this.hpRestoreDisplay.Init(Game_SaveLoad.showHitHpRestore);
            this.hurtDisplay.onValueChangeEvent = new Action<bool>(this.OnHurtChange);
            this.buffDisplay.onValueChangeEvent = new Action<bool>(this.OnBuffChange);
            this.hpRestoreDisplay.onValueChangeEvent = new Action<bool>(this.OnHpChange);
        }

        /// <summary>
        /// Writes the defaults to the flags first, then redraws each switch from those flags.
        /// </summary>
        public void ResetAll()
        {
            Game_SaveLoad.showDamageValue = true;
            Game_SaveLoad.showBuffValue = true;
            Game_SaveLoad.showHitHpRestore = false;
            this.hurtDisplay.Init(Game_SaveLoad.showDamageValue);
            this.buffDisplay.Init(Game_SaveLoad.showBuffValue);
            this.hpRestoreDisplay.Init(Game_SaveLoad.showHitHpRestore);
        }

        /// <summary>
        /// The switch already holds this value after its click, so Init here only redraws the same
        /// state.
        /// </summary>
        private void OnHurtChange(bool value)
        {
            Game_SaveLoad.showDamageValue = value;
            this.hurtDisplay.Init(value);
        }

        private void OnBuffChange(bool value)
        {
            Game_SaveLoad.showBuffValue = value;
            this.buffDisplay.Init(value);
        }

        private void OnHpChange(bool value)
        {
            Game_SaveLoad.showHitHpRestore = value;
            this.hpRestoreDisplay.Init(value);
        }

        public void Hide()
        {
            base.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            base.gameObject.SetActive(false);
        }
    }
}
