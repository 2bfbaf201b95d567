/*
 * Lets the player pick one floor affix in the affix canvas and removes every occurrence of it.
 * Matching entries of the current mode's floor list, on floors below nowFloor, are reset to -1.
 * The affix is then removed from the controller, a tip with the affix description is shown, and an
 * analytics event is sent. A negative selection finishes with false.
 */
using System;
using Season2;
using UnityEngine;
using JalmeDex;

namespace SCompet {
    /// <summary>删除自己选择的某个词条，所有都删除掉</summary>
    public class SCDelLowAffixSItem : ASCShopItem {

        public override void Use(Action<bool> onFinish) {
            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            string viewName = CommonCode.Ex.local("sc_floorAffix_selOneDel");
            AComCanvas<SCEFloorAffixCanvas>.instance.ShowSelectOne(viewName, delegate (int selIndex) {
                var lastMul = selIndex;
                // The time scale is set near zero whenever a selection returns, including a
                // cancelled one.
                JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);          
                if (lastMul >= 0) {
                    for (int i = 0; i < SCEndlessBHandler.nowFloor; i++) {
                        if (difData.floorAffixes[i] == lastMul) {
                            difData.floorAffixes[i] = -1;
                        }
                    }
                    // The count passed here is -1, whereas the halving item passes the number of
                    // stacks to remove.
                    ASingleton<SCAffixController>.instance.RemoveAffix(lastMul, -1);

                    var affixInfo = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(lastMul);
                    if (affixInfo != null && affixInfo.affix.loaded != null) {
                        string useDesStr   = CommonCode.Ex.local(rUseDesc);
                        string affixDesStr = CommonCode.Ex.local(affixInfo.GetDes());
                        // The use description is a template whose {0} receives the localized affix
                        // description.
                        useDesStr          = string.Format(useDesStr, affixDesStr);
                        ShowUseTip(useDesStr);
                    }

                    onFinish?.Invoke(true);

                    JalmeDex.Game_ExFunc.sendGa("SeasonRace", new string[] { "seasonEndless",
                        ((int)SCBattleManager.difficultyMode).ToString(), name, affixInfo.affix.rResName });
                }
                else {
                    onFinish?.Invoke(false);
                }
            }, true, false, false);
        }

    }
}
