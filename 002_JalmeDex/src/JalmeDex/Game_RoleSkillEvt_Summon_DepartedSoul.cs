/*
 * Spawns summons around enemies found near the caster, near its target or near a portal point,
 * with a per-enemy cooldown. fire takes the portal point from the first extra datum and restarts
 * the coroutine. After one frame the coroutine queries enemies around a raised center. For each
 * living enemy that is not on cooldown, it places the per-cast count of summons on a ring around
 * that enemy. _dicRoleCd persists between casts, so an enemy used in one cast is skipped in later
 * casts until its time passes.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_DepartedSoul : Game_RoleSkillEvt_Summon
    {
        [SerializeField]
        private bool _isRolePos = true;         //召唤在角色位置
        [SerializeField]
        private float _cd;                      //召唤cd
        /// <summary>
        /// Maps each enemy to the Time.time from which it may again spawn summons; expired entries
        /// are removed when they are met.
        /// </summary>
        protected Dictionary<Game_Role, float> _dicRoleCd = new Dictionary<Game_Role, float>();
        [SerializeField]
        private float _distance = 0f;            //召唤距离
        [SerializeField]
        private bool _exceededNumStop;          //超过中止上限

        private void Awake()
        {
            // Appends the portal key to _onKey; coSummon compares the key with _key_portal to
            // choose the search center.
            _onKey += " portal";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_skill == null)
                _skill = GetComponent<Game_RoleSkill>();
            _portalPos = exData.getVal(0, Vector3.zero);
            // Stopping coroutines first cancels any earlier cast still waiting on the entry
            // interval.
            StopAllCoroutines();
            StartCoroutine(coSummon(key, role, target, skill));
        }

        private IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            int summonMax = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon, true);
            //场上召唤物达到上限
            if (_exceededNumStop && _summonList.Count >= summonMax)
            {
                yield break;
            }
            yield return null;
            //范围半径
            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
            //角色位置
            Vector3 role_pos = role.transform.position;
            // When the caster position is not used, a target is required; without one the cast
            // ends.
            if(!_isRolePos)
            {
                if (target == null)
                    yield break;
                else
                    role_pos = target.transform.position;
            }
            //找位置防止飞在空中
            Vector3 test_pos = key == _key_portal ? _portalPos : role_pos;
            // Raises the query center by four radii: with a radius of 2, it sits 8 units above the
            // ground point.
            test_pos.y += radius * 4;
            var list = skill.getTargetListByArea(role.getOppositeLayerE(), radius, test_pos);
            if (list.Length == 0)
                yield break;
            
            //每次释放数
            int summonPerCast = _summonPerCast.max(1) + Ex.getPropInt(_skill.rRunData,eRoleSkillPropType.summon_num,true);
            foreach (var i in list)
            {
                if (i == null || !i.rIsAlive)
                    continue;
                //cd检查
                if (_cd > 0 && _dicRoleCd.ContainsKey(i))
                {
                    // A cooldown still in the future skips this enemy; an expired one is dropped.
                    if (_dicRoleCd[i] > Time.time)
                        continue;
                    else
                        _dicRoleCd.Remove(i);
                }
                Vector3 mypos = Vector3.one;
                Vector3 role_position = i.transform.position.fitOnTerrain();
                Vector3 p_dir = i.rwDir;
                float colSize = i.rMisc._colSize;

                //循环、召唤
                //召唤预设资源
                for (int num = 0;num < summonPerCast;num++)
                {
                    //场上召唤物达到上限
                    if (_exceededNumStop && _summonList.Count >= summonMax)
                    {
                        yield break;
                    }
                        
                    //清理过多弹幕 departed_soul
                    if (_summonList.Count > 0 && _summonList.Count >= summonMax)
                    {
                        var del_role = _summonList.First.Value;
                        _summonList.RemoveFirst();
                        if (del_role != null)
                            del_role.del();
                    }

                    // Tries ten 36-degree steps around the enemy, starting at step (num % 10) + 1,
                    // at a distance of collider size plus _distance. For num 0 the first try is at
                    // 36 degrees. The first valid standing spot wins.
                    for (int j = num;j < num + 10;j++)
                    {
                        mypos = role_position + p_dir.rotateY(36f * (j % 10 + 1)) * colSize + _distance * p_dir.rotateY(36f * (j % 10 + 1));
                        if (mypos.checkStandPosValid())
                            break;
                    }
                    // If no ring spot is valid, a move position toward the caster is searched from
                    // the last tried spot.
                    if(!mypos.checkStandPosValid())
                        mypos = Game_ExFunc.findMovePos(mypos, role.rTrans.position, 1.0f);

                    //召唤一次
                    createNewSummon(mypos, role, skill);
                }   
                //重置cd
                if (_dicRoleCd.ContainsKey(i))
                    _dicRoleCd[i] = Time.time + _cd;
                else
                    _dicRoleCd.Add(i, Time.time + _cd);

                //进场间隔
                if (rEnterInv > 0.0f)
                    yield return new WaitForSeconds(rEnterInv);
            }
        }
    }
}
