/*
 * Kills a living target outright and spreads its debuffs to the units around it. fire gathers
 * every buff tagged "debuff" by loading its prefab from _buffPath plus the buff key, keeping the
 * poison damage for each prefab. It then plays AOE and death effects, sets hp to 0 and runs the
 * dead event. If debuffs were found, fxShow flies an effect from the target's old centre to each
 * unit in the radius, and on arrival hitFun reapplies the buffs.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using JalmeDex;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_PassBuff : Game_RoleSkillEvt
	{
		const string _buffPath = "pfb/buff/";

		[SerializeField]
		RefGameObject _aoePfb = null;

		[SerializeField]
		RefGameObject _fxPfb = null;

		[SerializeField]
		RefGameObject _deadFxPfb = null;

		[SerializeField]
		RefGameObject _hitFxPfb = null;

		[SerializeField]
		AnimationCurve _flySpeedCurve;

		[SerializeField]
		float _flyHeight;

		[SerializeField]
		AnimationCurve _flyHeightCurve;

		[SerializeField]
		float _flyTime;

		public	override void		fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[ ] exData )
		{
			if(target == null || !target.rIsAlive)
				return;

			// This is captured before the kill because every flight starts from here.
			Vector3 flyPos = target.rCenterPos;
			//处理buff
			var buffList = new List<GameObject>(3);
			var poisonBuffDic = new Dictionary<GameObject, float>();

			var buffDic = target.getBuffs();
			foreach (System.Collections.DictionaryEntry entry in buffDic)
			{
				var buff = entry.Value as Game_RoleBuff;
				if (buff.rBuffTag.hasMatchWords("debuff", ' '))
				{
					var go = ResLoader.Load<GameObject>(_buffPath + entry.Key.ToString());
					if (buff.gameObject.GetComponent<Game_RoleBuff_SpPoisonDamage>() != null)
					{
						// Poison buffs carry their current damage, which is later sent to the new
						// copy through msg_spPoisonDamage.
						poisonBuffDic.Add(go, buff.gameObject.GetComponent<Game_RoleBuff_SpPoisonDamage>().getDamage());
					}
					else
					{
						buffList.Add(go);
					}
				}
			}

			//处理特效//

			var deadPos = target.rTrans.position.fitOnTerrain();
			var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
			if (_aoePfb.loaded != null)
				Game_ExFunc.instFxAOE(skill.getRepFx(_aoePfb).loaded, radius, deadPos);

			//死亡爆破特效
			if (_deadFxPfb.loaded != null)
				Game_ExFunc.instFxHit(skill.getRepFx(_deadFxPfb).loaded, target, role);

			//直接杀死目标
			Ex.setProp(target.getFData(), eRolePropType.rtHp, 0, false);
			Game_Event.processDead(role, target, skill);

			if (buffList.Count<1 && poisonBuffDic.Count<1)
				return;

			System.Action<Game_Role> hitFun = (hitOne) => {
				// The buff transfer sits inside this check, so with no hit effect loaded nothing
				// is passed.
				if (_hitFxPfb.loaded != null)
				{
					var repHitFx = skill.getRepFx(_hitFxPfb);
					var fx = GameObject.Instantiate<GameObject>(repHitFx.loaded, hitOne.rCenterPos, Quaternion.identity).GetComponent<Game_Fx>();
					// Keeps the hit effect on the moving unit for 0.3 s before ending it.
					DOTween.To(() => 0f, (val) => {
						fx.transform.position = hitOne.rCenterPos;
					}, 1f, 0.3f).OnComplete(() => {
						fx.end();
					});

					buffList.ForEach(buff => {
						hitOne.addBuff(buff, role, skill);
					});

					foreach (var poisonBuff in poisonBuffDic.Keys)
					{
						var poison = hitOne.addBuff(poisonBuff, role, skill);
						if (poison != null)
							poison.onMsg("msg_spPoisonDamage", poisonBuffDic[poisonBuff], poison);
					}
				}
			};

			skill.checkArea(role, radius, target.rTrans.position, null, (hitOne, hitList) => {
				fxShow(skill, flyPos, hitOne, hitFun); 
			});
		}

		void fxShow(Game_RoleSkill skill, Vector3 startPos, Game_Role target, System.Action<Game_Role> hitFun)
		{
			var repFlyFx = skill.getRepFx(_fxPfb);
			var fx = GameObject.Instantiate<GameObject>(repFlyFx.loaded, startPos, Quaternion.identity).GetComponent<Game_Fx>();
			var backPos = target.rCenterPos;
			// With linear easing, val is the fraction of _flyTime elapsed. The end point follows
			// the target for as long as the target exists.
			DOTween.To(()=> 0f, (val) => {
				if (target != null)
				{
					backPos = target.rCenterPos;
				}

				//根据速度曲线计算位置//
				var targetPos = startPos + (backPos - startPos) * _flySpeedCurve.Evaluate(val);

				//根据高度曲线计算高度//
				targetPos.y = startPos.y + (backPos.y - startPos.y) * _flyHeightCurve.Evaluate(val);

				fx.transform.position = targetPos;

			}, 1f, _flyTime).SetEase(Ease.Linear).OnComplete(()=> {
				if(fx != null)
					GameObject.Destroy(fx.gameObject);

				// Units that died during the flight receive nothing.
				if(target != null && target.rIsAlive)
					hitFun(target);
			});
		}

	}
}
