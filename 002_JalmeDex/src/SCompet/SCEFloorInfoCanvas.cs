/*
 * Opens a level's floor info. Show slows Time.timeScale nearly to a stop, builds one row per
 * monster of the level, hides the property popup and fills the affix panel. Each row carries
 * property values computed from a short-lived instance of the monster prefab. Pressing a row opens
 * the popup for it, and releasing hides it. Hide restores time scale 1, destroys the canvas and
 * calls the stored close action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Season2;
using JalmeDex;
using Season4;

namespace SCompet
{
    [Path("Canvas_SCompet/SCEFloorInfoCanvas", true, true)]
    public class SCEFloorInfoCanvas : AComCanvas<SCEFloorInfoCanvas>
    {
        public SCEFloorInfoAffixPanel affixPanel;
        public LvInfoGhostItem monItemPre;
        public Ui_MonType propertiesPanel;

        private Data_Level _data;
        private System.Action _onClose;
        /// <summary>
        /// Rows from the last Refresh, destroyed at the start of the next one.
        /// </summary>
        List<LvInfoGhostItem> _nowMonItems = new List<LvInfoGhostItem>();
        List<SCEFloorInfoAffixItem> _viewFloorAffixes = new List<SCEFloorInfoAffixItem>();

        void Start()
        {
            monItemPre.gameObject.SetActive(false);
        }

        public void Show(Data_Level data,System.Action onClose=null)
        {
            this._onClose = onClose;

            _data = data;

            Time.timeScale = 0.0001f;
            gameObject.SetActive(true);

            Refresh();

            // Runs after Refresh, so the popup starts hidden whatever state it was left in.
            propertiesPanel.Hide();
            affixPanel.Show();
        }

        public void Hide()
        {
            Time.timeScale = 1;
            GameObject.Destroy(gameObject);
            _onClose?.Invoke();
        }

        void Refresh()
        {
            foreach (var t in _nowMonItems)
            {
                if (t != null)
                {
                    GameObject.Destroy(t.gameObject);
                }
            }
            _nowMonItems.Clear();

            //======================
            //显示怪物数据
            //======================
            var cfgs = Data_Level.GetMonRoleProperty(_data);
            for (int j = 0; j < cfgs.Length; j++)
            {
                var cfg = cfgs[j];
                // setLv is applied to a temporary instance, not to the loaded prefab; the
                // properties are read from it, and the instance is destroyed before the row is
                // built.
                var ghost = cfg._monRef.loaded;
                var ghostObj = GameObject.Instantiate(ghost);
                var ghostRole = ghostObj.GetComponent<Game_Role>();
                ghostRole.setLv(cfg._lv, cfg._quality, cfg._exPower, cfg._equipPower);
                Game_Role_Property[] properties = ghostRole.getFData();
                CommonCode.Ex_GameObject.safeDestory(ghostObj);

                //生成物体
                var tempItem = GameObject.Instantiate<LvInfoGhostItem>(monItemPre, monItemPre.transform.parent);
                tempItem.properites = properties;

                // The row is shown with the prefab's Game_Role, while the levelled values come
                // from properites set above.
                tempItem.Show(ghost.GetComponent<Game_Role>());
                _nowMonItems.Add(tempItem);

                // tempItem is declared inside the loop, so each handler captures its own row.
                System.Action tempa = () =>
                {
                    OnItemClick(tempItem);
                };
                CommonCode.Ex_GameObject.AddListener(tempItem.btt, EventTriggerType.PointerDown, tempa);
                CommonCode.Ex_GameObject.AddListener(tempItem.btt, EventTriggerType.PointerUp, () =>
                {
                    propertiesPanel.Hide();
                });
            }
        }

        void OnItemClick(LvInfoGhostItem item)
        {
            // Places the popup at the pressed button's position.
            propertiesPanel.SetPropertiesShow(item.properites, item.role.rGameName, item.btt.transform.position, 2);
            propertiesPanel.Show();
        }
    }
}
