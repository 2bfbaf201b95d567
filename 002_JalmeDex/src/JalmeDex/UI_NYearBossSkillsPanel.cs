/*
 * Fills a panel with one item per skill of a new-year boss, cloned from a hidden template. Show
 * first destroys the items from the previous call. It then reads the boss config at the given
 * index and the Game_Role of the first monster reference. Items are added for its active skills,
 * except index 0, then its passive and special skills, and finally the config's strength entries.
 * Each strength entry is looked up as a skill first and as a buff otherwise. Only strength entries
 * are shown with the flag true and a running index.
 */
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using JetBrains.Annotations;
using Rewired;
using Season2;
using Season3;
using Season4;
using Season6;
using JalmeDex;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;

namespace JalmeDex
{
    public class UI_NYearBossSkillsPanel : MonoBehaviour
    {
        /// <summary>
        /// Template hidden in Start; clones go under its parent so they sit beside it.
        /// </summary>
        public UI_NYearBossSkillItem skillItemPre;

        /// <summary>
        /// Clones made by the last Show, destroyed at the start of the next one.
        /// </summary>
        private List<UI_NYearBossSkillItem> _nowSkills = new List<UI_NYearBossSkillItem>();

        private void Start()
        {
            skillItemPre.gameObject.SetActive(false);
        }

        public void Show(int bossIndex)
        {
            gameObject.SetActive(true);
            foreach (var nowSkill in _nowSkills)
            {
                // Skips clones that are already destroyed.
                if (nowSkill != null)
                {
                    Object.Destroy(nowSkill.gameObject);
                }
            }

            _nowSkills.Clear();
            var bossCfg = Vals_GameActivity.Inst.newYearCfg._bosses[bossIndex];
            var bossBase = bossCfg._levelData._boss._refList[0]._monRef.loaded.GetComponent<Game_Role>();

            // Starts at 1, so the first skill is never listed.
            for (int i = 1; i < bossBase._skills.Length; i++)
            {
                var skill = bossBase._skills[i];
                // References without a loaded asset produce no item.
                if (skill.loaded == null)
                {
                    continue;
                }

                var skillItem = Object.Instantiate(skillItemPre, skillItemPre.transform.parent);
                skillItem.Show(skill.loaded, false);
                _nowSkills.Add(skillItem);
            }

            foreach (var skill in bossBase._passiveSkills)
            {
                if (skill.loaded == null)
                {
                    continue;
                }

                var skillItem = Object.Instantiate(skillItemPre, skillItemPre.transform.parent);
                skillItem.Show(skill.loaded, false);
                _nowSkills.Add(skillItem);
            }

            foreach (var skill in bossBase._spSkills)
            {
                if (skill.loaded == null)
                {
                    continue;
                }

                var skillItem = Object.Instantiate(skillItemPre, skillItemPre.transform.parent);
                skillItem.Show(skill.loaded, false);
                _nowSkills.Add(skillItem);
            }

            // Counts only strength entries that resolved. For [skillA, unknown, buffB], skillA
            // gets 0, unknown is skipped, and buffB gets 1.
            int buffIndex = 0;
            for (int i = 0; i < bossCfg._strengthSkills.Count; i++)
            {
                var bossCfgStrengthSkill = bossCfg._strengthSkills[i];
                // A name that is neither a skill nor a buff prefab adds no item.
                var skill = Game_RoleSkill.getPfb(bossCfgStrengthSkill);
                if (skill == null)
                {
                    var buff = Game_RoleBuff.getPfb(bossCfgStrengthSkill);
                    if (buff != null)
                    {
                        var skillItem = Object.Instantiate(skillItemPre, skillItemPre.transform.parent);
                        skillItem.Show(buff.gameObject, true, buffIndex);
                        _nowSkills.Add(skillItem);
                        buffIndex++;
                    }
                }
                else
                {
                    var skillItem = Object.Instantiate(skillItemPre, skillItemPre.transform.parent);
                    skillItem.Show(skill.gameObject, true, buffIndex);
                    _nowSkills.Add(skillItem);
                    buffIndex++;
                }
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
