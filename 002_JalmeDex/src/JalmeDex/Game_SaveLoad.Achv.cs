/*
 * Keeps the season-achievement state in the save store. Most of it sits in the ss_achKey section:
 * completed achievement ids, claimed group awards, per-achievement progress, the group counter and
 * the score. The season coin is kept in the _key_glbData section instead. SetAchvCompletion is the
 * main path: it appends the id, adds season coin, counts one toward CompletionAllGroupAchv through
 * Vals_SeasonAchv, fires both listeners and then sends an analytics event. Progress, score and
 * coin are stored encoded with Sec_Bit under _achKey, so they must be read and written only
 * through these accessors.
 */
using System;
using CommonCode;
using DataNet;
using JsonFx.Json;
using Season;
using Season6;
using JalmeDex;
using UnityEngine;

namespace JalmeDex {
public static partial class Game_SaveLoad {
    /// <summary>
    /// Invoked with no arguments after each new completion, just before OnSeasonAchvFinished
    /// receives the id.
    /// </summary>
    public static Action rwOnActiveSeasonAchv { get; set; }

    /// <summary>
    /// 赛季成就解锁Action
    /// </summary>
    /// 参数：赛季成就Id
    /// <see cref="eActiveAchvType"/>
    public static event Action<string> OnSeasonAchvFinished;

    //--新增 周武器天赋点数（使用量）
    public static DInt rWeaponPerkPoint(eWeaponType type) {
        // The perk table for the current perk group maps a weapon type name to a comma-separated
        // string, and the number of pieces in that string is the point count. For example, "a,b,c"
        // gives 3.
        var _hashTable = rWeaponPerkID(rwCurPerksGroupIndex);
        if (_hashTable == null)
            return 0;
        var _str = (String)_hashTable[type.ToString()];
        // An entry for which isNotNull is false becomes an empty array, so the method returns 0.
        // Empty pieces between commas still count, so "a,,b" gives 3.
        var _strarr = _str.isNotNull() ? _str.Split(',') : new string[0];


        if (_strarr == null || _strarr.Length == 0)
            return 0;
            
        return _strarr.Length;
    }

    /// <summary>
    /// 赛季成就数据会在新赛季开始的时候清除。
    /// 赛季成就数据只能添加成就的uid.而赛季金币数据则只能用这里的add,set方法添加
    /// ----------------------------------------以下是赛季成就-----------------
    /// </summary>
    /// 


    public static void clearSeasonAchvData() {
        // Deleting the whole section resets completions, group awards, progress, the group counter
        // and the score in one step. rwSeasonCoin lives in _key_glbData and is not affected.
        Inst.delData(ss_achKey);
    }

    public static void SetAchvCompletion(this string achvId, int addScore) {
        if (achvId.isNull())
            return;

        // This duplicate guard stops the id from being appended twice and the coin from being
        // awarded twice for the same achievement.
        if (achvId.GetAchvCompletion()) {
            Ex.log("已解锁成就重复解锁ID = " + achvId, Color.red, "");
            return;
        }

        // The stored array grows by one and the new id goes in the last slot. For example,
        // ["a","b"] becomes ["a","b","c"]. A missing array starts with one slot.
        string[] _arrs = Inst.getData(ss_achKey, "s_achStr", (string[])null);
        if (_arrs == null) {
            _arrs = new string[1];
        }
        else {
            Array.Resize(ref _arrs, _arrs.Length + 1);
        }
        _arrs[_arrs.Length - 1] = achvId;

        Inst.setData(ss_achKey, "s_achStr", _arrs);
        // Goes through the rwSeasonCoin setter, so the change is also logged with its old value,
        // delta and new value.
        rwSeasonCoin += addScore;
        // Every completion counts as one step of progress toward the all-group achievement type.
        eActiveAchvType.CompletionAllGroupAchv.AddSeasonAchvProgress(1);

        rwOnActiveSeasonAchv?.Invoke();
        OnSeasonAchvFinished?.Invoke(achvId);
        // The last analytics field combines the server name and the role id, joined by an
        // underscore.
        Game_ExFunc.sendGa("game", "seasonAchv_taskCompletion", achvId, Ex_DataNetOp.getServerName() + "_" + rwRoleId);
    }

    public static bool GetAchvCompletion(this string achvId) {

        string[] _arrs = Inst.getData(ss_achKey, "s_achStr", (string[])null);
        if (_arrs == null) {
            return false;
        }
        // Linear search by string equality. The result is true only if the id was stored by
        // SetAchvCompletion.
        return _arrs.findIndex(val => { return val == achvId; }) >= 0;
    }

    /// <summary>
    /// Returns true while the group's award is still unclaimed, meaning the group is absent from
    /// the claimed list. An empty or missing list counts as all unclaimed.
    /// </summary>
    public static bool GetAchvGroupAwardState(int group) {
        int[] _arrs = Inst.getData(ss_achKey, "s_achGroupAward", (int[])null);
        if (_arrs == null || _arrs.Length == 0) {
            return true;
        }
        return _arrs.findIndex(val => { return val == group; }) < 0;
    }
    /// <summary>
    /// Appends with no duplicate check. This is harmless because the getter only tests for
    /// presence.
    /// </summary>
    public static void SetAchvGroupAwardState(int group) {
        int[] _arrs = Inst.getData(ss_achKey, "s_achGroupAward", (int[])null);
        if (_arrs == null) {
            _arrs = new int[1];
        }
        else {
            Array.Resize(ref _arrs, _arrs.Length + 1);
        }
        _arrs[_arrs.Length - 1] = group;
        Inst.setData(ss_achKey, "s_achGroupAward", _arrs);
    }



    //新手赛季地图通关领取赛季徽章状态
    public static bool GetAchvNewPlayerGroupAwardState() {
        // The stored flag defaults to true. It is reported as false once the account has a badge
        // level above 0 for the current season, but that override is not written back.
        var isAchvAawrd = Inst.getData(ss_achKey, "s_achNewPlayerGroupAward", true);
        if (isAchvAawrd && Game_AccountSaveLoad.GetSeasonBadgeLevel((int)Vals.Inst._exVals._seasonNumber)._getlevel > 0)
            isAchvAawrd = false;
        return isAchvAawrd;
    }
    //设置赛季成就新手领取状态
    public static void SetAchvNewPlayerGroupAwardState(bool isAward) {
        Inst.setData(ss_achKey, "s_achNewPlayerGroupAward", isAward);
    }

    // 选出当前任务的进展值。如果有特殊需求，就另作处理
    public static int GetAchvProgress(string achvId, eActiveAchvType type) {
        // Some types read live values from other systems instead of stored progress, and only the
        // default branch uses the encoded per-achievement progress.
        switch (type) {
            case eActiveAchvType.Level:
                return rwEndlessRecordLevel;

            case eActiveAchvType.NewSeasonPlayerLevel:
                if (rwCreateRoleSeasonNumber != (int)Vals.Inst._exVals._seasonNumber)
                    return 0;
                return rwEndlessRecordLevel;

            case eActiveAchvType.RoleLv:
                return rwRoleLv;
            case eActiveAchvType.S6MiningDepth:
                // maxDepth counts from 0, so a depth of 0 is reported as progress 1.
                return S6Data.Data.maxDepth + 1;//数据改为从0开始

            case eActiveAchvType.NewSeasonPlayer:
                // Returns 1 only for a role created in the current season that has reached level
                // 200 or higher. Every other case returns 0.
                if (rwCreateRoleSeasonNumber == (int)Vals.Inst._exVals._seasonNumber && rwReachLevel >= 200)
                    return 1;
                return 0;
            case eActiveAchvType.SPUseProp:
                var index = 0;
                // Counts the non-null entries among the used properties.
                foreach (var item in SeasonProperty.SPSave.Data._useProperty) {
                    if (item.isNotNull())
                        index += 1;
                }
                return index;
            default:
                // A missing key falls back to an encoded 0, so an achievement that was never
                // touched reports 0.
                return Sec_Bit.decode(Inst.getData(ss_achKey, "achProgress_" + achvId, Sec_Bit.encode(0, _achKey)), _achKey);
        }
    }

    public static void SetAchvProgress(string achvId, int value) {
        Inst.setData(ss_achKey, "achProgress_" + achvId, Sec_Bit.encode(value, _achKey));
    }

    /// <summary>
    /// The setter accepts only the next step. With a stored value of 3, setting 4 stores 4, while
    /// setting 5 or 3 keeps 3. Only clearSeasonAchvData can bring the counter back to 0.
    /// </summary>
    public static int rwCurAchvGroupCompletion {
        get {
            return Inst.getData(ss_achKey, "group", 0);
        }
        set {
            var _old = rwCurAchvGroupCompletion;
            var _set = _old + 1 == value ? value : _old;
            Inst.setData(ss_achKey, "group", _set);
        }
    }


    public static int achievementScore {
        get {
            return Sec_Bit.decode(Inst.getData(ss_achKey, "s_achScore", Sec_Bit.encode(0, _achKey)), _achKey);
        }
        set {
            Inst.setData(ss_achKey, "s_achScore", Sec_Bit.encode(value, _achKey));
        }
    }

    public static int rwSeasonCoin {
        get {
            // Stored in the global section so that it survives clearSeasonAchvData, though it is
            // still encoded with _achKey.
            return Sec_Bit.decode(Inst.getData(_key_glbData, "rwSeasonCoin", Sec_Bit.encode(0, _achKey)), _achKey);
        }
        set {

            // The old value is read first to compute the logged delta. For example, going from 10
            // to 25 logs a delta of 15.
            int _old = rwSeasonCoin;
            int _add = value - _old;
            Inst.setData(_key_glbData, "rwSeasonCoin", Sec_Bit.encode(value, _achKey));
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "赛季币", string.Format("老:{0},变量:{1},新:{2}", _old, _add, value));
        }
    }

    public static void AddSeasonAchvProgress(this eActiveAchvType type, int addCount) {
        // Extension form, so callers can write type.AddSeasonAchvProgress(n). The completion check
        // itself belongs to Vals_SeasonAchv.
        Vals_SeasonAchv.Inst.CheckCompletion(type, addCount);
    }
   
}
}
