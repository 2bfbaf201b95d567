/*
 * Data for the arena weekend mode. ArenaWeekEndData groups the buffs, gift nodes, rooms, master
 * roles and rewards. JsonArenaWeekEndRole is the JSON-shaped form of a role, and its Parse method
 * turns it into an ArenaWeekEndRole. In that form the structured role data becomes a JSON string,
 * and each buff string becomes an ArenaWeekBuff holding an asset reference and a type.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JsonFx.Json;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class ArenaWeekEndRole
    {
        public string _name;
        [Multiline] public string _des;
        public int _lv;
        public string _lightTag;
        public string _fogTag;
        [Multiline] public string _data;
        public List<ArenaWeekBuff> _buffs = new List<ArenaWeekBuff>();
    }

    [Serializable]
    public class JsonArenaWeekEndRole
    {
        public string _name;
        public string _des;
        public int _lv;
        public string _lightTag;
        public string _fogTag;
        public string[] _buffs;
        public ArenaRoleInfo_SubDataV2 _data;

        /// <summary>
        /// Copies the plain fields and re-serializes _data with JsonWriter, so the result stores
        /// the role data as text; a null _buffs array gives an empty buff list.
        /// </summary>
        public ArenaWeekEndRole Parse()
        {
            ArenaWeekEndRole role = new ArenaWeekEndRole();
            role._name = this._name;
            role._des = this._des;
            role._lv = this._lv;
            role._lightTag = this._lightTag;
            role._fogTag = this._fogTag;
            role._data = JsonWriter.Serialize(this._data);
            if (this._buffs != null)
            {
                foreach (var bS in this._buffs)
                {
                    // Each entry is "assetName,typeName": the first field names a prefab under
                    // pfb/buff/, the second must be an ArenaWeekBuffType member name. An asset
                    // that fails to load is logged in red and skipped; an unknown type name makes
                    // Enum.Parse throw, and an entry with no comma throws on vs[1].
                    string[] vs = bS.Split(',');
                    string abName = vs[0];
                    var path = string.Format("pfb/buff/{0}", abName);
                    if (ResLoader.Load<GameObject>(path) == null)
                    {
                        Ex.log("周末竞技场大师buff未找到：" + abName, Color.red, "");
                        continue;
                    }
                    var rGO = new RefGameObject();
                    rGO.rwAssetPath = path;
                    ArenaWeekBuff buff = new ArenaWeekBuff();
                    buff._buff = rGO;
                    buff.type = (ArenaWeekBuffType)Enum.Parse(typeof(ArenaWeekBuffType), vs[1]);
                    role._buffs.Add(buff);
                }
            }
            return role;
        }
    }

    [Serializable]
    public class ArenaWeekEndRewardItem
    {
        public RefGameObject _item;
        public int _count;
    }

    [Serializable]
    public class ArenaWeekBuff
    {
        public RefGameObject _buff;
        public ArenaWeekBuffType type;
    }

    [Serializable]
    public class ArenaWeekGiftData
    {
        public string _id;
        public List<string> _list = new List<string>();
    }

    [Serializable]
    public class ArenaWeekEndData
    {
        public int _buffCount = 1;
        public DInt _npcWinScore = 10;
        public List<ArenaWeekBuff> _buffs = new List<ArenaWeekBuff>();
        [Tooltip("奖励结点")]
        public List<ArenaWeekGiftData> _giftNodes = new List<ArenaWeekGiftData>();
        public List<RefGameObject> _rooms = new List<RefGameObject>();
        public List<ArenaWeekEndRole> _roles = new List<ArenaWeekEndRole>();
        public List<ArenaWeekEndRewardItem> _rewards = new List<ArenaWeekEndRewardItem>();
        /// <summary>
        /// Linear search that returns the first node whose _id equals id, or null when none
        /// matches, so a later node with a duplicate id is never returned.
        /// </summary>
        public ArenaWeekGiftData GetGift(string id)
        {
            foreach (var d in _giftNodes)
            {
                if(d._id == id)
                {
                    return d;
                }
            }
            return null;
        }
    }
}
