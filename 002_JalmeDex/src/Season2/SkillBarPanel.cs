/*
 * Fills the shared property panel with the skills a department design lists for one level. Each
 * skill's name and description come from the Game_RoleSkill component on its loaded object. Row
 * ids are the skill's position within that level, and ShowDeptDesign sets the design and level
 * before the forced Init.
 */
using UnityEngine;
using CommonCode;

namespace Season2
{
  public class SkillBarPanel : AComPropertyPanel<SkillBar>
  {
    private ASkillsDeptDesign _design;
    private int _lv;
    protected override void Start()
    {
      //隐藏模版
      itemPre.gameObject.SetActive(false);
    }

    public void ShowDeptDesign(ASkillsDeptDesign design, int lv)
    {
      _lv = lv;
      _design = design;
      Init(force: true);
    }

    protected override void OnBeforeInit()
    {
    }

    protected override void GetItemInfoByIndex(int index, out string id, out string labelStr, out string desStr, out Color selectBgColor)
    {
      id = null;
      labelStr = null;
      desStr = null;

      //当前剧本等级的数据
      var skillData = _design.skillLvs[_lv].skills[index];
      var skill = skillData.loaded.GetComponent<JalmeDex.Game_RoleSkill>();

      if (skill == null)
      {
        Debug.LogError(_design.name + "配置技能有问题");
      }

      var gameName = skill.rGameName;

      // The id is the list index as text, e.g. "2", so a saved skill is matched by its position in
      // the level's list.
      id = index + string.Empty;
      desStr = skill.rDesc.local();
      labelStr = gameName.local();

      selectBgColor = _design.GetPanelTopBgColor();
    }


    protected override int GetTotalCount()
    {
      // A level past the configured skill levels logs an error and gives an empty list instead of
      // indexing out of range.
      if (_lv < _design.skillLvs.Length)
      {
        return _design.skillLvs[_lv].skills.Length;
      }
      else
      {
        Debug.LogError(_design.name + "部门配置的技能等级与等级要求数量不一致");
        return 0;
      }
    }
  }
}
