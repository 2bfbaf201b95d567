/*
 * Runs the endless-tower mode for SCBattleManager. Begin restores or settles the saved run for the
 * current difficulty, picks the starting floor and teleports into a seeded level, and
 * GoToNextEndlessFloor moves on to later floors with the same seed. On death, ShowDieReviveCanvas
 * saves a pending-death flag and then either revives the role through SCBattleManager.ReviveRole
 * or clears the run and hands off to SCBattleManager.PlayerDieExit. DoShowEndlessReward turns a
 * finished competition's leftover money into gold, applies rank rewards and marks the competition
 * rewarded.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using static SCompet.SCData;
using Season2;
using Season6;
using JalmeDex;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SCompet
{
    /// <summary>
    /// 竞技场—玩法基础逻辑
    /// 1.提供对应玩法数据
    /// 2.进出界面，进入关卡
    /// 3.通关，死亡，领取奖励。
    /// </summary>
    public class SCEndlessBHandler : MonoBehaviour
    {
        /// <summary>
        /// Added lazily as a component on the SCBattleManager singleton's object the first time
        /// instance is read; Unity's null check also adds it again after that object has been
        /// destroyed.
        /// </summary>
        private static SCEndlessBHandler _instance;
        public static SCEndlessBHandler instance => _instance
            ? _instance
            : (_instance = ASingleton<SCBattleManager>.instance.gameObject.AddComponent<SCEndlessBHandler>());

        /// <summary>
        /// beginFloor and beginMaxFloorRecord are fixed by Begin; nowFloor follows every floor
        /// change and is used by the death analytics.
        /// </summary>
        public static int beginFloor { get; private set; }
        public static int beginMaxFloorRecord { get; private set; }
        public static int nowFloor { get; private set; }

        /// <summary>
        /// Reads the manager's difficulty, so all run data here is looked up for the difficulty
        /// that SCBattleManager.Begin stored.
        /// </summary>
        private static SCDifficultyMode difficultyMode => SCBattleManager.difficultyMode;

        #region BeginCanvasCallback

        public void Begin()
        {
            var difData = Data.endlessData.GetDifModeData(difficultyMode);
            difData.CheckBag();
            // willDie is saved as true while the revive canvas is open and cleared on revive; if
            // it is still set here, the run is settled as a death with the same difficulty
            // multiplier that declining the revive uses.
            var willDie = difData.willDie;
            if (willDie)
            {
                float moneyMul = SingletonConfig<SCEndlessConfig>.instance.data._normal._dieLeftMoneyMul;
                if (difficultyMode == SCDifficultyMode.Hard)
                {
                    moneyMul = SingletonConfig<SCEndlessConfig>.instance.data._hard._dieLeftMoneyMul;
                }

                difData.ClearForDie(moneyMul);
            }

            // A zero seed means none is stored yet. Unity's integer Random.Range excludes its
            // upper bound, so the new seed is never zero and is kept for the rest of the run.
            if (difData.seed == 0)
            {
                difData.seed = Random.Range(1, int.MaxValue);
            }

            // An empty shop is refilled with a random set from the config.
            if (difData.shop.Count == 0)
            {
                difData.shop = SingletonConfig<SCEndlessConfig>.instance.shopSet.RandomItems();
            }

            // Resumes after the last saved floor: a saved floor of 4 starts at 5, and a saved
            // floor of 0 or less starts at floor 1.
            var beginFloor = difData.floor + 1;
            beginFloor = Mathf.Max(beginFloor, 1);
            SCEndlessBHandler.beginFloor = beginFloor;
            SCEndlessBHandler.nowFloor = beginFloor;
            SCEndlessBHandler.beginMaxFloorRecord = (int)difData.maxFloorRecord;
            var nextLevelData = SingletonConfig<SCEndlessConfig>.instance.GetLevelData(beginFloor, difficultyMode, difData.seed);

            Game_ExFunc.sendGa("game", "seasonEndless", "enter");

            var mode = "Game_Level_SC_Endless";
            var paramData = new System.Collections.Hashtable();
            paramData["floor"] = beginFloor;
            // The completion callback turns back on the player's AI and battle UI that
            // SCBattleManager.Begin switched off, then starts the battle on the new level script.
            Game_Level.changeToLevel(nextLevelData, false, eGame_Level_Change.teleport, mode, paramData, () =>
            {
                var player = Game_Level.rwInst.rPlayer;
                if (player != null && player.rAi != null)
                    player.rAi.to(true);
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);

                var levelScript = Game_Level.rwInst as ASCGame_Level;
                levelScript.BeginBattle();
            }, true);
        }

        #endregion

        /// <summary>
        /// nowFloor is updated before the transition; every tenth floor, such as 10 or 20, rerolls
        /// the shop for the current difficulty.
        /// </summary>
        public void GoToNextEndlessFloor(int nextFloor)
        {
            nowFloor = nextFloor;
            if (nextFloor % 10 == 0)
            {
                SCData.Data.endlessData.GetDifModeData(difficultyMode).shop =
                    SingletonConfig<SCEndlessConfig>.instance.shopSet.RandomItems();
            }

            StartCoroutine(DoGoToNextEndlessFloor(nextFloor));
        }

        IEnumerator DoGoToNextEndlessFloor(int nextFloor)
        {
            // Repeats the shutdown done in SCBattleManager.Begin, then jump-falls into the next
            // floor with the run's stored seed; the completion callback starts the battle and
            // turns input, battle and roles back on.
            Game_Role.killAllMon();
            var player = Game_Level.rwInst.rPlayer;
            player.actionStop();
            if (player.rAi != null)
                player.rAi.to(false);

            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
            Game_ExFunc.timeScaleSet(1);

            var endlessData = SCData.Data.endlessData.GetDifModeData(difficultyMode);
            var nextLevelData =
                SingletonConfig<SCEndlessConfig>.instance.GetLevelData(nextFloor, difficultyMode, endlessData.seed);

            var mode = "Game_Level_SC_Endless";
            var paramData = new System.Collections.Hashtable();
            paramData["floor"] = nextFloor;
            Game_Level.changeToLevel(nextLevelData, false, eGame_Level_Change.jumpFall, mode, paramData, () =>
            {
                var levelScript = Game_Level.rwInst as ASCGame_Level;
                levelScript.BeginBattle();
                UIEventSystem.EnableInput = true;
                ComBattleUtil.EnableBattle(true);
                ComBattleUtil.UnFreeRoles();
            }, true);

            yield return null;
        }


        #region UIMethods

        public void ShowDieReviveCanvas(Game_Role caster, Game_Role target, float oriDamage = 0, eDamageType damageType = eDamageType.anyType, System.Action<bool> cbFun = null)
        {
            // Reports the death floor and that floor's affix; floorAffixes is indexed from zero,
            // so floor 1 reads entry 0.
            Game_ExFunc.sendGa("game", "seasonEndless", "deadFloor", nowFloor.ToString());
            var difData = SCData.Data.endlessData.GetDifModeData(difficultyMode);
            Game_ExFunc.sendGa("game", "seasonEndless", "deadFloorAffix", difData.floorAffixes[nowFloor - 1].ToString());
            // The analytics level tag is 0 when the endless record level has reached the total
            // level count and 1 otherwise.
            int level = (Game_SaveLoad.rwEndlessRecordLevel >= Vals.Inst.getTotalLevelCount()) ? 0 : 1;
            Game_ExFunc.sendGa("SeasonRace", "seasonEndless", ((int)difficultyMode).ToString(), string.Format("{0}_{1}", level, nowFloor));
            // Because willDie is saved before the canvas opens, a choice that is never completed
            // is treated as a death by the next Begin.
            difData.willDie = true;
            Game_SaveLoad.save();

            target.rwWaitRevive = true;
            // The first callback is the revive path and the second the give-up path; each reports
            // its outcome through cbFun.
            AComCanvas<SCReviveCanvas>.instance.Show(() =>
            {
                SCBattleManager.ReviveRole(target);
                cbFun?.Invoke(true);

                // Reviving clears the pending death, allows reviving again, refreshes the money
                // display and lets the level script resume.
                difData.willDie = false;
                Game_SaveLoad.save();

                var player = Game_Level.rwInst.rPlayer;
                if (player != null) player.isCanRevive = true;
                AComCanvas<SCEndlessBattleUI>.instance.RefreshMoney();
                var levelScript = (Game_Level.rwInst as ASCGame_Level);
                levelScript.AfterPlayerRevive();
            }, () =>
            {
                target.rwWaitRevive = false;
                // On giving up, the role object is destroyed, and the killer's name, or "ghost"
                // when there is no killer, is passed to the killed canvas.
                Destroy(target.gameObject);
                cbFun?.Invoke(false);
                string caster_name;
                if (caster != null)
                {
                    caster_name = caster.name;
                }
                else
                {
                    caster_name = "ghost";
                }

                float moneyMul = SingletonConfig<SCEndlessConfig>.instance.data._normal._dieLeftMoneyMul;
                if (difficultyMode == SCDifficultyMode.Hard)
                {
                    moneyMul = SingletonConfig<SCEndlessConfig>.instance.data._hard._dieLeftMoneyMul;
                }

                // The run is cleared with the difficulty's leftover-money multiplier and saved
                // before the killed canvas opens; its confirm action is PlayerDieExit.
                difData.ClearForDie(moneyMul);
                Game_SaveLoad.save();

                AComCanvas<SCOnPlayerKilledCanvas>.instance.Show(caster_name, oriDamage, damageType, ASingleton<SCBattleManager>.instance.PlayerDieExit);
            });
        }

        #endregion

        // =================== rank ============================

        public static IEnumerator DoShowEndlessReward(SCompetDomain compet, int rank, System.Action onFinish)
        {
            Debug.Log("排名:" + rank);
            int gold = 0;
            var moneyCount = compet.normalMoney;
            // Normal and hard leftover money are each multiplied by their config rate and
            // truncated separately: with a rate of 0.5, 7 normal money gives 3 gold.
            gold += (int)(SingletonConfig<SCEndlessConfig>.instance.data._normal._moneyToGoldMul * moneyCount);
            moneyCount = compet.hardMoney;
            gold += (int)(SingletonConfig<SCEndlessConfig>.instance.data._hard._moneyToGoldMul * moneyCount);
            // The gold canvas appears only for a positive amount, and each canvas is awaited until
            // its close callback fires.
            if (gold > 0)
            {
                bool wait = true;
                AComCanvas<SCEGoldRebackCanvas>.instance.Show(gold, () => { wait = false; });
                while (wait)
                {
                    yield return null;
                }
            }

            SCERankRewardDomain rankReward = null;
            // A rank reward exists only for ranks from 1 to the config's maxRank; ranks of 0 or
            // below, or above maxRank, get none.
            if (rank >= 1 && rank <= SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.maxRank)
            {
                rankReward = SingletonConfig<SCEndlessConfig>.instance.rankRewardSet.GetReward(rank);
                bool wait = true;
                AComCanvas<SCEGetRankRewardCanvas>.instance.Show(rank, () => { wait = false; });
                while (wait)
                {
                    yield return null;
                }
            }


            // Currency is granted only after both canvases have closed; reward counts are cast to
            // int.
            Game_SaveLoad.rwGold += gold;
            if (rankReward != null)
            {
                foreach (var rReward in rankReward.rewards)
                {
                    switch (rReward.type)
                    {
                        case SCEFloorRewardType.Gold:
                            Game_SaveLoad.rwGold += (int)rReward.count;
                            break;
                        case SCEFloorRewardType.Gem:
                            Game_SaveLoad.rwGem += (int)rReward.count;
                            break;
                        case SCEFloorRewardType.Coin:
                            Game_SaveLoad.rwCoin += (int)rReward.count;
                            break;
                        case SCEFloorRewardType.Ore1:
                            S6Dao.AddOre(S6OreType.Ore1, (int)rReward.count);
                            break;
                        case SCEFloorRewardType.Ore2:
                            S6Dao.AddOre(S6OreType.Ore2, (int)rReward.count);
                            break;
                        case SCEFloorRewardType.Ore3:
                            S6Dao.AddOre(S6OreType.Ore3, (int)rReward.count);
                            break;
                        case SCEFloorRewardType.Ore4:
                            S6Dao.AddOre(S6OreType.Ore4, (int)rReward.count);
                            break;
                        // Any other reward type is an item reference. Equipment is generated at
                        // the reward's level and quality, runes at its level, and anything else is
                        // added by object name and count; an unloaded reference grants nothing.
                        default:
                            var go = rReward.itemRef.loaded;
                            if (go != null)
                            {
                                var item = go.GetComponent<Game_Item>();
                                if (item.rType == eItemType.equip)
                                {
                                    Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(item.name, rReward.lv,
                                        rReward.quality, (item as Game_ItemEquip).rSubType, null, null, true, 0, false, true, GenEquipType.Normal));
                                }
                                else if (item.rType == eItemType.rune)
                                {
                                    Game_SaveLoad.addItem(Game_ItemRune.genNewRune(item.name, rReward.lv));
                                }
                                else
                                {
                                    Game_SaveLoad.addItem(go.name, (int)rReward.count);
                                }
                            }
                            break;
                    }
                }
            }

            // Marking the competition rewarded drops it from the manager's reward scan; if it is
            // also the locally joined competition, the local id, mode and endless data are reset.
            Data.AddRewardCompet(compet.id);
            if (compet.id == Data.competId)
            {
                Data.competId = 0;
                Data.mode = "";
                Data.endlessData.Clear();
            }
            
            // Everything is saved with true after all rewards are applied, and the coroutine waits
            // one frame before calling onFinish.
            Game_SaveLoad.save(true);
            yield return null;

            onFinish?.Invoke();
        }
    }
}
