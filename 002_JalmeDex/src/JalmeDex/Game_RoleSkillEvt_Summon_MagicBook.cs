/*
 * Attaches an element selector to this skill's battle button and summons a random prefab whose
 * skin and passive follow the selected index. Update waits for the battle skills UI and rebinds
 * when the button for _skill changes. It then builds or reuses the selector once the prefab is
 * loaded; the selector's event calls swicthSkill to store the index. Each summon gets that index
 * on its Game_RoleSkillEvt_GoldMetallurgy component and a matching skeleton skin.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_MagicBook : Game_RoleSkillEvt_Summon
    {
        [SerializeField]
        private RefGameObject _pfbUI;
        private SkillUi_ElementSelect _ui;
        /// <summary>
        /// Selected index, starting at 0. The skin name is this value plus one, so index 0 uses
        /// skin "1".
        /// </summary>
        private int _skillIndex = 0;
        private Ui_Battle_SkillBtn _parent;
        private void Update()
        {
            if (Glb<Ui_Battle_Skills>.Inst)
            {
                var parent = Glb<Ui_Battle_Skills>.Inst.getSkillBtn(_skill);
                if (parent)
                {
                    // A different button means the old selector sits elsewhere, so it is destroyed
                    // and rebuilt below.
                    if (_parent != parent)
                    {
                        _parent = parent;
                        if (_ui)
                            Ex_GameObject.safeDestory(_ui.gameObject);
                    }

                }
                if (_ui == null && _parent && _role && _pfbUI.loaded)
                {
                    initElementUI();
                }
            }
        }

        private void initElementUI()
        {
            // Reuses a selector already under the button instead of instantiating a second one.
            var ui = _parent.GetComponentInChildren<SkillUi_ElementSelect>();
            if (ui == null)
                _ui = GameObject.Instantiate(_pfbUI.loaded, _parent.transform).GetComponent<SkillUi_ElementSelect>();
            else
                _ui = ui;
            // Negating the parent's local rotation cancels it for the selector.
            _ui.transform.localEulerAngles = - _parent.transform.parent.localEulerAngles;
            _ui.init(_skillIndex, Vals.Inst._itemQuaColorBright.getVal(_skill.rwFromItemQuality));
            _ui._evt += swicthSkill;
        }

        protected override Game_Role createNewSummon(Vector3 position, Game_Role role, Game_RoleSkill skill)
        {
            // Picks a random fhu entry on each spawn.
            RefGameObject rpfb = fhu.randChoose();

            var summon = Game_ExFunc.generateSummon(rpfb.loaded, position, role, skill);
            //召唤物添加召唤生命周期管理
            summon.addCell(this);
            //召唤队列
            _summonList.AddLast(summon);
            //伤害异常清空召唤物
            if (_skill.rSkillType == eRoleSkillType.cast)
                _skill.rSummonRoleList.AddLast(summon);
            //存在时间
            if (_existTime > 0.001f)
                doExistTime(role, summon, skill);
            //施法特效
            if (_fxSummon.loaded != null)
                Game_ExFunc.instFx(_fxSummon.loaded, summon.getBonePos(_fxSummonBone), Game_ExFunc.getFxScale(summon.rMisc._mass));
            //角色召唤物进场准备
            summonEnter(summon, position, role, skill);
            //计算角色数值
            Game_ExFunc.calculateBuff(summon, role, skill);
            //添加关卡buff
            Game_Level.rwInst.addLevelBuff(summon,true);
            //添加关卡技能
            Game_Level.rwInst.addLevelSkill(summon,true);


            //颜色被动--黄金冶炼
            var passive = summon.hasPassiveSkill(summon.rPassiveSkills[0].rResName);
            // Finds the summon's own first passive by resource name and hands it the current
            // index.
            var passiveScript = passive.GetComponent<Game_RoleSkillEvt_GoldMetallurgy>();
            passiveScript.rwSelectIndex = _skillIndex;

            summon.rAni.Skeleton.SetSkin((_skillIndex+1).ToString());

            return summon;
        }

        public void swicthSkill(int type)
        {
            _skillIndex = type;
        }

        public override void OnDestroy()
        {
            // The selector is destroyed before the base cleanup runs.
            if (_ui)
                Ex_GameObject.safeDestory(_ui.gameObject);
            base.OnDestroy();
        }
        
    }
}
