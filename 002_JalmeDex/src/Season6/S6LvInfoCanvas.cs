/*
 * Pops up the monster list for a level and slows play almost to a stop while it is open. Show
 * records the level data and the current S6 level's monster level bonus, drops timeScale to a tiny
 * value and builds one item per monster config. Each item's stats come from a temporary role
 * instance levelled with that bonus. Pressing an item shows a properties panel at the item's
 * button, and releasing hides it. Hide restores timeScale to 1 and destroys the whole canvas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using Season4;
using CommonCode;
using Season2;

namespace Season6
{
    [Path("Canvas_S6/S6LvInfoCanvas", true, true)]
    public class S6LvInfoCanvas : AComCanvas<S6LvInfoCanvas>
    {
        public LvInfoGhostItem monItemPre;
        public Ui_MonType propertiesPanel;
        Data_Level _data;

        /// <summary>
        /// Level bonus added to each configured monster level, read from the current level's
        /// monster creator.
        /// </summary>
        int _lvAdd;
        void Start()
        {
            monItemPre.gameObject.SetActive(false);
        }

        public void Show(Data_Level data)
        {
            _data = data;
            // The cast requires the running level to be a Game_Level_S6; any other level type
            // throws here.
            var level = (Game_Level_S6)Game_Level.rwInst;
            _lvAdd = level.monCreator.monLvAdd;
            // Near zero rather than 0, so time still advances slightly; Hide sets it back to 1.
            Time.timeScale = 0.0001f;
            gameObject.SetActive(true);
            Refresh();
            propertiesPanel.Hide();
        }



        public void Hide()
        {
            Time.timeScale = 1f;
            UnityEngine.Object.Destroy(gameObject);
        }


        List<LvInfoGhostItem> _nowMonItems = new List<LvInfoGhostItem>();

        void Refresh()
        {
            // Old items are destroyed first so repeated Refresh calls do not stack entries.
            foreach (LvInfoGhostItem monItem in _nowMonItems)
            {
                if (monItem != null)
                {
                    UnityEngine.Object.Destroy(monItem.gameObject);
                }
            }
            _nowMonItems.Clear();

            Data_Level_MonCfg[] cfgs = Data_Level.GetMonRoleProperty(_data);
            for (int i = 0; i < cfgs.Length; i++)
            {
                Data_Level_MonCfg cfg = cfgs[i];
                GameObject monPre = cfg._monRef.loaded;
                GameObject monInstance = Instantiate(monPre);
                Game_Role monInstRole = monInstance.GetComponent<Game_Role>();
                // Example: config level 10 with _lvAdd 2 shows stats for level 12.
                monInstRole.setLv(cfg._lv + _lvAdd, cfg._quality, cfg._exPower, cfg._equipPower);
                Game_Role_Property[] monProperties = monInstRole.getFData(false);
                Ex_GameObject.safeDestory(monInstance);

                // The template is cloned under its own parent; Start deactivates the template
                // itself so only clones show.
                var tempItem = Instantiate(monItemPre, monItemPre.transform.parent);
                tempItem.properites = monProperties;
                tempItem.Show(monPre.GetComponent<Game_Role>());
                _nowMonItems.Add(tempItem);
                // 按下和抬起手指
                Action clickEvent = () =>
                {
                    OnItemClick(tempItem);
                };
                tempItem.btt.AddListener(UnityEngine.EventSystems.EventTriggerType.PointerDown, clickEvent);
                tempItem.btt.AddListener(UnityEngine.EventSystems.EventTriggerType.PointerUp, () =>
                {
                    propertiesPanel.Hide();
                });
            }
        }

        void OnItemClick(LvInfoGhostItem item)
        {
            propertiesPanel.SetPropertiesShow(item.properites, item.role.rGameName, item.btt.transform.position, 2);
            propertiesPanel.Show();
        }
    }
}
