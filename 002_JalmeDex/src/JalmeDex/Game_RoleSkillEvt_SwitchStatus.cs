/*
 * Cycles a role through skin states, each with its own base skill, either in list order or at
 * random. fire reads the current Spine skin, picks the next entry, applies its skin and skill,
 * optionally plays a change animation with AI paused, and restarts the state timer. The timer
 * coroutine fires the state's key at fixed intervals and then calls fire again, so states keep
 * rotating until the role dies. Start can enter the first state at once.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace JalmeDex
{
    /// <summary>
    /// Pairs a skin name, which also serves as the state's event key, with an optional base skill
    /// prefab.
    /// </summary>
    [System.Serializable]
    public class StatusEntity
    {
        /// <summary> 加载角色皮肤的命名 </summary>
        public string _info;
        /// <summary> 该皮肤状态下的绑定技能预设 </summary>
        public RefGameObject _skill;
    }

    /// <summary>
    ///  技能事件：切换状态
    /// </summary>
    public class Game_RoleSkillEvt_SwitchStatus : Game_RoleSkillEvt
    {
        #region Inspector
        /// <summary> 切换状态的皮肤集 及 绑定的技能 </summary>
        [SerializeField]
        private StatusEntity[] _statusInfoList = default;
        /// <summary> 切换状态是否随机 </summary>
        [SerializeField]
        private bool _random = false;
        /// <summary> 状态切换时的动画动作 </summary>
        [SerializeField]
        private string _changeAni = default;
        /// <summary> 状态持续时间 进入fire之后的计算周期开始 </summary>
        [SerializeField]
        private float _changeInv = 10;
        /// <summary> 状态事件的触发间隔 </summary>
        [SerializeField]
        private float _fireInv = 1;
        /// <summary> 是否战斗开始时，立刻进入第一个状态 </summary>
        [SerializeField]
        private bool _initBuff;
        #endregion
        #region 属性
        private Game_Role _role;
        private Game_RoleSkill _skill;
        /// <summary> 状态切换计时 </summary>
        private IEnumerator _coChange;
        #endregion
        #region Unity API
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            // Entering the first state at start needs _initBuff and a positive duration; the skin
            // itself is not changed here.
            if(_initBuff && _changeInv > 0)
            {
                _skill.fireEvts("scene" + _statusInfoList[0]._info, _role, null, _skill);
                if(_coChange != null)
                {
                    StopCoroutine(_coChange);
                }
                StartCoroutine(_coChange = coChange(_statusInfoList[0]._info));
            }
        }
        #endregion
        #region 自定义API
        /// <summary>
        /// 处理技能的交互
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="role">技能的拥有者</param>
        /// <param name="skill">指定技能</param>
        /// <param name="target">技能的目标/可空</param>
        /// <param name="exData">附加数据</param>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // A dead role stops the cycle: the timer's call into fire ends here without starting a
            // new timer.
            if(role == null || !role.rIsAlive)
            {
                return;
            }
            _role = role;
            _skill = skill;
            //切换状态
            Skeleton sk = role.rAni.Skeleton;
            // Falls back to the skeleton data's default skin when no skin is set.
            string oldSkinName = (sk.Skin ?? sk.Data.DefaultSkin).Name;
            string targetSkinName = oldSkinName;
            int targetSkinIndex = 0;

            // With fewer than two states the skin is left as is and no timer starts.
            if (_statusInfoList.Length <= 1)
            {
                return;
            }

            if (_random)
            {
                do
                {
                    // Rerolls until the pick differs from the current skin.
                    targetSkinName = _statusInfoList.randGet()._info;
                } while (targetSkinName == oldSkinName);
                //查找数组中 内容和 随机出来的内容一样的索引
                for (int i = 0; i < _statusInfoList.Length; i++)
                {
                    // Takes the first entry whose name matches the pick.
                    if (targetSkinName ==_statusInfoList[i]._info)
                    {
                        targetSkinIndex = i;
                        break;
                    }
                }
            }
            else
            {
                //查找数组中 内容和当前内容一样的索引
                for (int i = 0; i < _statusInfoList.Length; i++)
                {
                    if (targetSkinName == _statusInfoList[i]._info)
                    {
                        // Next entry with wrap-around: with [A, B, C] and skin C the index becomes
                        // 0, giving A; a skin not found in the list keeps index 0.
                        if (i + 1 == _statusInfoList.Length)
                        {
                            targetSkinIndex = 0;
                            break;
                        }
                        else
                        {
                            targetSkinIndex = i + 1;
                            break;
                        }
                    }
                }
                targetSkinName = _statusInfoList[targetSkinIndex]._info;
            }


            sk.SetSkin(targetSkinName);
            if (_statusInfoList[targetSkinIndex]._skill.loaded)
            {
                // Only a loaded skill prefab replaces the base skill; otherwise the previous one
                // stays.
                role.wBaseSkill = _statusInfoList[targetSkinIndex]._skill.loaded;
            }

            if (_changeAni.isNotNull())
            {//执行切换动作
                // AI is off during the change animation and is turned back on from its End
                // callback, guarded in case the role has been destroyed.
                _role.rAi.to(false);
                _skill.fireEvts("change", _role, null, _skill);
                // The scene-prefixed state event fires here only when a change animation is set.
                _skill.fireEvts("scene" + targetSkinName, _role, null, _skill);
                _role.changeAni(_changeAni, false, true).End += (e) =>
                {//如果角色还存在，则重新启用ai
                    if (_role)
                    {
                        _role.rAi.to(true);
                    }
                };
            }
            if (_changeInv > 0)
            {//自动进入 状态计时
                if(_coChange != null)
                {
                    StopCoroutine(_coChange);
                }
                // Restarting the timer drops any earlier one, so only one state timer runs.
                StartCoroutine(_coChange = coChange(targetSkinName));
            }
        }

        /// <summary>
        /// 状态持续 _changeInv 时间
        /// 期间每隔 _fireInv 触发一次当前状态的事件，结束后切换到下一个状态
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private IEnumerator coChange(string key)
        {
            // Fires at the start of each _fireInv step while time remains: _changeInv 10 and
            // _fireInv 3 fire at 0, 3, 6 and 9 seconds, four times, before switching.
            float timeStamp = _changeInv;
            while (timeStamp > 0)
            {
                //触发当前状态的事件
                _skill.fireEvts(key, _role, null, _skill);
                timeStamp -= _fireInv;
                yield return new WaitForSeconds(_fireInv);
            }
            //切换到下一个状态
            _coChange = null;
            // _coChange is cleared before fire so fire starts the next timer fresh; _onKey is
            // passed as the key, which fire does not read.
            fire(_onKey, _role, null, _skill);
        }
        #endregion
        #region 逻辑
        #endregion
        #region 工具类 组件 子类 值/引用类型


        #endregion
    }
}
