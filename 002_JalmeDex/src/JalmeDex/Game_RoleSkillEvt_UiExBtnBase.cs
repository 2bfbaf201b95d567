/*
 * Adds an extra button to the battle UI button that belongs to this component's skill. Each frame
 * Update looks up that skill button. When the button changes, it destroys the extra UI it had
 * built. When no extra UI exists, initElementUI reuses a Ui_Skill_ExBtn already under the button
 * or instantiates _pfbUI. Clicks are routed to exBtnClick, which subclasses override. fire does
 * nothing here.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace JalmeDex
{
public class Game_RoleSkillEvt_UiExBtnBase : Game_RoleSkillEvt
{
    [SerializeField]protected RefGameObject _pfbUI;

    protected Ui_Skill_ExBtn _ui;
    protected Game_Role _role;
    protected Game_RoleSkill _skill;
    private Ui_Battle_SkillBtn _parent;

    private void Start()
    {
        _skill = GetComponent<Game_RoleSkill>();
        // The skill and role come from the skill component on this same GameObject. Update does
        // nothing until _role is set.
        _role = _skill.rRole;
    }

    // Update is called once per frame
    void Update()
    {
        if (_role && _pfbUI.loaded && Glb<Ui_Battle_Skills>.Inst)
        {
            Ui_Battle_SkillBtn parent = Glb<Ui_Battle_Skills>.Inst.getSkillBtn(_skill);
            // The old extra UI is destroyed when the skill's button object changes, so the next
            // check below rebuilds it under the new button.
            if (parent && _parent != parent)
            {
                _parent = parent;
                if (_ui)
                {
                    Ex_GameObject.safeDestory(_ui.gameObject);
                }
            }
            if (_ui == null)
            {
                if (_parent)
                {
                    initElementUI();
                }
            }
        }
    }
    public virtual void initElementUI()
    {
        Ui_Skill_ExBtn tempObj = _parent.GetComponentInChildren<Ui_Skill_ExBtn>();
        if (tempObj == null)
        {
            _ui = Instantiate(_pfbUI.loaded, _parent.transform).GetComponent<Ui_Skill_ExBtn>();
        }
        else
        {
            _ui = tempObj;
        }

        // The local rotation is set to the negated local angles of the button's parent, offsetting
        // that container's rotation.
        _ui.transform.localEulerAngles = -_parent.transform.parent.localEulerAngles;
            // The tint comes from the dark item-quality colour table for the skill's item quality,
            // or default(Color) when there is no entry.
            _ui.init(Vals.Inst._itemQuaColorDark.getVal(_skill.rwFromItemQuality, default(Color)));
        _ui._exBtnClick += exBtnClick;
    }
    public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) 
    {}
    public virtual void exBtnClick()
    {
        // While _gStopCalDamage is set, this returns at once. Subclasses can call this base method
        // first.
        if (Game_GlbRtData._gStopCalDamage)
            return;
    }
    public void OnDestroy()
    {
        if (_ui)
        {
            Ex_GameObject.safeDestory(_ui.gameObject);
        }
    }
}
}
