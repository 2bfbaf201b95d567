/*
 * Holds game configuration data and turns raw forms of it into runtime forms.
 * JsonArenaWeekEndData.Parse converts comma-separated strings into asset references, checking each
 * prefab path through ResLoader. Data_Arena, Data_Bridge and Data_Clif are MonoBehaviours that
 * expose inspector-set layout data, and Data_Arena draws nodes by weight, letting event handlers
 * add extra weight. Data_IAP searches its pack groups by id or mark, rewrites product ids, and
 * marks packs valid through Game_SaveLoad. The item property and level classes hold per-item and
 * per-level tables, and Data_Level_MonPack caches cumulative weights between draws.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CommonCode;
using JsonFx.Json;
using UnityEngine;

using FENNERA;


namespace JalmeDex
{    
    /// <summary>
    /// Raw weekend-arena settings, with buffs, rooms and rewards as plain strings; Parse builds the
    /// runtime ArenaWeekEndData from them.
    /// </summary>
    [Serializable] public class JsonArenaWeekEndData
    {
        public int _buffCount;
        public string[] _buffs;
        public string[] _rooms;
        public string[] _rewards;
        public int _npcWinScore = 10;
        public List<ArenaWeekGiftData> _giftNodes = new List<ArenaWeekGiftData>();
        public List<JsonArenaWeekEndRole> _roles = new List<JsonArenaWeekEndRole>();

        /// <summary>
        /// Each string entry becomes an asset reference holding only its path. When the prefab at
        /// that path can't be loaded, the entry is logged in red and skipped, so the result can
        /// hold fewer entries than the input. _giftNodes is handed over as the same list reference,
        /// so later changes to either side are seen by both.
        /// </summary>
        public ArenaWeekEndData Parse()
        {
            var data = new ArenaWeekEndData();
            data._buffCount = _buffCount;
            data._giftNodes = _giftNodes;
            data._npcWinScore = _npcWinScore;
            if (_buffs != null)
            {
                foreach (var s in _buffs)
                {
                    // A buff entry reads "name,TypeName". The text after the first comma must be
                    // an exact ArenaWeekBuffType member name, because Enum.Parse is case-sensitive
                    // and throws on an unknown name. An entry with no comma throws on
                    // paramStrs[1].
                    string[] paramStrs = s.Split(',');
                    string name = paramStrs[0];
                    string path = string.Format("pfb/buff/{0}", name);
                    // The loaded object is used only to check that the asset exists. The stored
                    // RefGameObject keeps just the path string.
                    var buffObj = CommonCode.ResLoader.Load<GameObject>(path);
                    if (buffObj == null)
                    {
                        Ex.log("周末竞技场buff未找到：" + name, Color.red);
                    }
                    else
                    {
                        var objRef = new RefGameObject();
                        objRef.rwAssetPath = path;
                        var itemData = new ArenaWeekBuff();
                        itemData._buff =objRef;
                        itemData.type = (ArenaWeekBuffType)Enum.Parse(typeof(ArenaWeekBuffType), paramStrs[1]);
                        data._buffs.Add(itemData);
                    }
                }
            }
            if (_rooms != null)
            {
                foreach (var s in _rooms)
                {
                    // Room entries are bare prefab names under the map folder, with no extra
                    // fields.
                    string path = string.Format("pfb/map/{0}", s);
                    var buffObj = CommonCode.ResLoader.Load<GameObject>(path);
                    if (buffObj == null)
                    {
                        Ex.log("周末竞技场房间未找到：" + s, Color.red);
                    }
                    else
                    {
                        var objRef = new RefGameObject();
                        objRef.rwAssetPath = path;

                        data._rooms.Add(objRef);
                    }
                }
            }
            if (_rewards != null)
            {
                foreach (var s in _rewards)
                {
                    // A reward entry reads "name,count". For example "gem,5" checks the item
                    // prefab "pfb/item/gem" and stores it with _count 5. int.Parse throws when the
                    // count is not a whole number.
                    string[] paramStrs = s.Split(',');
                    string name = paramStrs[0];
                    string path = string.Format("pfb/item/{0}", name);
                    var buffObj = CommonCode.ResLoader.Load<GameObject>(path);
                    if (buffObj == null)
                    {
                        Ex.log("周末竞技场奖励未找到：" + name, Color.red);
                    }
                    else
                    {
                        var objRef = new RefGameObject();
                        objRef.rwAssetPath = path;
                        int count = int.Parse(paramStrs[1]);
                        var itemData = new ArenaWeekEndRewardItem();
                        itemData._count = count;
                        itemData._item = objRef;
                        data._rewards.Add(itemData);
                    }
                }
            }
            // Roles are converted in order by their own Parse. Unlike the string arrays above, the
            // list gets no null check here.
            foreach (var role in _roles)
            {
                data._roles.Add(role.Parse());
            }
            return data;
        }
    }

    /// <summary>
    /// 只是用来 保持和unity默认序列化行为一致的
    /// 实际上data_Arena是一个unity可视化Data database 序列化后的结果
    /// </summary>
    public class Data_Arena : UnityEngine.MonoBehaviour
    {
        public string _id;
        /// <summary>
        /// Weekend-arena runtime data, attached to this arena prefab.
        /// </summary>
        public ArenaWeekEndData _weekEnd = new ArenaWeekEndData();
        public int _allowLv;
        public int _weight;
        /// <summary>
        /// _layers holds the main arrangements and _paths holds the branches. Each entry carries an
        /// _index naming the stage it belongs to, which getLayers, getPaths and getGenLayerCount
        /// filter on.
        /// </summary>
        [SerializeField]
        Data_Arena_Node[] _nodesDefine;
        [SerializeField]
        Data_Arena_PathLayer[] _layers;
        [SerializeField]
        Data_Arena_PathLayer[] _paths;
        public float _layerDis;
        public float _pathDis;
        public float _randNodeOffset;
        public float _totalW;
        public float _totalH;
        public RefGameObject[] _vsBuffs;

        [TooltipAttribute("配置的最大装备品质等级")]
        public int _maxEqLv;
        
        /// <summary>
        /// Loads the arena prefab found under "pfb/arena/" plus the given name.
        /// </summary>
        public static Data_Arena getPfb(string arenaName)
        {
            return ResLoader.Load<Data_Arena>(string.Format("pfb/arena/{0}", arenaName));
        }
        
        public Data_Arena_Node[] nodesDefine { get { return _nodesDefine; } }

        /// <summary>
        /// Looks a node up by id and returns the stored node unchanged unless its type is "buff".
        /// For a buff node it returns a new node with the same id whose data lists up to three
        /// distinct buff names, drawn by weight without replacement. The stored node is never
        /// changed, so each call can give a different draw. An unknown id returns null.
        /// </summary>
        public Data_Arena_Node getNode(string id)
        {
            var node = Ex.find(_nodesDefine, val => val._id == id);
            if (node == null)
                return node;
            if (node.getNodeType() == "buff")
            {
                var randNode = new Data_Arena_Node();
                randNode._id = node._id;
                // _nodeData reads like "buff a%3 b c%2". The first token is the node type and is
                // skipped. Every later token is "name%weight", and runs of spaces are ignored.
                string[] datas = node._nodeData.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                List<string> randDatas = new List<string>();
                // For data that is only "buff", dataCount is 0 and allWeight stays 0. The draw
                // loop then never runs, and the result is the bare "buff".
                int dataCount = datas.Length - 1;
                string[] names = new string[dataCount];
                int[] weight = new int[dataCount];
                int allWeight = 0;
                for (int i = 0; i < dataCount; i++)
                {
                    string[] dataPair = datas[i + 1].Split('%');
                    names[i] = dataPair[0];
                    try
                    {
                        // A token without '%' throws IndexOutOfRange, and a weight that isn't a
                        // number throws FormatException. Both are caught and give weight 1, so the
                        // token "b" counts the same as "b%1".
                        weight[i] = int.Parse(dataPair[1]);
                    }
                    catch
                    {
                        weight[i] = 1;
                    }
                    allWeight += weight[i];
                }
                // The loop ends after three picks or once the remaining weight reaches 0. The
                // picked entry's weight comes off allWeight, so the next draw spans only the names
                // not yet picked. A name with weight 0 can never be picked, because randVal < 0 is
                // never true.
                while (randDatas.Count < 3 && allWeight > 0)
                {
                    // Trace for weights a=3 and b=1 (allWeight 4): a randVal of 2 is below 3, so a
                    // is picked and allWeight drops to 1. On the next pass a is skipped, randVal 0
                    // is below 1, and b is picked.
                    int randVal = Ex.rand(0, allWeight);
                    for (int i = 0; i < dataCount; i++)
                    {
                        // Names already picked are passed over without taking their weight off
                        // randVal. This matches their weight having been taken off allWeight.
                        if (!randDatas.Contains(names[i]))
                        {
                            if (randVal < weight[i])
                            {
                                randDatas.Add(names[i]);
                                allWeight -= weight[i];
                                break;
                            }
                            randVal -= weight[i];
                        }
                    }
                }
                // The rebuilt data keeps the "buff" type token but drops the weights, giving for
                // example "buff c a".
                StringBuilder sb = new StringBuilder();
                sb.Append("buff");
                for (int i = 0; i < randDatas.Count; i++)
                {
                    sb.Append(" " + randDatas[i]);
                }
                randNode._nodeData = sb.ToString();
                return randNode;
            }
            return node;
        }

        /// <summary>
        /// 计算当前竞技场共生成了多少个阶段(start-boss算一个阶段)
        /// </summary>
        /// <returns></returns>
        public int getGenLayerCount()
        {
            // Counts the stages by counting each rise of _index in array order. For indices
            // 0,0,1,2,2 the result is 3. The count is only right if _layers is sorted by _index:
            // for 0,2,1 it gives 2, because 1 does not exceed the last index seen, which is 2.
            int max = 0;
            int last = -1;
            foreach (var l in _layers)
            {
                if (l._index > last)
                {
                    max++;
                    last = l._index;
                }
            }
            return max;
        }

        /// <summary>
        /// 返回指定阶段可用的所有主排布 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public List<Data_Arena_PathLayer> getLayers(int index)
        {
            // Returns the main arrangements whose _index equals the stage, in array order. A stage
            // with none gives an empty list, not null.
            var result = new List<Data_Arena_PathLayer>();
            foreach (var l in _layers)
            {
                if (l._index == index)
                {
                    result.Add(l);
                }
            }
            return result;
        }

        /// <summary>
        /// 返回指定阶段可用的所有分支
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public List<Data_Arena_PathLayer> getPaths(int index)
        {
            // The same filter as getLayers, applied to the branch arrangements in _paths.
            var result = new List<Data_Arena_PathLayer>();
            foreach (var l in _paths)
            {
                if (l._index == index)
                {
                    result.Add(l);
                }
            }
            return result;
        }

        /// <summary>
        /// Each subscriber returns extra weight for a node id. getRandNode adds the sum of these to
        /// that node's share.
        /// </summary>
        public static event Func<string, float> onCalNodeWeightMulAddEvent;

        /// <summary>
        /// Adds up the return values of every subscriber. DynamicInvoke returns object, which is
        /// unboxed to float, so each handler must return a float. With no subscribers the bonus is
        /// 0.
        /// </summary>
        static float CalNodeWeightMulAdd(string id)
        {
            float result = 0;
            if (onCalNodeWeightMulAddEvent != null)
            {
                var events = onCalNodeWeightMulAddEvent.GetInvocationList();
                for (int i = 0; i < events.Length; ++i)
                {
                    result += (float)events[i].DynamicInvoke(id);
                }
            }
            return result;
        }

        /// <summary>
        /// Weighted node draw. _randNodeList holds cumulative _val values and _totalRandVal is
        /// their total. Each entry's own weight is recovered as the difference from the previous
        /// _val, and any positive event bonus for that entry is added to it. A list with exactly
        /// one entry returns that node directly, with no bonus lookup and no random draw.
        /// </summary>
        public Data_Arena_Node getRandNode(Data_Arena_PathLayer pathLayer)
        {
            if (pathLayer._randNodeList.Length == 1)
                return getNode(pathLayer._randNodeList[0]._key);
            float max = pathLayer._totalRandVal;
            for (int i = 0; i < pathLayer._randNodeList.Length; ++i)
            {
                float mulAdd = CalNodeWeightMulAdd(pathLayer._randNodeList[i]._key);
                // Only positive bonuses count. Zero or negative results leave both the total and
                // the entry's share unchanged.
                if (mulAdd > 0)
                {
                    max += mulAdd;
                }
            }

            // The float overload of Random.Range can return max itself. Because the check below
            // uses >=, that value still selects the last entry.
            var v = UnityEngine.Random.Range(0, max);
            float totalW = 0;
            float lastW = 0;
            for (int i = 0; i < pathLayer._randNodeList.Length; ++i)
            {
                var randItem = pathLayer._randNodeList[i];
                // Example: _val values 2 and 5 with a bonus of 1 on the second give max 6 and
                // shares 2 and 4. A v of 3.5 passes the first share (total 2) and is reached at
                // the second (total 6), so the second node is returned.
                float thisW = randItem._val - lastW;
                float mulAdd = CalNodeWeightMulAdd(randItem._key);
                if (mulAdd > 0)
                {
                    thisW += mulAdd;
                }

                totalW += thisW;
                lastW = randItem._val;
                if (totalW >= v)
                {
                    return getNode(randItem._key);
                }
            }
            // Reached only when no running total reaches v, for example when the list is empty.
            return null;
        }
    }

    /// <summary>
    /// Serialized recipe-book entry with display text, icon, sort order, material list, the item it
    /// generates and its cost. It has no behaviour of its own.
    /// </summary>
    [Serializable] public class Json_Book
    {
        public string _id = "";

        public string _gameName = "";

        public string _desc = "";

        public string _icon = "";
        public int _sortOrder;

        public string[] _matList;

        public string _genItem;
        public int _cost;
    }
    
    [Serializable] public class BookItemCfg
    {
        public string _itemId;
        public int _itemLv;
        public eItemQuality _quality;
        public Vector3[] _powerCfg;

        /// <summary>
        /// The power configuration string is turned into Vector3 entries by
        /// Game_ExFunc.phaseEquipPowerCfg, and its format is set there.
        /// </summary>
        public BookItemCfg(string id,int lv,eItemQuality qua,string powStr)
        {
            _itemId = id;
            _itemLv = lv;
            _quality = qua;
            _powerCfg = Game_ExFunc.phaseEquipPowerCfg(powStr);
        }
    }
    
    /// <summary>
    /// Inspector-set bridge layout. Every value is exposed through a read-only property and none is
    /// changed at run time.
    /// </summary>
    public class Data_Bridge : MonoBehaviour
    {
        [SerializeField] string[] _mid = null;

        [SerializeField] Data_Misc[] _side = null;
        [SerializeField] ValMinMax _sideDisBridge;
        [SerializeField] ValMinMax _sideOffsetX;
        [SerializeField] ValMinMax _sideOffsetY;

        public string[] rMidSprId { get { return _mid; } }
        public Data_Misc[] rSide { get { return _side; } }
        public ValMinMax rSideDisBridge { get { return _sideDisBridge; } }
        public ValMinMax rSideOffsetX { get { return _sideOffsetX; } }
        public ValMinMax rSideOffsetY { get { return _sideOffsetY; } }
    }
    
    public class Data_Clif : MonoBehaviour
    {
        public tk2dSprite _spr = null;

        [SerializeField] float _height = 2f;

        [SerializeField] float _wave = 0f;

        [SerializeField] float _waveOffset = 0f;

        [SerializeField]
        string[] _indie;

        /// <summary>
        /// _height is measured in tiles and is multiplied by the tile width to give world units, so
        /// the default of 2 gives twice Const._tileSize.x.
        /// </summary>
        public float rClifHeight { get { return _height * Const._tileSize.x; } }
        public float rClifWave { get { return _wave; } }
        public float rClifWaveOffset { get { return _waveOffset; } }
        /// <summary>
        /// Returns the serialized array itself, not a copy, so changes to it change the prefab's
        /// data.
        /// </summary>
        public string[] getSprIdList() { return _indie; }
    }

    /// <summary>
    /// Sprite id with an integer offset, one element of a decal group.
    /// </summary>
    [Serializable] public class Data_DecalGrp_Item
    {
        public string _sprId;
        public Vector2I _offset;
    }
    
    /// <summary>
    /// Data类继承时，最好像Data_DecalGrp一样整体写成 自己的类，不要继承unity类（序列化的数据本体）
    /// </summary>
    public class Data_DecalGrp : Data_Obj
    {
        [SerializeField] Data_DecalGrp_Item[] _itemList = null;

        public Data_DecalGrp_Item[] rItemList { get { return _itemList; } }
    }

    [Serializable]
    public class Data_DungeonShard
    {
        //原数据
        public string _id;
        public string _belong;
        public int _weight;
        public string _gameName;
        public string _desc;
        public string _icon;
        public string _iconFrame;
        public int _subRate;
        public int _addItemLv;
        public string _group;
        public string _data;
        public int _unLockStar;
        public bool _useOnEnter;
        public Data_Level_VipCfg _vipCfg;
        public bool _isSpecial;
        public int _addFeatureProGress = 5;
        public int _featureGroup = -1;

        /// <summary>
        /// Returns null when no VIP configuration is set. Otherwise level is used directly as an
        /// array index, so level 0 is the first entry and a level past the end of the array throws.
        /// </summary>
        public Data_Role_levelCfg GetDungeonVipParam(int level)
        {
            if(_vipCfg == null)
            {
                return null;
            }
            return _vipCfg._vipLevelCfgs[level];
        }
    }

    [Serializable]
    public class Data_Level_VipCfg
    {
        public string _id;
        [NoLabel]
        public RefGameObject _vipRef = new RefGameObject();
        /// <summary>
        /// Starts empty, so a configuration with no levels has no valid index for
        /// GetDungeonVipParam.
        /// </summary>
        public Data_Role_levelCfg[] _vipLevelCfgs = new Data_Role_levelCfg[0];
    }
    
    [Serializable]
    public class Data_Role_levelCfg
    {
        public int _lv = 1;
        public int _quality;
        public float _exPower;
    }
    
    [Serializable] public class Data_IAP
    {
        public IAP_Gem[] _gemsCfg;
        public IAP_MonthlyGift _monthlyCfg;
        public IAP_MonthlyGift _seasonCardCfg;
        public IAP_MonthlyGift _novicesRewardCfg;
        public IAP_NewCommerPack[] _newPackCfg;
        public IAP_KeyPack[] _keyPackCfg;
        public IAP_RunePack[] _runePackCfg;
        public IAP_EnchantPack[] _enchantPackCfg;
		public IAP_DailyPack _dailyPackCfg;
		public IAP_WeekPack _weekPackCfg;
        public IAP_LimitActivityPack _limitActivityPack;

        /// <summary>
        /// 辛硬批接国市的切换,将所有的id切换成cn.
        /// </summary>
        public void refreshIDToCN()
        {
            foreach (var cfg in _gemsCfg)
            {
                changeToCN(cfg._iapProps);
            }
            changeToCN(_monthlyCfg._iapProps);
            changeToCN(_seasonCardCfg._iapProps);
            changeToCN(_novicesRewardCfg._iapProps);


            foreach (var cfg in _newPackCfg)
            {
                changeToCN(cfg._iapProps);
            }

            foreach (var cfg in _keyPackCfg)
            {
                changeToCN(cfg._iapProps);
            }

            foreach (var cfg in _runePackCfg)
            {
                changeToCN(cfg._iapProps);
            }

            foreach (var cfg in _enchantPackCfg)
            {
                changeToCN(cfg._iapProps);
            }

            foreach (var cfg in _dailyPackCfg._rune)
            {
                changeToCN(cfg._iapProps);
            }
            foreach (var cfg in _dailyPackCfg._smelt)
            {
                changeToCN(cfg._iapProps);
            }
            foreach (var cfg in _dailyPackCfg._enchant)
            {
                changeToCN(cfg._iapProps);
            }

            changeToCN(_weekPackCfg._gold._iapProps);
            changeToCN(_weekPackCfg._coin._iapProps);
            changeToCN(_weekPackCfg._smelt._iapProps);
            foreach (var cfg in _weekPackCfg._items)
            {
                changeToCN(cfg._iapProps);
            }

            foreach (var cfg in _limitActivityPack._pack)
            {
                changeToCN(cfg._iapProps);
            }
        }
        /// <summary>
        /// Leaves an id unchanged when it already holds the replacement prefix, so calling
        /// refreshIDToCN a second time changes nothing. Otherwise every occurrence of the shorter
        /// prefix is replaced.
        /// </summary>
        public void changeToCN(IAP_Props cfg)
        {
            if (!cfg._id.Contains("com.shimmer.cn."))
            {
                cfg._id = cfg._id.Replace("com.shimmer.", "com.shimmer.cn.");
            }
        }
        /// <summary>
        /// Searches new-commer, key, rune and enchant packs in that order, and the first id match
        /// wins. Gems, daily, weekly and activity packs are not searched. An unknown id returns an
        /// empty string.
        /// </summary>
        public string getPackName(string id)
        {
            foreach (var cfg in _newPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._iapProps._name;
                }
            }
            foreach (var cfg in _keyPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._iapProps._name;
                }
            }
            foreach (var cfg in _runePackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._iapProps._name;
                }
            }
            foreach (var cfg in _enchantPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._iapProps._name;
                }
            }
            return "";
        }
        /// <summary>
        /// Uses the same search order and groups as getPackName, but returns the pack's mark. An
        /// empty string means not found.
        /// </summary>
        public string getPackMark(string id)
        {
            foreach (var cfg in _newPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._mark;
                }
            }
            foreach (var cfg in _keyPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._mark;
                }
            }
            foreach (var cfg in _runePackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._mark;
                }
            }
            foreach (var cfg in _enchantPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._mark;
                }
            }
            return "";
        }

        /// <summary>
        /// Uses the same search order as getPackName. The result -1 means no pack has that id.
        /// </summary>
        public long getPackDuration(string id)
        {
            foreach (var cfg in _newPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._duration;
                }
            }
            foreach (var cfg in _keyPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._duration;
                }
            }
            foreach (var cfg in _runePackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._duration;
                }
            }
            foreach (var cfg in _enchantPackCfg)
            {
                if (cfg._iapProps._id == id)
                {
                    return cfg._duration;
                }
            }
            return -1;
        }

        /// <summary>
        /// Looks packs up by mark instead of product id, in the same group order, and returns -1
        /// when no pack has that mark.
        /// </summary>
        public long getPackDurationByMark(string mark)
        {
            foreach (var cfg in _newPackCfg)
            {
                if (cfg._mark==mark)
                {
                    return cfg._duration;
                }
            }
            foreach (var cfg in _keyPackCfg)
            {
                if (cfg._mark == mark)
                {
                    return cfg._duration;
                }
            }
            foreach (var cfg in _runePackCfg)
            {
                if (cfg._mark == mark)
                {
                    return cfg._duration;
                }
            }
            foreach (var cfg in _enchantPackCfg)
            {
                if (cfg._mark == mark)
                {
                    return cfg._duration;
                }
            }
            return -1;
        }

        /// <summary>
        /// For each of the new-commer and key groups, selects only the pack with the highest unlock
        /// level that does not exceed level. Unlock levels 5, 10 and 20 at level 12 select the pack
        /// at 10: 5 is taken first, 10 replaces it, and 20 is too high. Packs with lower unlock
        /// levels are not marked valid here.
        /// </summary>
        public void unlockPackByLevel(int level)
        {
            IAP_NewCommerPack newPack = null;
            foreach (var cfg in _newPackCfg)
            {
                // The comparison is strict, so when two packs share the best unlock level, the
                // earlier one in the array is kept.
                if (newPack == null || newPack._unlockLevel < cfg._unlockLevel)
                {
                    if (cfg._unlockLevel <= level)
                    {
                        newPack = cfg;
                    }
                }
            }
            if (newPack != null)
            {
                // The hint flag is raised only for a pack that is not already active. This check
                // runs before setPackValid is called.
                if (!Game_SaveLoad.isLimitedPackActived(newPack._mark))
                {
                    Game_SaveLoad.setPackHintEnable("_pack_newcommer_hint", true);
                }
                Game_SaveLoad.setPackValid(newPack._mark);
            }
            IAP_KeyPack keyPack = null;
            for (int i = 0; i < _keyPackCfg.Length; ++i)
            {
                var cfg = _keyPackCfg[i];
                if (keyPack == null || keyPack._unlockLevel < cfg._unlockLevel)
                {
                    if (cfg._unlockLevel <= level)
                    {
                        keyPack = cfg;
                    }
                }
            }
            if (keyPack != null)
            {
                if (!Game_SaveLoad.isLimitedPackActived(keyPack._mark))
                {
                    Game_SaveLoad.setPackHintEnable("_pack_key_hint", true);
                }
                Game_SaveLoad.setPackValid(keyPack._mark);
            }
        }

        /// <summary>
        /// Works like unlockPackByLevel, but applies to enchant packs and compares
        /// _unlockArenaLevel with the arena level. The arena hint key is used.
        /// </summary>
        public void unlockPackByArenaLv(int lv)
        {
            IAP_EnchantPack enchantPack = null;
            foreach (var cfg in _enchantPackCfg)
            {
                if (enchantPack == null || enchantPack._unlockArenaLevel < cfg._unlockArenaLevel)
                {
                    if (cfg._unlockArenaLevel <= lv)
                    {
                        enchantPack = cfg;
                    }
                }
            }
            if (enchantPack != null)
            {
                if (!Game_SaveLoad.isLimitedPackActived(enchantPack._mark))
                {
                    Game_SaveLoad.setPackHintEnable("_pack_arena_hint", true);
                }
                Game_SaveLoad.setPackValid(enchantPack._mark);
            }
        }
        /// <summary>
        /// Marks every pack in the new-commer, key, rune and enchant groups valid, ignoring unlock
        /// levels. A group's hint is raised if any pack in that group was not yet active.
        /// </summary>
        public void unlockAll()
        {

            foreach (var cfg in _newPackCfg)
            {
                if (!Game_SaveLoad.isLimitedPackActived(cfg._mark))
                {
                    Game_SaveLoad.setPackHintEnable("_pack_newcommer_hint", true);
                }
                Game_SaveLoad.setPackValid(cfg._mark);
            }
            foreach (var cfg in _keyPackCfg)
            {
                if (!Game_SaveLoad.isLimitedPackActived(cfg._mark))
                {
                    Game_SaveLoad.setPackHintEnable("_pack_key_hint", true);
                }
                Game_SaveLoad.setPackValid(cfg._mark);
            }
            foreach (var cfg in _runePackCfg)
            {
                if (!Game_SaveLoad.isLimitedPackActived(cfg._mark))
                {
                    Game_SaveLoad.setPackHintEnable("_pack_rune_hint", true);
                }
                Game_SaveLoad.setPackValid(cfg._mark);
            }
            foreach (var cfg in _enchantPackCfg)
            {
                if (!Game_SaveLoad.isLimitedPackActived(cfg._mark))
                {
                    Game_SaveLoad.setPackHintEnable("_pack_arena_hint", true);
                }
                Game_SaveLoad.setPackValid(cfg._mark);
            }
        }
    }

    /// <summary>
    /// Display data for one purchasable item, with a count and level that both default to 1.
    /// </summary>
    public class IapItemData
    {
        public CompositeItemData _itemData = null;

        public string _itemName;
        public eItemQuality _quality;
        public int _num = 1;
        public int _lv = 1;
    }

    [Serializable] public class IAP_Gem
    {
        public IAP_Props _iapProps;
        public int _num;
    }

    [Serializable] public class IAP_MonthlyGift
    {
        public IAP_Props _iapProps;
    }

    [Serializable] public class IAP_NewCommerPack
    {
        public IAP_Props _iapProps;
        public CompositeItemData[] _items;
        public int _unlockLevel;
        public long _duration;
        public string _mark;
    }

    [Serializable] public class IAP_KeyPack
    {
        public IAP_Props _iapProps;
        public string[] _itemStr;
        public int _keyQuality;
        public int _unlockLevel;
        public long _duration;
        public string _mark;
        public string _desc;
    }

    [Serializable] public class IAP_RunePack
    {
        public IAP_Props _iapProps;
        public int _runeNum;
        public int _runeLevel;
        public int _unlockDungeonID;
        public long _duration;
        public string _mark;
        /// <summary>
        /// Defaults to "loot_11" when the data does not set a loot id.
        /// </summary>
        public string _lootId = "loot_11";
    }

    [Serializable] public class IAP_EnchantPack
    {
        public IAP_Props _iapProps;
        public int _ecnhantNum;
        public int _enchantLevel;
        public int _unlockArenaLevel;
        public long _duration;
        public string _tag;
        public string _mark;
    }

    [Serializable] public class IAP_DailyPack
    {
        public string _iapIdStr;
        public IAP_DailyPackData[] _rune;
        public IAP_DailyPackData[] _smelt;
        public IAP_DailyPackData[] _enchant;
    }

    [Serializable] public class IAP_WeekPack
    {
        public IAP_WeekPackData _gold;
        public IAP_WeekPackData _coin;
        public IAP_WeekPackSmelt _smelt;
        public IAP_WeekPackDataItem[] _items;
    }
    /// <summary>
    /// A weekly pack entry that adds a weekly type and a single item to the shared props, count,
    /// item list and purchase limit.
    /// </summary>
    [Serializable] public class IAP_WeekPackDataItem: IAP_WeekPackData
    {

        public Ui_Shop_weekPack.eWeekPackType _weekType;
        public CompositeItemData _item;
    }
    [Serializable] public class IAP_DailyPackData
    {
        public IAP_Props _iapProps;
        public int _unlockLevel;
        public int _num;
        public string[] _itemStr;
        public int _itemLevel;
        public int _quality;
        public int _sharePurchaseId;
    }

    [Serializable] public class IAP_WeekPackData
    {
        public IAP_Props _iapProps;
        public int _count;
        public string[] _itemStr;
        /// <summary>
        /// The purchase limit defaults to 3 when the data does not set one.
        /// </summary>
        public int _maxBuyCount = 3; 
    }
    /// <summary>
    /// Adds a second count and a second item list on top of the base weekly pack fields.
    /// </summary>
    [Serializable] public class IAP_WeekPackSmelt : IAP_WeekPackData
    {
        public int _count2;
        public string[] _itemStr2;
    }

    [Serializable] public class IAP_LimitActivityPack
    {
        public IAP_LimitActivityPackData[] _pack;
    }

    [Serializable]
    public class IAP_LimitActivityPackData
    {
        public IAP_Props _iapProps;
        public int _count;
        public string _itemStr;
    }

    /// <summary>
    /// Store product id, display name and price text. The id is what every lookup above compares
    /// and what changeToCN rewrites.
    /// </summary>
    [Serializable]
    public class IAP_Props
    {
        public string _id;
        public string _name;
        public string _price;
    }
    

    /// <summary>
    /// 磁盘序列化数据之一 ItemRandProp.json
    /// </summary>
    [Serializable]
    public class Json_ItemRandProp
    {
        /// <summary>
        /// 是否绑定 玩家 当前装备的 技能/spName（用于复数技能的武器/盾牌）
        /// </summary>
        public int _isBindCurrentSkill;

        /// <summary>
        /// 权重
        /// </summary>
        public int _weight;

        /// <summary>
        /// 标签 集合
        /// </summary>
        public string _tag;

        /// <summary>
        /// 数据定义 名. 配合id生成时,用这里的同级的id.
        /// </summary>
        public string _id = "";
        /// <summary>
        /// The raw string and int forms below become the typed fields of Data_ItemRandProp.
        /// _valRange holds "(min max)" pairs, and _valGenRange holds "(threshold low high)"
        /// triples.
        /// </summary>
        public string _spName = "";

        public string _allowType = "";

        /// <summary>
        /// eItemQuality
        /// </summary>
        public string _allowQuality = eItemQuality.normal.ToString();
        public string _modType = "";
        public string _op = "";
        public string _valRange = "(0 1)(1 100)";
        public string _valGenRange = "(0.2 0.0 0.5)(1.0 0.5 1.0)";
        public int _valInterval = 1;
        public string _bindSkillName = "";
        public string _desc = "desc : {0}";
    }

    /// <summary>
    /// 配置文件ItemRandProp.json中的运行时数据(每个属性都代表一个数据的类型定义)
    /// [{id:"",...},{}]
    /// </summary>
    [Serializable]
    public class Data_ItemRandProp
    {
        public string _id;
        public string _spName;
        public string _allowType;

        /// <summary>
        /// 解析到的装备品质，如果概率表中没有就默认为和装备品质一样，“0”是未设定，默认255（自动降级）
        /// </summary>
        public eItemQuality _allowQuality;
        public string _op;
        public ValMinMax[] _valRange;
        public Vector3[] _valGenRange;
        public string _bindSkillName;
        public bool _isBindCurrentSkill;
        public int _weight;
        public string _tag;

        /// <summary>
        /// 按照genRate规则生成 随机 数
        /// </summary>
        /// <param name="index">属性等级</param>
        /// <param name="baseVal"></param>
        /// <returns></returns>
        public float genRateVal(int index, float baseVal = 0)
        {
            var valRange = _valRange[index];

            float rate = UnityEngine.Random.Range(0f, 1f);

            foreach(var item in _valGenRange)
            {
                // Random.Range with floats can return exactly 1. With a last threshold of 1, that
                // draw matches no triple and stays 1.
                if (rate < item.x)
                {
                    rate = UnityEngine.Random.Range(item.y, item.z);
                    break;
                }
            }

            rate = Ex.max(rate, baseVal);

            rate = Mathf.Clamp(rate, 0f, 1f);
            return rate;
        }
        /// <summary>
        /// lv selects the range in _valRange, and Ex.RateVal maps the rate onto that range.
        /// </summary>
        public float getRateVal(float rate, int lv)
        {
            return Ex.RateVal(rate, _valRange[lv]);
        }
        /// <summary>
        /// The integer form of getRateVal, using the same range lookup.
        /// </summary>
        public int getRateValI(float rate, int lv)
        {
            return Ex.RateValI(rate, _valRange[lv]);
        }

        /// <summary>
        /// 计算方式  不是 add mul  就是base
        /// </summary>
        public string _modType = "";

        public int _valInterval = 1;
        public string _desc = "desc : {0}";
    }

    /// <summary>
    /// 次属性 等级生成规则
    /// </summary>
    [Serializable]
    public class randPropLvCfg
    {
        /// <summary>
        /// 次属性 id
        /// 动态生成
        /// </summary>
        [HideInInspector]
        public string _id;

        /// <summary>
        /// Defaults to three entries with all of the rate on the first.
        /// </summary>
        public float[] _lvRate = {1f,0f,0f};
    }
    
    // 关卡json解析类
    // like json_level_02/03
    [Serializable] public class Json_Level
    {
        public string _id;
        public string _gameName;
        public int _blockBelowLv;
        public int _unlockOnClearLv;
        public int _unlockOnGetStar;

        // 开场左侧的桥 长度
        public int _bridgeLen;
        public string _startRoom;
        public string _roomList;
        // 色怪载具出现时的 配表  _id
        public string[] _monList;
        public string[] _monList1;
        public string[] _monList2;
        public string[] _monList3;
        /// <summary>
        /// 加载一次
        /// </summary>
        public int _monNum;
        /// <summary>
        /// 从第几波开始 逐波增加强度
        /// </summary>
        public float _strengthenRate;
        public float _eliteRate;
        public string _eliteItemNum;
        public float _dropGoldRate;
        // 99_50|...|...
        public string _dropGold;
        public int _dropExp;
        public int _dropItemExp;
        public string _dropItem;
        public string _dropItemCfg;
        public string _dropItemNum;
        public string _bossRoom;
        public string _boss;
        public string _boss1;
        public string _boss2;
        public string _boss3;
        public string _bossWave;
        public string _bossGold;
        public int _bossExp;
        public int _bossItemExp;
        public string _bossItem;
        public string _bossLootEx;
        public string _bossItemCfg;
        public string _bossItemCfg_bless;
        public string _bossItemNum;
        public float _failLoseShards;

        // 地牢buff
        public string[] _presetContent;

        // 该地牢 拥有的 可随机的 怪物种类数量
        public int _randomContentNum;
        // 每个地牢 会从 _randomContent数组中 随机 _randomContentNum 个
        public string[] _randomContent;

        /// 引导文插入id
        public int _guideTalkID;
        public int _guideTalkID_bossDead;
        public int _guideTalkID_levelStart;

        public float _rebuildEqRate;

        /// <summary>
        /// Defaults to "rise" when the JSON does not set a boss entry type.
        /// </summary>
        public string _bossEnterType = "rise";

        public string _light = "";
        public string _fog = "";
        public string _weather = "";
    }
    
    [Serializable] public class Data_Level_MonCfg
    {
        /// <summary>
        /// Not serialized. It holds the cumulative weight that Data_Level_MonPack.init writes, and
        /// -1 means the entry is excluded or not yet set.
        /// </summary>
        [NonSerialized,HideInInspector]
        public int _rateVal = -1;

        [NoLabel]
        public RefGameObject _monRef = new RefGameObject();
        public int _lv;
        public int _quality;
        public float _exPower;
        public float _equipPower;
        public int _weight;

        /// <summary>
        /// Copies every field, including the cached _rateVal.
        /// </summary>
        public Data_Level_MonCfg copy()
        {
            return new Data_Level_MonCfg
            {
                _monRef = _monRef,
                _lv = _lv,
                _quality = _quality,
                _equipPower = _equipPower,
                _weight = _weight,
                _rateVal = _rateVal,
                _exPower = _exPower,
            };
        }
    }

    #region 阵营分组 加载部分
    [Serializable]
    public class Data_Level_MonPacks
    {
        public Data_Level_MonPack[] _monPacks;
    }

    [Serializable]
    public class Data_Level_MonPack
    {
        /// <summary>
        /// Set to -1 to mark the cumulative weights as stale. randChoose rebuilds them when it sees
        /// -1 or when a ban is passed.
        /// </summary>
        [NonSerialized]
        int _totalRandVal = -1;

        [HideInInspector]
        public string _tag;

        public Data_Level_MonCfg[] _refList = new Data_Level_MonCfg[0];

        /// <summary>
        /// Builds cumulative weights, counting every weight as at least 1. For weights 0 and 3 the
        /// _rateVal values are 1 and 4, with a total of 4. A banned entry is skipped and its
        /// _rateVal set to -1.
        /// </summary>
        void init(Data_Level_MonCfg banCfg)
        {
            _totalRandVal = 0;
            foreach (var mon in _refList)
            {
                // Banned entries are matched by asset path, while contains matches by resource
                // name.
                if (banCfg != null && mon._monRef.rwAssetPath == banCfg._monRef.rwAssetPath)
                {
                    mon._rateVal = -1;
                    continue;
                }
                _totalRandVal += Mathf.Max(mon._weight, 1);
                mon._rateVal = _totalRandVal;
            }
        }

        public Data_Level_MonCfg randChoose(Data_Level_MonCfg banCfg = null)
        {
            if (_refList.Length == 0)
                return null;
            if (_totalRandVal == -1 || banCfg != null) // banCfg 对同一数据 多次使用 会计算spam vs.  _totalRandVal需要重算
            {
                init(banCfg);
            }
            // The int overload of Random.Range excludes the upper bound, so v lies in 0..total-1
            // and always lands under some _rateVal. A banned entry never matches, as its
            // _rateVal is -1.
            var v = UnityEngine.Random.Range(0, _totalRandVal);
            // Because the cache is marked stale after a banned draw, the next draw without a ban
            // rebuilds it and counts the banned entry again. If the ban removed every entry, the
            // total is 0, v is 0, and no _rateVal is above it, so the method returns null.
            if (banCfg != null) // 外部可能会 重复使用ban 对象 ，所以这里需要强制重算
                _totalRandVal = -1;
            // Entries are checked in array order, and the first whose cumulative value exceeds v
            // is returned. For values 1 and 4, a v of 0 picks the first entry and a v of 1 to 3
            // picks the second.
            foreach (var d in _refList)
            {
                if (v < d._rateVal)
                {
                    return d;
                }
            }

            return null;
        }
        /// <summary>
        /// Reports only whether the pack has any entries. It does not check the entries themselves.
        /// </summary>
        public bool isNotNull()
        {
            return _refList.Length != 0;
        }
        /// <summary>
        /// Compares by resource name, not by path. A null list gives false.
        /// </summary>
        public bool contains(string monName)
        {
            if (_refList == null)
                return false;
            foreach (var d in _refList)
            {
                if (d._monRef.rResName == monName)
                    return true;
            }
            return false;
        }
    }
    #endregion

    /// <summary>
    /// Drop settings for one item: quality, level, drop chance and power configuration. The level
    /// defaults to 1, the chance to 0.1, and the power configuration to an empty array.
    /// </summary>
    [Serializable]
    public class Data_Level_DropItemCfg
    {
        public eItemQuality _dropItemQuality;
        public int _dropItemLv = 1;
        public float _dropItemRate = 0.1f;
        public Vector3[] _dropItemPowerCfg = new Vector3[] { };

        public Data_Level_DropItemCfg()
        {
        }
        /// <summary>
        /// Sets level, quality and drop rate, leaving the power configuration empty.
        /// </summary>
        public Data_Level_DropItemCfg(int lv, eItemQuality qua, float dropRate)
        {
            _dropItemLv = lv;
            _dropItemQuality = qua;
            _dropItemRate = dropRate;
        }
    }
}
