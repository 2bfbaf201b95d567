/*
 * Lists a role's second-season build in a scroll view: skills, non-empty equipment and random
 * properties that have an id. Each row is cloned from the hidden template itemPre under the
 * template's parent. Every Show destroys the rows created by the previous call before building new
 * ones, and Hide only deactivates the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Arena_GhostPanel : MonoBehaviour
    {
        public ScrollRect scrollRt;
        public Ui_Arena_GhostPanelItem itemPre;

        /// <summary>
        /// Tracks only the spawned clones so the next Show can destroy them; the template itself is
        /// never added.
        /// </summary>
        List<Ui_Arena_GhostPanelItem> _nowList = new List<Ui_Arena_GhostPanelItem>();

        void Start()
        {
            // Hides the template so it never appears as a row; clones of an inactive template
            // start inactive, which is why each clone is activated explicitly.
            itemPre.gameObject.SetActive(false);
        }

        public void Show(ArenaRoleInfo_SubDataV2 roleData)
        {
            gameObject.SetActive(true);
            foreach (var p in _nowList)
            {
                GameObject.Destroy(p.gameObject);
            }
            _nowList.Clear();
            // With no season-two data the panel opens with an empty list.
            if (roleData._s2Value != null)
            {
                foreach (var p in roleData._s2Value.skills)
                {
                    var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                    item.gameObject.SetActive(true);
                    item.ShowSkillDept(p.lv, p.deptName, p.index);
                    _nowList.Add(item);
                }
                foreach (var p in roleData._s2Value.equips)
                {
                    if (p.type == Season2.EquipType.Empty)
                        continue;
                    var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                    item.gameObject.SetActive(true);
                    item.ShowEquipDept(p.lv, p.type);
                    _nowList.Add(item);
                }
                foreach (var p in roleData._s2Value.rps)
                {
                    // A random property row needs both a non-empty id and a non-empty slot type.
                    if (string.IsNullOrEmpty(p.pId) || p.type == Season2.EquipType.Empty)
                        continue;
                    var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                    item.gameObject.SetActive(true);
                    item.ShowRandPDept(p.lv, p.type, p.pId);
                    _nowList.Add(item);
                }
            }
            // In Unity's ScrollRect, 0 is the bottom of the vertical range.
            scrollRt.verticalNormalizedPosition = 0f;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
