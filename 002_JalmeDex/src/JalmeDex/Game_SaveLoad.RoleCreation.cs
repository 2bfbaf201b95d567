/*
 * Stores role-creation data at the top level of the save store: an encoded game version code, the
 * season the role was created in, the creation time in ticks, and two UI flags.
 * CheckCreateRoleSeasonNum fills in the creation season by comparing the server's creation time
 * with the season start. The result is -1 while undecided, the current season number if the role
 * was created after the season started, and -2 otherwise.
 */
using System;
using UnityEngine;
using CommonCode;
using UnityEngine.Networking;
using DataNet;

namespace JalmeDex {
public static partial class Game_SaveLoad {
    //------------------------------------------------------------------------------------
    #region 数据的加载和保存
    public static int rwGameVersionCode {
        get {
            return Sec_Bit.decode(Inst.getData("rwGameVersionCode", Sec_Bit.encode(0, _secKey)), _secKey);
        }
        set {
            Inst.setData("rwGameVersionCode", Sec_Bit.encode(value, _secKey));
        }
    }
    
    public static int rwCreateRoleSeasonNumber {
        get {
            return Inst.getData("rwCreateRoleSeasonNumber", -1);
        }
        set {
            Inst.setData("rwCreateRoleSeasonNumber", value);
        }
    }

    public static long rwCreatRoleTime {
        get {
            return Inst.getData("rwCreatRoleTime", -1L);
        }
        set {
			Inst.setData("rwCreatRoleTime", value);
        }
    }

    /// <summary>
    /// 获取创角色时间,从创角开始至今的天数(仿照签到天数)
    /// </summary>
    public static int GetCreatRoleDay() {
        // Both values are ticks, so the result is the difference in whole days counted from tick
        // zero. For example, day 102.1 minus day 100.9 gives 102 - 100 = 2. When the creation time
        // is unset (-1), its day part is 0.
        TimeSpan createRoleTime = TimeSpan.FromTicks(rwCreatRoleTime);
        return TimeSpan.FromTicks(rTimeOnServer).Days - createRoleTime.Days;
    }

    /// <summary>
    /// 检测并设置创角时赛季
    /// </summary>
    public static void CheckCreateRoleSeasonNum() {
        // Works only while the value is unset, so once a decision has been stored it is never
        // recomputed.
        if(rwCreateRoleSeasonNumber == -1) {
            if(Ex_DataNetOp._userInfoEntity.createTime.isNull()) {
                // A missing server creation time marks the role with -2 permanently.
                rwCreateRoleSeasonNumber = -2;//调用次方法时，服务器数据应已存在。如果不存在那么角色是异常角色
                return;
            }
            // Returns with the value still at -1, so a later call can retry once the season start
            // time is known.
            if(Season.SeasonDataOp.rwSeasonStartTime.isNull()) {
                return;
            }
            try
            {
                DateTime createRoleTime = DateTime.Parse(Ex_DataNetOp._userInfoEntity.createTime);
                DateTime seasonStartTime = DateTime.Parse(Season.SeasonDataOp.rwSeasonStartTime);
                // A strict comparison, so a role created exactly at the season start gets -2.
                if(createRoleTime > seasonStartTime) {
                    rwCreateRoleSeasonNumber = (int)Vals.Inst._exVals._seasonNumber;
                }else
                {
                    rwCreateRoleSeasonNumber = -2;
                }
            }
            catch
            {
                // A parse failure leaves the value unset so that a later call can try again.
                rwCreateRoleSeasonNumber = -1;
            }
            

        }
         
        
    }

    public static bool isNeedSaveMapAgain {
        get {
			return Inst.getData("isNeedSaveMapAgain", false);
        }
        set {
			Inst.setData("isNeedSaveMapAgain", value);
        }
    }

    /// <summary>
    /// 本地存储，玩家是否选择不再显示领取赛季返回宝箱
    /// </summary>
    public static bool isShowSeasonReturnBox
    {
        get { return Inst.getData("isShowSeasonReturnBox", true); }
        set { Inst.setData("isShowSeasonReturnBox", value); }
    } 

    #endregion
}
}
