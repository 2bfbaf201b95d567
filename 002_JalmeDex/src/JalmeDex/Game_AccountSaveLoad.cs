/*
 * Static front for one AccountSaveLoad object, which holds account-wide data as string entries by
 * key. Save and load calls pass through to that object, and save can also send the produced string
 * to the server. Each season's badge record and the unlocked head portrait list are stored as JSON
 * strings under their own keys. The sync methods fetch the server's account data and turn it into
 * a Hashtable. They then merge portraits as a union and compare badge levels for seasons 4 through
 * nowSeason. Whichever side has the higher level wins: a higher server level overwrites the local
 * record, and a higher local level leads to an upload.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex {
  public static class Game_AccountSaveLoad {
    #region 存档库（以任务为单位存档，挑战之前先存档，失败之后再还原，能避免任务任何道具惩罚和buff惩罚）
    /// <summary>
    /// Backing field for Inst; null until first use.
    /// </summary>
    private static AccountSaveLoad _inst = null;
    private const string _key_Seasion_Badge = "SeasionBadge";
    private const string _key_Head_Save = "HeadPortraitSave";
    public static bool mIsTestSansionBadge = false;
    public static int lastSeason = -1;

    public static event SaveDataToServerDelegate OnSaveDataToServerEvent;
    public delegate void SaveDataToServerDelegate(Action onOk, Action onFail);

    public static AccountSaveLoad Inst {
      get {
        // Unity's null check also treats a destroyed instance as null, so a destroyed object is
        // recreated from the prefab on next access.
        if (_inst == null) {
          var o = GameObject.Instantiate(ResLoader.Load<GameObject>("AccountSaveLoad"));
          o.name = "AccountSaveLoad";
          // The object survives scene loads, so account data outlives state changes.
          GameObject.DontDestroyOnLoad(o);
          _inst = o.GetComponent<AccountSaveLoad>();
        }
        return _inst;
      }
    }

    public static void ClearLocalAccountSaveLoad() {
      // Only clears data on the instance; unlike ClearAccountSaveLoad it neither saves nor
      // uploads.
      Inst.ClearAccountAllData();
    }

    public static void ClearAccountSaveLoad() {
      Inst.ClearAccountAllData();
      save(true);
    }

    public static void saveToServer(Action onOk = null, Action onError = null) {
      // Reads the current string without running a local save. Unlike save, it uploads even when
      // that string is empty (a null string is sent as "").
      string saveStr = Inst.getSaveString();
      if(saveStr == null) {
        saveStr = "";
      }

      DataNet.UserNetDao.SaveAccountInfo(saveStr, (result) => {
        // A result of 0 counts as success; any other code goes to onError.
        if(result == 0) {
          if(onOk != null)
            onOk();
        } else {
          if(onError != null)
            onError();
        }
      });
    }

    // 存档命令
    public static void save(bool saveToServer = false, Action onOk = null, Action onError = null) {
      // Inst.save always runs first and produces the string; the upload only happens when
      // saveToServer is set, and without it neither callback is ever called.
      string saveStr = Inst.save();
      if(saveStr == null) {
        saveStr = "";
      }

      if(saveToServer) {
        // When isNull holds for the string, onError runs and no request is made.
        if(saveStr.isNull()) {
          if(onError != null)
            onError();
          return;
        }
        DataNet.UserNetDao.SaveAccountInfo(saveStr, (result) => {
          if(result == 0) {
            if(onOk != null)
              onOk();
          } else {
            if(onError != null)
              onError();
          }
        });
      }
    }

    public static void clearSave(Action onOk = null, Action onError = null) {
      Inst.delData("");
    }

    public static string getLocalSaveStr() {
      return Inst.getLocalSaveStr();
    }

    public static bool hasLocalSave() {
      return Inst.hasLocalSave();
    }

    public static void loadLocal() {
      Inst.load();
    }

    public static bool loadFromStr(string saveStr) {
      return Inst.loadFromStr(saveStr);
    }
    #endregion

    #region 徽章奖杯

    public static int GetAllBadges() {
      List<SeasonBadgeDatas> datasList = new List<SeasonBadgeDatas>();
      SeasonBadgeDatas userDatas;
      // Seasons before 4 are never counted. GetSeasonBadgeLevel does not return null, because for
      // a missing season it creates an empty record and writes it into the data. So this loop also
      // stores empty records for absent seasons.
      for (int i = 4; i < nowSeason + 1; i++) {
        userDatas = GetSeasonBadgeLevel(i);
        if (userDatas != null)
          datasList.Add(userDatas);
      }
      int rBadgeCount = 0;
      for (int i = 0; i < datasList.Count; i++) {
        // Counts seasons with a badge level above zero; with nowSeason 6 and levels 0, 2, 1 for
        // seasons 4 to 6 the result is 2.
        if(datasList[i]._getlevel > 0) {
          rBadgeCount += 1;
        }
      }
      return rBadgeCount;
    }

    public static void ClearBadgeData(int _season) {
      string _key = _key_Seasion_Badge + _season.ToString();
      // An empty entry is later read by GetSeasonBadgeLevel as missing and replaced with an empty
      // record; the clear is saved and uploaded at once.
      Inst.setData(_key, "");
      save(true);
    }

    public static void SyncSansionBadgeFromNet(Action _end) {
      // On a failed fetch nothing happens and _end is not called. A parse failure is logged and
      // treated as an empty table, so every season's server level then counts as 0.
      DataNet.UserNetDao.GetAccountInfo((int result, string msg) => {
        if (result == 0) {
          Dictionary<string, object> data = null;
          try {
            data = JsonRW.account_loadStr<Dictionary<string, object>>(msg);
          } catch (Exception e) {
            Debug.LogException(e);
            data = null;
          }
          Hashtable table;
          if (data == null) {
            table = new Hashtable(256).sync();
          } else {
            table = new Hashtable(data).sync();
            // Only top-level nested dictionaries become Hashtables; anything nested deeper stays a
            // Dictionary.
            foreach (var kv in data) {
              if (kv.Value is Dictionary<string, object>)
                table[kv.Key] = new Hashtable(kv.Value as Dictionary<string, object>).sync();
            }
          }
          SyncSansionHeadToLocal(table);
          bool _isCompleteClear = false;
          // There is no early exit: every season is checked. _end runs only if at least one season
          // took the server's higher level.
          for (int i = 4; i < nowSeason + 1; i++) {
            if (CheckSeasonHonor(table, i))
              _isCompleteClear = true;

          }
          if (_isCompleteClear && _end != null)
            _end();
        }
      });
    }

    private static bool CheckSeasonHonor(Hashtable _data,int _season,Action<int> _actionEnd =null) {
      bool _isCompleteClear = false;
      // A missing or unparsable server entry counts as an empty record with level 0.
      SeasonBadgeDatas _netData = JsonRW.account_loadStr<SeasonBadgeDatas>(AccountSaveLoad.getData(_data, _key_Seasion_Badge + _season.ToString(), ""), false);
      if (_netData == null)
        _netData = CreateEmptyBadgeData(_season);
      SeasonBadgeDatas _data2 = GetSeasonBadgeLevel(_season);

      var _level = _netData._getlevel;
      var _localLevel = _data2._getlevel;

      // Server higher: the server record replaces the local one and is saved and uploaded,
      // returning true. Local higher: the whole account string from Inst.save is uploaded and
      // false is returned. Equal levels change nothing.
      if (_level > _localLevel) {
        SetSeasonBadgeLevel(_season, _netData);
        save(true);
        _isCompleteClear = true;
      } else if (_level < _localLevel) {
        DataNet.UserNetDao.SaveAccountInfo(Inst.save(), result => {
          if (_actionEnd != null)
            _actionEnd(result);
        });
      }
      return _isCompleteClear;
    }

    private static SeasonBadgeDatas CreateEmptyBadgeData(int _season) {
      // Season-only record at level 0; _headid and _isTake keep their defaults.
      return new SeasonBadgeDatas
      {
        _season = _season,
        _getlevel = 0,
        _plevel = 0,
        _pname = "",
        _pexp = 0,
      };
    }

    public static int nowSeason {
      // The configured season number is truncated to int and bounds every season loop in this
      // class.
      get { return (int)Vals.Inst._exVals._seasonNumber; }
    }
    public static SeasonBadgeDatas GetSeasonBadgeLevel(int _season) {
      string _key = _key_Seasion_Badge + _season.ToString();
      string _data = Inst.getData(_key, "");
      bool _isNull = false;
      SeasonBadgeDatas _userDatas = null;
      // An empty or unparsable entry yields a fresh empty record, which is written back with
      // setData, so even a read can change the stored data.
      if (string.IsNullOrEmpty(_data)) {
        _isNull = true;
      } else {
        _userDatas = JsonRW.account_loadStr<SeasonBadgeDatas>(_data, false);
      }

      if (_userDatas == null) {
        _isNull = true;
      }

      if (_isNull) {
         _userDatas = CreateEmptyBadgeData(_season);
        SetSeasonBadgeLevel(_season, _userDatas);
      }
      return _userDatas;
    }

    public static void SetSeasonBadgeLevel(int _season, SeasonBadgeDatas _datas) {
      string _key = _key_Seasion_Badge + _season.ToString();
      // Overwrites the whole season entry with the record serialised as JSON.
      Inst.setData(_key, JsonRW.saveStr(_datas, false));
    }

    public static Hashtable DictionaryDataToHashtable(string _msg) {
      Hashtable table;
      Dictionary<string, object> data = null;
      try {
        // A null message skips parsing and gives an empty table; parse errors are logged and
        // handled the same way.
        if(_msg != null)
          data = JsonRW.account_loadStr<Dictionary<string, object>>(_msg);
      } catch (Exception e) {
        Debug.LogException(e);
        data = null;
      }

      if(data == null) {
        table = new Hashtable(256).sync();
      } else {
        table = new Hashtable(data).sync();
        foreach(var kv in data) {
          if(kv.Value is Dictionary<string, object>)
            table[kv.Key] = new Hashtable(kv.Value as Dictionary<string, object>).sync();
        }
      }
      return table;
    }

    public static SeasonBadgeDatas GetSansionBadgeDatas(Hashtable _data, int _season) {
      // Returns the parsed server record for one season, which may be null when the entry is
      // missing or unparsable.
      return JsonRW.account_loadStr<SeasonBadgeDatas>(AccountSaveLoad.getData(_data, _key_Seasion_Badge + _season.ToString(), ""), false);
    }

    /// <summary>
    /// 处理获得徽章奖励逻辑
    /// </summary>
    /// <param name="_resultAction"></param>
    public static void GetSansionBadgeDataAndCheck(Action<int> _resultAction) {
      // _resultAction gets 0 when nothing needed saving or the save and upload succeeded, 1 when
      // that upload fails, and the server's code when the fetch fails. It can run more than once,
      // because SysBadgeData calls it with 0 for each season whose levels match.
      DataNet.UserNetDao.GetAccountInfo((int result, string msg) => {
        if (result == 0) {
          Hashtable table = DictionaryDataToHashtable(msg);
          SyncSansionHeadToLocal(table);
          bool _isSysData = false;
          for (int i = 4; i < nowSeason + 1; i++) {
            if (SysBadgeData(table, i, _resultAction))
              _isSysData = true;
          }
          if (_isSysData) {
            save(true, () => {
              if (_resultAction != null)
                _resultAction(0);
            }, () => {
              if (_resultAction != null)
                _resultAction(1);
            });
          } else if (_resultAction != null) {
            _resultAction(0);
          }
        } else {
          if (_resultAction != null)
            _resultAction(result);
        }
      });
    }

    private static bool SysBadgeData(Hashtable _data, int _season, Action<int> _resultAction) {
      // A missing server record counts as level 0, as in CheckSeasonHonor.
      SeasonBadgeDatas _netData = JsonRW.account_loadStr<SeasonBadgeDatas>(AccountSaveLoad.getData(_data, _key_Seasion_Badge + _season.ToString(), ""), false);
      if (_netData == null)
        _netData = CreateEmptyBadgeData(_season);
      SeasonBadgeDatas _localData = GetSeasonBadgeLevel(_season);

      var _netLevel = _netData._getlevel;
      var _localLevel = _localData._getlevel;

      // A server-side reward-taken flag is copied into the local record before the levels are
      // compared, even when the levels differ.
      if (_netData._isTake > 0) {
        _localData._isTake = _netData._isTake;
        SetSeasonBadgeLevel(_season, _localData);
      }

      bool _isSysData = false;
      // Server higher: the server record replaces the local one (net 2 over local 1 stores the net
      // record). Local higher: nothing is copied, but true is returned so the caller saves and
      // uploads.
      if (_netLevel > _localLevel) {
        SetSeasonBadgeLevel(_season, _netData);
        _isSysData = true;
        return _isSysData;
      } else if (_netLevel < _localLevel) {
        _isSysData = true;
        return _isSysData;
      } else {
        if(_resultAction !=null && _resultAction != null) {
          _resultAction(0);
        }
      }

      return _isSysData;
    }

    #endregion


    #region 头像相关

    public static void SetHeadPortraitSave(HeadPortraitSave _datas) {
      // Overwrites the stored portrait list with the given record as JSON.
      Inst.setData(_key_Head_Save, JsonRW.saveStr(_datas, false));
    }

    public static HeadPortraitSave GetHeadPortraitSave() {
      string _key = _key_Head_Save;
      string _data = Inst.getData(_key, "");
      bool _isNull = false;
      HeadPortraitSave _userDatas = null;
      // A missing or unparsable entry yields a new empty record; unlike the badge getter, it is
      // not stored.
      if (string.IsNullOrEmpty(_data)) {
        _isNull = true;
      } else {
        _userDatas = JsonRW.account_loadStr<HeadPortraitSave>(_data, false);
      }

      if (_userDatas == null) {
        _isNull = true;
      }

      if (_isNull) {
        _userDatas = new HeadPortraitSave();
      }
      return _userDatas;
    }

    /// <summary>
    /// 【头像】从网络接口同步头像存档
    /// </summary>
    /// <param name="_end"></param>
    public static void SyncSansionHeadNet(Action<int> _end =null) {
      // _end receives the fetch result code whether or not it succeeded; the merge only happens on
      // 0.
      DataNet.UserNetDao.GetAccountInfo((int result, string msg) => {
        if (result == 0) {
          Hashtable table = DictionaryDataToHashtable(msg);

          SyncSansionHeadToLocal(table);
        }

        if (_end != null) {
          _end(result);
        }

      });
    }

    /// <summary>
    /// 【头像】将网络Hashtable中的头像数据一并合并至本地
    /// </summary>
    /// <param name="_netFromData"></param>
    public static void SyncSansionHeadToLocal(Hashtable _netFromData) {
      HeadPortraitSave _netData = null;
      // A missing server entry leaves local data untouched; otherwise the ids are merged into the
      // local list and stored with setData, without saving.
      _netData = JsonRW.account_loadStr<HeadPortraitSave>(AccountSaveLoad.getData(_netFromData, _key_Head_Save, ""), false);


      if (_netData == null)
        return;

      HeadPortraitSave _localData = GetHeadPortraitSave();

      _localData.AddFromSave(_netData);

      SetHeadPortraitSave(_localData);
    }
    #endregion
  }
}
