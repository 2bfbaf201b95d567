/*
 * Spawns summons at a position passed with the trigger. fire stores the first extra datum as
 * _exPos (zero when absent) and restarts the coroutine. After one frame, the coroutine checks that
 * the point's stand grid is free and falls back to other positions when it is not. Each spawn
 * evicts the oldest queued summon once the summon limit is reached; if _summonEndClip is set, the
 * evicted summon plays it before deletion.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine.Unity;
using UnityEngine;
using static JalmeDex.Ex;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_ExPos : Game_RoleSkillEvt_Summon
    {
        private Vector3 _exPos;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_skill == null)
                _skill = GetComponent<Game_RoleSkill>();
            _exPos = exData.getVal(0, Vector3.zero);
            StopAllCoroutines();
            StartCoroutine(coSummon(key, role, target, skill));
        }

        private IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            // summonMax is read before the one-frame wait, and the per-cast count after it.
            int summonMax = Ex.getPropInt(skill.rRunData,eRoleSkillPropType.summon,true);
            yield return null;
            int summonPerCast = _summonPerCast.max(1) + Ex.getPropInt(skill.rRunData,eRoleSkillPropType.summon_num,true);         //每次释放数

            //召唤总量
            _summonPerTotal = summonPerCast;

            Vector3 summonPos = _exPos;
            // Fallback chain: the given point, then a move position from the caster toward it
            // snapped to terrain, then the caster's own spot.
            if(Ex.isBlocked(Game_TileMap.getStandGrid(summonPos)))
            {
                summonPos = role.rTrans.position.findMovePos(summonPos);
                summonPos = summonPos.fitOnTerrain();
                if(Ex.isBlocked(Game_TileMap.getStandGrid(summonPos)))
                    summonPos = role.rTrans.position.fitOnTerrain();
            }

            //清理弹幕
            reListSummons();
            for(int i = 0;i < summonPerCast;i++)
            {
                //清理过多弹幕 liuzi_shadow
                if (_summonList.First != null && _summonList.Count >= summonMax)
                {
                    var del_role = _summonList.First.Value;
                    _summonList.RemoveFirst();
                    if (del_role != null)
                    {
                        // With an end clip set, the evicted summon has rAi.to() called and its
                        // actions stopped, and it is deleted only when the clip completes. The
                        // null check inside the callback covers a role destroyed in the meantime.
                        if(_summonEndClip.isNotNull())
                        {
                            if(del_role.rAi != null)
                                del_role.rAi.to();
                            del_role.actionStop();
                            del_role.changeAni(_summonEndClip,false,false).Complete += (e)=>
                            {
                                if(del_role != null)
                                    del_role.del();
                            };
                        }
                        else
                            del_role.del();
                    }
                }
                //角色死亡  退出循环
                if (role == null || !role.rIsAlive)
                    break;
                //召唤弹幕
                createNewSummon(summonPos, role, skill);
                //进场间隔
                if (rEnterInv > 0.0f)
                    yield return new WaitForSeconds(rEnterInv);
            }
        }
    }
}
