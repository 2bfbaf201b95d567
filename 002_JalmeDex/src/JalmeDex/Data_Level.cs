/*
 * Converts a Json_Level record, whose fields are space- and comma-separated strings, into typed
 * level settings: asset references for rooms and bosses, weighted monster packs, gold ranges and
 * drop configs. The constructor parses each field in turn. It logs missing light, fog and weather
 * assets in red and asserts that the boss room exists. Through ReadMonPacks and ReadMonList it
 * collects each monster id once into _monPreload. After construction, refreshStarLevel sets the
 * star level, and the _r-prefixed properties use it to pick the matching monster pack, boss and
 * drop config, falling back to tier 0 or a shared default drop. Json_Level_Endless is a separate
 * serializable record of raw endless-mode settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using Rewired;
using DG.Tweening;
using FMODUnity;

namespace JalmeDex
{
  [Serializable]
  public class Data_Level
  {
    /// <summary>
    /// Shared empty instance built by the parameterless constructor, so its arrays are empty and
    /// _light, _fog, _weather and _monPreload stay null.
    /// </summary>
    public static Data_Level _null = new Data_Level();


    public string _id;
    public string _gameName;
    public int _blockBelowLv;
    public int _unlockOnClearLv;
    public int _unlockOnGetStar;
    public RefGameObject _startRoom = new RefGameObject();
    public bool _isFlowLevel;
    public int _bridgeLen;
    /// <summary>
    /// These three stay null unless the matching Json_Level string is present; each entry's key is
    /// the first space-separated token of a comma-separated item and its value is the second.
    /// </summary>
    public KeyValStr[] _light;
    public KeyValStr[] _fog;
    public KeyValStr[] _weather;

    public RandRefPack _roomList = new RandRefPack();
    public int _monNum;
    public int _lockMapMonNum;

    /// <summary>
    /// Tier 0 list; _monList1 to _monList3 serve star levels 1 to 3 through _rLevelMonList and stay
    /// empty arrays when the JSON omits them.
    /// </summary>
    public Data_Level_MonPack[] _monList = new Data_Level_MonPack[0];
    public Data_Level_MonPack[] _monList1 = new Data_Level_MonPack[0];
    public Data_Level_MonPack[] _monList2 = new Data_Level_MonPack[0];
    public Data_Level_MonPack[] _monList3 = new Data_Level_MonPack[0];
    public float _strengthenRate;
    public float _eliteRate;
    public RandIntPack _eliteItemNum = new RandIntPack();
    public float _dropGoldRate;
    public ValMinMax _dropGold = new ValMinMax(0f, 0f);
    public int _dropExp;
    public int _dropItemExp;
    public string _dropLoot;
    public Data_Level_DropItemCfg[] _dropItemCfgs = new Data_Level_DropItemCfg[0];
    public RandIntPack _dropItemNum = new RandIntPack();

    public RefGameObject _bossRoom = new RefGameObject();
    public string _bossWave;
    public Data_Level_MonPack _boss = new Data_Level_MonPack();
    public Data_Level_MonPack _boss1 = new Data_Level_MonPack();
    public Data_Level_MonPack _boss2 = new Data_Level_MonPack();
    public Data_Level_MonPack _boss3 = new Data_Level_MonPack();
    public ValMinMax _bossGold = new ValMinMax(0f, 0f);
    public int _bossExp;
    public int _bossItemExp;
    public string _bossLoot;
    public string _bossLootEx;
    public Data_Level_DropItemCfg[] _bossItemCfgs = new Data_Level_DropItemCfg[0];
    public Data_Level_DropItemCfg[] _bossItemCfgs_bless = new Data_Level_DropItemCfg[0];
    public RandIntPack _bossItemNum = new RandIntPack();
    public eBossEnterType _bossEnterType;

    public string[] _monPreload;
    public string[] _presetContent;
    public int _randomContentNum;
    public string[] _randomContent = new string[0];
    public int _guideTalkID;
    public int _guideTalkID_bossDead;
    public int _guideTalkID_levelStart;
    public float _rebuildEqRate;
    [NonSerialized]
    public bool isSpecialLv= false;

    public Data_Level()
    {
    }

    public Data_Level(Json_Level jsonLevel)
    {
      _rebuildEqRate = jsonLevel._rebuildEqRate;
      _id = jsonLevel._id;
      _gameName = jsonLevel._gameName;
      _blockBelowLv = jsonLevel._blockBelowLv;
      _unlockOnClearLv = jsonLevel._unlockOnClearLv;
      _unlockOnGetStar = jsonLevel._unlockOnGetStar;
      _bridgeLen = jsonLevel._bridgeLen;

      //read light
      if (Ex.isNotNull(jsonLevel._light))
      {
        // Example: "day sun, night moon" splits into "day sun" and " night moon", each trimmed and
        // split on spaces, giving key "day"/val "sun" and key "night"/val "moon"; a missing token
        // falls back to "".
        var light = jsonLevel._light.Trim().Split(',');
        _light = new KeyValStr[light.Length];
        for (int i = 0; i < light.Length; i++)
        {
          _light[i] = new KeyValStr();
          string[] curl = (light[i].Trim().Split(' '));
          _light[i]._key = curl.getVal(0, "");
          _light[i]._val = curl.getVal(1, "");

          // The check only logs; an entry naming an unknown light state is still kept.
          if (ResLoader.Load<Game_LightMgr>("Light").hasLightState(_light[i]._val) == false)
          {
            Ex.log(string.Format("level {0} no lightState : {1}", _id, _light[i]._val), Color.red, "");
          }
        }
      }

      //read fog
      if (Ex.isNotNull(jsonLevel._fog))
      {
        var fog = jsonLevel._fog.Trim().Split(',');
        _fog = new KeyValStr[fog.Length];
        for (int i = 0; i < fog.Length; i++)
        {
          _fog[i] = new KeyValStr();
          string[] curF = (fog[i].Trim().Split(' '));
          this._fog[i]._key = curF.getVal(0, "").Trim();
          this._fog[i]._val = curF.getVal(1, "").Trim();

          if (ResLoader.Load<Game_LightMgr>("Light").hasFogState(_fog[i]._val) == false)
          {
            Ex.log(string.Format("level {0} no fogState : {1}",  _id, _fog[i]._val), Color.red, "");
          }
        }
      }

      //read weather
      if (Ex.isNotNull(jsonLevel._weather))
      {
        var weather = jsonLevel._weather.Trim().Split(',');
        this._weather = new KeyValStr[weather.Length];
        for (int i = 0; i < weather.Length; i++)
        {
          this._weather[i] = new KeyValStr();
          string[] curW = (weather[i].Trim().Split(' '));
          this._weather[i]._key = curW.getVal(0, "").Trim();
          this._weather[i]._val = curW.getVal(1, "").Trim();

          // The prefab is loaded from pfb/env/ only to confirm it exists; the loaded object is not
          // stored.
          GameObject weatherObj = ResLoader.Load<GameObject>(string.Format("pfb/env/{0}", _weather[i]._val));
          if(weatherObj == null)
          {
            Ex.log(string.Format("level {0} no weather : {1}", _id, _weather[i]._val), Color.red, "");
          }
        }
      }

      //read start map
      if (Ex.isNotNull(jsonLevel._startRoom))
      {
        // Only the first space-separated token is used, as a map name under pfb/map/.
        var startRoomCfg = (jsonLevel._startRoom.Trim().Split(' '));
        string startRoomMap = startRoomCfg.getVal(0, "");
        string refPath = string.Format("pfb/map/{0}", startRoomMap);
        this._startRoom.rwAssetPath = refPath;
      }
      //read map
      if (Ex.isNotNull(jsonLevel._roomList))
      {
        // Replacing ", " with "," drops the space after each comma so entries split cleanly on
        // spaces; "roomA 3, roomB" gives roomA with rate 3 and roomB with the default rate 1.
        var monListGroup = jsonLevel._roomList.Trim().Replace(", ", ",").Split(',');
        _roomList._refList = new RandRef[monListGroup.Length];
        for (int j = 0; j < monListGroup.Length; j++)
        {
          var weightCfgGroup = (monListGroup[j].Split(' '));
          var monId = weightCfgGroup.getVal(0, "");
          var weight = weightCfgGroup.getVal(1, 1);
          var refPath = string.Format("pfb/map/{0}", monId);

          RandRef randRef = new RandRef();
          randRef._objType.rwAssetPath = refPath;
          randRef._rate = weight;
          _roomList._refList[j] = randRef;
        }
      }

      // One list is shared by all monster tiers and all four boss packs, so _monPreload ends up
      // holding each monster id once.
      var monPreload = new List<string>();
      // Unlike the other tiers, _monList is read without a null check, so jsonLevel._monList must
      // be non-null because ReadMonPacks reads its Length.
      _monList = ReadMonPacks(jsonLevel._monList, monPreload);
      if (jsonLevel._monList1 != null) _monList1 = ReadMonPacks(jsonLevel._monList1, monPreload);
      if (jsonLevel._monList2 != null) _monList2 = ReadMonPacks(jsonLevel._monList2, monPreload);
      if (jsonLevel._monList3 != null) _monList3 = ReadMonPacks(jsonLevel._monList3, monPreload);
      if (Ex.isNotNull(jsonLevel._eliteItemNum))
      {
        // Each item is "value rate"; "1 3, 2 1" yields value 1 with rate 3 and value 2 with rate
        // 1, and missing tokens default to 1.
        var itemNum = jsonLevel._eliteItemNum.Trim().Replace(", ", ",").Split(',');
        _eliteItemNum._valList = new RandValInt[itemNum.Length];
        for (int i = 0; i < itemNum.Length; i++)
        {
          var itemCfg = (itemNum[i].Split(' '));
          RandValInt numCfg = new RandValInt();
          numCfg._val = itemCfg.getVal(0, 1);
          numCfg._rate = itemCfg.getVal(1, 1);
          _eliteItemNum._valList[i] = numCfg;
        }
      }
      _monNum = jsonLevel._monNum;
      _strengthenRate = jsonLevel._strengthenRate;
      _eliteRate = jsonLevel._eliteRate;

      _dropGoldRate = jsonLevel._dropGoldRate;
      if (Ex.isNotNull(jsonLevel._dropGold))
      {
        // "10 20" sets min 10 and max 20; _dropExp and _dropItemExp are copied only inside this
        // branch, so they stay 0 when _dropGold is absent.
        var goldCfg = (jsonLevel._dropGold.Split(' '));
        _dropGold._min = goldCfg.getVal(0, 0);
        _dropGold._max = goldCfg.getVal(1, 0);
        _dropExp = jsonLevel._dropExp;
        _dropItemExp = jsonLevel._dropItemExp;
      }
      if (Ex.isNotNull(jsonLevel._dropItem))
      {
        // When _dropItem is set, _dropItemCfg and _dropItemNum are split without a null check, so
        // both must also be present; the config entries are indexed by star level in
        // _rDropItemCfg.
        _dropLoot = jsonLevel._dropItem;
        var itemCfgGroup = jsonLevel._dropItemCfg.Split(',');
        _dropItemCfgs = new Data_Level_DropItemCfg[itemCfgGroup.Length];
        for (int i = 0; i < itemCfgGroup.Length; i++)
        {
          _dropItemCfgs[i] = ReadDropCfg(itemCfgGroup[i]);
        }
        var numList = jsonLevel._dropItemNum.Trim().Replace(", ", ",").Split(',');
        _dropItemNum._valList = new RandValInt[numList.Length];
        for (int i = 0; i < numList.Length; i++)
        {
          var itemCfg = (numList[i].Split(' '));
          RandValInt numCfg = new RandValInt();
          numCfg._val = itemCfg.getVal(0, 1);
          numCfg._rate = itemCfg.getVal(1, 1);
          _dropItemNum._valList[i] = numCfg;
        }
      }

      // boss section
      if (Ex.isNotNull(jsonLevel._bossRoom))
      {
        // boss room
        string refPath = string.Format("pfb/map/{0}", jsonLevel._bossRoom);
        // The assert reads loaded right after the path is set, so a wrong boss room name is
        // reported during level load.
        _bossRoom.rwAssetPath = refPath;
        // check map existence
        Ex.assert(_bossRoom.loaded, "no map at " + refPath);
      }
      // boss
      if (jsonLevel._boss != null)
      {
        _boss = ReadMonList(jsonLevel._boss, monPreload);
      }
      if (jsonLevel._boss1 != null)
      {
        _boss1 = ReadMonList(jsonLevel._boss1, monPreload);
      }
      if (jsonLevel._boss2 != null)
      {
        _boss2 = ReadMonList(jsonLevel._boss2, monPreload);
      }
      if (jsonLevel._boss3 != null)
      {
        _boss3 = ReadMonList(jsonLevel._boss3, monPreload);
      }
      // Converted only after the boss packs are read, so boss monster ids are included.
      _monPreload = monPreload.ToArray();
      _bossWave = jsonLevel._bossWave;
      if (Ex.isNotNull(jsonLevel._bossGold))
      {
        var goldCfg = (jsonLevel._bossGold.Split(' '));
        _bossGold._min = goldCfg.getVal(0, 0);
        _bossGold._max = goldCfg.getVal(1, 0);
        _bossExp = jsonLevel._bossExp;
        _bossItemExp = jsonLevel._bossItemExp;
      }
      // Same pattern as the normal drops, except the bless configs become an empty array when
      // their string is absent, and the item count list is skipped when _bossItemNum is null.
      if (Ex.isNotNull(jsonLevel._bossItem))
      {
        _bossLoot = jsonLevel._bossItem;
        _bossLootEx = jsonLevel._bossLootEx;
        var itemCfgGroup = jsonLevel._bossItemCfg.Split(',');
        _bossItemCfgs = new Data_Level_DropItemCfg[itemCfgGroup.Length];
        for (int i = 0; i < itemCfgGroup.Length; i++)
        {
          _bossItemCfgs[i] = ReadDropCfg(itemCfgGroup[i]);
        }


        var itemCfgGroup2 = Ex.isNotNull(jsonLevel._bossItemCfg_bless) ?
          jsonLevel._bossItemCfg_bless.Split(',') : new string[0];
        _bossItemCfgs_bless = new Data_Level_DropItemCfg[itemCfgGroup2.Length];
        for (int i = 0; i < itemCfgGroup2.Length; i++)
        {
          _bossItemCfgs_bless[i] = ReadDropCfg(itemCfgGroup2[i]);
        }

        if (jsonLevel._bossItemNum != null)
        {
          var bossItemNum = jsonLevel._bossItemNum.Trim().Replace(", ", ",").Split(',');
          _bossItemNum._valList = new RandValInt[bossItemNum.Length];
          for (int i = 0; i < bossItemNum.Length; i++)
          {
            var itemCfg = (bossItemNum[i].Split(' '));
            RandValInt numCfg = new RandValInt();
            numCfg._val = itemCfg.getVal(0, 1);
            numCfg._rate = itemCfg.getVal(1, 1);
            _bossItemNum._valList[i] = numCfg;
          }
        }
      }
      // Converted from its string form with toEnum, regardless of whether any boss fields were
      // set.
      _bossEnterType = jsonLevel._bossEnterType.toEnum<eBossEnterType>();

      //read content
      _presetContent = jsonLevel._presetContent;
      // Preset and random content arrays are taken from the JSON as-is, without parsing.
      _randomContentNum = jsonLevel._randomContentNum;
      _randomContent = jsonLevel._randomContent;

      _guideTalkID = jsonLevel._guideTalkID;
      _guideTalkID_bossDead = jsonLevel._guideTalkID_bossDead;
      _guideTalkID_levelStart = jsonLevel._guideTalkID_levelStart;
    }
        
    /// <summary>
    /// Produces one pack per string, in order, each parsed by ReadMonList into the same shared
    /// preload list.
    /// </summary>
    public static Data_Level_MonPack[] ReadMonPacks(string[] jsonMonList, List<string> monPreload)
    {
      Data_Level_MonPack[] vMonPacks = new Data_Level_MonPack[jsonMonList.Length];
      for (int i = 0; i < jsonMonList.Length; i++)
      {
        vMonPacks[i] = Data_Level.ReadMonList(jsonMonList[i], monPreload);
      }
      return vMonPacks;
    }

    /// <summary>
    /// Each comma-separated item reads "id weight lv equipLv exPower equipPower"; "slime 5 3" gives
    /// path pfb/role/slime with weight 5, level 3, quality 0 and both powers 0. The fourth token is
    /// stored as _quality.
    /// </summary>
    public static Data_Level_MonPack ReadMonList(string jsonMonList, List<string> monPreload)
    {
      Data_Level_MonPack monPack = new Data_Level_MonPack();
      var monListGroup = jsonMonList.Trim().Split(',');
      for (int i = 0; i < monListGroup.Length; i++)
      {
        monListGroup[i] = monListGroup[i].Trim();
      }
      monPack._refList = new Data_Level_MonCfg[monListGroup.Length];
      for (int j = 0; j < monListGroup.Length; j++)
      {
        var weightCfgGroup = (monListGroup[j].Split(' '));
        var monId = weightCfgGroup.getVal(0, "");
        var weight = weightCfgGroup.getVal(1, 1);
        var lv = weightCfgGroup.getVal(2, 1);
        var equipLv = weightCfgGroup.getVal(3, 0);
        var exPower = weightCfgGroup.getVal(4, 0f);
        var equipPower = weightCfgGroup.getVal(5, 0f);
        var refPath = string.Format("pfb/role/{0}", monId);

        Data_Level_MonCfg curNode = new Data_Level_MonCfg();
        curNode._monRef.rwAssetPath = refPath;
        curNode._weight = weight;
        curNode._lv = lv;
        curNode._quality = equipLv;
        curNode._exPower = exPower;
        curNode._equipPower = equipPower;
        monPack._refList[j] = curNode;
        // Linear Contains check keeps ids unique in the preload list across every call that shares
        // it.
        if (!monPreload.Contains(monId))
        {
          monPreload.Add(monId);
        }
      }
      return monPack;
    }

    /// <summary>
    /// Format is "lv quality rate [powerCfg]"; "3 rare 0.5" gives level 3, quality parsed by
    /// toEnum&lt;eItemQuality&gt;, and rate 0.5. A fourth token, when present, is parsed by
    /// Game_ExFunc.phaseEquipPowerCfg.
    /// </summary>
    public static Data_Level_DropItemCfg ReadDropCfg(string jsonDropCfg)
    {
      Data_Level_DropItemCfg dropCfg = new Data_Level_DropItemCfg();
      var itemCfgGroup = jsonDropCfg.Split(' ');
      dropCfg._dropItemLv = itemCfgGroup.getVal(0, 0);
      dropCfg._dropItemQuality = itemCfgGroup.getVal(1, "").toEnum<eItemQuality>();
      dropCfg._dropItemRate = itemCfgGroup.getVal<float>(2, 0f);
      if (itemCfgGroup.Length > 3)
      {
        string curPowerCfg = itemCfgGroup.getVal(3, string.Empty);
        dropCfg._dropItemPowerCfg = Game_ExFunc.phaseEquipPowerCfg(curPowerCfg);
      }
      return dropCfg;
    }


    /// <summary>
    /// Read-only view of the star level; it is 0 until refreshStarLevel assigns it.
    /// </summary>
    public int _rCurrentStarLevel
    {
      get { return _currentStarLevel; }
    }
    int _currentStarLevel = 0;
    /// <summary>
    /// if isEndlessBossLevel is true, check endless boss complete times
    /// </summary>
    /// <param name="isEndlessBossLevel"></param>
    public void refreshStarLevel(bool isEndlessBossLevel = false)
    {
      if (isSpecialLv)
        return;
      // For endless boss levels, _id is parsed as an integer and the completion count is passed
      // through min(3), so at most 3 is stored. Any exception, for example from a non-numeric _id,
      // is swallowed and the previous star level stays.
      if (isEndlessBossLevel)
      {
        try
        {
          _currentStarLevel = Game_SaveLoad.getEndlessBossCompleteTimes(int.Parse(_id)).min(3);
        }
        catch
        {

        }
      }
      else
      {
        // Normal levels take the star level computed by Vals.Inst.refreshDungeonStarLevel for this
        // level.
        _currentStarLevel = Vals.Inst.refreshDungeonStarLevel(this);
      }
    }

    public Data_Level_MonPack[] _rLevelMonList
    {

      get
      {
        // Star levels 0 to 3 choose the matching tier; any other value falls back to _monList. A
        // tier missing from the JSON returns its empty default array.
        switch (_rCurrentStarLevel)
        {
          case 0:
            return _monList;
          case 1:
            return _monList1;
          case 2:
            return _monList2;
          case 3:
            return _monList3;
          default:
            return _monList;
        }
      }
    }

    /// <summary>
    /// Shared default returned by every drop property when no config exists for the current star
    /// level: item level 1, normal quality, rate 0.
    /// </summary>
    static Data_Level_DropItemCfg _nullDrop = new Data_Level_DropItemCfg(1, eItemQuality.normal, 0f);
    public Data_Level_DropItemCfg _rDropItemCfg
    {
      get
      {
        // An entry exists only when Length is at least star level + 1; at star level 2 with two
        // configs, the default is returned.
        if (_dropItemCfgs == null || _dropItemCfgs.Length < (_rCurrentStarLevel + 1))
        {
          return _nullDrop;
        }
        return _dropItemCfgs[_rCurrentStarLevel];
      }
    }

    public Data_Level_DropItemCfg _rBossItemCfg
    {
      get
      {
        if (_bossItemCfgs == null || _bossItemCfgs.Length < (_rCurrentStarLevel + 1))
        {
          return _nullDrop;
        }
        return _bossItemCfgs[_rCurrentStarLevel];
      }
    }

    /// <summary>
    /// A blessed call returns the regular boss config (_rBossItemCfg), not _rBossItemCfg_bless;
    /// otherwise it returns the normal drop config.
    /// </summary>
    public Data_Level_DropItemCfg _getDropItemCfg_Bless(bool isBlessed)
    {
      return isBlessed ? _rBossItemCfg : _rDropItemCfg;
    }

    public Data_Level_DropItemCfg _rBossItemCfg_bless
    {
      get
      {
        // Same index rule as the other drop properties; the bless array is empty when the JSON has
        // no bless string, so this then yields the default.
        if (_bossItemCfgs_bless == null || _bossItemCfgs_bless.Length < (_rCurrentStarLevel + 1))
        {
          return _nullDrop;
        }
        return _bossItemCfgs_bless[_rCurrentStarLevel];
      }
    }

    public Data_Level_MonPack _rBoss
    {
      get
      {
        // Boss packs default to an empty Data_Level_MonPack rather than null, so a star level
        // without its own boss returns an empty pack.
        switch (_rCurrentStarLevel)
        {
          case 0:
            return _boss;
          case 1:
            return _boss1;
          case 2:
            return _boss2;
          case 3:
            return _boss3;
          default:
            return _boss;
        }
      }
    }


    /// <summary>
    /// Builds new config objects from level, quality and rate, and passes each power config through
    /// Game_ExFunc.copyArray, so the returned array can be edited without replacing entries in
    /// origCfg.
    /// </summary>
    public Data_Level_DropItemCfg[] copyCfgs(Data_Level_DropItemCfg[] origCfg)
    {
      Data_Level_DropItemCfg[] cfgs = new Data_Level_DropItemCfg[origCfg.Length];
      for (int i = 0; i < origCfg.Length; i++)
      {
        cfgs[i] = new Data_Level_DropItemCfg(origCfg[i]._dropItemLv, origCfg[i]._dropItemQuality, origCfg[i]._dropItemRate);
        cfgs[i]._dropItemPowerCfg = Game_ExFunc.copyArray(origCfg[i]._dropItemPowerCfg);
      }
      return cfgs;
    }

    /// <summary>
    /// Picks one pack at random with randGet from the tier chosen by the current star level and
    /// returns that pack's monster configs.
    /// </summary>
    public static Data_Level_MonCfg[] GetMonRoleProperty(Data_Level dataLeve)
    {
      return dataLeve._rLevelMonList.randGet()._refList;
    }
  }

  /// <summary>
  /// Serializable container of raw endless-mode settings, whose drop, gold and boss loot fields are
  /// strings under the same names the Data_Level constructor parses from Json_Level.
  /// </summary>
  [Serializable]
  public class Json_Level_Endless
  {
    public int _startLevel;
    public int _levelCount;
    public int _blockBelowLv;

    public int[] _checkPoints;
    public Json_endLess_poolMap[] _poolMaps;
    public Json_endless_poolMons[] _poolMons;
    public Json_endless_poolBoss[] _poolBosses;
    public LevelEndless_offsetInGroup _leveAddVals;
    public string _eliteItemNum;

    public float _dropGoldRate;
    public string _dropGold;
    public int _dropExp;
    public int _dropItemExp;
    public string _dropItem;
    public string _dropItemCfg;
    public string _dropItemNum;

    public string _bossGold;
    public int _bossExp;
    public int _bossItemExp;
    public string _bossItem;
    public string _bossLootEx;
    public string _bossItemCfg;
    public string _bossItemCfg_bless;
    public string _bossItemNum;

    public int[] _needShards;
    public LevelEndless_PresetContent[] _presetContentGroup;
    public LevelEndless_guideTalkPair[] _guideTalkPairs;
  }
}
