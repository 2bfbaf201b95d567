/*
 * Summons S7 power towers around the level's birth position, or around the caster on other levels.
 * Where possible, each tower is snapped onto a cell taken from a configured grid list. Each tower
 * is marked as a boss and given the configured level, quality and power. When the skill's summon
 * cap is reached, the oldest summon is deleted before a new one is added. Every tower created is
 * also kept in _towerList, which is deleted when this component is destroyed or the summoner dies.
 */
using CommonCode;


using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 能力塔 召唤 S7
    /// </summary>
    public class Game_RoleSkillEvt_Summon_S7PowerTower : Game_RoleSkillEvt_Summon
    {
        /// <summary>
        /// _lv, _quality and _power are passed unchanged to setLv on every tower.
        /// </summary>
        [SerializeField]
        private int _lv; //品阶
        [SerializeField]
        private int _quality; //白金钻黑
        [SerializeField]
        private float _power; //扰动分析
        /// <summary>
        /// Tile-map cell coordinates, with x in the x component and z in the y component.
        /// </summary>
        [SerializeField]
        private List<Vector2> _gridList;

        /// <summary>
        /// Deletes every tower still in _towerList when this component is destroyed; entries that
        /// test false are skipped.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            foreach (var item in _towerList)
            {
                if (item)
                {
                    item.del();
                }
            }
        }

        //能力塔
        private List<Game_Role> _towerList = new List<Game_Role>();

        protected override IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            Game_Level level = Game_Level.rwInst;
            if (level == null)
                yield break;
            Vector3 rolePos = level is Season7.Game_Level_S7 ? (Game_Level.rwInst as Season7.Game_Level_S7).vsRoleBirthPos : role.rTrans.position;
            Game_Role summoner = role;
            int summonMax = Mathf.Max(Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon, true), 1);
            // A random start offset into _gridList, so separate casts begin at different cells;
            // with an empty list it is 0.
            int randStartIndex = Random.Range(0, _gridList.Count);
            Vector3 dir = summoner.rwDir;
            // Uses the configured count plus summon_num, or summonMax when _summonAllCast is set,
            // clamped to summonMax.
            int summonPerCast = Mathf.Max(_summonPerCast, 1) + Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon_num, true);

            if (_summonAllCast)
            {
                summonPerCast = summonMax;
            }
            summonPerCast = Mathf.Min(summonPerCast, summonMax);
            _summonPerTotal = summonPerCast;

            // One random angle is drawn per cast. Every summon after the first is rotated by that
            // same angle from the original facing, so they all share one direction, while the
            // first summon uses the facing itself.
            float angle = CommonCode.Ex.rand(0f, 360f);
            Vector3 initDir = dir;
            reListSummons();
            for (int i = 0; i < summonPerCast; i++)
            {
                if (i != 0)
                {
                    initDir = CommonCode.Ex.rotateY(dir, angle);
                }

                Vector3 summonPos = rolePos + (initDir * _summonDisToCaster);
                // This grid is read at the unadjusted position; it is the one tested for blocking
                // and used for the cell lookup below.
                Game_TileMap_Grid grid = Game_TileMap.getStandGrid(summonPos);
                if (!_summonIsFly)
                {
                    summonPos = Game_ExFunc.findLineBlockedPos(rolePos, summonPos, 1f);
                    summonPos = Game_ExFunc.fitOnTerrain(summonPos);
                    if (Ex.isBlocked(grid))
                    {
                        //阻挡
                        summonPos = Game_ExFunc.findMovePos(rolePos, summonPos, 1f);
                        summonPos = Game_ExFunc.fitOnTerrain(summonPos);
                        grid = Game_TileMap.getStandGrid(summonPos);
                        if (Ex.isBlocked(grid))
                        {
                            // A slot that is still blocked after findMovePos gets no tower.
                            continue;
                        }
                    }
                }

                // Example: with 4 cells and start offset 2, summons 0 to 3 get cells 2, 3, 0 and
                // 1. A tower goes to its cell's centre when the map has that cell; otherwise it
                // keeps the computed position.
                if (_gridList.Count > 0)
                {
                    int x = (int)_gridList[(i + randStartIndex) % _gridList.Count].x;
                    int z = (int)_gridList[(i + randStartIndex) % _gridList.Count].y;
                    var g = grid != null ? grid.rMap.getGrid(x, z) : null;
                    if (g != null)
                    {
                        summonPos = g.rCenterPos;
                    }
                }

                // At the cap, the oldest summon is removed from _summonList and deleted before the
                // next tower is created.
                if (_summonList.First != null && _summonList.Count >= summonMax)
                {
                    Game_Role item = _summonList.First.Value;
                    _summonList.RemoveFirst();
                    if (item != null)
                        item.del();
                }

                if (summoner == null || !summoner.rIsAlive)
                {
                    break;
                }
                Game_Role ability = createNewSummon(summonPos, summoner, _skill);

                // Every tower is added to _towerList, including towers later evicted at the cap,
                // so cleanup deletes only those that still test true.
                _towerList.Add(ability);
                ability.rMisc._roleType = eRoleType.boss;
                ability.setLv(_lv, _quality, _power);
                if (rEnterInv > 0f)
                {
                    yield return new WaitForSeconds(rEnterInv);
                }
            }

            // Each cast adds another death handler, which deletes every listed tower when the
            // summoner dies.
            summoner.rEvtManager._onDead += (killer, killSkill) =>
            {
                foreach (var item in _towerList)
                {
                    if (item)
                    {
                        item.del();
                    }
                }
            };
        }
    }
}
