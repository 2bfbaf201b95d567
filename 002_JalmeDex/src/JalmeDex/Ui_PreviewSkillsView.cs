/*
 * Lists a boss's skills as rows, leaving out any skill that a role-state component on the boss's
 * loaded skill objects marks as hidden. Show turns the canvas on and hides the template row, then
 * RefreshItems rebuilds the list. Rows are pooled in _items: they are cloned from the template
 * under the same parent and reused on later calls.
 */
using Season2;
using UnityEngine;
using CommonCode;
using System.Collections.Generic;

namespace JalmeDex
{
    [Path("ui/Ui_PreviewSkillsView", true, true)]
    public class Ui_PreviewSkillsView : AComCanvas<Ui_PreviewSkillsView>
    {
        List<Ui_PreviewSkillsView_Item> _items = new List<Ui_PreviewSkillsView_Item>();

        [SerializeField] Ui_PreviewSkillsView_Item _item;

        public void Show(Game_Role boss)
        {
            gameObject.SetActive(true);
            _item.gameObject.SetActive(false);
            RefreshItems(boss);
        }
        public void RefreshItems(Game_Role boss)
        {
            RefGameObject[] bossSkills = boss.rSkills;
            RefGameObject[] bossPassiveSkills = boss.rPassiveSkills;
            RefGameObject[] bossSpSkills = boss.rSpSkills;

            List<RefGameObject> allSkill = new List<RefGameObject>();
            List<IGame_RoleState> bossState = new List<IGame_RoleState>();
            List<RefGameObject> hideSkill = new List<RefGameObject>();

            // The loop starts at 1, so index 0 of rSkills is neither listed nor scanned for role
            // states.
            for (int i = 1; i < bossSkills.Length; i++)
            {
                RefGameObject refGameObject = bossSkills[i];
                allSkill.Add(refGameObject);
                if (refGameObject.loaded != null)
                {
                    // Role states are gathered from each loaded skill object and its children.
                    // Refs that are not loaded are still added to allSkill and are dropped later
                    // by the loaded check.
                    IGame_RoleState[] comp = refGameObject.loaded.GetComponentsInChildren<IGame_RoleState>();
                    if (comp != null && comp.Length > 0)
                    {
                        bossState.AddRange(comp);
                    }
                }
            }
            foreach (RefGameObject refGameObject in bossPassiveSkills)
            {
                allSkill.Add(refGameObject);
                if (refGameObject.loaded != null)
                {
                    IGame_RoleState[] comp = refGameObject.loaded.GetComponentsInChildren<IGame_RoleState>();
                    if (comp != null && comp.Length > 0)
                    {
                        bossState.AddRange(comp);
                    }
                }
            }
            foreach (RefGameObject refGameObject in bossSpSkills)
            {
                allSkill.Add(refGameObject);
                if (refGameObject.loaded != null)
                {
                    IGame_RoleState[] comp = refGameObject.loaded.GetComponentsInChildren<IGame_RoleState>();
                    if (comp != null && comp.Length > 0)
                    {
                        bossState.AddRange(comp);
                    }
                }
            }
            // Every state's GetSkillHide list is merged, so a skill hidden by any one state stays
            // hidden.
            foreach (IGame_RoleState state in bossState)
            {
                hideSkill.AddRange(state.GetSkillHide());
            }

            int itemIndex = 0;
            for (int i = 0; i < allSkill.Count; i++)
            {
                if (allSkill[i].loaded == null) continue;
                Game_RoleSkill skill = allSkill[i].loaded.GetComponent<Game_RoleSkill>();
                if (skill == null) continue;
                if (hideSkill != null)
                {
                    // A skill is hidden when a hide ref's resource name equals the skill
                    // GameObject's name.
                    RefGameObject item = hideSkill.Find(val => val.rResName == skill.name);
                    if (item != null) { continue; }
                }
                // itemIndex counts only the rows actually shown. For 5 skills with 2 hidden, rows
                // 0 to 2 are used, and the pool grows only past its current size.
                if (_items.Count <= itemIndex)
                {
                    Ui_PreviewSkillsView_Item item = Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }
                _items[itemIndex].Init(skill);
                _items[itemIndex].gameObject.SetActive(true);
                // Rows past itemIndex are deactivated after this loop.
                itemIndex++;
            }
            for (int i = itemIndex; i < _items.Count; i++)
            {
                _items[i].gameObject.SetActive(false);
            }
        }
    }
}
