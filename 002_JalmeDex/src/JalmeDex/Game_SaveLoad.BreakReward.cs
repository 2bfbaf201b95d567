/*
 * Tracks salvage rewards in the global section. Every breakKey except legendEssence keeps a count
 * per equipment slot, capped at _breakRewardMaxCount, while legendEssence keeps a fractional float
 * progress. GetBreakRewardKeys lists one entry per claimable reward, and SetBreakRewardCode
 * consumes rewards. DataConversionBreakReward migrates once from an older bitmask, stored under
 * "break_" + key, into the per-slot counts.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
public static partial class Game_SaveLoad {
    /// <summary>
    /// 旧的分解奖励按位存储的数据转换为按部位计数
    /// </summary>
    public static void DataConversionBreakReward() {
        // The flag makes the migration run only once.
        if (Inst.getData(_key_glbData, "break_conversion", false))
            return;

        foreach (breakKey key in Enum.GetValues(typeof(breakKey))) {
            foreach (eItemEquipType type in Enum.GetValues(typeof(eItemEquipType))) {
                // hand_two is folded into hand_one and null_dontHave is not a real slot, so both
                // are skipped.
                if (type == eItemEquipType.hand_two || type == eItemEquipType.null_dontHave)
                    continue;
                int _code = getBreakRewardCode(key);
                // A zero bitmask has no bits to convert, so the slot loop for this key ends early.
                if (_code == 0)
                    break;
                // The bit position is the slot's enum value. For example, a code of 5 has bits 0
                // and 2 set, so the slots with values 0 and 2 each gain one.
                if ((_code & 1 << (int)type) != 0)
                    AddBreakRewardNum(key, type);
            }
        }
        Inst.setData(_key_glbData, "break_conversion", true);
    }

    public static int GetBreakRewardNum(breakKey key, eItemEquipType type) {
        // hand_two and hand_one share a single counter.
        if (type == eItemEquipType.hand_two)
            type = eItemEquipType.hand_one;
        return Inst.getData(_key_glbData, "break_" + key.ToString() + "_" + type.ToString(), 0);
    }

    public static void AddBreakRewardNum(breakKey key, eItemEquipType type) {
        if (type == eItemEquipType.hand_two)
            type = eItemEquipType.hand_one;
        int _num = GetBreakRewardNum(key, type) + 1;
        // The count stops growing once it reaches _breakRewardMaxCount.
        if (_num > (int)Vals.Inst._exVals._breakRewardMaxCount)
            _num = (int)Vals.Inst._exVals._breakRewardMaxCount;
        Inst.setData(_key_glbData, "break_" + key.ToString() + "_" + type.ToString(), _num);
    }

    public static float GetBreakRewardProgress(breakKey key) {
        return Inst.getData(_key_glbData, "break_" + key.ToString(), 0f);
    }

    public static void AddBreakRewardProgress(breakKey key, float progress) {
        progress += GetBreakRewardProgress(key);
        // Accumulated progress never drops below 0, even when a negative amount is added.
        progress = progress.max(0f);
        Inst.setData(_key_glbData, "break_" + key.ToString(), progress);
    }

    // 返回当前可以领取的分解奖励
    public static List<breakKey> GetBreakRewardKeys() {
        var _list = new List<breakKey>();
        foreach (breakKey key in Enum.GetValues(typeof(breakKey))) {
            if (key == breakKey.legendEssence) {
                // Progress is rounded at two decimals, and each whole unit adds one entry. For
                // example, 2.36 gives two legendEssence entries.
                float _progress = GetBreakRewardProgress(key) * 100f;
                _progress = Ex.round(_progress) / 100f;
                while ((int)_progress >= 1f) {
                    _list.Add(key);
                    _progress = (_progress - 1f).max(0f);
                }
            }
            else {
                // Counts complete sets: each pass requires every real slot to hold more than the
                // number of sets already counted. For example, if the smallest slot count is 2,
                // the key is added twice. If any slot is at 0, the key is not added.
                int _used = 0;
                while (true) {
                    bool _isEnough = true;
                    foreach (eItemEquipType type in Enum.GetValues(typeof(eItemEquipType))) {
                        if (type != eItemEquipType.hand_two && type != eItemEquipType.null_dontHave && GetBreakRewardNum(key, type) - _used <= 0) {
                            _isEnough = false;
                            break;
                        }
                    }
                    if (!_isEnough)
                        break;
                    _list.Add(key);
                    _used++;
                }
            }
        }
        return _list;
    }

    // 领取一次分解奖励，扣除对应数据
    public static void SetBreakRewardCode(breakKey key) {
        if (key == breakKey.legendEssence) {
            float _progress = GetBreakRewardProgress(key) * 100f;
            _progress = Ex.round(_progress) / 100f;
            // Keeps only the fractional part, so all whole units are consumed in one call. For
            // example, 2.36 becomes 0.36.
            _progress = (_progress - (int)_progress).max(0f);
            Inst.setData(_key_glbData, "break_" + key.ToString(), _progress);
            return;
        }

        foreach (eItemEquipType type in Enum.GetValues(typeof(eItemEquipType))) {
            // Every slot is validated before anything is written, so a throw leaves all counts
            // unchanged.
            if (type != eItemEquipType.hand_two && GetBreakRewardNum(key, type) - 1 < 0)
                throw new Exception("分解熔炼石，数量异常。");
        }

        // Takes one from every slot except hand_two, which has no counter of its own.
        foreach (eItemEquipType type in Enum.GetValues(typeof(eItemEquipType))) {
            if (type == eItemEquipType.hand_two)
                continue;
            int _num = GetBreakRewardNum(key, type) - 1;
            Inst.setData(_key_glbData, "break_" + key.ToString() + "_" + type.ToString(), _num);
        }
    }

    /// <summary>
    /// Reads the pre-migration bitmask, which is used only by DataConversionBreakReward.
    /// </summary>
    public static int getBreakRewardCode(breakKey key) {
        return Inst.getData(_key_glbData, "break_" + key.ToString(), 0);
    }
}
}
