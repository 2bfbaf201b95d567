/*
 * Stores area-task state: a reset code and per-task progress, both encoded with Sec_Bit under
 * _secKey, plus per-task completion flags in a separate section. It also holds several plain
 * counters and string lists in the global section. DelAllAreaTaskProgress clears both task
 * sections and the daily random list, while DelAreaTaskProgress removes a single task's entries.
 */
using System;
using UnityEngine;
using CommonCode;
using UnityEngine.Networking;

namespace JalmeDex {
public static partial class Game_SaveLoad {
    public static int rwAreaTaskResetCode {
        get {
            // A missing value decodes from an encoded 0, so the reset code starts at 0.
            return Sec_Bit.decode(Inst.getData(_key_areaTaskResetCode, Sec_Bit.encode(0, _secKey)), _secKey);
        }
        set {
			Inst.setData(_key_areaTaskResetCode, Sec_Bit.encode(value, _secKey));
        }
    }

    public static int GetAreaTaskProgress(int taskId) {
        // The task id in string form is the key, and a task with no stored progress reads as 0.
        return Sec_Bit.decode(Inst.getData(_key_areaTask, taskId.ToString(), Sec_Bit.encode(0, _secKey)), _secKey);
    }
    public static void SetAreaTaskProgress(int taskId, int value) {
        Inst.setData(_key_areaTask, taskId.ToString(), Sec_Bit.encode(value, _secKey));
    }
    public static void DelAllAreaTaskProgress() {
		// The progress and completion sections are both removed, so no stale completion flag can
		// outlive its progress.
		Inst.delData(_key_areaTask);
		Inst.delData(_key_areaTaskCompleted);
		// After this call, rwDayTaskRandomList reads null until it is assigned again.
		Inst.delData(_key_glbData, "rwDayTaskRandomList");
	}
    
    //--任务完成，保存完成统计
    public static bool GetTaskCompleted(int taskId) {
        return Inst.getData(_key_areaTaskCompleted, taskId.ToString(), false);
    }
    public static void SetTaskCompleted(int taskId, bool isCompleted = true) {
        // The analytics event is sent on every call, including when isCompleted is false.
        Game_ExFunc.sendGa("game", "areaTask", taskId.ToString(), Ex_DataNetOp.getServerName() + "_" + rwRoleId);
        Inst.setData(_key_areaTaskCompleted, taskId.ToString(), isCompleted);
    }
    
    public static void DelAreaTaskProgress(int taskId) {
        // Clears one task's progress and completion flag but leaves the daily random list as it
        // is.
        Inst.delData(_key_areaTask, taskId.ToString());
        Inst.delData(_key_areaTaskCompleted, taskId.ToString());
    }

    public static int rwFreeRevive {
        get {
            return Inst.getData(_key_glbData, "_rwFreeRevive", 0);
        }
        set {
			Inst.setData(_key_glbData, "_rwFreeRevive", value);
        }
    }

    public static int rwHighDropRate {
        get {
            return Inst.getData(_key_glbData, "rwHighDropRate", 0);
        }
        set {
			Inst.setData(_key_glbData, "rwHighDropRate", value);
		}
    }

    public static int rwDoubleOffline {
        get {
            return Inst.getData(_key_glbData, "rwDoubleOffline", 0);
        }
        set {
			Inst.setData(_key_glbData, "rwDoubleOffline", value);
        }
    }

    public static int rwGuideManTime {
        get {
            return Inst.getData(_key_glbData, "rwGuideManTime", 0);
        }
        set {
			Inst.setData(_key_glbData, "rwGuideManTime", value);
        }
    }

    public static String[] rwDayTaskRandomList {
        get {
            // Returns null when the list has never been stored.
            return Inst.getData(_key_glbData, "rwDayTaskRandomList", (string[])null);
        }
        set {
			Inst.setData(_key_glbData, "rwDayTaskRandomList", value);
        }
    }

    public static String[] rwCurTaskBanList {
        get {
            return Inst.getData(_key_glbData, "rwCurTaskBanList", (string[])null);
        }
        set {
			Inst.setData(_key_glbData, "rwCurTaskBanList", value);
        }
    }

    public static Int32 rwCurBattleTopTask {
        get {
            // Defaults to -1 when nothing has been stored.
            return Inst.getData(_key_glbData, "rwCurBattleTopTask", -1);
        }
        set {
			Inst.setData(_key_glbData, "rwCurBattleTopTask", value);
        }
    }
}
}
