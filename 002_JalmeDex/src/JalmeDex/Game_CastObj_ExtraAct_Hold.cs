/*
 * When the skill has a hold value, a coroutine scans every 0.5 s for opposing roles within the
 * skill radius and gives each one the hold buff for that duration if it lacks it. Two sets carry
 * state between scans: roles from the last scan that are missing from the new one get addBuff
 * called again, and the new set then becomes the last set. On destroy, the coroutine is stopped
 * and the buff is removed by name from the living roles of the last scan.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 施加短时减速（带检查范围），创建时在指定范围增加Buff，其后每次轮巡检查（任意指定时间轻量级范围检查）中，
    /// 如果最近一次检查发现人不在现在的短时减速范围，就将其移除   （挂载在子弹 物体return逻辑 上，如龙卷风运动）
    /// </summary>
    public class Game_CastObj_ExtraAct_Hold : MonoBehaviour, ICastObjExtraAction
    {
        [SerializeField] private RefGameObject _buff;   // Buff
        /// <summary>
        /// Fixed interval; it is not serialized and is not scaled by speed.
        /// </summary>
        private float _checkInv = 0.5f;    // 检查间隔
        private HashSet<Game_Role> _lastScanTargetSet = new HashSet<Game_Role>();
        private HashSet<Game_Role> _currentTargetSet = new HashSet<Game_Role>(); // 检查时重新创建一个set
        private IEnumerator _coHold;    // 短时减速移除监测协程
        private float _holdTime;    // 短时减速时间

        public eCastObjExtraAction IType()
        {
            return eCastObjExtraAction.init;
        }

        /// <summary>
        /// 创建时将范围内所有目标加入Hold减速buff
        /// </summary>
        public void IExtraAction(Game_CastObj castObj, Game_Role target)
        {
            _holdTime = castObj.rSkill.rRunData.getProp(eRoleSkillPropType.hold);
            // A hold value below 0.01 means the skill has none, so no coroutine starts.
            if(_holdTime < 0.01f) return;   // 如果没有这个属性，就结束读取
            
            StartCoroutine(_coHold = coHold(castObj.rCaster, castObj.rSkill));
        }

        private void end()
        {
            if(_coHold != null) StopCoroutine(_coHold);
            _coHold = null;
            foreach (Game_Role role in _lastScanTargetSet)
            {
                if (role == null || !role.rIsAlive) continue;
                // Removal goes by the buff prefab's name, so any buff with that name on the role
                // is removed.
                if (role.hasBuff(_buff.loaded.name)) role.delBuff(_buff.loaded.name);
            }
        }

        private void OnDestroy()
        {
            end();
        }

        /// <summary>
        /// 在范围内带轻量级检查的持续添加和移除Hold Buff的协程
        /// </summary>
        private IEnumerator coHold(Game_Role caster, Game_RoleSkill skill)
        {
            // Waits one frame before the first scan.
            yield return null;
            
            // Starting at -1 makes the first loop pass scan at once.
            float timeStamp = -1, radius;
            Transform trans = transform;
            eLayer checkLayer = Game_ExFunc.getOppositeLayerE(caster);
            radius = skill.rRunData.getProp(eRoleSkillPropType.radius);
            while (trans != null)
            {
                if (timeStamp < 0)
                {
                    timeStamp = _checkInv;
                    Game_Role[] _list = skill.getTargetListByArea(checkLayer, radius, trans.position);
                    checkTarget(_list, caster, skill);
                }
                // The countdown runs on game time and a scan fires once it drops below zero.
                timeStamp -= Glb.rGameDTime;
                yield return null;
            }
        }

        private void checkTarget(Game_Role[] hitList, Game_Role caster, Game_RoleSkill skill)
        {
            _currentTargetSet.Clear();
            foreach (Game_Role role in hitList)
            {
                // Roles in range are kept in the current set and get the buff only if they lack it.
                if(role == null || !role.rIsAlive) continue;
                _currentTargetSet.Add(role);
                if(!role.hasBuff(_buff.loaded.name)) role.addBuff(_buff.loaded, caster, skill, 0, _holdTime, true);
            }

            foreach (Game_Role lastTarget in _lastScanTargetSet)
            {
                if(_currentTargetSet.Contains(lastTarget)) continue;
                //_lastScanTargetSet中存在，但_currentTargetSet中不存在
                lastTarget.addBuff(_buff.loaded, caster, skill, 0, _holdTime, true);
            }
            
            // The set is copied, not swapped, because _currentTargetSet is cleared at the start of
            // each scan.
            _lastScanTargetSet.Clear();
            foreach (Game_Role target in _currentTargetSet)
            {
                _lastScanTargetSet.Add(target);
            }
        }
    }
}
