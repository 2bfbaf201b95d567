/*
 * Spawns summons next to enemies found in an area around the caster, the target or a portal
 * position. fire stores the portal position from exData, cancels any running spawn coroutine and
 * starts a new one. The coroutine reads the summon limits, finds opposite-layer roles in range and
 * spawns either a fixed total cycled over them or a set number per role. It deletes the oldest
 * tracked summon whenever the limit is reached and searches up to ten angles for a standing spot.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace JalmeDex
{
    /// <summary>
    /// 技能事件：根据敌对目标召唤指定召唤物
    /// </summary>
    public class Game_RoleSkillEvt_Summon_WithEnermy : Game_RoleSkillEvt_Summon
    {
        #region Inspector

        /// <summary> 索敌中心是否取施法者位置，否则取目标位置 </summary>
        [SerializeField]
        private bool _isRolePos = true;

        #endregion
        #region 属性

        #endregion
        #region Unity API

        private void Awake()
        {
            // Adds the portal key to the keys this event reacts to.
            _onKey += " portal";
        }
        #endregion
        #region 自定义API

        /// <summary>
        /// 处理buff的交互
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="role">buff的拥有者</param>
        /// <param name="skill">释放该buff的技能</param>
        /// <param name="target">技能的目标</param>
        /// <param name="exData">附加数据</param>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_skill == null)
            {
                _skill = GetComponent<Game_RoleSkill>();
            }
            // exData[0] is read as the portal position, Vector3.zero when absent; it matters only
            // when the key is the portal key.
            _portalPos = CommonCode.Ex.getVal<Vector3>(exData, 0, Vector3.zero);
            // Stopping first keeps a single spawn run active, so a new fire aborts a run still
            // waiting between targets.
            StopAllCoroutines();
            StartCoroutine(coSummon(key, role, target, skill));
        }


        /// <summary>
        /// 技能攻击协程
        /// </summary>
        /// <param name="key"></param>
        /// <param name="role"></param>
        /// <param name="target"></param>
        /// <param name="skill"></param>
        /// <returns></returns>
        private IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            // The summon limit is read before the one-frame wait, while radius and targets are
            // read after it.
            int summonMax = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon, true);
            
            yield return null;
            float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
            Vector3 destPos = _isRolePos ? role.transform.position : target.transform.position;
            // The portal key moves the search centre to the stored portal position instead of the
            // caster or target.
            Vector3 garenteeCheckPos = key == _key_portal ? _portalPos : destPos;
            // The search point is raised by four radii; for example radius 2 lifts it by 8.
            garenteeCheckPos.y += radius * 4;
            reListSummons();
            Game_Role[] targets = skill.getTargetListByArea(
                Game_ExFunc.getOppositeLayerE(role), radius, garenteeCheckPos);
            if (targets.Length == 0)
            {
                // No enemies in range means no summons at all.
                yield break;
            }
            //召唤数放在数组外计算，以便支持外界是动态召唤
            int summonPerCast = 1 + Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon_num, true);
            // Total for per-target mode: with summon_num 1 and three targets this is 2 × 3 = 6.
            _summonPerTotal = summonPerCast * targets.Length;
            //召唤数量为技能召唤数量
            if (_summonAllCast)
            {
                // In all-cast mode the skill's summon limit is the total, and that many summons
                // are made. They cycle over the targets using i modulo the target count.
                _summonPerTotal = summonMax;
                for (int i = 0; i < _summonPerTotal; i++)
                {
                    Vector3 summonPos = Vector3.one;
                    Game_TileMap_Grid destGrid = null;
                    // The standing position is the cycled target's position fitted onto the
                    // terrain.
                    Vector3 normalPos = Game_ExFunc.fitOnTerrain(targets[i % targets.Length].transform.position, float.MinValue);
                    //清除最老的召唤物
                    if (_summonList.Count >= summonMax && _summonList.Count > 0)
                    {
                        // The first list entry is treated as the oldest and is removed before
                        // deletion; a null entry is only dropped from the list.
                        Game_Role role_clearOld = _summonList.First.Value;
                        _summonList.RemoveFirst();
                        if (null != role_clearOld)
                        {
                            role_clearOld.del();
                        }
                    }
                    //选网格
                    for (int tryGridNb = 0; tryGridNb < 10; tryGridNb++)
                    {
                        // Candidate spots lie 1 unit from the target at 36° steps, offset by the
                        // round i / targets.Length: with three targets, i = 4 and the first try
                        // give (1 + 0) % 10 × 36 + 36 = 72°.
                        summonPos = normalPos + Quaternion.Euler(0
                            , (i / targets.Length + tryGridNb) % 10 * 36 + 36, 0) * Vector3.right;
                        destGrid = Game_TileMap.getStandGrid(summonPos);
                        // A missing or blocked grid moves on to the next angle; after ten failures
                        // the last candidate is still used.
                        if (null == destGrid || destGrid.isBlocked())
                        {
                            continue;
                        }else
                        {
                            break;
                        }
                    }
                    createNewSummon(summonPos, role, skill);
                }
                yield break;
            }
            //按目标数量进行召唤
            foreach (var target_one in targets)
            {
                // Null or dead targets are skipped without spawning or waiting.
                if (target_one == null || !target_one.rIsAlive) continue;
                Vector3 summonPos = Vector3.one;
                Vector3 normalPos = Game_ExFunc.fitOnTerrain(target_one.transform.position, float.MinValue);
                // Offsets come from the target's facing scaled by its collider size, so larger
                // targets get summons placed farther out.
                Vector3 path = target_one.rwDir;
                float radiusOfTarget = target_one.rMisc._colSize;
                for (int i = 0; i < summonPerCast; i++)
                {
                    //清除最老的召唤物
                    if (_summonList.Count >= summonMax && _summonList.Count > 0)
                    {
                        Game_Role role_clearOld = _summonList.First.Value;
                        _summonList.RemoveFirst();
                        if (null != role_clearOld)
                        {
                            role_clearOld.del();
                        }
                    }
                    //选网格
                    for (int tryGridNb = 0; tryGridNb < 10; tryGridNb++)
                    {
                        // The angle for summon i and try n is (i + n) % 10 × 36 + 36, so i = 0
                        // starts at 36° and i = 2 at 108°.
                        summonPos = normalPos + path.rotateY((i + tryGridNb) % 10 * 36 + 36) * radiusOfTarget;
                        if (Game_ExFunc.checkStandPosValid(summonPos))
                        {
                            break;
                        }
                    }
                    // If none of the ten angles is standable, findMovePos is given the last
                    // candidate, the caster position and 1 to choose the spot.
                    if (!Game_ExFunc.checkStandPosValid(summonPos))
                    {
                        //召唤物 随机位置不静止状态下可能会有没找到可站立点的情况，需要对其指定站位点;
                        summonPos =Game_ExFunc.findMovePos(summonPos,role.rTrans.position, 1f);
                    }
                    createNewSummon(summonPos, role, skill);
                }

                // rEnterInv spaces out the targets; at 0 or less all targets are served in the
                // same frame.
                if (rEnterInv > 0)
                {
                    yield return new WaitForSeconds(rEnterInv);
                }
            }
        }
    }
    #endregion
    #region 工具类 组件 子类 值/引用类型

    #endregion
}
