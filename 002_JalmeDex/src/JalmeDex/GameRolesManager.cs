/*
 * Keeps static sets of roles for the player team and the enemy team, chosen by each role's layer,
 * plus a second set per team that remove leaves untouched. The freeze setter stops or resumes the
 * AI of every registered role. clearAll deletes roles, optionally keeping the player and its
 * summons. reCreatePlayer reuses or builds the player role and reloads its equipment and perks.
 * All state is static, so it persists until cleared.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using System.Collections;

namespace JalmeDex
{


public class GameRolesManager
{
    /// <summary>
    /// Created on demand by rRootTrans as an empty object named Roles.
    /// </summary>
    static Transform _rootTrans;
    static Game_Role _player;
    static HashSet<Game_Role> _team_0 = new HashSet<Game_Role>();
    static HashSet<Game_Role> _team_1 = new HashSet<Game_Role>();
    /// <summary>
    /// reg adds every role to these temp sets, but remove never takes roles out, so they keep roles
    /// removed from the main teams until clearAll.
    /// </summary>
    static HashSet<Game_Role> _team_0_temp = new HashSet<Game_Role>();
    static HashSet<Game_Role> _team_1_temp = new HashSet<Game_Role>();

    /// <summary>
    /// 准备gc的角色
    /// </summary>
    static HashSet<Game_Role> _gcList = new HashSet<Game_Role>();

    /// <summary>
    /// While true, reg also switches each newly registered role's AI off.
    /// </summary>
    static bool _freeze = false;

    public static Transform rRootTrans
    {
        get
        {
            // Unity's == also treats a destroyed object as null, so a new root is built if the
            // previous one has been destroyed.
            if (_rootTrans == null)
            {
                GameObject go = new GameObject("Roles");
                _rootTrans = go.transform;
                _rootTrans.localPosition = Vector3.zero;
                _rootTrans.localEulerAngles = Vector3.zero;
                _rootTrans.localScale = Vector3.one;
            }

            return _rootTrans;
        }
    }
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// 当前这个关卡的player
    /// </summary>
    public static Game_Role rwPlayer
    {
        get
        {
            // Falls back to the current level's player when nothing is cached, and caches it. The
            // setter can override it.
            if (_player == null && Game_Level.rwInst)
            {
                _player = Game_Level.rwInst.rPlayer;
            }

            return _player;
        }
        set
        {
            _player = value;
        }
    }

    /// <summary>
    /// 主队
    /// </summary>
    public static HashSet<Game_Role> rTeam_0 { get { return _team_0; } }

    /// <summary>
    /// 敌队
    /// </summary>
    public static HashSet<Game_Role> rTeam_1 { get { return _team_1; } }

    /// <summary>
    /// Counts enemy-team roles whose rIsFriendly is false. For example, 5 roles with 2 friendly
    /// give 3.
    /// </summary>
    public static int rTeam_1_Count { 
        get
        {
            int iCount = 0;
            foreach (var role in rTeam_1)
            {
                if (role.rIsFriendly == false)
                {
                    iCount++;
                }
            }

            return iCount;
        }
    }
    public static HashSet<Game_Role> rTeam_0_temp { get { return _team_0_temp; } }    
    public static HashSet<Game_Role> rTeam_1_temp { get { return _team_1_temp; } }
    /// --------------------------------------------------------------------------------



    /// --------------------------------------------------------------------------------
    /// <summary>
    /// 只有role需要更新，其他东西不动（role自己也不管动不动）
    /// </summary>
    public static bool freeze
    {
        get
        {
            return _freeze;
        }
        set
        {
            _freeze = value;

            // Collects all four sets into one list, so a role in both a main set and a temp set is
            // handled twice.
            List<Game_Role> roles = new List<Game_Role>();

            roles.AddRange(rTeam_0);
            roles.AddRange(rTeam_1);
            roles.AddRange(rTeam_0_temp);
            roles.AddRange(rTeam_1_temp);

            foreach (Game_Role role in roles)
            {
                if (role == null)
                {
                    continue;
                }

                if (_freeze == true)
                {
                    // Freezing stops the current action, turns the AI off, frees its position lock
                    // and calls changeAni with an empty name. Unfreezing only turns the AI back
                    // on.
                    role.actionStop();
                    role.rAi.to(false);
                    role.rAi.freePosLock();

                    role.changeAni("", true, true);
                }
                else
                {
                    role.rAi.to(true);
                }
            }
        }
    }
    /// --------------------------------------------------------------------------------

    /// --------------------------------------------------------------------------------
    public static void reg(Game_Role role)
    {
        if (role == null)
        {
            return;
        }

        // Layer team_0 means the player team, and any other layer counts as the enemy team.
        if (role.gameObject.layer == Ex.toInt(eLayer.team_0))
        {
            _team_0.Add(role);
            _team_0_temp.Add(role);
        }
        else
        {
            _team_1.Add(role);
            _team_1_temp.Add(role);
        }

        if (_freeze == true)
        {
            role.rAi.to(false);
        }
    }
    public static bool rIsPlayerTeam(Game_Role role)
    {
        if (role == null)
        {
            return false;
        }

        return role.gameObject.layer == Ex.toInt(eLayer.team_0);
    }
    public static void remove(Game_Role role)
    {
        if (role == null)
        {
            return;
        }

        // Uses the current layer, so a role whose layer changed since reg is removed from the
        // other team and stays where it was.
        if (role.gameObject.layer == Ex.toInt(eLayer.team_0))
        {
            _team_0.Remove(role);
        }
        else
        {
            _team_1.Remove(role);
        }
    }

    /// <summary>
    /// Roles queued here are destroyed directly by the next clearAll.
    /// </summary>
    public static void addGc(Game_Role role)
    {
        _gcList.Add(role);
    }
    public static void clearAll(bool isSkipPlayer = true,bool bInstDel = false)
    {
        ///先挪走宠物
        Game_Role player = null;
        List<Game_Role> petList = new List<Game_Role>(1);
        if (Game_Level.rIsInLevel)
        {
            player = Game_Level.rwInst.rPlayer;
            if (isSkipPlayer)
            {
                // The player is taken out first so the deletion loops below skip it, and it is
                // added back at the end.
                _team_0.Remove(player);
                CommonCode.Ex.log("移除主角", Color.yellow);
                // Summons are kept only while the player is alive. They are alive roles that
                // either count as the player's summon or have totem_soul in their name.
                if (player != null && player.rIsAlive)
                {
                    foreach (Game_Role role in _team_0)
                    {
                        if (role != null && role.rIsAlive)
                        {
                            // 召唤阵法的召唤物（宠物 武器师 都不算召唤物)  或角色 不是player的宠物
                            if (player.mySummon(role, eRoleType.summon) || role.name.Contains("totem_soul"))
                            {
                                petList.Add(role);
                            }
                        }
                    }

                    //开始 移除 宠物
                    foreach (var role in petList)
                    {
                        _team_0.Remove(role);
                    }
                }
            }
        }

        // Iterating copies keeps the loops valid even if deleting a role changes the live sets.
        HashSet<Game_Role> clearList0 = new HashSet<Game_Role>(_team_0);
        HashSet<Game_Role> clearList1 = new HashSet<Game_Role>(_team_1);
        foreach (Game_Role role in clearList0)
        {
            if (role == null)
            {
                continue;
            }

            // bInstDel destroys the GameObject directly. Otherwise the role's own del runs.
            if (bInstDel)
            {
                Ex_GameObject.safeDestory(role.gameObject);
            }
            else
            {
                role.del();
            }
        }

        foreach (Game_Role role in clearList1)
        {
            if (role == null)
            {
                continue;
            }

            if (bInstDel)
            {
                Ex_GameObject.safeDestory(role.gameObject);
            }
            else
            {
                role.del();
            }
        }

        CommonCode.Ex.log("清除全部角色", Color.yellow);
        // The sets are emptied no matter what del left in them.
        _team_0.Clear();
        _team_1.Clear();
        _team_0_temp.Clear();
        _team_1_temp.Clear();

        foreach (Game_Role role in _gcList)
        {
            if (role == null)
            {
                continue;
            }

            Ex_GameObject.safeDestory(role.gameObject);
        }
        _gcList.Clear();

        if (isSkipPlayer && player != null)
        {
            // The player and kept summons return to team 0 only, not to its temp set.
            _team_0.Add(player);
            // 加回宠物
            foreach (var role in petList)
            {
                _team_0.Add(role);
            }
            CommonCode.Ex.log($"重新加回主角,加回后角色数={_team_0.Count}", Color.yellow);
        }
    }

    /// <summary>
    /// 全杀了
    /// </summary>
    public static void killAllMon()
    {
        // Alive roles are killed, then team 1 is emptied whether or not kill removed them.
        HashSet<Game_Role> clearList = new HashSet<Game_Role>(_team_1);
        foreach (Game_Role role in clearList)
        {
            if (role == null)
            {
                continue;
            }

            if (role.rIsAlive)
            {
                role.kill(Vector3.up);
            }
        }

        _team_1.Clear();
    }

    public static bool hasEnemyAlive(bool ignoreStealth = true)
    {
        // With ignoreStealth true, alive roles with rwStealth set are skipped. Returns true on the
        // first alive role that counts.
        if (rTeam_1.Count < 1)
        {
            return false;
        }

        foreach (Game_Role role in rTeam_1)
        {
            if (role.rIsAlive)
            {
                if (ignoreStealth && role.rwStealth)
                {
                    continue;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 重新创建一个玩家
    /// </summary>
    /// <param name="equips">如果为null，表示复用上个创建的</param>
    public static Game_Role reCreatePlayer(object[] equips = null, Hashtable perks = null, Vector3 pos = default(Vector3))
    {
        // An existing player is reset in place: AI off, freeze, buffs and action cleared, six
        // empty equipment slots, and perks reapplied. pos is overwritten with its current
        // position.
        if (_player != null)
        {
            pos = _player.rTrans.position;

            if (_player.rAi)
            {
                _player.rAi.to(false);
            }
            _player.clearFreeze();
            _player.clearBuffs();
            _player.actionStop();
            // 装备和技能要清空
            _player.setEquips(new object[6], false);
            _player.setPerks(_player.rwCurPerks, false);
        }
        else
        {
            // Otherwise a new player is instantiated from the prefab. Its AI is switched off once
            // its init event fires, and its skills, skill slots and saved skins are set up.
            _player = GameObject.Instantiate(Vals.Inst._pfbPlayer.loaded).GetComponent<Game_Role>();
            _player._evtInit += () =>
            {
                if (_player.rAi)
                {
                    _player.rAi.to(false);
                }
            };
            _player.initSkills(false);
            _player.initPlayerSkillsSlot();
            // 换皮功能
            _player.setSkins(Game_SaveLoad.rSkins, false);
        }

        // 避免在装备和cd结算上产生干扰，先清空所有cd
        _player.setEquips(equips ?? Game_SaveLoad.rEquips, false);
        _player.instCdAllSkills();
        _player.setPerks(perks ?? Game_SaveLoad.getPerks(false), true);

        _player.rTrans.position = pos;
        _player.refreshRtSkin();
        // 延时法复刻老项目，剥离调用逻辑
        CommonCode.Ex.delayCallAbs(0.05f, () => {
            if (_player != null)  
            {
                _player.reCalRoleData(false);
            }
        });
        return _player;
    }
    /// --------------------------------------------------------------------------------
}


}
