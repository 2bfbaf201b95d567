/*
 * Base for skill events that summon copies of a target role. Its fire does nothing, so summoning
 * happens only when a subclass calls Summon. Summon takes the target's summon skill and that
 * skill's Game_RoleSkillEvt_Summon, loads a prefab named after the target, and tries one spawn per
 * direction spread evenly around the target. When the live count reaches the limit, the oldest
 * summon is deleted before the next is made. createNewSummon spawns a role, registers it and
 * applies buffs. _summonList holds the summons, and OnDestroy deletes them.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ExSummon : Game_RoleSkillEvt
    {
        [SerializeField] 
        private RefGameObject[] _buffs;
        [SerializeField] 
        private RefGameObject[] _checkNumBuffs;

        private Game_Role _role;
        private Game_RoleSkill _skill;
        /// <summary>
        /// Summons in creation order; index 0 is the oldest and is evicted first.
        /// </summary>
        protected List<Game_Role> _summonList = new List<Game_Role>();
        
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }

        private void OnDestroy()
        {
            _role.removeCell(this);
            foreach (var summon in _summonList)
            {
                if (summon!=null)
                {
                    summon.del();
                }
            }
            _summonList.Clear();
        }
        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }

        protected void Summon(Game_Role target, Game_RoleSkill skill)
        {
            if (target == null) return;
            //------取技能sp占位-----
            var summonSkill = target.rwSummonSkill;
            if (summonSkill == null) return;
            var evt = summonSkill.GetComponent<Game_RoleSkillEvt_Summon>();
            if (evt == null) return;
            var summonPfb = ResLoader.Load<GameObject>("pfb/role/" + target.name);
            // The limit comes from the skill's summon property, raised to at least 1, then lowered
            // to the value Vals.Inst.checkSkillPropVal returns for it.
            int summonMaxNum = CommonCode.Ex.max(Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon), 1);
            summonMaxNum = CommonCode.Ex.min(summonMaxNum, (int) Vals.Inst.checkSkillPropVal(summonMaxNum, eRoleSkillPropType.summon));
            
            // One summon plus one more per point of summon_num.
            int targetNum = 1 + Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summon_num);
            var basePos = target.rTrans.position;
            float distanceToWallCenter = target.rMisc._colSize;
            // Example: 3 summons give 120 degrees. The first uses the target's facing, the next
            // ones are rotated by -120 and then -240 degrees.
            float per_dir_angle = 360f / targetNum;
            var runDir = target.rwDir;
            // Drops destroyed summons first, so the limit check counts only those still present.
            Game_ExFunc.removeNull(_summonList);

            for (int i = 0; i < targetNum; i++)
            {
                if (i!=0)
                {
                    runDir = runDir.rotateY(-per_dir_angle);
                }
                // Aims half the target's collision size out along the direction, then stops at the
                // first blocking point on that line.
                var mid2 = basePos + runDir * distanceToWallCenter / 2.0f;
                var selfPos = Game_ExFunc.findLineBlockedPos(basePos, mid2);
                selfPos = Game_ExFunc.fitOnTerrain(selfPos);
                // A blocked spot gets one fallback search. If that is also blocked, this direction
                // is skipped and no summon is made for it.
                if (Game_TileMap.getStandGrid(selfPos).isBlocked())
                {
                    selfPos = Game_ExFunc.findMovePos(basePos, selfPos);
                    selfPos = Game_ExFunc.fitOnTerrain(selfPos);
                    if (Game_TileMap.getStandGrid(selfPos).isBlocked())
                    {
                        continue;
                    }
                }

                // Deleting the oldest before creating keeps the list at or below summonMaxNum on
                // this path.
                if (_summonList.Count>0 && _summonList.Count>=summonMaxNum)
                {
                    var oldSummon = _summonList[0];
                    _summonList.RemoveAt(0);
                    if (oldSummon!=null)
                    {
                        oldSummon.del();
                    }
                }

                createNewSummon(selfPos, _role, summonSkill, evt, summonPfb);
                // After each new summon, every tracked summon gets each _checkNumBuffs buff again.
                // The number of configured buffs is passed in the slot the other addBuff calls
                // here use for power.
                if (_checkNumBuffs.Length>0 && _summonList.Count>0)
                {
                    var skillBuffTime = Ex.getProp(_skill.rRunData, eRoleSkillPropType.buff_time);
                    foreach (var summon in _summonList)
                    {
                        foreach (var refBuff in _checkNumBuffs)
                        {
                            summon.addBuff(refBuff.loaded, _role, _skill, _checkNumBuffs.Length, skillBuffTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns one summon for the caster, tracks it, and applies the summon skill's setup and
        /// buffs; returns the new role.
        /// </summary>
        protected virtual Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill,
            Game_RoleSkillEvt_Summon evt, GameObject summonPfb)
        {
            var targetRole = Game_ExFunc.generateSummon(summonPfb, position, role, skill);
            targetRole.addCell(this);
            _summonList.Add(targetRole);
            // Passive summon skills also keep the summon in their own rSummonRoleList.
            if (skill.rSkillType == eRoleSkillType.passvie)
            {
                skill.rSummonRoleList.AddLast(targetRole);
            }
            // The exist timer starts only when the summon event has a lifetime above 0.001.
            if (evt.rExistTime > 0.001f)
            {
                evt.doExistTime(role, targetRole, skill);
            }

            evt.summonEnter(targetRole, position, role, _skill);
            
            // Applies caster-derived buffs, then the level's buffs and skills, before the _buffs
            // list, which is added with power 0.
            Game_ExFunc.calculateBuff(targetRole, role, skill);
            Game_Level.rwInst.addLevelBuff(targetRole);
            Game_Level.rwInst.addLevelSkill(targetRole);
            if (_buffs.Length>0)
            {
                var skillBuffTime = Ex.getProp(_skill.rRunData, eRoleSkillPropType.buff_time);
                foreach (var refBuff in _buffs)
                {
                    targetRole.addBuff(refBuff.loaded, _role, _skill, 0, skillBuffTime);
                }
            }

            return targetRole;
        }
    }
}
