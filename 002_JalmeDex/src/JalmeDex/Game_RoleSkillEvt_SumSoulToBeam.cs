/*
 * Counts souls for a skill, shows them as images on that skill's battle button, and when the count
 * reaches _soulMax fires a configured event against a faced target. Update finds the button
 * through Ui_Battle_Skills, builds or reuses the button element, and shows the charge effect only
 * while the skill is active. Each fire adds souls, reveals one image per soul and grows a charge
 * effect attached to the role. A full count hides the images, turns the role toward a target,
 * fires _fireEvt and restarts from zero. OnDestroy releases the element and both looping effects.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace JalmeDex
{
    /// <summary>
    /// 技能事件：收集灵魂 并 释放模式A技能
    /// 模式A技能通常 模仿 主动类技能的行为，也可以自定义 模式A技能 通过exData的传参数来 传递目标
    /// </summary>
    public class Game_RoleSkillEvt_SumSoulToBeam : Game_RoleSkillEvt
    {
        #region Inspector
        /// <summary> 每次fire 收集灵魂的数量 </summary>
        [SerializeField]
        private int _soulPerAdd = 1;
        /// <summary> 灵魂最大值 </summary>
        [SerializeField]
        private int _soulMax = 0;
        /// <summary> 显示灵魂数量的ui预设 </summary>
        [SerializeField]
        private CommonCode.RefGameObject _uiPfb= default;
        /// <summary> 每层升阶 额外收集的灵魂数量 </summary>
        [SerializeField]
        private float _perAscendAdd = 0.2f;
        /// <summary> 充灵魂特效预设 </summary>
        [SerializeField]
        private CommonCode.RefGameObject _chargeFxPfb = default;
        /// <summary> 充灵魂特效预设初始尺寸  </summary>
        [SerializeField]
        private float _chargeFxInitScale = 1;
        /// <summary> 充灵魂特效预设缩放 每个灵魂递增的比例 </summary>
        [SerializeField]
        private float _chargeFxPerAdd = 0.2f;
        /// <summary> 获得灵魂时 在ui上的特效预设 </summary>
        [SerializeField]
        private CommonCode.RefGameObject _getFxPfb = default;
        /// <summary> 充灵魂特效预设 灵魂最大值 时的特效表现 </summary>
        [SerializeField]
        private CommonCode.RefGameObject _fullLoopFxPfb = default;
        /// <summary> 灵魂充满时，释放的技能 </summary>
        [SerializeField]
        private string _fireEvt = default;
        #endregion
        #region 属性
        /// <summary> 挂载该事件的角色 </summary>
        private Game_Role _role;
        /// <summary> 挂载该事件的角色 的技能组件 </summary>
        private Game_RoleSkill _skill;

        /// <summary> ui入口 </summary>
        private Ui_Battle_SkillBtn _parent;
        /// <summary> ui预设 </summary>
        private Ui_Skill_ExBtn _ui;
        /// <summary> ui状态 </summary>
        private Image[] _soulImages;
        /// <summary> 充能预设 </summary>
        private Game_Fx _chargeFx = null;
        /// <summary> 释放特效预设 </summary>
        private Game_Fx _fullLoopFx = null;

        /// <summary> 当前的灵魂数量 </summary>
        private int _curSoul = 0;

        /// <summary>
        /// 当前充能特效的缩放
        /// </summary>
        /// <returns></returns>
        private float getCurChargeFxScale()
        {
            // Grows linearly with the soul count: with initial scale 1 and step 0.2, three souls
            // give 1 × (1 + 0.6) = 1.6.
            return _chargeFxInitScale * (1 + _chargeFxPerAdd * _curSoul);
        }

        #endregion
        #region Unity API
        private void Start()
        {
            // Role and skill are taken once here and both Update and fire rely on them; Update
            // skips all UI work until _role is set.
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        private void Update()
        {
            // UI work waits until the role, the loaded UI prefab and the battle skill panel all
            // exist.
            if (_role && _uiPfb.loaded && Glb<Ui_Battle_Skills>.Inst)
            {
                Ui_Battle_SkillBtn parent_new = Glb<Ui_Battle_Skills>.Inst.getSkillBtn(_skill);
                // When the panel hands back a different button for this skill, the old element is
                // destroyed so the check below rebuilds it under the new button.
                if (parent_new && _parent != parent_new)
                {
                    _parent = parent_new;
                    if (_ui)
                    {
                        _ui.gameObject.safeDestory();
                    }
                }
                if (_ui == null && _parent)
                {
                    initElementUI();
                }
                //充满状态时 满灵魂特效随ui显隐
                if (_curSoul == _soulMax && _fullLoopFx)
                {
                    _fullLoopFx.gameObject.to(_ui.isActiveAndEnabled);
                }
            }
            if (_chargeFx && _skill)
            {
                // The charge effect is visible only while the skill reports itself active.
                _chargeFx.gameObject.to(_skill.isActived());
            }
        }
        /// <summary>
        /// 销毀
        /// </summary>
        public void OnDestroy()
        {
            // The element and the two looping effects are held here and released with the
            // component; the one-shot get effects are not tracked.
            if(_ui != null)
            {
                _ui.gameObject.safeDestory();
            }
            if (_fullLoopFx != null)
            {
                _fullLoopFx.end();
            }
            if(_chargeFx != null)
            {
                _chargeFx.end();
            }
        }
        #endregion
        #region 自定义API
        private void initElementUI()
        {
            // An element already under the button is reused rather than a second one being
            // created.
            Ui_Skill_ExBtn cache = _parent.GetComponentInChildren<Ui_Skill_ExBtn>();
            if (cache == null)
            {
                //创建UI
                _ui = GameObject.Instantiate(_uiPfb.loaded, _parent.transform).GetComponent<Ui_Skill_ExBtn>();
            }
            else
            {
                _ui = cache;
            }
            // Soul images are the Image components under the mask; resetUi never hides index 0,
            // which also anchors the full effect, while indices 1 to N stand for souls 1 to N.
            _soulImages = _ui._mask.transform.GetComponentsInChildren<Image>();
            if (_fullLoopFxPfb.loaded)
            {
                _fullLoopFx = Game_ExFunc.instFx(_skill.getRepFx(_fullLoopFxPfb).loaded, _soulImages[0].transform.position
                 , 1, Glb<Ui_Battle_Skills>.Inst.transform).GetComponent<Game_Fx>();
                // Created hidden; Update turns it on only while the count equals _soulMax.
                _fullLoopFx.gameObject.to(false);
            }
            // Counter-rotates the element against the rotation of the button's container by
            // negating that container's local Euler angles.
            _ui.transform.localEulerAngles = -_parent.transform.parent.localEulerAngles;
            resetUi();
        }

        private void resetUi()
        {
            if(_chargeFx != null)
            {
                // Passes 0 where fire passes the charge scale, shrinking the charge effect after a
                // full release.
                _chargeFx.setScale(null, null, 0);
            }
            if (_fullLoopFx != null)
            {
                _fullLoopFx.gameObject.to(false);
            }
            // Starts at 1 so image 0 keeps its current state.
            for(int i = 1; i < _soulImages.Length; i++)
            {
                _soulImages[i].gameObject.to(false);
            }
        }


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
            try
            {
                // Souls per fire are _soulPerAdd plus _perAscendAdd per ascend level, truncated by
                // the int cast, so 1 + 0.2 × 3 = 1.6 yields 1 while 1 + 0.2 × 5 yields 2.
                int soulAdd = (int)(_soulPerAdd + _perAscendAdd * skill.rRunData.getPropInt(eRoleSkillPropType.ascend, true));
                for (int i = 0; i < soulAdd; i++)
                {
                    // The count is raised before indexing, so the nth soul lights image n.
                    _curSoul++;
                    _curSoul = _curSoul.min(_soulMax);
                    _soulImages[_curSoul].gameObject.to(true);
                    if (_getFxPfb.loaded)
                    {
                        Game_ExFunc.instFx(_skill.getRepFx(_getFxPfb).loaded,
                            _soulImages[_curSoul].transform.position, 1, Glb<Ui_Battle_Skills>.Inst.transform);
                    }
                }
                // The charge effect is spawned on the first fire and rescaled on later ones; on
                // the fire that fills the count it is rescaled here and then shrunk by resetUi
                // below.
                if (_chargeFxPfb.loaded)
                {
                    if (_chargeFx == null)
                    {
                        _chargeFx = Game_ExFunc.instFx(_skill.getRepFx(_chargeFxPfb).loaded, role.rHitPos, getCurChargeFxScale(), role.rTrans).GetComponent<Game_Fx>();
                    }
                    else
                    {
                        _chargeFx.setScale(null, null, getCurChargeFxScale());
                    }
                }
                // Below the maximum the fire ends here and keeps the accumulated count.
                if (_curSoul < _soulMax)
                {
                    return;
                }
                resetUi();
                //尝试执行被动技能 并 更新技能目标
                if (role.rAi.rwTarget)
                {//主动变向
                    role.faceTo(role.rAi.rwTarget);
                }
                else
                {
                    // Without an AI target, the nearest opposite-layer role within 100 replaces
                    // the target handed to _fireEvt; if none is found the events get that null
                    // result.
                    target = skill.getRole_closest(role.rTrans.position, Game_ExFunc.getOppositeLayerE(role), 100f);
                    if (target)
                    {//智能变向
                        role.faceTo(target);
                    }
                }
                if (_fireEvt.isNotNull())
                {
                    // The exData of this fire is passed through unchanged to the fired events.
                    skill.fireEvts(_fireEvt, role, target, skill, exData);
                }
                // The count restarts at zero only after a full release; an exception anywhere
                // above skips this reset and is only logged.
                _curSoul = 0;
            }
            catch (Exception e)
            {

                CommonCode.Ex.logError(e.ToString());
            }

        }
        #endregion
        #region 逻辑
        #endregion
        #region 工具类 组件 子类 值/引用类型

        #endregion
    }
}
