/*
 * Static access layer for the season 3 save data held in Season3Data.Data. It records the account
 * and slot at login and refuses to save once either changes. Data is stored in PlayerPrefs under a
 * per-account, per-slot key as JSON that is gzip-compressed and passed through SaveSecurityUtil,
 * and Season3Data is reloaded after server data is written. Ticket methods update normal, per-boss
 * and hidden-boss tickets, clamp boss counts at zero and send a resource log; each one that raises
 * a new-ticket flag clears the other. Season3Entity, with its ticket and shop-purchase lists, is
 * the serialized shape.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{
    public class Season3Dao
    {
        /// <summary>
        /// Account and slot recorded by OnLogin and compared by IsRightAccount before each save.
        /// </summary>
        private static string _nowAccountId;
        private static int _nowSlot;
        public static void OnLogin()
        {
            _nowAccountId = Game_SaveLoad.rLocalAccountId;
            _nowSlot = Game_SaveLoad.rwNetSaveSlot;
        }

        public static bool IsRightAccount()
        {
            return (_nowAccountId == Game_SaveLoad.rLocalAccountId
                && _nowSlot == Game_SaveLoad.rwNetSaveSlot);

        }

        /// <summary>
        /// Clears both new-ticket markers at once.
        /// </summary>
        public static void ClearNewTickFlag()
        {
            Season3Data.Data.newBossTicket = null;
            Season3Data.Data.newAddTicket = false;
        }

        public static string DATA_KEY
        {
            get
            {
                // Key for the local copy: account id abc on slot 2 gives abc_2_season3_data, so
                // switching account or slot reads a different entry.
                return Game_SaveLoad.rLocalAccountId + "_" + Game_SaveLoad.rwNetSaveSlot + "_season3_data";
            }
        }
        public static bool HasLocalData()
        {
            return PlayerPrefs.HasKey(DATA_KEY);
        }
        /// <summary>
        /// Undoes GetData's steps in reverse order: reads the stored string, decrypts it,
        /// decompresses it only when it starts with gzip_1_, then parses the JSON. Any exception is
        /// swallowed and null is returned, as it is when the key is absent; Season3Data.ReLoad then
        /// falls back to a fresh entity.
        /// </summary>
        public static Season3Entity LoadData()
        {
            Season3Entity entity = null;
            try
            {
                if (PlayerPrefs.HasKey(DATA_KEY))
                {
                    string playeData = PlayerPrefs.GetString(DATA_KEY);
                    if (playeData != null)
                    {
                        playeData = SaveSecurityUtil.DecryptByNowLoginInfo(playeData);
                        if (playeData.StartsWith("gzip_1_"))
                        {
                            playeData = SG_GZIP.Decompress(playeData);
                        }
                    }

                    entity = JsonUtility.FromJson<Season3Entity>(playeData);
                }
            }
            catch (Exception ex)
            {
            }
            return entity;
        }
        public static string Save(bool force = false)
        {
            // force bypasses only the auto-save switch; the account check below still applies.
            if (!force)
            {
                if (!SaveLoad._allowAutoSave)
                {
                    return null;
                }
            }
            // Stops one account's data from being written under another account's key after a
            // switch without a new login.
            if (!IsRightAccount())
            {
                return null;
            }
            if (Season3Data.Data == null)
            {
                PlayerPrefs.DeleteKey(DATA_KEY);
                return null;
            }
            // The same encrypted string is written locally and returned for the server upload.
            string dataStr = GetData();
            PlayerPrefs.SetString(DATA_KEY, dataStr);
            PlayerPrefs.Save();
            return dataStr;
        }
        /// <summary>
        /// Plain JSON with no compression or encryption, used by the save hook to detect changes.
        /// </summary>
        public static string GetJsonData()
        {
            return JsonUtility.ToJson(Season3Data.Data);
        }
        /// <summary>
        /// Takes a server string, decrypts it, decompresses it when it is prefixed with gzip_1_,
        /// writes the result under DATA_KEY and reloads Season3Data.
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

            Season3Data.instance.ReLoad();
        }
        public static string GetData()
        {
            return SaveSecurityUtil.EncryptByNowLoginInfo(SG_GZIP.Compress(JsonUtility.ToJson(Season3Data.Data)));
        }

        /// <summary>
        /// With direct the tickets are added without raising the new-ticket flag. A positive add
        /// without direct sets newAddTicket and clears newBossTicket. Negative counts are added as
        /// they are, without clamping.
        /// </summary>
        public static void AddTicket(int count, bool direct = false)
        {
            Season3Data.Data.ticket += count;
            if (!direct && count > 0)
            {
                Season3Data.Data.newAddTicket = true;
                Season3Data.Data.newBossTicket = null;
            }
        }
        /// <summary>
        /// Marks a boss as the newest ticket source and clears the generic new-ticket flag.
        /// </summary>
        public static void SetAsLastBossBattle(string bossName)
        {
            Season3Data.Data.newBossTicket = bossName;
            Season3Data.Data.newAddTicket = false;
        }

        /// <summary>
        /// The first ticket for a boss creates an entry marked isNew; a positive add to an existing
        /// entry sets showLastBoss instead.
        /// </summary>
        public static void AddHideBossBattleTicket(string bossName, int count, bool direct = false)
        {
            S3HideBossBattleTicketEntity ticket = Season3Data.Data.GetHideBossBattleTicket(bossName);
            if (ticket == null)
            {
                ticket = new S3HideBossBattleTicketEntity();
                ticket.bossName = bossName;
                ticket.isNew = true;
                Season3Data.Data.hideBossBattleTickets.Add(ticket);
            }
            else
            {
                if (count > 0)
                {
                    Season3Data.Data.showLastBoss = true; //获得门票的时候显示boss
                }
            }
            // Counts clamp at zero: holding 2 and adding -5 leaves 0, and the log records Old 2,
            // Change -5, New 0.
            int old = (int)ticket.count;
            ticket.count += count;
            if (ticket.count < 0) { ticket.count = 0; }
            if (!direct && count > 0)
            {
                Season3Data.Data.newBossTicket = bossName;
                Season3Data.Data.newAddTicket = false;
            }

            // A resource log is sent on every call, including zero or clamped changes.
            JalmeDex.Ex_DataNetOp.SendGameLog(LogTag.Resource, "叛军票",
                string.Format("BossName:{0},Old:{1},Change:{2},New:{3}", bossName, old, count, ticket.count),
                LogScene.S3, LogSourceType.None);

        }

        public static void ShowLastBoss(bool value)
        {
            Season3Data.Data.showLastBoss = value;
        }

        /// <summary>
        /// Creates an entry with the default count when the boss has none, so the flag can be set
        /// before any ticket exists.
        /// </summary>
        public static void SetHideBossNewFlag(string bossName, bool value)
        {
            S3HideBossBattleTicketEntity ticket = Season3Data.Data.GetHideBossBattleTicket(bossName);
            if (ticket == null)
            {
                ticket = new S3HideBossBattleTicketEntity();
                ticket.bossName = bossName;
                Season3Data.Data.hideBossBattleTickets.Add(ticket);
            }
            ticket.isNew = value;
        }
        /// <summary>
        /// False when the boss has no entry.
        /// </summary>
        public static bool IsNewHideBoss(string bossName)
        {
            S3HideBossBattleTicketEntity ticket = Season3Data.Data.GetHideBossBattleTicket(bossName);
            return ticket != null && ticket.isNew;
        }
        /// <summary>
        /// Casts the stored count to int and returns 0 for a boss with no entry.
        /// </summary>
        public static int GetHideBossBattleTicketCount(string bossName)
        {
            S3HideBossBattleTicketEntity ticket = Season3Data.Data.GetHideBossBattleTicket(bossName);
            if (ticket != null)
            {
                return (int)ticket.count;
            }
            return 0;
        }
        public static int GetBossTicketCount(string bossName)
        {
            S3BossTicketEntity ticket = Season3Data.Data.GetBossTicket(bossName);
            if (ticket != null)
            {
                return (int)ticket.count;
            }
            return 0;
        }
        /// <summary>
        /// Same flow as the hidden-boss version but without isNew or showLastBoss: find or create
        /// the entry, add, clamp at zero, mark the boss as newest on a positive add without direct,
        /// then log.
        /// </summary>
        public static void AddBossTicketCount(string bossName, int count, bool direct = false)
        {
            S3BossTicketEntity ticket = Season3Data.Data.GetBossTicket(bossName);
            if (ticket == null)
            {
                ticket = new S3BossTicketEntity();
                ticket.bossName = bossName;
                Season3Data.Data.bossTickects.Add(ticket);
            }
            int old = (int)ticket.count;
            ticket.count += count;
            if (ticket.count < 0) { ticket.count = 0; }
            if (!direct && count > 0)
            {
                Season3Data.Data.newBossTicket = bossName;
                Season3Data.Data.newAddTicket = false;
            }
            JalmeDex.Ex_DataNetOp.SendGameLog(LogTag.Resource, "叛军票",
                string.Format("BossName:{0},Old:{1},Change:{2},New:{3}", bossName, old, count, ticket.count),
                LogScene.S3, LogSourceType.None);
        }
    }

    /// <summary>
    /// Serialized per-boss ticket count, looked up by bossName.
    /// </summary>
    [Serializable]
    public class S3BossTicketEntity
    {
        public string bossName;
        public DInt count;
    }

    [Serializable]
    public class S3HideBossBattleTicketEntity
    {
        public string bossName;
        public bool isNew;
        public DInt count;
    }

    /// <summary>
    /// Serialized root of the season 3 save data; JsonUtility writes its public fields, including
    /// the ticket and shop lists.
    /// </summary>
    [Serializable]
    public class Season3Entity
    {
        public DInt ticket;
        public string newBossTicket;
        public bool newAddTicket;
        public List<S3BossTicketEntity> bossTickects = new List<S3BossTicketEntity>();
        public List<S3HideBossBattleTicketEntity> hideBossBattleTickets = new List<S3HideBossBattleTicketEntity>();

        public bool showLastBoss;



        /// <summary>
        /// Linear search that returns the first entry with the name, or null. The Dao adders look
        /// up before adding, so they never create a second entry for the same name.
        /// </summary>
        public S3HideBossBattleTicketEntity GetHideBossBattleTicket(string bossName)
        {
            foreach (S3HideBossBattleTicketEntity ticket in hideBossBattleTickets)
            {
                if (ticket.bossName == bossName)
                {
                    return ticket;
                }
            }
            return null;
        }
        public S3BossTicketEntity GetBossTicket(string bossName)
        {
            foreach (S3BossTicketEntity ticket in bossTickects)
            {
                if (ticket.bossName == bossName)
                {
                    return ticket;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns 0 when the boss has no entry.
        /// </summary>
        public int GetBossTicketCount(string bossName)
        {
            S3BossTicketEntity ticket = GetBossTicket(bossName);
            if (ticket == null) return 0;
            return (int)ticket.count;
        }
        public int GetHideBossBattleTicketCount(string bossName)
        {
            S3HideBossBattleTicketEntity ticket = GetHideBossBattleTicket(bossName);
            if (ticket == null) return 0;
            return (int)ticket.count;
        }


        // 商店购买次数
        [Serializable]
        public class ShopBuyData
        {
            public string _shopId;
            public int _num;
        }
        /// <summary>
        /// Purchase counts per shop id, one list for each reset period; lookups search by _shopId.
        /// </summary>
        public List<ShopBuyData> shopWeekBuyDic = new List<ShopBuyData>();
        public List<ShopBuyData> shopMonthBuyDic = new List<ShopBuyData>();
        public List<ShopBuyData> shopSeasonBuyDic = new List<ShopBuyData>();
        /// <summary>
        /// Dispatches by reset period; any other period is ignored here and reads as 0 in
        /// GetShopBuyCount.
        /// </summary>
        public void AddShopBuyCount(S3ShopItemConfig.eResetTime eResetTimeType, string id, int count = 1)
        {
            if (eResetTimeType == S3ShopItemConfig.eResetTime.Week)
                AddShopWeekBuyCount(id, count);
            else if (eResetTimeType == S3ShopItemConfig.eResetTime.Month)
                AddShopMonthBuyCount(id, count);
            else if (eResetTimeType == S3ShopItemConfig.eResetTime.Season)
                AddShopSeasonBuyCount(id, count);
        }
        public int GetShopBuyCount(S3ShopItemConfig.eResetTime eResetTimeType, string id)
        {
            if (eResetTimeType == S3ShopItemConfig.eResetTime.Week)
                return GetShopWeekBuyCount(id);
            else if (eResetTimeType == S3ShopItemConfig.eResetTime.Month)
                return GetShopMonthBuyCount(id);
            else if (eResetTimeType == S3ShopItemConfig.eResetTime.Season)
                return GetShopSeasonBuyCount(id);
            return 0;
        }

        /// <summary>
        /// Finds or creates the entry for id, starting at 0, and increments its _num.
        /// </summary>
        public void AddShopWeekBuyCount(string id, int count = 1)
        {
            var it = shopWeekBuyDic.Find((ShopBuyData val) => val._shopId == id);
            if (it == null)
            {
                it = new ShopBuyData();
                it._shopId = id;
                it._num = 0;
                shopWeekBuyDic.Add(it);
            }

            it._num += 1;
        }
        public int GetShopWeekBuyCount(string id)
        {
            var it = shopWeekBuyDic.Find((ShopBuyData val) => val._shopId == id);
            if (it != null)
            {
                return it._num;
            }

            return 0;
        }
        /// <summary>
        /// Clearing the list resets every weekly count to 0 as seen by GetShopWeekBuyCount.
        /// </summary>
        public void ResetShopWeek()
        {
            shopWeekBuyDic.Clear();
        }
        /// <summary>
        /// Same find-or-create-and-increment flow as the weekly counter, on the monthly list.
        /// </summary>
        public void AddShopMonthBuyCount(string id, int count = 1)
        {
            var it = shopMonthBuyDic.Find((ShopBuyData val) => val._shopId == id);
            if (it == null)
            {
                it = new ShopBuyData();
                it._shopId = id;
                it._num = 0;
                shopMonthBuyDic.Add(it);
            }

            it._num += 1;
        }
        public int GetShopMonthBuyCount(string id)
        {
            var it = shopMonthBuyDic.Find((ShopBuyData val) => val._shopId == id);
            if (it != null)
            {
                return it._num;
            }

            return 0;
        }
        public void ResetShopMonth()
        {
            shopMonthBuyDic.Clear();
        }
        /// <summary>
        /// Same flow on the season list, which ResetShopSeason clears.
        /// </summary>
        public void AddShopSeasonBuyCount(string id, int count = 1)
        {
            var it = shopSeasonBuyDic.Find((ShopBuyData val) => val._shopId == id);
            if (it == null)
            {
                it = new ShopBuyData();
                it._shopId = id;
                it._num = 0;
                shopSeasonBuyDic.Add(it);
            }

            it._num += 1;
        }
        public int GetShopSeasonBuyCount(string id)
        {
            var it = shopSeasonBuyDic.Find((ShopBuyData val) => val._shopId == id);
            if (it != null)
            {
                return it._num;
            }

            return 0;
        }
        public void ResetShopSeason()
        {
            shopSeasonBuyDic.Clear();
        }
    }
}
