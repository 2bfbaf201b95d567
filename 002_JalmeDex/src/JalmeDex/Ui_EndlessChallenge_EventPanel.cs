/*
 * Panel where the player picks endless events to add. Show opens it, toggles the free-event hint,
 * and calls Refresh, which builds one EventPanelItem per configured season mode and writes the
 * remaining-count label. RefreshItemCost updates only the item costs and that label after the
 * chosen list changes. btnAddEvent, wired from each item, checks the mode's level lock and the cap
 * on chosen events before asking the parent to add the mode.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_EndlessChallenge_EventPanel : MonoBehaviour {
        [SerializeField] private Ui_EndlessChallenge _root;
        [SerializeField] private Text _eventCountText;
        [SerializeField] private Ui_EndlessChallenge_EventPanelItem _eventItem;
        [SerializeField] private GameObject _textFireEventTxt;
        private List<Ui_EndlessChallenge_EventPanelItem> _eventItemList = new List<Ui_EndlessChallenge_EventPanelItem>();
        
        public void Show() {
            gameObject.SetActive(true);
            // The hint shows only with privilege level 2 or higher and at least one fire count
            // left.
            _textFireEventTxt.SetActive(Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 2 
                && Game_SaveLoad.rwFireDayEndlessCount > 0);
            Refresh();
        }

        public void Refresh() {
            //次数
            int eventCount = Game_SaveLoad.rwEndlessEventModes.Count;
            // With privilege level 2 or higher and free uses left beyond the events already
            // chosen, the label shows the remaining free count over the package value. Otherwise
            // it shows the remaining day-plus-fire count, clamped at 0, over the daily config.
            // Example: fire 3, day 2, chosen 1 gives the free form with 2; with 3 chosen, the
            // other form shows 2 + 3 - 3 = 2.
            if(Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 2
                && Game_SaveLoad.rwFireDayEndlessCount - eventCount > 0) {
                _eventCountText.textSet("(" + string.Format(CommonCode.Ex.local("ui_challengeEndless_freeCount"), 
                   (Game_SaveLoad.rwFireDayEndlessCount - eventCount).max(0),
                    PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(2)._value) + ")");
            } else {
                _eventCountText.textSet("(" + string.Format(CommonCode.Ex.local("ui_challengeEndless_goldCount"),
                        (Game_SaveLoad.rwDayEndlessCount + Game_SaveLoad.rwFireDayEndlessCount - eventCount).max(0),
                        Vals.Inst._exVals._endlessDayCount) + ")");
            }
            _eventCountText.MyBestFit();
            // The template stays hidden, and pooled items are reused in mode order with the list
            // only growing.
            _eventItem.gameObject.SetActive(false);
            for(int i = 0; i < Vals_Season.Inst.endlessModSet.modes.Count; i++) {
                if(i >= _eventItemList.Count) {
                    var addItem = Instantiate(_eventItem, _eventItem.transform.parent);
                    _eventItemList.Add(addItem);
                }
                _eventItemList[i].Init(Vals_Season.Inst.endlessModSet.modes[i]);
                _eventItemList[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Refreshes each pooled item's cost, then rewrites the count label with the same rule as
        /// Refresh, without rebuilding the items.
        /// </summary>
        public void RefreshItemCost() {
            foreach(var item in _eventItemList) {
                item.RefreshCost();
            }
            //次数
            int eventCount = Game_SaveLoad.rwEndlessEventModes.Count;
            if(Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 2
                && Game_SaveLoad.rwFireDayEndlessCount - eventCount > 0) {
                _eventCountText.textSet("(" + string.Format(CommonCode.Ex.local("ui_challengeEndless_freeCount"),
                   (Game_SaveLoad.rwFireDayEndlessCount - eventCount).max(0),
                   PrivilegePackageIapConfig.instance.GetSeasonLevelPackageData(2)._value) + ")");
            } else {
                _eventCountText.textSet("(" + string.Format(CommonCode.Ex.local("ui_challengeEndless_goldCount"),
                        (Game_SaveLoad.rwDayEndlessCount + Game_SaveLoad.rwFireDayEndlessCount - eventCount).max(0),
                        Vals.Inst._exVals._endlessDayCount) + ")");
            }
            _eventCountText.MyBestFit();
        }

        public void btnAddEvent(Ui_EndlessChallenge_EventPanelItem item) {
            // The sound plays before the checks, so every tap gives feedback even when it is
            // refused.
            Ex.fmod_play("", "event:/UI/ui_endless_chooseAffix");
            // The level lock is checked before the cap, so a locked mode reports its required
            // level even when the list is full.
            if(item._mode.minLevel > Game_SaveLoad.rwEndlessRecordLevel) {
                Ex.showTip(CommonCode.Ex.local(string.Format(CommonCode.Ex.local("endless_mode_lock"), item._mode.minLevel)), default(Color), false);
                return;
            }
            // The cap compares the number already chosen with the season's maxModeCount; reaching
            // it blocks further adds.
            if(Game_SaveLoad.rwEndlessEventModes.Count >= Vals_Season.Inst.endlessModSet.maxModeCount) {
                Ex.showTip(CommonCode.Ex.local("endless_mode_size_max"), default(Color), false);
                return;
            }
            _root.AddEvent(item._mode);            
        }

        public void btnClose() {
            gameObject.SetActive(false);
        }
    }
}
