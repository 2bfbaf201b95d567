/*
 * Keeps season 6 progress in the static S6Data.Data object and stores it in PlayerPrefs under a
 * key built from the current account and save slot. Saving turns the data into JSON, then
 * compresses and encrypts it. Loading decrypts it, decompresses it when it is prefixed, and parses
 * it. OnLogin records the account and slot, and Save refuses to write when they no longer match or
 * the last LoadData failed. The other methods change tools, ores, the player's floor position,
 * goblin levels and daily or weekly counters in S6Data.Data, log resource totals and raise static
 * events for listeners.
 */
using System;
using CommonCode;
using DataNet;
using Season2;
using Season4;
using JalmeDex;
using UnityEngine;

namespace Season6
{
    public class S6Dao
    {
        public static event Action<string> onChangeUpDateLv;
        public static event Action<int> onChangeGoblinLv;
        public static event Action<S6OreType, int> onAddOre;
        public static event Action onChangeCompensateNumEvent;
        /// <summary>
        /// Set to true by CheckMapRefresh when a refresh happens, and by Save once its account and
        /// load guards pass.
        /// </summary>
        public static bool dirty = false;
        /// <summary>
        /// Built again on every access from the current account id and slot, so the key follows
        /// whichever account is active; for example, account "a" with slot 2 gives
        /// "a_2_season6_data".
        /// </summary>
        public static string DATA_KEY => JalmeDex.Game_SaveLoad.rLocalAccountId + "_" + JalmeDex.Game_SaveLoad.rwNetSaveSlot +
                                         "_season6_data";


        /// <summary>
        /// Account and slot captured by OnLogin, which IsRightAccount compares against the current
        /// values.
        /// </summary>
        private static string _nowAccountId;
        private static int _nowSlot;
        /// <summary>
        /// Reset at the start of each LoadData and checked by Save.
        /// </summary>
        private static bool _loadFailed;

        /// <summary>
        /// Must run before Save, because until then the fields hold null and 0, and IsRightAccount
        /// fails for any real account.
        /// </summary>
        public static void OnLogin()
        {
            _nowAccountId = JalmeDex.Game_SaveLoad.rLocalAccountId;
            _nowSlot = JalmeDex.Game_SaveLoad.rwNetSaveSlot;
        }

        public static bool IsRightAccount()
        {
            return _nowAccountId == JalmeDex.Game_SaveLoad.rLocalAccountId &&
                   _nowSlot == JalmeDex.Game_SaveLoad.rwNetSaveSlot;
        }

        /// <summary>
        /// Stores the value in cpNum2 and then notifies listeners; FinishOneBattle goes through
        /// here to spend one unit.
        /// </summary>
        public static void SetCompensateNum(int value)
        {
            S6Data.Data.cpNum2 = value;
            onChangeCompensateNumEvent?.Invoke();
        }

        /// <summary>
        /// Marks the data dirty only when the floor data reports a refresh, and passes that result
        /// back to the caller.
        /// </summary>
        public static bool CheckMapRefresh()
        {
            var refresh = S6Data.Data.floorData.CheckMapRefresh();
            if (refresh)
            {
                dirty = true;
            }
            return refresh;
        }

        public static bool HasLocalData()
        {
            return PlayerPrefs.HasKey(DATA_KEY);
        }

        /// <summary>
        /// Decrypts with the credentials passed in rather than with the current login. It
        /// decompresses only when the decrypted text starts with "gzip_1_", so plain JSON also
        /// loads. A null input returns null without calling the decryptor.
        /// </summary>
        public static S6Entity DeserializeData(string str, string account, string pKey, int slot)
        {
            if (str != null)
            {
                str = SaveSecurityUtil.Decrypt(str, pKey, slot, account);
                if (str.StartsWith("gzip_1_"))
                {
                    str = SG_GZIP.Decompress(str);
                }

                return JsonUtility.FromJson<S6Entity>(str);
            }

            return null;
        }

        /// <summary>
        /// Runs the steps of DeserializeData in reverse: JSON, then compression, then encryption
        /// with the current login's credentials.
        /// </summary>
        public static string SerializeData(S6Entity data)
        {
            return SaveSecurityUtil.EncryptByNowLoginInfo(SG_GZIP.Compress(JsonUtility.ToJson(data)), -1);
        }

        /// <summary>
        /// Any decrypt or parse failure is logged and returns null, and Save then leaves the stored
        /// data in place until a load succeeds.
        /// </summary>
        public static S6Entity LoadData()
        {
            S6Entity data = null;
            _loadFailed = false;
            try
            {
                {
                    if (PlayerPrefs.HasKey(DATA_KEY))
                    {
                        var saveStr = PlayerPrefs.GetString(DATA_KEY);
                        var pkey = Game_SaveLoad.rLocalAccountPkey;
                        var account = Game_SaveLoad.rLocalAccountId;
                        var slot = Game_SaveLoad.rwNetSaveSlot;
                        data = DeserializeData(saveStr, account, pkey, slot);
                    }
                }
            }
            catch (Exception e)
            {
                _loadFailed = true;
                Debug.LogException(e);
            }

            return data;
        }

        /// <summary>
        /// Decrypts the given string with the current login and decompresses it when prefixed. It
        /// then writes the resulting text under DATA_KEY, flushes PlayerPrefs and has S6Data
        /// reload.
        /// </summary>
        public static void SetData(string dataStr)
        {
            if (dataStr != null)
            {
                dataStr = SaveSecurityUtil.DecryptByNowLoginInfo(dataStr);
                if (dataStr.StartsWith("gzip_1_"))
                {
                    dataStr = SG_GZIP.Decompress(dataStr);
                }
            }

            PlayerPrefs.SetString(DATA_KEY, dataStr);
            PlayerPrefs.Save();
            S6Data.instance.ReLoad();
        }

        public static string GetData()
        {
            return SerializeData(S6Data.Data);
        }

        public static string GetJsonData()
        {
            return JsonUtility.ToJson(S6Data.Data);
        }

        /// <summary>
        /// The guards run in order. Without force, auto-save must be enabled. With or without
        /// force, the account must still match the one recorded by OnLogin, and the last load must
        /// not have failed. Returns the stored string, or null when nothing was written.
        /// </summary>
        public static string Save(bool force = false)
        {
            if (!force && !SaveLoad._allowAutoSave)
            {
                return null;
            }
            else if (!IsRightAccount() || _loadFailed)
            {
                return null;
            }

            // dirty is raised here even when the null check below then skips the write.
            dirty = true;
            if (S6Data.Data == null)
            {
                return null;
            }
            var dataStr = GetData();
            PlayerPrefs.SetString(DATA_KEY, dataStr);
            PlayerPrefs.Save();
            return dataStr;
        }

        /// <summary>
        /// Adds the hoes, then counts purchases per server day. A purchase on a new day resets the
        /// counter to 1, and another on the same day increments it. The time is stamped afterwards,
        /// so the next call compares against this purchase.
        /// </summary>
        public static void BuyHole(int count)
        {
            AddHoe(count);


            var serverTime = Game_SaveLoad.rDateNow;

            var lastBuyHoleTime = Season2.DateUtil.ParseDateTimeOrZero(S6Data.Data.lastBuyHoleTime);

            if (!Season2.DateUtil.IsSameDay(serverTime, lastBuyHoleTime))
            {
                S6Data.Data.buyHoleCount = 1;
            }
            else
            {
                S6Data.Data.buyHoleCount++;
            }


            var lastBuyHoleTimeStr = Season2.DateUtil.FormateDateTime(serverTime);
            S6Data.Data.lastBuyHoleTime = lastBuyHoleTimeStr;
        }

        public static void FinishGuid()
        {
            S6Data.Data.finishGuid = true;
        }

        public static void FinishToolGuid()
        {
            S6Data.Data.finishToolGuide = true;
        }

        public static void FinishSweepGuid()
        {
            S6Data.Data.finishSweepGuide = true;
        }

        /// <summary>
        /// Clamps the new total to maxHole before assigning it, and the rwHole setter clamps again
        /// and reports the change. A negative count is applied as it is. Example: 8 hoes plus 5
        /// with maxHole 10 stores 10 and logs "10".
        /// </summary>
        public static void AddHoe(int count)
        {
            var totalHole = S6Data.Data.rwHole + count;
            totalHole = (DInt)Mathf.Min(totalHole, (int)S6Config.instance.data.maxHole);
            S6Data.Data.rwHole = totalHole;
            JalmeDex.Ex_DataNetOp.SendGameLog(LogTag.Resource, "镐子", $"{totalHole}", LogScene.S6, LogSourceType.Hoe);
        }

        /// <summary>
        /// Same clamp-then-assign pattern as AddHoe, limited by maxDrillBit.
        /// </summary>
        public static void AddDrillBit(int count)
        {
            var totalHole = S6Data.Data.rwDrillBit + count;
            totalHole = (DInt)Mathf.Min(totalHole, (int)S6Config.instance.data.maxDrillBit);
            S6Data.Data.rwDrillBit = totalHole;
            JalmeDex.Ex_DataNetOp.SendGameLog(LogTag.Resource, "钻头", $"{totalHole}", LogScene.S6, LogSourceType.Hoe);
        }

        /// <summary>
        /// Same clamp-then-assign pattern as AddHoe, limited by maxBomb.
        /// </summary>
        public static void AddBomb(int count)
        {
            var totalHole = S6Data.Data.rwBomb + count;
            totalHole = (DInt)Mathf.Min(totalHole, (int)S6Config.instance.data.maxBomb);
            S6Data.Data.rwBomb = totalHole;
            JalmeDex.Ex_DataNetOp.SendGameLog(LogTag.Resource, "炸弹", $"{totalHole}", LogScene.S6, LogSourceType.Hoe);
        }

        public static void AddOre(S6OreType type, int count)
        {
            AddOre((int)type, count);
        }

        /// <summary>
        /// The stored count never drops below zero, but the event receives the requested count, not
        /// the change that was applied. Example: 3 ore plus -5 stores 0, while listeners get -5.
        /// </summary>
        public static void AddOre(int oreIndex, int count)
        {
            var nowCount = S6Data.Data.GetOreCount(oreIndex) + count;
            nowCount = Mathf.Max(nowCount, 0);
            S6Data.Data.SetOreCount(oreIndex, nowCount);
            onAddOre?.Invoke((S6OreType)oreIndex, count);
            JalmeDex.Ex_DataNetOp.SendGameLog(LogTag.Resource, string.Format("矿石{0}", oreIndex), $"{nowCount}",LogScene.S6, LogSourceType.Ore);
        }

        /// <summary>
        /// Marks the node as pit 0 with status 1 and moves the player there through
        /// SetFloorPlayerPos, which skips vertical moves of 100 rows or more. It then clears the
        /// node's affixes. Finally it spends one compensation unit and one mine booster unit when
        /// any remain, and each spend raises onChangeCompensateNumEvent.
        /// </summary>
        public static void FinishOneBattle(Vector2Int pos)
        {
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[pos], out var pitAreaIndex, out var status);
            SetFloorNode(pos, 0, 1);
            SetFloorPlayerPos(pos);
            S6Data.Data.floorData.ClearAffixesAt(pos);
            if (S6Data.Data.cpNum2 > 0)
            {
                SetCompensateNum(S6Data.Data.cpNum2 - 1);
            }
            if (S6Data.Data.mineBoosterIapNum > 0)
            {
                S6Data.Data.mineBoosterIapNum--;
                onChangeCompensateNumEvent?.Invoke();
            }
        }

        public static void SaveToServer()
        {
            // Hands off to the load listener with both arguments null.
            S6DataLoadListener.OnSaveData(null, null);
        }

        /// <summary>
        /// Packs the pit index and the status into one int node code and writes it at pos.
        /// </summary>
        public static void SetFloorNode(Vector2Int pos, int pitIndex, int status)
        {
            var nodeCode = S6NodeCode.CreateNodeCode(pitIndex, status);
            S6Data.Data.floorData[pos] = nodeCode;
        }

        /// <summary>
        /// Without isJump, a move of 100 rows or more from the current role row is logged as an
        /// error and dropped, leaving depth and position unchanged. For example, a move from y 10
        /// to y 115 is refused, and a move to y 109 is accepted.
        /// </summary>
        public static void SetFloorPlayerPos(Vector2Int pos, bool isJump = false)
        {
            if (!isJump)
            {
                if (Mathf.Abs(S6Data.Data.floorData.roleNodePos.y - pos.y) >= 100)
                {
                    JalmeDex.Ex_DataNetOp.SendGameLog(LogTag.Error, "S6RolePos", "变化过大:" + S6Data.Data.floorData.roleNodePos.ToString()
                        + "变为" + pos.ToString(), LogScene.S6);
                    return;
                }
            }
            // maxDepth only increases. When it reaches 999 or 1999, the depth is logged as 1000 or
            // 2000, which matches the one-based depth sent to the racing activity below.
            var depth = (int)S6Data.Data.maxDepth;
            depth = Mathf.Max(pos.y, depth);
            if (depth > S6Data.Data.maxDepth)
            {
                if (depth == 999 || depth == 1999)
                {
                    JalmeDex.Ex_DataNetOp.SendGameLog(LogTag.Process, "矿坑深度", (depth + 1).ToString(), LogScene.S6);
                }
                
            }
            S6Data.Data.maxDepth = (DInt)depth;
            S6Data.Data.floorData.SetPlayPos(pos);
            // Each accepted move adds one to the depth achievement, whether or not the player went
            // deeper.
            JalmeDex.Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.S6MiningDepth, 1);
            Vals_GameActivity.Inst.rAllServerRacing.SaveSeverData(JalmeDex.Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth,
            JalmeDex.Game_ActivityAllServerRacing.eAllServerRacingType.mineDepth.ToString(), S6Data.Data.maxDepth + 1, true);
        }

        public static void SetGoblinLv(int goblinIndex, int newLv)
        {
            S6Data.Data.SetGoblinDataLv(goblinIndex, newLv);
            onChangeGoblinLv?.Invoke(goblinIndex);
        }

        /// <summary>
        /// Stamps the start of the current week rather than the claim time, so CanGetWeekHoleReward
        /// refuses further claims until the week changes. The reward hoes are still limited by
        /// maxHole.
        /// </summary>
        public static bool GetWeekHoleReward()
        {
            if (S6Data.Data.CanGetWeekHoleReward())
            {
                var serverDate = JalmeDex.Game_SaveLoad.rDateNow;
                var dateTime = Season4.S4Util.GetWeekStart(serverDate);
                var dateStr = Season2.DateUtil.FormateDateTime(dateTime);
                S6Data.Data.lastGetHoleTime = dateStr;
                AddHoe((int)S6Config.instance.data.weekRewardHole);
                return true;
            }

            return false;
        }

        /// <summary>
        /// List.Add allows the same index twice, and RemoveOneBattleGoblin removes only the first
        /// match.
        /// </summary>
        public static void AddBattleGoblin(int goblinIndex)
        {
            S6Data.Data.battleGoblins.Add(goblinIndex);
        }

        public static void RemoveOneBattleGoblin(int goblinIndex)
        {
            S6Data.Data.battleGoblins.Remove(goblinIndex);
        }
    }
}
