/*
 * Binds six switches to Game_SaveLoad flags: ghost tips, floor box tips, and skipping boss
 * entrances, guides, plot guidance and space rooms. OnEnable loads each switch from its flag and
 * assigns its change handler. Each handler stores the new value and redraws the switch. ResetAll
 * restores only the ghost tip, turning it on.
 */
namespace JalmeDex
{
    using System;
    using UnityEngine;

    public class UI_TipDisplayPanel : MonoBehaviour
    {
        public UI_SwitchBtt ghostDisplay;
        public UI_SwitchBtt skipBossEnterDisplay;
        public UI_SwitchBtt floorBoxDisplay;
        public UI_SwitchBtt skipGuide;
        public UI_SwitchBtt skipPlotGuidance;
        public UI_SwitchBtt skipSpaceRoom;

        public void Show()
        {
            base.gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            // Init does not raise the change callback, so loading these values writes nothing
            // back.
            this.ghostDisplay.Init(Game_SaveLoad.showGhostTip);
            this.skipBossEnterDisplay.Init(Game_SaveLoad.isSkipBossEnter);
            this.floorBoxDisplay.Init(Game_SaveLoad.showFloorBoxTip);
            this.skipGuide.Init(Game_SaveLoad.isSkipGuide);
            this.skipPlotGuidance.Init(Game_SaveLoad.isSkipPlotGuidance);
            this.skipSpaceRoom.Init(Game_SaveLoad.isSkipSpaceRoom);
            // Handlers are assigned rather than added, so reopening the panel does not stack them.
            this.ghostDisplay.onValueChangeEvent = new Action<bool>(this.OnGhostChange);
            this.skipBossEnterDisplay.onValueChangeEvent = new Action<bool>(this.OnSkipBossEnter);
            this.floorBoxDisplay.onValueChangeEvent = new Action<bool>(this.OnFloorBoxChange);
            this.skipGuide.onValueChangeEvent = new Action<bool>(this.OnSkipGuide);
            this.skipPlotGuidance.onValueChangeEvent = new Action<bool>(this.OnSkipPlotGuidance);
            this.skipSpaceRoom.onValueChangeEvent = new Action<bool>(this.OnSkipSpaceRoom);
        }

        /// <summary>
        /// Only showGhostTip is reset; the other five flags keep their current values.
        /// </summary>
        public void ResetAll()
        {
            Game_SaveLoad.showGhostTip = true;
            this.ghostDisplay.Init(Game_SaveLoad.showGhostTip);
        }

        /// <summary>
        /// Each handler saves first and then calls Init with the value the switch already holds
        /// after its click, which only redraws it.
        /// </summary>
        private void OnGhostChange(bool value)
        {
            Game_SaveLoad.showGhostTip = value;
            this.ghostDisplay.Init(value);
        }

        private void OnSkipBossEnter(bool value)
        {
            Game_SaveLoad.isSkipBossEnter = value;
            this.skipBossEnterDisplay.Init(value);
        }

        private void OnSkipGuide(bool value)
        {
            Game_SaveLoad.isSkipGuide = value;
            this.skipGuide.Init(value);
        }
        
        private void OnSkipPlotGuidance(bool value)
        {
            Game_SaveLoad.isSkipPlotGuidance = value;
            this.skipPlotGuidance.Init(value);
        }

        private void OnSkipSpaceRoom(bool value)
        {
            Game_SaveLoad.isSkipSpaceRoom = value;
            this.skipSpaceRoom.Init(value);
        }
        
        /// <summary>
        /// Same save-then-redraw pattern, for the floor box tip flag.
        /// </summary>
        private void OnFloorBoxChange(bool value)
        {
            Game_SaveLoad.showFloorBoxTip = value;
            this.floorBoxDisplay.Init(value);
        }
    }
}
