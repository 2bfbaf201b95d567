/*
 * Replaces traps made by the owner's main attack skill with summoned carriers that carry the trap
 * on a bone. A start key subscribes to that skill's trap callback, and the end keys or disabling
 * unsubscribe. Each trap is hidden, a summon is spawned at its spot, and a coroutine keeps the
 * trap pinned to the summon until either is gone, then deletes both.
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
    /// 召唤物技能事件：召唤陷阱携带者
    /// </summary>
    public class Game_RoleSkillEvt_Summon_TrapCarrier : Game_RoleSkillEvt_Summon
    {
        #region Inspector

        /// <summary> 开始技能key </summary>
        [SerializeField]
        private string _keyOnStart = default;
        /// <summary> 结束技能key </summary>
        [SerializeField]
        private string _keyOnEnd = default;

        /// <summary> 陷阱绑定的技能绑定点 </summary>
        [Header("------------")]
        [SerializeField]
        private string _attachBone = default;

        /// <summary> 可选的绑定点列表 </summary>
        private static IEnumerable _boneList = Const._boneList;

        #endregion
        #region 属性
        #endregion
        #region Unity API

        private void Awake()
        {
            // Builds the space-separated key list this event reacts to: the start key, the end
            // key, the shared end key and msg_setSkillData.
            _onKey = $"{_keyOnStart} {_keyOnEnd} {_key_end} msg_setSkillData";
        }

        private void OnDisable()
        {
            // Unsubscribing here keeps a disabled component from still receiving trap callbacks.
            if (_role != null && _role.rMainAttckSkill != null)
            {
                _role.rMainAttckSkill._onSumTrap -= onSumTrap;
            }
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
            if (key == _keyOnStart)
            {//注册陷阱召唤回调
                _role.rMainAttckSkill._onSumTrap += onSumTrap;
            }
            else if (key == _keyOnEnd || key == _key_end)
            {//注销陷阱召唤回调
                _role.rMainAttckSkill._onSumTrap -= onSumTrap;
            }
        }
        #endregion
        #region 逻辑

        /// <summary>
        /// 陷阱的回调
        /// </summary>
        /// <param name="trap"></param>
        private void onSumTrap(Game_Role trap)
        {
            // Alpha 0 hides the trap's Spine visuals while the trap itself stays in play and
            // follows the carrier.
            trap.rAniComp.SetSpineAlpha(0f);
            Game_Role summonRole = createNewSummon(trap.transform.position, _role, _skill);
            // The chase coroutine is started through Glb rather than on this component.
            Glb.startCo(coChaseRole(summonRole, trap));
        }

        /// <summary>
        /// 在指定位置生成一个新的召唤物
        /// </summary>
        /// <param name="position"></param>
        /// <param name="role"></param>
        /// <param name="skill"></param>
        /// <returns></returns>
        protected override Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            // Spawns from fhu.randChoose() and runs summonEnter before handing the role back to
            // onSumTrap.
            Game_Role summonRole = Game_ExFunc.generateSummon(
                fhu.randChoose().loaded, position, role, skill);
            summonEnter(summonRole, position, role, skill);
            return summonRole;
        }

        /// <summary>
        /// 生成追踪角色的携带携带者
        /// </summary>
        /// <param name="summonRole"></param>
        /// <param name="trap"></param>
        /// <returns></returns>
        private IEnumerator coChaseRole(Game_Role summonRole, Game_Role trap)
        {
            // Waits one frame after spawning before the move animation is set.
            yield return null;
            summonRole.changeAni(summonRole.getBaseAni(eAniTypeBase.move), true, true);
            // Every frame the trap is moved to the _attachBone position on the carrier; the loop
            // ends as soon as either side is destroyed.
            while (summonRole && trap)
            {
                trap.rTrans.position = summonRole.getBonePos(_attachBone, 0f);
                yield return null;
            }

            // Whichever of the pair is left is deleted, so trap and carrier end together.
            if (trap)
            {
                trap.del();
            }
            if (summonRole)
            {
                summonRole.del();
            }
        }
        #endregion
        #region 工具类 组件 子类 值/引用类型

        #endregion
    }
}
