/*
 * Copies summons that belong to the caster's other skills. The use check gathers living summons
 * from skill slots 1 to 6 that lie within the skill's radius into _copyList. The summon coroutine
 * then spawns a new role from each gathered summon's prefab at that summon's position. The use
 * check must run before coSummon, because it resets _index and refills _copyList, and coSummon and
 * createNewSummon both read them.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_Summon_CopySum : Game_RoleSkillEvt_Summon,IGame_RoleSkill_UseCondition
	{
		/// <summary>
		/// Effect spawned on each summon picked as a copy source during the use check; it is
		/// skipped when not loaded.
		/// </summary>
		[PfbSystem_RefGameObject(true)]
		[Header("----------")]
		[SerializeField]
		private RefGameObject _copyFxPfb;
		/// <summary>
		/// Buff added to every copy with the caster as its source; it is skipped when not loaded.
		/// </summary>
		[PfbSystem_RefGameObject(true)]
		[SerializeField]
		private RefGameObject _buffPfb;
        /// <summary>
        /// Clears and refills the copy list on every call, and returns false after a no-target hint
        /// when nothing qualifies. The number of sources is capped by the summon property, raised
        /// to at least 1. With a cap of 2 and three summons in range, the first two found in slot
        /// order are kept.
        /// </summary>
        bool IGame_RoleSkill_UseCondition.canUse(params object[] rawData)
        {
        	_index = 0;
        	_copyList.Clear();
        	int summonMax = Ex.getPropInt(_skill.rRunData,eRoleSkillPropType.summon,true).max(1);
        	var treeList = _role.rRtSkills;
        	for(int i = 0;i < 6;i++)
        	{
        		var tree = treeList.getVal(i + 1,null);
        		if(tree == null || tree == _skill ||tree.rSummonRoleCount == 0)
        			continue;
        		foreach(var role in tree.rSummonRoleList)
        		{
        			// Null, dead or out-of-radius summons are not copy sources.
        			if(role == null || !role.rIsAlive ||
                        Vector3.Distance(role.rTrans.position,_role.rTrans.position) > Ex.getProp(_skill.rRunData,eRoleSkillPropType.radius,true))
        				continue;
        			if(_copyList.Count >= summonMax)
        				continue;
        			
        			_copyList.Add(role);
        			
                    if (_copyFxPfb.loaded)
                        Game_ExFunc.instFx(_copyFxPfb.loaded,role.rTrans.position ,1);
        		}
        	}
        	if(_copyList.Count == 0)
        	{
        		Game_ExFunc.popHintMsg("no_copyTarget",_role.rHitPos,default,default,_role);
        		return false;
        	}
        	return true;
        }
        private List<Game_Role> _copyList = new List<Game_Role>();
        /// <summary>
        /// Advances once per copy and is used modulo the list size, so successive copies cycle
        /// through the gathered sources.
        /// </summary>
        private int _index = 0;
        protected override System.Collections.IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            Game_Role summoner = role;
            int summonMax = Ex.getPropInt(_skill.rRunData,eRoleSkillPropType.summon,true).max(1);
            int summonPerCast = _summonPerCast.max(1) + Ex.getPropInt(_skill.rRunData,eRoleSkillPropType.summon_num,true);         //每次释放数
            if(_summonAllCast)
                summonPerCast = summonMax;
            //重新计算单次召唤数和召唤总量
            summonPerCast = summonPerCast.min(summonMax).min(_copyList.Count);

            //召唤总量
            _summonPerTotal = summonPerCast;

            //清理弹幕
            reListSummons();
            // Each spawn first evicts and deletes the oldest queued summon once the queue reaches
            // the cap. The loop also stops if the summoner dies between spawns.
            for(int i = 0;i < summonPerCast;i++)
            {
                //清理过多弹幕 liuzi_shadow
                if (_summonList.First != null && _summonList.Count >= summonMax)
                {
                    var del_role = _summonList.First.Value;
                    _summonList.RemoveFirst();
                    if (del_role != null)
                        del_role.del();
                }
                //角色死亡  退出循环
                if (summoner == null || !summoner.rIsAlive)
                    break;
                //召唤弹幕
                createNewSummon(Vector3.zero, summoner, _skill);
                //进场间隔
                if (rEnterInv > 0.0f)
                    yield return new WaitForSeconds(rEnterInv);
            }
        }

        protected override Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            // The path and the source both use (_index + 1) modulo the list size before _index is
            // incremented, so they name the same role. With three sources and _index at 0, copies
            // take entries 1, 2, then 0.
            string resPath = string.Format("pfb/role/{0}", _copyList[(_index + 1) % _copyList.Count].name);    //召唤物路径
            var summonree = _copyList[(++_index) % _copyList.Count];
            if(summonree == null)
            	return null;
            // The position passed in is replaced by the source's current position.
            position = summonree.rTrans.position;
            // A failed load under pfb/role yields null and spawns nothing.
            var loadedRole = ResLoader.Load<Game_Role>(resPath);
            GameObject goModel = loadedRole != null ? loadedRole.gameObject : null;
            if (goModel == null)
                return null;

            var summon = Game_ExFunc.generateSummon(goModel, position, role, skill);
            //召唤队列
            _summonList.AddLast(summon);
            //召唤物添加召唤生命周期管理
            summon.addCell(this);
            //伤害异常清空召唤物
            if (_skill.rSkillType == eRoleSkillType.cast)
                _skill.rSummonRoleList.AddLast(summon);
            //存在时间
            if (_existTime > 0.001f)
                doExistTime(role, summon, null);
            //角色召唤物进场准备
            summonEnter(summon, position, role, skill);
            //计算角色数值
            Game_ExFunc.calculateBuff(summon, role, skill);
            //添加关卡buff
            Game_Level.rwInst.addLevelBuff(summon,true);
            //添加关卡技能
            Game_Level.rwInst.addLevelSkill(summon,true);
            //装载buff
            if(_buffPfb.loaded)
            	summon.addBuff(_buffPfb.loaded,_role,skill);
            return summon;
        }
	}
}
