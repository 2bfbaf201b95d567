/*
 * Turns the caster's stored fire charges into delayed explosions on nearby enemies. canUse caches
 * enemies on the opposite layer within the skill's atkDis in _targetList, and refuses with a
 * no-target hint when there are none, so it must run before fire. fire starts one coFall coroutine
 * per explosion. Each coroutine waits, spawns an area effect at its target and then fires _fireEvt
 * on that target.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;


namespace JalmeDex
{
    /// <summary>
    /// 指定数量的EC燃烧标记生成微型爆炸
    /// </summary>
    public class Game_RoleSkillEvt_FireECToFireFly : Game_RoleSkillEvt
        , IGame_RoleSkill_UseCondition
    {
        [SerializeField] private RefGameObject _castFxPfb;

        [SerializeField] private ValMinMax _minMaxDelay;
        //每消耗 1 个燃烧充能，增加的爆炸数量
        [SerializeField] private int _perECTNum = 1;
        [SerializeField] private string _fireEvt;
        [SerializeField] private float _fireDelay;

        private Game_Role _role;
        private Game_RoleSkill _skill;
        /// <summary>
        /// Written only by canUse; fire reads it to choose each coroutine's target.
        /// </summary>
        private Game_Role[] _targetList;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public bool canUse(params object[] rawData)
        {
            var layer = _role.getOppositeLayerE();
            var dis = _skill.rRunData.getProp(eRoleSkillPropType.atkDis);
            _targetList = _skill.getTargetListByArea(layer, dis, _role.rTrans.position);

            if (_targetList.Length == 0)
            {
                Game_ExFunc.popHintMsg("hint_noTarget", _role.rHitPos, default(Color), Vector3.zero, _role);
                return false;
            }

            return true;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // useRtElemCharges gives the fire charges used, so 3 charges with _perECTNum 2 start 6
            // explosions.
            var num = _role.rRoleElemChargesMgr.useRtElemCharges(eElemType.fire) * _perECTNum;
            for (int i = 0; i < num; i++)
            {
                // Targets cycle by index, so 5 explosions over 2 targets hit targets 0, 1, 0, 1,
                // 0.
                StartCoroutine(coFall(_targetList[i % _targetList.Length]));
            }
        }

        private System.Collections.IEnumerator coFall(Game_Role target)
        {
            // Each coroutine draws its own random delay, so the explosions land staggered.
            yield return new WaitForSeconds(_minMaxDelay.RandVal);
            if (_castFxPfb.loaded)
            {
                var fxRef = _skill.getRepFx(_castFxPfb);
                var r = _skill.rRunData.getProp(eRoleSkillPropType.radius);
                Game_ExFunc.instFxAOE(fxRef.loaded, r, target.rTrans.position, null);
            }

            yield return new WaitForSeconds(_fireDelay);
            _skill.fireEvts(_fireEvt, _role, target, _skill);
        }
    }
}
