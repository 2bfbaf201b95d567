/*
 * Shop item that clears all affixes of the current floor through the affix controller. If the
 * controller already reports everything cleared, it shows a tip and finishes with false instead of
 * true.
 */
using System;
using Season2;
using UnityEngine;
using JalmeDex;

namespace SCompet {
    public class SCClearNowFloorAffectSItem : ASCShopItem {

        public override void Use(Action<bool> onFinish) {

            var dat = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            if (ASingleton<SCAffixController>.instance.hasClearAll) {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("sc_nowFloorIsCleared"));
                onFinish?.Invoke(false);
                return;
            }

            ASingleton<SCAffixController>.instance.ClearAllAffixes();
            ShowUseTip();
            onFinish?.Invoke(true);
        }
    }
}
