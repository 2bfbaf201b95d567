/*
 * Trial affixes that each change one rule of the running Game_Level_SC_Trial level when Use is
 * called. Two of them recur on floors that are multiples of a step, one spawns areas under a
 * standing player every frame, and the rest act once: adding shield, doubling shield gain for a
 * time, adding progress, or killing nearby enemies in exchange for shield and progress. Most cast
 * Game_Level.rwInst to Game_Level_SC_Trial and use its events, monster creator or shield methods,
 * so Use is expected to run while that level is active. The floor-driven affixes run CheckFloor on
 * the current floor and then on each later floor change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace SCTrial
{
    public abstract class ASCTAffix : SCompet.ASCAffix
    {
        public virtual void Use()
        {
        }
    }

    public class SCTFixCrazyAffix : ASCTAffix
    {
        public GameObject buffPre;
        public float crazyTime = 30;
        public int floorStep = 10;

        /// <summary>
        /// True only inside a DoCrazy window; OnCreateMon reads it to decide whether a newly
        /// created monster gets the buff.
        /// </summary>
        bool _crazying;

        public override void Use()
        {
            base.Use();

            Game_Level_SC_Trial level = Game_Level.rwInst as Game_Level_SC_Trial;
            // Removing the handler before adding it keeps a repeated Use from subscribing
            // OnCreateMon twice.
            level.monCreator.onCreateMonEvent -= OnCreateMon;
            level.monCreator.onCreateMonEvent += OnCreateMon;

            CheckFloor(level.floor);
            level.onGoToNewFloorEvent += CheckFloor;
        }

        private void OnCreateMon(Game_Role mon, bool isSpecial)
        {
            if (!_crazying)
            {
                return;
            }

            if (buffPre == null || mon == null) return;

            // A prefab carrying Game_RoleBuff is applied as a buff, after the same-named buff is
            // cleared. Any other prefab is treated by its name as a passive or special skill,
            // which is first cleared to null and then set again.
            if (buffPre.GetComponent<Game_RoleBuff>() != null)
            {
                mon.delBuff(buffPre.name);
                mon.addBuff(buffPre, mon);
            }
            else
            {
                string psName = buffPre.name;
                mon.SetPassiveOrSPSkill(psName, null);
                mon.SetPassiveOrSPSkill(psName, psName);
            }
        }

        private void CheckFloor(int floor)
        {
            // With floorStep 10 this triggers on floors 0, 10, 20 and so on; a floorStep of 0
            // would throw on the modulo.
            if (floor % floorStep == 0)
            {
                // Stopping the running window first means each trigger restarts a full crazyTime
                // period instead of ending at the earlier timer.
                StopAllCoroutines();
                StartCoroutine(DoCrazy());
            }
        }

        private IEnumerator DoCrazy()
        {
            _crazying = true;
            yield return new WaitForSeconds(crazyTime);
            _crazying = false;
        }
    }

    public class SCTFixFireAffix : ASCTAffix
    {
        /// <summary>
        /// Maps each grid to the area spawned on it, so a grid holds at most one live area.
        /// </summary>
        Dictionary<Game_TileMap_Grid, GameObject> _areaDict = new Dictionary<Game_TileMap_Grid, GameObject>();

        public RefGameObject areaPre;

        public override void Use()
        {
            StopAllCoroutines();
            StartCoroutine(coFire());
        }

        IEnumerator coFire()
        {
            // Runs once per frame and ends on its own once rwInst is gone or is no longer a trial
            // level.
            while (Game_Level.rwInst && Game_Level.rwInst is Game_Level_SC_Trial)
            {
                if (GameRolesManager.rwPlayer && !GameRolesManager.rwPlayer.condition_isMoving())
                {
                    Game_TileMap_Grid grid = Game_TileMap.getStandGrid(GameRolesManager.rwPlayer.rTrans.position);
                    // The first still frame on a grid spawns an area there. If that area is later
                    // destroyed, Unity's null check removes the entry, so a following still frame
                    // can spawn a new one.
                    if (!_areaDict.ContainsKey(grid))
                    {
                        _areaDict.Add(grid,genArea(grid.rCenterPos));
                    }
                    else if(_areaDict[grid]==null)
                    {
                        _areaDict.Remove(grid);
                    }
                }
                yield return null;
            }
        }

        private GameObject genArea(Vector3 pos)
        {
            var area = GameObject.Instantiate(areaPre.loaded, pos, Quaternion.identity);
            return area;
        }
    }

    public class SCTFixTrapAffix : ASCTAffix
    {
        public RefGameObject trap;
        public int maxCount = 40;
        public int floorStep = 10;

        List<GameObject> _traps = new List<GameObject>();

        public override void Use()
        {
            base.Use();

            Game_Level_SC_Trial level = Game_Level.rwInst as Game_Level_SC_Trial;
            CheckFloor(level.floor);
            level.onGoToNewFloorEvent += CheckFloor;
        }

        private void CheckFloor(int floor)
        {
            if (floor % floorStep == 0)
            {
                var prefab = trap.loaded;

                // Stepping i back after RemoveAt keeps the loop on the element that shifted into
                // the removed slot.
                for (int i = 0; i < _traps.Count; i++)
                {
                    if (_traps[i] == null)
                    {
                        _traps.RemoveAt(i);
                        i--;
                    }
                }

                // Only the shortfall is spawned: with maxCount 40 and 12 surviving traps, 28 new
                // ones are placed.
                int dropCount = maxCount - _traps.Count;
                List<Game_TileMap_Grid> nodeList = new List<Game_TileMap_Grid>();
                for (int i = 0; i < dropCount; i++)
                {
                    // The filter rejects grids already chosen in this round, so new traps land on
                    // distinct grids; the grids of surviving traps are not excluded.
                    Game_TileMap_Grid grid= Season6.S6MapUtil.RandGetPos(Game_Level.rwInst.rEndMap,node=> {
                        if (nodeList.Contains(node))
                        {
                            return false;
                        }
                        return true;
                    });
                    nodeList.Add(grid);
                    GameObject obj = Object.Instantiate(prefab, Game_Level.rwInst.rEndMap.transform);
                    obj.transform.position = grid.rCenterPos.fitOnTerrain();
                    _traps.Add(obj);
                }
            }
        }
    }

    public class SCTAddShieldAffix : ASCTAffix
    {
        public int value = 2000;
        public override void Use()
        {
            Game_Level_SC_Trial level = Game_Level.rwInst as Game_Level_SC_Trial;
            level.AddShield(value);
        }
    }


    /// <summary>
    /// 清场并加护盾
    /// </summary>
    public class SCTClearNearEnemiesAffix : ASCTAffix
    {
        public float dis = 20;
        public override void Use()
        {
            if (Game_Level.rwInst.rPlayer == null) return;
            Vector3 pos = Game_Level.rwInst.rPlayer.transform.position;
            // Comparing squared lengths avoids a square root; with dis 20 the bound is 400.
            float sqrdis = dis*dis;//用距离计算比较快
            List<Game_Role> needKillRole = new List<Game_Role>();
            // Targets are gathered first and killed in a second loop, which checks each one again
            // because it may no longer be alive by then.
            foreach (var item in Game_Role.rTeam_1)
            {
                if (item == null || !item.rIsAlive) continue;
                if (Vector3.SqrMagnitude(item.transform.position - pos) <= sqrdis)
                {
                    needKillRole.Add(item);
                }
            }

            Game_Level_SC_Trial level = Game_Level.rwInst as Game_Level_SC_Trial;
            float shieldvalue = 0;
            float progress = 0;
            foreach (var role in needKillRole)
            {
                if (role == null || !role.rIsAlive) continue;
                role.kill();
                Game_Event.onRoleKilled(null, role);
                float val;
                // Shield per kill is read from config by kind (special, normal or elite) and
                // scaled by shieldGetMul. For example, three normal kills at 100 each with a
                // multiplier of 1.5 give 450, and the total is truncated to int when it is added.
                if (level.monCreator.IsSpecialMon(role))
                {
                    val = (float)SingletonConfig<SCTrialConfig>.instance.data.specialMonSet.shieldAddPerMon;
                }
                else
                {
                    val = role.rwMonType == MonType.Normal ? (float)SingletonConfig<SCTrialConfig>.instance.data.shieldAddPerMon : (float)SingletonConfig<SCTrialConfig>.instance.data.shieldAddPerElite;
                }
                shieldvalue += val * level.shieldGetMul;
                progress += level.progressPerMon;
            }
            level.AddShield((int)shieldvalue);
            level.AddExtraProgress(progress);
            SCTKillAllEffect.Create();
        }
    }

    /// <summary>
    /// 双倍护盾加速获得时间
    /// </summary>
    public class SCTDoubleGetShieldAffix : ASCTAffix
    {
        public float time = 60;
        public override void Use()
        {
            Game_Level_SC_Trial level = Game_Level.rwInst as Game_Level_SC_Trial;
            level.DoubleGetShield(time);
        }
    }

    /// <summary>
    /// 加速推进加成
    /// 0.5表示 +50%
    /// </summary>
    public class SCTProgressAffix : ASCTAffix
    {
        public float value = 0.5f;
        public override void Use()
        {
            Game_Level_SC_Trial level = Game_Level.rwInst as Game_Level_SC_Trial;
            level.AddExtraProgress(value);
        }
    }
}
