/*
 * Answers coin and reward lookups for breaking down and buying equipment and items, from a lazily
 * loaded asset that a hot-update text can overwrite. Equipment lookups pick a table by quality
 * (and, for buying, first by item type) and walk level thresholds in order. Item lookups match an
 * ID inside per-type lists, and stone lookups return a reward array by key. The first read of Inst
 * runs HotFixBreakUpCfg, whose nested json_* classes parse strings into the ObscuredInt-based
 * config classes declared after it.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;
using Ex = JalmeDex.Ex;

public class Vals_Breakup : MonoBehaviour
{
    private static Vals_Breakup _buf ;
    
    [Header("——装备分解——")] 
    [SerializeField] 
    private ObscuredInt _defaultBreak_equip = 100;    //分解装备默认值
    /// <summary>
    /// Picks the fallback for both equipment lookups. When true, they fall back to 100 for breaking
    /// and 2000 for buying. When false, they fall back to 0 and 99999.
    /// </summary>
    public bool _useDefault;                               //是否使用默认值
    /// <summary>
    /// One entry per quality. Each table must be ordered by ascending _lv, because the lookup stops
    /// at the first step above the requested level.
    /// </summary>
    [SerializeField]
    private breakGroupCfg[] _breakpackCfgs;                //分解装备
    [SerializeField]
    private ObscuredInt _defaultBuy_equip = 2000;     //购买装备默认值
    [SerializeField]   
    private breakPackCfg[] _coinBuypacks;                  //购买装备

    [Header("——物品分解——")]
    [SerializeField]
    private coinItemsCfg[] _coinItemsPack;

    [Header("——熔炼石奖励——")]
    public KeyValSpr[] _stoneIcons;
    [SerializeField]
    private breakStoneCfg[] _stoneCfgs;

    /// <summary>
    /// 获得背包配置文件
    /// </summary>
    public static Vals_Breakup Inst
    {
        get
        {
            // Caches the instance, so the asset is loaded and hot-updated only on the first
            // access.
            if ( _buf == null )
            {
                _buf = ResLoader.Load<Vals_Breakup>( "Vals_Breakup" );

                //热更新
                _buf.HotFixBreakUpCfg( );
            }
            return _buf;
        }
    }

    #region 获取配置道具

    /// <summary>
    /// 装备分解
    /// </summary>
    /// <param name="qua"></param>
    /// <param name="lv"></param>
    /// <returns></returns>
    public ObscuredInt getEquipBreakCoin( eItemQuality qua ,int lv )
    {
        breakGroupCfg groupCfg = _breakpackCfgs.find( g => g._quality == qua );

        // Quality missing from the tables, or a level below the first step, yields this fallback.
        ObscuredInt defaultVal = _useDefault ? _defaultBreak_equip : (ObscuredInt)0;

        if ( groupCfg == null )
            return defaultVal;

        // Each step whose _lv is at or below lv overwrites the value. For steps
        // (1,10),(10,25),(20,60): lv 15 gives 25, lv 25 gives 60, and lv 0 breaks at once and
        // returns the fallback.
        for (int i = 0; i < groupCfg._breakCoinCfgs.Length; i++)
        {
            if ( lv < groupCfg._breakCoinCfgs[i]._lv )
                break;

            defaultVal = groupCfg._breakCoinCfgs[i]._breakCoin;
        }

        return defaultVal;
    }

    /// <summary>
    /// 装备购买
    /// </summary>
    /// <param name="qua"></param>
    /// <param name="lv"></param>
    /// <returns></returns>
    public ObscuredInt getEquipBuyCoin(breakItemType type , eItemQuality qua , int lv )
    {
        lv = Ex.max( lv , 1 );

        // 99999 serves as the buy fallback when defaults are off.
        ObscuredInt defaultVal = _useDefault ? _defaultBuy_equip : (ObscuredInt)99999 ;

        // Two-stage lookup: item type first, then quality inside that pack. A miss at either stage
        // returns the fallback.
        breakPackCfg packCfg = _coinBuypacks.find( p => p._type == type );
        if ( packCfg == null )
            return defaultVal;

        var groupCfg = packCfg._coinBuyGroups.find( g => g._quality == qua );
        if ( groupCfg == null )
            return defaultVal;

        // Same threshold walk as the break lookup. With steps (1,100),(5,300), lv 4 costs 100 and
        // lv 5 costs 300.
        for ( int i = 0; i < groupCfg._coinBuyCfgs.Length; i++)
        {
            if ( lv < groupCfg._coinBuyCfgs[i]._lv )
                break;

            defaultVal = groupCfg._coinBuyCfgs[i]._buyCoin;
        }

        return defaultVal;
    }

    /// <summary>
    /// 获取物品分解
    /// </summary>
    /// <param name="type"></param>
    /// <param name="itemID"></param>
    /// <returns></returns>
    public ObscuredInt getItemBreakCoin( eItemType type ,string itemID)
    {
        ObscuredInt defaultVal = 0;

        // An unknown item type always returns 0, whatever any _useDefault flag says.
        coinItemsCfg packCfg = _coinItemsPack.find( p => p._type == type );
        if ( packCfg == null )
            return defaultVal;

        var itemCfg = packCfg._breakCfgs.find( c => c._itemIDs.contains( itemID ) );
        // The type is known but no entry lists this ID. The per-type _useDefault, not the
        // class-level one, chooses between that type's break default and 0.
        if ( itemCfg == null )
        {
            if ( !packCfg._useDefault )
                return defaultVal;
            else
                return packCfg._defaultBreak_item;
        }

        return itemCfg._breakCoin;
    }

    /// <summary>
    /// 获取物品购买
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public ObscuredInt getItemBuyCoin( eItemType type,string itemID )
    {
        ObscuredInt defaultVal = 99999;

        // Mirrors the break lookup, but an unknown type returns 99999 and the per-type fallback is
        // _defaultBuy_item.
        coinItemsCfg packCfg = _coinItemsPack.find( p => p._type == type );
        if ( packCfg == null )
            return defaultVal;

        var itemCfg = packCfg._buyCfgs.find( c => c._itemIDs.contains( itemID ) );
        if ( itemCfg == null )
        {
            if ( !packCfg._useDefault )
                return defaultVal;
            else
                return packCfg._defaultBuy_item;
        }

        return itemCfg._buyCoin;
    }

    /// <summary>
    /// 获取升级石所得奖励
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public breakReward[] getStoneRewards( breakKey key)
    {
        var cfg = _stoneCfgs.find( val => val._key == key );
        // Returns an empty array rather than null, so callers can iterate without a check.
        if ( cfg == null )
            return new breakReward[ 0 ];

        return cfg._rewards;
    }

    #endregion

    //热更新
    public void HotFixBreakUpCfg( )
    {
        // An empty or missing file changes nothing. Otherwise every default, flag and lookup table
        // is replaced wholesale, in the order shown.
        string readText = SingletonUnity<SG_HotFix>.Instance.SynRead( "breakUp.txt" );
        if ( readText.isNotNull( ) )
        {
            json_breakUp cfg = JsonRW.loadStr<json_breakUp>( readText ,false);

            // The parsed plain ints are assigned into ObscuredInt fields.
            _defaultBreak_equip = cfg._defaultBreak_equip;
            _defaultBuy_equip = cfg._defaultBuy_equip;

            _useDefault = cfg._useDefault;
            // Each converter keeps entry order, which the level-threshold walks depend on.
            _breakpackCfgs = cfg.getBreakGroupCfg( );
            _coinBuypacks = cfg.getBreakPackCfg( );
            _coinItemsPack = cfg.getCoinItemsCfg( );
            _stoneCfgs = cfg.getBreakStoneCfg( );
        }
    }

    [System.Serializable]
    public class json_breakUp
    {
        /// <summary>
        /// The defaults of this JSON shape match the asset's serialized defaults of 100 and 2000.
        /// </summary>
        public int _defaultBreak_equip = 100;
        public int _defaultBuy_equip = 2000;
        public bool _useDefault;
        public jsonStringData[] _breakpackCfgs;
        public jsonTypeData[] _coinBuypacks;
        public jsonCoinItems[] _coinItemsPack;
        public jsonStone[] _stoneCfgs;

        public breakGroupCfg[] getBreakGroupCfg( )
        {
            var cfgList = new List<breakGroupCfg>( );

            foreach ( jsonStringData val in _breakpackCfgs )
            {
                cfgList.Add( val.toBreakGroupCfg( ) );
            }

            return cfgList.ToArray( );
        }

        public breakPackCfg[] getBreakPackCfg( )
        {
            var cfgList = new List<breakPackCfg>( );

            foreach ( jsonTypeData val in _coinBuypacks )
            {
                cfgList.Add( val.toBreakPackCfg( ) );
            }

            return cfgList.ToArray( );
        }

        public coinItemsCfg[] getCoinItemsCfg( )
        {
            var cfgList = new List<coinItemsCfg>( );

            foreach ( jsonCoinItems val in _coinItemsPack )
            {
                cfgList.Add( val.toCoinItemCfg( ) );
            }

            return cfgList.ToArray( );
        }

        public breakStoneCfg[] getBreakStoneCfg( )
        {
            var cfgList = new List<breakStoneCfg>( );
            
            foreach ( jsonStone val in _stoneCfgs)
            {
                cfgList.Add( val.toBreakStoneCfg( ) );
            }

            return cfgList.ToArray();
        }


        [System.Serializable]
        public class jsonTypeData
        {
            public string _type;
            public jsonStringData[] _buyData;

            public breakPackCfg toBreakPackCfg()
            {
                coinBuyQuaGroupCfg[] coinBuyCfgs = new coinBuyQuaGroupCfg[_buyData.Length];
                for ( int i = 0; i < _buyData.Length; i++)
                {
                    coinBuyCfgs[i] = _buyData[i].toCoinBuyCfg( );
                }

                return new breakPackCfg( ) {
                    _type = _type.toEnum<breakItemType>() ,
                    _coinBuyGroups = coinBuyCfgs
                };
            }
        }

        [System.Serializable]
        public class jsonStringData
        {
            public string _quality;
            public string[] _data;

            public breakGroupCfg toBreakGroupCfg( )
            {
                breakCoinCfg[] cfgs = new breakCoinCfg[_data.Length];

                for (int i = 0; i < _data.Length; i++)
                {
                    // Only the first two comma parts are read. int.Parse throws when a part is not
                    // an integer, and indexing throws when a string has fewer than two parts.
                    string[] cfgVal = _data[i].Split( ',' );

                    cfgs[i] = new breakCoinCfg( ) {
                        _lv = int.Parse( cfgVal[0] ),
                        _breakCoin = int.Parse( cfgVal[ 1 ] )
                    };
                }

                return new breakGroupCfg( ) {
                    _quality = _quality.toEnum<eItemQuality>( ),
                    _breakCoinCfgs = cfgs
                };
            }

            public coinBuyQuaGroupCfg toCoinBuyCfg()
            {
                coinBuyCfg[] cfgs = new coinBuyCfg[_data.Length];

                for (int i = 0; i < _data.Length; i++)
                {
                    string[] cfgVal = _data[i].Split( ',' );

                    cfgs[i] = new coinBuyCfg( ) {
                        _lv = int.Parse(cfgVal[0] ),
                        _buyCoin = int.Parse(cfgVal[1])
                    };
                }

                return new coinBuyQuaGroupCfg( ) {
                    _quality = _quality.toEnum<eItemQuality>() ,
                    _coinBuyCfgs = cfgs
                };
            }
        }

        [System.Serializable]
        public class jsonCoinItems
        {
            public string _type;
            public int _defaultBreak_item = 100;
            public int _defaultBuy_item = 2000;
            public bool _useDefault;
            public jsonItemData[] _breakItems;
            public jsonItemData[] _buyItems;


            public coinItemsCfg  toCoinItemCfg()
            {
                itemBreakCfg[] breaks = new itemBreakCfg[_breakItems.Length];
                for ( int i = 0; i < _breakItems.Length; i++)
                {
                    breaks[i] = _breakItems[i].toItemBreakCfg( );
                }

                itemBuyCfg[] buys = new itemBuyCfg[_buyItems.Length];
                for ( int i = 0; i < _buyItems.Length; i++)
                {
                    buys[ i ] = _buyItems[ i ].toItemBuyCfg( );
                }

                return new coinItemsCfg( ) {
                     _type = _type.toEnum<eItemType>() ,
                     _defaultBreak_item = _defaultBreak_item,
                     _defaultBuy_item = _defaultBuy_item,
                     _useDefault = _useDefault,
                     _breakCfgs = breaks,
                     _buyCfgs = buys
                };
            }

            [System.Serializable]
            public class jsonItemData
            {
                public int _coin;
                public string[] _items;

                public itemBreakCfg toItemBreakCfg( )
                {
                    return new itemBreakCfg( ) {
                        _breakCoin = _coin ,
                        _itemIDs = _items
                    };
                }

                public itemBuyCfg toItemBuyCfg( )
                {
                    return new itemBuyCfg( ) {
                        _buyCoin = _coin ,
                        _itemIDs = _items
                    };
                }
            }
        }

        [Serializable]
        public class jsonStone
        {
            public string _key;
            public rewardItem[] _rewards;

            public breakStoneCfg toBreakStoneCfg( )
            {
                breakReward[] rewards = new breakReward[_rewards.Length];
                for ( int i = 0; i < _rewards.Length; i++)
                {
                    rewards[i] = _rewards[i].toBreakReward( );
                }

                return new breakStoneCfg( ) {
                    _key = _key.toEnum<breakKey>( ),
                    _rewards = rewards,
                };
            }

            [System.Serializable]
            public class rewardItem
            {
                public string _rewardID;
                public int _count;

                public breakReward toBreakReward( )
                {
                    return new breakReward( ) {
                        _rewardID = _rewardID,
                        _count = _count
                    };
                }
            }
        }
    }
}

[Serializable]
public class breakPackCfg
{
    public breakItemType _type ;                    //分解购买类型
    public coinBuyQuaGroupCfg[] _coinBuyGroups;     //分解配置池
}

[Serializable]
public class breakGroupCfg
{
    public eItemQuality _quality ;              //装备品质
    public breakCoinCfg[] _breakCoinCfgs;       //默认配置池
}

[Serializable]
public class coinBuyQuaGroupCfg
{
    public eItemQuality _quality;              //装备品质
    public coinBuyCfg[] _coinBuyCfgs;          //默认配置池

}

[Serializable]
public class breakCoinCfg
{
    public ObscuredInt _lv = 1;                 //装备等级
    public ObscuredInt _breakCoin = 1;          //默认分解
}

[Serializable]
public class coinBuyCfg
{
    public ObscuredInt _lv = 1;                 //装备等级
    public ObscuredInt _buyCoin = 100;          //默认购买
}

[Serializable]
public class coinItemsCfg
{
    public eItemType _type = eItemType.rune;                   //物品类型
    public ObscuredInt _defaultBreak_item = 100;               //默认值
    public ObscuredInt _defaultBuy_item = 2000;                //默认值
    public bool _useDefault;
    public itemBreakCfg[] _breakCfgs;                           //指定分解
    public itemBuyCfg[] _buyCfgs;                               //指定购买
}

[Serializable]
public class itemBreakCfg
{
    public string[] _itemIDs;                   //物品ID集
    public ObscuredInt _breakCoin = 10;          //分解值
}

[Serializable]
public class itemBuyCfg
{
    public string[] _itemIDs;                   //物品ID集
    public ObscuredInt _buyCoin = 1000;          //购买值
}


[Serializable]
public class breakStoneCfg
{
    public breakKey _key;                       //分解Key
    public breakReward[] _rewards;              //奖励组
}

[Serializable]
public class breakReward
{
    public string _rewardID;                    //奖励ID
    public ObscuredInt _count = 1;               //奖励数量
}
