/*
 * Static save-data helpers for endless mode that write into SCData.Data. They track season cups,
 * per-difficulty floor progress, money, bag items, battle progress and the per-floor affix list.
 * Any difficulty other than Normal writes to the hard record. FinishFloor links progress to cups:
 * on hard, reaching the configured cup floor records a cup for the current compet. NowCompetHasCup
 * reads that record to tell whether the current season's cup is still unearned.
 */
using CommonCode;
using SCompet;
using SCTrial;
using JalmeDex;
using UnityEngine;

namespace SCompet {

    public class SCEndlessDao {

        /// <summary>当前赛季配置了奖杯图标，且存档中还未获得该赛季的奖杯时返回true</summary>
        public static bool  NowCompetHasCup() {

            if (NetSeasonRace.rInst.rCurCompet == null) {
                return false;
            }

            var curCompet = NetSeasonRace.rInst.rCurCompet;
            var mode = curCompet.mode;
            var competId = curCompet.id;

            //如果config没有cup奖杯图标，直接返回
            var iconSpr = SingletonConfig<SCConfig>.instance.GetCupIcon(mode, competId);
            if (iconSpr == null) {
                return false;
            }

            // The cup is matched by mode and id. A null list for the mode counts as not yet
            // earned.
            var compets = SCData.Data.GetCupByMode(mode);
            var cup = compets?.find(val => val.id == competId);

            //如果存档获得过cup就直接返回
            if (cup != null) {
                return false;
            }

            return true;
        }

        public static void AddCup(int competId, string mode) {

            // Adding the same cup twice has no effect: an existing entry with this id in the
            // mode's list is kept, otherwise a new entry is appended to cupList.
            var compets = SCData.Data.GetCupByMode(mode);
            var cup     = compets?.find(val => val.id == competId);
            if (cup == null) {
                cup      = new SCompetDomain();
                cup.id   = competId;
                cup.mode = mode;
                SCData.Data.cupList.Add(cup);
            }
        }

        public static void FinishFloor(int floor, SCDifficultyMode difMode) {
            if (difMode == SCDifficultyMode.Normal) {
                SCData.Data.endlessData.normal.floor = floor;
                // floor always holds the latest finished floor, while maxFloorRecord only grows.
                if (floor > SCData.Data.endlessData.normal.maxFloorRecord) {
                    SCData.Data.endlessData.normal.maxFloorRecord = floor;
                }
            }
            else {
                SCData.Data.endlessData.hard.floor = floor;
                if (floor > SCData.Data.endlessData.hard.maxFloorRecord) {
                    SCData.Data.endlessData.hard.maxFloorRecord = floor;
                }

                // The check reads the record, so once the cup floor is reached it passes on every
                // later hard floor. AddCup keeps that from adding duplicates.
                if (SCData.Data.endlessData.hard.maxFloorRecord >= SingletonConfig<SCEndlessConfig>.instance.floorRewardSet.cupFloor) {
                    AddCup(SCData.Data.competId, SCData.Data.mode);
                }
            }
        }

        public static void AddBagItem(SCDifficultyMode difMode, int itemIndex, int count) {
            var dat = SCData.Data.endlessData.GetDifModeData(difMode);
            dat.AddBagItem(itemIndex, count);
        }

        public static void AddMoney(SCDifficultyMode difMode, int value) {
            if (difMode == SCDifficultyMode.Normal) {
                SCData.Data.endlessData.normal.money += value;
            }
            else {
                SCData.Data.endlessData.hard.money += value;
            }

            SCData.Data.UpdateMoney();
        }

        public static void SetBattleProgress(SCDifficultyMode difMode, float p) {
            var dat = SCData.Data.endlessData.GetDifModeData(difMode);
            dat.lastProgress = p;
        }

        public static void RemoveFloorAffix(SCDifficultyMode difMode, int globalIndex) {
            var dat = SCData.Data.endlessData.GetDifModeData(difMode);
            // Unlike the shop items, this clears every matching floor in the list, not only those
            // below the current floor.
            for (int i = 0; i < dat.floorAffixes.Count; i++) {
                if (dat.floorAffixes[i] == globalIndex) {
                    dat.floorAffixes[i] = -1;
                }
            }
        }

        /// <summary>确保每层都有词条</summary>
        public static bool CreateAffixesToFloor(SCDifficultyMode difMode, int floor) {
            var dat = SCData.Data.endlessData.GetDifModeData(difMode);
            bool needSave = false;
            // Starts at the current count, so only missing floors are appended. With 3 stored and
            // floor 5, floors 4 and 5 are rolled, using i + 1 as the one-based floor number, and
            // true is returned to signal a save.
            for (int i = dat.floorAffixes.Count; i < floor; i++) {
                SCEndlessAffixType affixType;
                int                index;
                SCAffixUtil.EndlessRandOneAffix(i + 1, difMode, out affixType, out index);
                int globalIndex = SCAffixUtil.GetGlobalIndex(affixType, index);
                dat.floorAffixes.Add(globalIndex);
                needSave = true;
            }

            return needSave;
        }

        /// <summary>指定某种词条类型重建一个词条, addDifMode是用来增加飞行道具的,切换地图时使用,-1是不使用</summary>
        public static void CreateAffixesToFloor(SCDifficultyMode difMode, int floor, SCEndlessAffixType affixType, out int index, int addDifMode = -1) {
            var dat = SCData.Data.endlessData.GetDifModeData(difMode);
            // floor serves both as the roll's floor argument and as a zero-based list index. A
            // negative index from the roll leaves the list unchanged.
            SCAffixUtil.EndlessRandOneAffix(floor, difMode, affixType, out index, addDifMode);
            if (index >= 0) {
                dat.floorAffixes[floor] = index;
            }
        }
    }
}
