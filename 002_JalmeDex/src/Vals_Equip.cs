/*
 * Describes handbook entries grouped by type, and decides from saved progress which groups and
 * items are still locked. A group counts as locked when it is empty or its first item is locked.
 * Each item checks its _keyLevelId against the endless record level, the reach level, or dungeon
 * unlock and clear state, depending on the handbook type. The default helpers return the index
 * just before the first locked entry, or 0.
 */
using UnityEngine;
using JalmeDex;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using Ex = JalmeDex.Ex;

/// 怪物图鉴ID
[System.Serializable]
public class CfgHandbook
{
    //图鉴类型
    public string _typeName;
    public HandbookType _type;

    //图鉴组
    public HandbookGroup[] _handbookGroups = new HandbookGroup[0];

    //获得默认组id
    public int getDefaultGroupId( )
    {
        // Groups 0 and 1 unlocked with group 2 locked gives 1. If group 0 is locked, Max(-1,0)
        // gives 0. If nothing is locked, the result is also 0.
        for (int i = 0; i < _handbookGroups.Length; i++)
        {
            if ( _handbookGroups[i].isLock( _type ) )
            {
                return Mathf.Max( i - 1 , 0 );
            }
        }
        return 0;
    }

    //默认项目
    public int getDefaultItemId(int groupId)
    {
        // groupId must be a valid index into _handbookGroups; this method and the getters below
        // index the array directly.
        return _handbookGroups[groupId].getDefaultItemId( _type );
    }

    //获得图鉴组
    public HandbookGroup getHandbookGroup( int groupId )
    {
        return _handbookGroups[groupId];
    }

    //获得图鉴项目
    public HandbookItems getHandbookItem( int groupId ,int itemId)
    {
        return _handbookGroups[groupId]._handbookCfgs[itemId];
    }

    //组是否开启
    public bool getIsGroupLock( int groupId )
    {
        return _handbookGroups[groupId].isLock( _type );
    }

    //项目是否开启
    public bool getIsItemLock( int groupId ,int itemId)
    {
        return _handbookGroups[groupId].isItemLock( _type ,itemId);
    }
}

/// 怪物图鉴和关卡怪物Id组
[System.Serializable]
public class HandbookGroup
{
    public string _id;              //图鉴组名
    public int _keyLevelId;         //组关键ID点
    public HandbookItems[] _handbookCfgs; //组内图鉴项目列表

    //是否没有开启
    public bool isLock( HandbookType _type )
    {
        if ( _handbookCfgs.Length < 1 )
        {
            return true;
        }

        return _handbookCfgs[0].isLock( _type ,_keyLevelId ,_id);
    }

    public bool isItemLock( HandbookType _type , int itemId )
    {
        // An itemId at or beyond the item count counts as locked.
        if ( _handbookCfgs.Length <= itemId )
        {
            return true;
        }

        return _handbookCfgs[itemId].isLock( _type ,_keyLevelId, _id );
    }

    //默认图标ID
    public int getDefaultItemId( HandbookType _type )
    {
        for (int i = 0; i < _handbookCfgs.Length; i++)
        {
            if ( _handbookCfgs[i].isLock( _type , _keyLevelId , _id ) )
            {
                return Mathf.Max( i - 1 , 0 );
            }
        }
        return 0;
    }
}

/// 怪物图鉴项目和关卡怪物Id
[System.Serializable]
public class HandbookItems
{
    [HideInInspector]
    public String _id;          //项目关联ID

    public string _idDesc;      //动态强化ID
    public int _keyLevelId;     //项目关键点(主线和随机商店是等级,地牢是ID/无尽是ID)
    
    public string _loot;        //掉落品ID

    public JalmeDex.Data_Level_DropItemCfg _itemCfg;

    public RefGameObject[] _itemList = new RefGameObject[0];

    public string getItemName( HandbookType _type )
    {
        switch ( _type )
        {
            case HandbookType.Main:
            case HandbookType.RandShop:
            case HandbookType.Season:
                return _id;

            case HandbookType.Dungeon:
                // Dungeon names format the localized _idDesc text with _keyLevelId as its
                // argument. Unlisted types get the literal string "null".
                return String.Format( Ex.local( _idDesc ) ,_keyLevelId );

            default:
                return "null";
        }
    }

    //是否没有开启
    public bool isLock( HandbookType _type ,int dungeonLv = -1,string dungeonId = "" )
    {
        switch ( _type )
        {
            case HandbookType.Main:
                // Locked while the endless record level + 1 is below the key. With a record of 9,
                // key 10 is unlocked and key 11 is locked. Season uses the same rule, and RandShop
                // uses the reach level.
                return Game_SaveLoad.rwEndlessRecordLevel+1 < _keyLevelId;

            case HandbookType.Dungeon:
                // A key of 0 depends on the group's key level passed in as dungeonLv. The callers
                // in HandbookGroup pass that value, while a direct call without it uses -1.
                if (_keyLevelId == 0)
                {
                    return !Vals.Inst.isDungeonUnlocked( dungeonLv );
                }

                // Otherwise the item is reported locked until the previous stage is clear.
                return !Vals.Inst.isDungeonClear( dungeonId , _keyLevelId-1 );

            case HandbookType.Season:
                return Game_SaveLoad.rwEndlessRecordLevel + 1 < _keyLevelId;

            case HandbookType.RandShop:
                return Game_SaveLoad.rwReachLevel + 1 < _keyLevelId;

            default:
                return true;
        }
    }
}
