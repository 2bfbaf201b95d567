/*
 * Lists a role's season property entries in a scroll view, using rows cloned from the hidden
 * template itemPre. Previous rows are destroyed on each Show. Entries appear only when the saved
 * data belongs to the current season, and ids without config data are skipped. Hide only
 * deactivates the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Arena_SeasonPropertyPanel : MonoBehaviour
    {
        public ScrollRect scrollRt;
        public Ui_Arena_SeasonPropertyPanelItem itemPre;

        List<Ui_Arena_SeasonPropertyPanelItem> _nowList = new List<Ui_Arena_SeasonPropertyPanelItem>();
        void Start()
        {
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
            // Saved properties from another season are ignored, leaving the list empty.
            if (roleData._spSaveData != null &&
                roleData._spSaveData._seasonNum == Vals_Season.Inst._seasonID)
            {
                foreach (var prop in roleData._spSaveData._saveData)
                {
                    var property = SeasonProperty.SPConfig.instance.GetData(prop._id);
                    if(property != null)
                    {
                        var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                        item.gameObject.SetActive(true);
                        // Each row shows the localized name and a description built from the saved
                        // value.
                        item.Show(CommonCode.Ex.local(property._name), property.GetDesc(prop._val, "", ""));
                        _nowList.Add(item);
                    }
                }
            }
            // Scrolls to the bottom of the vertical range.
            scrollRt.verticalNormalizedPosition = 0f;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
