/*
 * Spawns new roles around the target from the prefab loaded at pfb/role/ plus the target's name,
 * and adds them to the summon list of the target's own summon skill. fire places _sumNum points on
 * a circle around the target and evicts the oldest summon whenever the list is at its cap.
 * createNewSummon then creates each summon and registers it with the lists, lifetime, buffs and
 * level effects.
 */
using DG.Tweening;
using UnityEngine;

using Sirenix.OdinInspector;

using JalmeDex;
using LitJson;
using CommonCode;

namespace JalmeDex
{
	/// <summary>
/// 替换召唤物技能组件.
/// </summary>
	public class Game_RoleSkillEvt_ReSummon : Game_RoleSkillEvt
	{
		/// <summary>
		/// Number of points tried per fire; blocked points are skipped, so fewer summons may
		/// appear.
		/// </summary>
		[SerializeField] private int 		_sumNum;
		/// <summary>
		/// Event key fired on the owning skill each time an old summon is evicted to respect the
		/// cap.
		/// </summary>
		[SerializeField] private string 	_maxFire;

		Game_Role			_role;
		Game_RoleSkill		_skill;

		void Start() {
			_skill	= GetComponent<Game_RoleSkill>();
			_role	= _skill.rRole;
			
			_role.addCell(this);
		}

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{			
			if(target == null) return;

			var skill2 = target.rwSummonSkill;
			if(skill2 == null) return;

			var evt2 = skill2.GetComponent<Game_RoleSkillEvt_Summon>();
			if(evt2 == null) return;

			var listSummon	= evt2.rSummonList;
			var pfbEnemy	= ResLoader.Load<GameObject>("pfb/role/" + target.name);			
			// The cap is the summon property of the target's summon skill, raised to at least 1
			// and then lowered to what Vals allows; property 0 gives a cap of 1.
			var r			= CommonCode.Ex.max(Ex.getPropInt(skill2.rRunData, eRoleSkillPropType.summon), 1);
			r				= CommonCode.Ex.min(r, (int)Vals.Inst.checkSkillPropVal(r, eRoleSkillPropType.summon));
						
			var curPosition = target.rTrans.position;			
			var size = target.rMisc._colSize;
			// Angular step: with _sumNum 4 it is 90, so points lie along rwDir and at -90, -180
			// and -270 degrees from it, each size/2 from the target.
			var dAng = 360f / _sumNum;
			var newTug = target.rwDir;
			for (int i = 0; i < _sumNum; ++i) {
				if(i != 0) newTug = newTug.rotateY( - dAng);

				var posNext = curPosition + newTug * size / 2f;
				posNext = Game_ExFunc.findLineBlockedPos(curPosition, posNext, 1f);
				posNext = Game_ExFunc.fitOnTerrain(posNext, float.MinValue);
			
				// 瞬移不了.
				if(Ex.isBlocked(Game_TileMap.getStandGrid(posNext))) {
					posNext = Game_ExFunc.findMovePos(curPosition, posNext, 1f);
					posNext = Game_ExFunc.fitOnTerrain(posNext, float.MinValue);

					// 瞬移不了.
					if(Ex.isBlocked(Game_TileMap.getStandGrid(posNext))) continue;
				}

				// 如果召唤物超过数量，则移除最早的一个。
				if(listSummon.First != null && listSummon.Count >= r) {
					// Only one summon is evicted per new one, so a full list keeps its size as
					// summons are swapped in.
					var sum1 = listSummon.First.Value;
					listSummon.RemoveFirst();
					
					if(sum1 != null) {
						sum1.del();
					}
					
					if(_maxFire.isNotNull()) {
						_skill.fireEvts(_maxFire, role, target, skill, exData);
					}
				}
				
				createNewSummon(posNext, role, skill2, evt2, pfbEnemy);
			}
        }   // public override void fire(string key, Game_Role role, Game_Role target, ...)

		
		/// <summary>
        /// 产生召唤物。
        /// </summary>
        /// <returns></returns>
        protected virtual Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill, Game_RoleSkillEvt_Summon evt, GameObject summonPfb)
		{
            var newSum = Game_ExFunc.generateSummon(
                summonPfb,
                position,
                role,
                skill
			);
			
			// 存一份段.
			newSum.addCell(this);
            evt.rSummonList.AddLast(newSum);

            // 角色技能召唤列表
            if (eRoleSkillType.cast == skill.rSkillType) 
                skill.rSummonRoleList.AddLast(newSum);
            
            // 存在时间 > 0， 则销毁.
			if(evt.rExistTime > 0.001f) {
				evt.doExistTime(role, newSum, skill);
			}

			evt.summonEnter(newSum, position, role, skill);

			Game_ExFunc.calculateBuff(newSum, role, skill);
			Game_Level.rwInst.addLevelBuff(newSum, true);
			Game_Level.rwInst.addLevelSkill(newSum, true);

            return newSum;
        }   // protected virtual Game_Role createNewSummon(Vector3 position, ...)
	}
}
