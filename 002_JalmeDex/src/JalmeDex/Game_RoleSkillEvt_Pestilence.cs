/*
 * When a poisoned target is hit, spreads its remaining poison to nearby enemies. The leftover
 * damage of the target's buff_elem_poison is computed, and area and death effects play. Enemies of
 * the caster within the radius, other than the target, are then found. Each chosen enemy, or only
 * the nearest one when _isUseNearestTarget is set, gets a projectile effect flying from the
 * target. On arrival, the same poison buff prefab is added to that enemy along with the carried
 * damage. If no projectile effect can be produced, the buff is applied at once.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using DG.Tweening;
using FMODUnity;

namespace JalmeDex
{
    /// <summary>
    /// 技能 瘟疫 特殊效果脚本 
    /// 持续伤害 (关联buff_elem_poison)
    /// </summary>
    public class Game_RoleSkillEvt_Pestilence : Game_RoleSkillEvt
    {
        /// <summary>
        /// Values above zero override the skill's radius property; the default -1 keeps the skill's
        /// value.
        /// </summary>
        [SerializeField] float _radius = -1;        //作用范围
            
        [SerializeField] RefGameObject _aoePfb;     //技能释放的区域范围
        [SerializeField] RefGameObject _fxPfb;      //飞行的特效
        [SerializeField] RefGameObject _deadFxPfb;        //死亡释放特效
        [SerializeField] RefGameObject _hitFxPfb;   //入侵扩散特效
        [SerializeField] AnimationCurve _flySpeedCurve; //飞行速度曲线
        [SerializeField] float _flyHeight; //飞行最高高度
        [SerializeField] AnimationCurve _flyHeightCurve;    //飞行高度曲线
        [SerializeField] float _flyTime; //飞行公式运动的时间
        [SerializeField] bool _isUseNearestTarget;//是否使用最近的敌人      
        [SerializeField] [EventRef] string _passSnd;    //逸散音效  
        const string _buffPath = "pfb/buff/";       //buff加载路径
        /// <summary>
        /// Cached buff prefab, reloaded only when the target's poison buff has a different name.
        /// </summary>
        GameObject _buffPfb;        //buff预调制体
        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (target == null)
                return;

            // Nothing spreads unless the target carries the poison buff.
            Game_RoleBuff spPoisonBuff = target.hasBuff("buff_elem_poison");
            if (spPoisonBuff == null)
                return;
            Game_RoleBuff_SpPoisonDamage _spDmg = spPoisonBuff.gameObject.GetComponent<Game_RoleBuff_SpPoisonDamage>();
            if (_buffPfb == null ||
                (_buffPfb && _buffPfb.name != spPoisonBuff.name))
            {
                _buffPfb = ResLoader.Load<GameObject>(_buffPath + spPoisonBuff.name);
            }

            // Remaining damage is divided by the stack level, with the level floored at 1. For
            // example, damage 10 with 3 seconds left at level 2 gives 15.
            float passDamage = _spDmg.getDamage() * spPoisonBuff.rTimeLeft / CommonCode.Ex.max(spPoisonBuff.rOverlapLv, 1);//扩散剩余总伤害
            Vector3 targetPos = target.rTrans.position.fitOnTerrain();//目标位置

            float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);//范围直径
            if (_radius > 0)
                radius = _radius;
            //生成AOE特效
            if (_aoePfb.loaded != null)
                _aoePfb.loaded.instFxAOE(radius, targetPos);
            //生成死亡特效
            if (_deadFxPfb.loaded != null)
                _deadFxPfb.loaded.instFxHit(target, role);

            //作用范围判定添加      必须存活                 并且不是目标本身
            System.Func<Game_Role, bool> _conditionCheck = (hitOne) => (hitOne == null || !hitOne.rIsAlive || (hitOne == target))? false : true;
            
            // On arrival this plays a pooled or newly created hit effect, then adds the buff and
            // sends it the spread damage through msg_spPoisonDamage.
            System.Action<Game_Role> _passAction = (hitOne) =>
            {
                if (_hitFxPfb.loaded && SingletonUnity<fx_tool_pool>.Instance.getFx(_hitFxPfb, hitOne.rCenterPos) == null)
                {
                    GameObject.Instantiate(_hitFxPfb.loaded, hitOne.rCenterPos, Quaternion.identity);
                }
                Game_RoleBuff hitOneBuff = hitOne.addBuff(_buffPfb, role, skill); //赋予buff
                if (hitOneBuff != null)
                    hitOneBuff.onMsg("msg_spPoisonDamage", passDamage, hitOneBuff);
            };
            
            Ex.fmod_play(string.Empty, _passSnd, default, null);
            
            Vector3 radialCenter = target.rTrans.position;//路线计算的中点
            
            /*
             * PS : 扩散的方式为
             * 从范围内，在属于角色敌对层中查找，筛选 存活且不是目标本身 的角色，找到后，进行路线计算
             */
            
            Game_Role[] hitList = skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(role),
                radius, radialCenter, _conditionCheck);
            // Reduces the list to the single enemy closest to the radial center.
            if (_isUseNearestTarget)
            {
                List<Game_Role> roleList = new List<Game_Role>(hitList);
                Game_Role nearisetRoleL = null;
                float nearestDistance = 0;
                // i only advances when the first candidate is taken. After that, each pass removes
                // either the current entry or the previous best, and the shift lets the same i
                // reach the next unchecked entry. With squared distances 4, 1, 9: 4 is kept, 4 is
                // removed for 1, then 9 is removed, leaving only 1.
                for (int i = 0; i < roleList.Count;)
                {
                    Vector3 a = radialCenter - roleList[i].transform.position;
                    var b = a.sqrMagnitude;

                    if (nearisetRoleL == null)
                    {
                        nearisetRoleL = roleList[i];
                        nearestDistance = a.sqrMagnitude;
                        i++;
                        continue;
                    }
                    else
                    {
                        var remove = roleList[i];

                        if (b < nearestDistance)
                        {
                            remove = nearisetRoleL;
                            nearisetRoleL = roleList[i];
                            nearestDistance = b;
                        }
                        roleList.Remove(remove);//移除
                    }
                }
                hitList = roleList.ToArray();
            }

            foreach (var hitOne in hitList)
            {
                // Every projectile starts at the poisoned target's center.
                fxShow(target.rCenterPos, hitOne, _passAction);
            }
        }

        /// <summary>
        /// 显示特效移动的方式
        /// </summary>
        /// <param name="startPos"></param>
        /// <param name="target"></param>
        private void fxShow(Vector3 startPos ,Game_Role target , System.Action<Game_Role> hitFun)
        {
            GameObject fx = null;
            // The pool is tried first; a fresh instance is created only if the pool returns
            // nothing and the prefab is loaded.
            fx = SingletonUnity<fx_tool_pool>.Instance.getFx(_fxPfb, startPos);
            if (fx == null)
            {
                if (_fxPfb.loaded)
                {
                    fx = GameObject.Instantiate(_fxPfb.loaded, startPos, Quaternion.identity);
                }
            }

            Vector3 backPos = target.rCenterPos;
            
            if (fx == null)
            {
                // Without any visual, the buff lands immediately, and only on a living target.
                if (target != null && target.rIsAlive)
                    hitFun(target);
            }
            else
            {
                // Tweens a value from 0 to 1 linearly over _flyTime seconds. _flySpeedCurve turns
                // it into travel progress and _flyHeightCurve into height progress.
                DOTween.To(() => 0, (float val) =>
                {
                    // The target's center is re-read every step, so the projectile follows a
                    // moving target.
                    if (target != null)
                        backPos = target.rCenterPos;
                    Vector3 pos = (startPos + (backPos - startPos) * _flySpeedCurve.Evaluate(val));
                    // Height is interpolated on its own curve between the start and end heights,
                    // which shapes the arc.
                    pos.y = startPos.y + (backPos.y - startPos.y) * _flyHeightCurve.Evaluate(val);
                    
                    if(fx)
                        fx.transform.position = pos;
                }, 1, _flyTime).SetEase(Ease.Linear)
                    .OnComplete((() =>
                    {
                        // The effect is removed before the buff applies, and a target that died
                        // during the flight gets nothing.
                        if (fx != null)
                            fx.tryDestroyFx();
                        if (target != null && target.rIsAlive)
                            hitFun(target);
                    }));
            }
        }
    }
}
