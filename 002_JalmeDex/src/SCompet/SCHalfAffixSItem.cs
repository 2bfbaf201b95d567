/*
 * Shop item that halves one chosen floor affix. The player picks an affix in the affix canvas.
 * Then ceil(stacks / 2) of its occurrences on floors below nowFloor are reset to -1, scanning from
 * the lowest floor, and the same count is removed from the affix controller. It then shows a tip
 * with the affix description and sends an analytics event. A negative selection finishes with
 * false.
 */
using System;
using Season2;
using UnityEngine;
using JalmeDex;

namespace SCompet {
    /// <summary>特定词条减半</summary>
    public class SCHalfAffixSItem : ASCShopItem {

        public override void Use(Action<bool> onFinish) {
            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            string viewName = CommonCode.Ex.local("sc_floorAffix_selOneHalf");
            AComCanvas<SCEFloorAffixCanvas>.instance.ShowSelectOne(viewName, delegate (int selIndex) {
                var lastMul = selIndex;
                JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
                if (lastMul >= 0) {
                    // Rounding up removes a lone stack entirely: 5 stacks give ceil(2.5) = 3
                    // removed, and 1 stack gives 1.
                    int lastCount = Mathf.CeilToInt(difData.GetAffixMul(lastMul, SCEndlessBHandler.nowFloor) / 2f);
                    int sucClear = 0;

                    for (int i = 0; i < SCEndlessBHandler.nowFloor; i++) {
                        if (difData.floorAffixes[i] == lastMul) {
                            difData.floorAffixes[i] = -1;
                            sucClear++;
                            // Stops after lastCount resets, so later occurrences stay in the list.
                            if(sucClear >= lastCount) {
                                break;
                            }
                        }
                    }

                    ASingleton<SCAffixController>.instance.RemoveAffix(lastMul, lastCount);

                    var affixInfo = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(lastMul);
                    if (affixInfo != null && affixInfo.affix.loaded != null) {
                        string useDesStr   = CommonCode.Ex.local(rUseDesc);
                        string affixDesStr = CommonCode.Ex.local(affixInfo.GetDes());
                        useDesStr          = string.Format(useDesStr, affixDesStr);
                        ShowUseTip(useDesStr);
                    }

                    onFinish?.Invoke(true);

                    JalmeDex.Game_ExFunc.sendGa("SeasonRace", new string[] { "seasonEndless",
                        ((int)SCBattleManager.difficultyMode).ToString(), name, affixInfo.affix.rResName });
                } else {
                    onFinish?.Invoke(false);
                }
            }, true, false, false);
        }

    }
}
