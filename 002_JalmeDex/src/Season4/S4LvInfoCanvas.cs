/*
 * Lists the monsters of the current battle's level, one row each with the monster's localized name
 * and description, and pops up a stats panel while a row is held down. Show slows game time to
 * 0.0001 and builds the rows; Hide restores time to 1 and destroys the canvas object. For each
 * monster config, Refresh makes a temporary copy of the loaded prefab and applies the config's
 * level, quality and power values. It reads the resulting property array, destroys the copy and
 * stores the array on the row for the press handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season4
{
    /// <summary>
    /// One row of the list, holding the role it shows and the leveled property array the canvas
    /// gives it.
    /// </summary>
    public class LvInfoGhostItem : MonoBehaviour
    {
        public Button btt;
        public Image iconImg;
        public Text msgTxt;
        public float addH;

        public Color nameColor;
        private JalmeDex.Game_Role _role;
        public JalmeDex.Game_Role role { get { return _role; } }
        /// <summary>
        /// Set by the canvas before Show and kept out of Unity serialization.
        /// </summary>
        [NonSerialized]
        public JalmeDex.Game_Role_Property[] properites;

        public void Show(JalmeDex.Game_Role role)
        {
            this._role = role;
            string name = CommonCode.Ex.local(role.rGameName);
            string des = CommonCode.Ex.local(role.rGameDesc);
            this.gameObject.SetActive(true);
            // Example: a white nameColor and the name "Slime" give
            // "<color=#FFFFFFFF>Slime:</color>" followed by the description.
            string info = "<color=#" + ColorUtility.ToHtmlStringRGBA(nameColor) + ">" + name + ":</color>" + des;
            this.msgTxt.text = info;
            CalHeight();
        }

        /// <summary>
        /// Floor for the row height; for example, addH 40 with text 100 tall gives 140, which is
        /// raised to 200.
        /// </summary>
        public float minH = 200;
        private void CalHeight()
        {
            RectTransform rTf = this.transform as RectTransform;
            var size= rTf.sizeDelta;
            float height = addH + msgTxt.preferredHeight;
            height = Mathf.Max(height, minH);
            size.y = height;
            rTf.sizeDelta = size;
        }
    }

    [Season2.Path("Canvas_S4/S4LvInfoCanvas", true, true)]
    public class S4LvInfoCanvas :
        Season2.AComCanvas<S4LvInfoCanvas>
    {
        public LvInfoGhostItem monItemPre;

        public JalmeDex.Ui_MonType propertiesPanel;

        void Start()
        {
            monItemPre.gameObject.SetActive(false);
        }
       
        public void Show()
        {
            Time.timeScale = 0.0001f;
            gameObject.SetActive(true);
            Refresh();
            // The stats panel starts hidden and appears only while a row is pressed.
            this.propertiesPanel.Hide();
        }

        public void Hide()
        {
            Time.timeScale = 1f;
            // The whole canvas object is destroyed, not just deactivated.
            Destroy(this.gameObject);
        }

        private JalmeDex.Data_Level _data;
        private List<LvInfoGhostItem> _nowMonItems = new List<LvInfoGhostItem>();
        private void Refresh()
        {
            for (int i = 0; i < this._nowMonItems.Count; i++)
            {
                if (this._nowMonItems[i] != null)
                {
                    Destroy(this._nowMonItems[i].gameObject);
                }
            }
            this._nowMonItems.Clear();


            // Level data comes from the battle manager's normalBattle, which must be set up before
            // Show.
            this._data = Season2.ASingleton<S4BattleManager>.instance.normalBattle.dataLevel;
            var monProperties = new List<JalmeDex.Game_Role_Property[]>();
            var monCfgs = JalmeDex.Data_Level.GetMonRoleProperty(_data);
            for (int i = 0; i < monCfgs.Length; i++)
            {
                var moncfg = monCfgs[i];
                GameObject monSour = moncfg._monRef.loaded;
                // The level is applied to a temporary copy, leaving the loaded prefab unchanged;
                // the copy is destroyed once its properties are read.
                GameObject monGhost = GameObject.Instantiate<GameObject>(monSour);
                var role = monGhost.GetComponent<JalmeDex.Game_Role>();
                role.setLv(moncfg._lv, moncfg._quality, moncfg._exPower, moncfg._equipPower);
                var properites = role.getFData();
                CommonCode.Ex_GameObject.safeDestory(monGhost);


                LvInfoGhostItem itemGhost = GameObject.Instantiate<LvInfoGhostItem>(this.monItemPre, this.monItemPre.transform.parent);
                itemGhost.properites = properites;
                // The row takes its name and description from the prefab's own Game_Role, while
                // its stats come from the leveled copy.
                itemGhost.Show(monSour.GetComponent<JalmeDex.Game_Role>());
                _nowMonItems.Add(itemGhost);
                EventTrigger btnTrigger = itemGhost.btt.GetComponent<EventTrigger>();
                // itemGhost is declared inside the loop, so each closure refers to its own row.
                Action listener = () => { OnItemClick(itemGhost); };
                CommonCode.Ex_GameObject.AddListener(itemGhost.btt, EventTriggerType.PointerDown, listener);
                // Pressing a row shows its stats and releasing it hides the panel.
                CommonCode.Ex_GameObject.AddListener(itemGhost.btt, EventTriggerType.PointerUp, () => { this.propertiesPanel.Hide(); });
            }
        }

        private void OnItemClick(LvInfoGhostItem item)
        {
            // The panel is placed at the pressed row's button position.
            propertiesPanel.SetPropertiesShow(item.properites, item.role.rGameName, item.btt.transform.position, 2);
            propertiesPanel.Show();
        }
    }
}
