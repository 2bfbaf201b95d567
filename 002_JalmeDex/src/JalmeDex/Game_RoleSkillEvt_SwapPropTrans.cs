/*
 * Swaps health ratios between caster and target in stages driven by animation keys, with line,
 * smoke and HP effects. ji_xi draws a line effect between the two, guang starts a coroutine that
 * slides smoke from the target to the caster, and ji_bian exchanges the HP rates and stops the
 * visuals. The end key, or a dead or missing participant, tears the visuals down, and OnDestroy
 * does the same.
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
    /// 技能事件：交换属性
    /// 与目标角色按生命比例交换HP
    /// </summary>
    public class Game_RoleSkillEvt_SwapPropTrans : Game_RoleSkillEvt
    {
        #region Inspector
        /// <summary> 烟尘特效 从目标移动到施法者的时间 </summary>
        [SerializeField]
        private float _smokeFxTime = 0;
        /// <summary> 施法者与目标之间的连线特效 </summary>
        [SerializeField]
        private CommonCode.RefGameObject _swapFxPfb = default;
        /// <summary> 烟尘特效 </summary>
        [SerializeField]
        private CommonCode.RefGameObject _smokeFxPfb = default;
        /// <summary> 交换HP的视觉特效入口 挂在ui状态条位置 </summary>
        [SerializeField]
        private CommonCode.RefGameObject _hpSwapFxPfb = default;
        #endregion
        #region 属性

        /// <summary> 主角 与 目标 的特效 </summary>
        private Game_Fx_LineRendenerLink _swapFx;
        /// <summary> 视觉过渡特效 </summary>
        private Game_Fx _smokeFx;
        /// <summary> 烟尘特效 坐标 渲染协程 </summary>
        private IEnumerator _coSmokeFx;
        #endregion
        #region Unity API

        private void OnDestroy()
        {
            // This teardown mirrors the end branch of fire so the effects don't outlive the
            // component.
            if(_swapFx != null)
            {
                _swapFx.selfEnd();
                _swapFx = null;
            }
            if(_coSmokeFx != null)
            {
                if (_smokeFx != null)
                {
                    _smokeFx.selfEnd();
                }
                StopCoroutine(_coSmokeFx);
                _coSmokeFx = null;
            }
        }
        #endregion
        #region 自定义API

        /// <summary>
        /// 处理技能loader的交互
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="caster">技能loader的拥有者</param>
        /// <param name="target">技能的目标</param>
        /// <param name="skill">指定技能</param>
        /// <param name="exData">附加数据</param>
        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Any key that arrives with a dead or missing participant is handled like the end key,
            // so the swap never runs on an invalid pair.
            if (key.Equals(_key_end) || caster == null || !caster.rIsAlive || target == null || !target.rIsAlive)
            {
                if (_swapFx != null)
                {
                    _swapFx.selfEnd();
                    _swapFx = null;
                }
                if (_coSmokeFx != null)
                {
                    if (_smokeFx != null)
                    {
                        _smokeFx.selfEnd();
                    }
                    StopCoroutine(_coSmokeFx);
                    _coSmokeFx = null;
                }
            }
            else if (key.Equals("ji_xi"))
            {//实例化连线特效
                if (_swapFxPfb.loaded)
                {
                    // Spawned with no parent at the origin; init binds its two ends to target and
                    // caster.
                    _swapFx = Game_ExFunc.instFx(_swapFxPfb.loaded, Vector3.zero, 1, null)
                        .GetComponent<Game_Fx_LineRendenerLink>();
                    _swapFx.init(target, caster);
                }
            }
            else if (key.Equals("guang"))
            {
                // _coSmokeFx stays set after the coroutine finishes, so guang starts the smoke
                // only once until the end key or ji_bian clears it.
                if (_coSmokeFx == null)
                {
                    StartCoroutine(_coSmokeFx = coSmokeFx(caster, target));
                }
            }
            else if (key.Equals("ji_bian"))
            {//数值交互，特效启动
                // Both rates are read before either write, so the second setProp does not see the
                // first. Each side's rtHp becomes the other side's rate times its own hp property:
                // rates 0.3 and 0.8 with hp 1000 and 500 give the caster 800 and the target 150.
                // The caster's rate passes through max(0.1f) first.
                float oldHp_caster = caster._HpRate.max(0.1f);
                float oldHp_target = target._HpRate;
                Game_Role_Property[] dataForceCaster = caster.getFData(false);
                Game_Role_Property[] dataForceTarget = target.getFData(false);
                dataForceCaster.setProp(eRolePropType.rtHp, oldHp_target * dataForceCaster.getProp(eRolePropType.hp, caster), false);
                dataForceTarget.setProp(eRolePropType.rtHp, oldHp_caster * dataForceTarget.getProp(eRolePropType.hp, target), false);
                if (_swapFx != null)
                {
                    _swapFx.selfEnd();
                    _swapFx = null;
                }
                if (_coSmokeFx != null)
                {
                    if (_smokeFx != null)
                    {
                        // The smoke is snapped to the caster before it ends, so an interrupted
                        // slide still finishes at the caster.
                        _smokeFx.transform.position = caster.rHitPos;
                        _smokeFx.selfEnd();
                    }
                    StopCoroutine(_coSmokeFx);
                    _coSmokeFx = null;
                }
                if (_hpSwapFxPfb.loaded)
                {
                    // One HP swap effect plays at each participant's UI status bar.
                    Game_ExFunc.instFx(_hpSwapFxPfb.loaded, caster.rUiStatus.transform.position, 1, null);
                    Game_ExFunc.instFx(_hpSwapFxPfb.loaded, target.rUiStatus.transform.position, 1, null);
                }
            }
        }

        /// <summary>
        /// 位移交换 同步烟雾 协程
        /// </summary>
        /// <param name="caster"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        private IEnumerator coSmokeFx(Game_Role caster, Game_Role target)
        {
            if (_smokeFxPfb.loaded)
            {
                // The start position is fixed at launch, while the end point follows the caster's
                // current hit position every frame.
                Vector3 targetStartPos = target.rHitPos;
                _smokeFx = Game_ExFunc.instFx(_smokeFxPfb.loaded, targetStartPos, 1, null).GetComponent<Game_Fx>();
                float timeLift = 0;
                // Elapsed game time over _smokeFxTime sets the lerp fraction: with 0.5 seconds and
                // 0.1 per frame the smoke sits at 20%, 40% and so on, and a time of 0 skips the
                // loop entirely.
                while (timeLift < _smokeFxTime)
                {
                    timeLift += Glb.rGameDTime;
                    yield return null;
                    _smokeFx.transform.position = Vector3.Lerp(targetStartPos, caster.rHitPos, timeLift / _smokeFxTime);
                }
                // The final snap covers both the loop's last step and a skipped loop before the
                // effect ends.
                _smokeFx.transform.position = caster.rHitPos;
                _smokeFx.selfEnd();
            }
        }
        #endregion
        #region 逻辑


        #endregion
        #region 工具类 组件 子类 值/引用类型

        #endregion
    }
}
