/*
 * Forwards UI-stack calls to Inst and keeps the set of locked item ids. The lock list is loaded
 * from keyLockItem into _lockItems on first use, and each add or unlock updates that cached list,
 * writes it back and calls save(false). It also stores the guide-man state and skill index, a base
 * equipment string and a welfare-collected flag.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
public static partial class Game_SaveLoad {
    public static void addUIItem(GameObject go, Action onClose) {
        Inst.addUIItem(go, onClose);
    }

    public static void removeUIItem(GameObject go) {
        Inst.removeUIItem(go);
    }

    public static bool IsLastUI(GameObject go) {
        return Inst.IsLastUI(go);
    }

    public static bool isUrlLinkLock {
        set {
            Inst.isUrlLinkLock = value;
        }
    }

    #region 物品锁定
    static List<string> lockItems {
        get {
            // Loaded from the save only once. After that the cached list is used, and writes go
            // from it back to the save.
            if (_lockItems == null)
                _lockItems = new List<string>(Inst.getData(keyLockItem, new string[0]));
            return _lockItems;
        }
        set {
            _lockItems = value;
        }
    }

    public static bool IsItemLocked(this string itemId) {
        return lockItems.Contains(itemId);
    }

    public static void addLockItem(string itemId) {
        // Writes and saves only when the list actually changes, so repeated locks or unlocks cost
        // nothing.
        if (!lockItems.Contains(itemId)) {
            lockItems.Add(itemId);
            Inst.setData(keyLockItem, lockItems);
            save(false);
        }
    }

    public static void unlockItem(string itemId) {
        if (lockItems.Contains(itemId)) {
            lockItems.Remove(itemId);
            Inst.setData(keyLockItem, lockItems);
            save(false);
        }
    }
    #endregion

    #region 引导者
    /// <summary>
    /// 引导者状态，首次读取时按到达层数初始化
    /// </summary>
    public static int GetGuideManState() {
        int _state = Inst.getData(_key_guideMan, 0);
        if (_state == 0) {
            // A stored 0 means not yet initialised. The state becomes -1 if the player has reached
            // EnterLevel and 2 otherwise; for example, with EnterLevel 30 and a reach level of 45
            // it becomes -1. It is stored right away so later reads skip this step.
            _state = rwReachLevel >= Vals_GuideTalk.Inst.GuideManData.EnterLevel ? -1 : 2;
            SetGuideManState(_state);
        }
        return _state;
    }

    public static void SetGuideManState(int value) {
        Inst.setData(_key_guideMan, value);
        save(false);
    }

    public static int GetGuideManSkillIndex() {
        // Defaults to 1, so the first increment stores 2.
        return Inst.getData(_key_guideManSkillIndex, 1);
    }

    public static void SetGuideManSkillIndex() {
        // Read, increment and write back, then save. Each call advances the index by exactly one.
        Inst.setData(_key_guideManSkillIndex, GetGuideManSkillIndex() + 1);
        save(false);
    }
    #endregion

    public static string rRogueLikeBaseEqItemStr {
        get {
            return Inst.getData(_rogueLikemKey, "baseEqItemStr", string.Empty);
        }
        set {
            Inst.setData(_rogueLikemKey, "baseEqItemStr", value);
        }
    }

    public static bool rwIsPublicWelfardCollected {
        get {
            return Inst.getData(_key_GameActivity_publicWelfard, "isCollected", false);
        }
        set {
            Inst.setData(_key_GameActivity_publicWelfard, "isCollected", value);
        }
    }
}
}
