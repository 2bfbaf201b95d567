/*
 * Lists the elite monsters of the current battle in a popup. Show sets game time near zero and
 * rebuilds one row per prefab in S4BattleManager's elitePreList. Hide sets time back to 1 and
 * destroys the canvas.
 */
using UnityEngine;

namespace Season4
{
    [Season2.Path("Canvas_S4/S4ElitInfoCanvas", isAddRoot: true, keepActive: true)]
    public class S4ElitInfoCanvas : Season2.AComCanvas<S4ElitInfoCanvas>
    {
        public LvInfoGhostItem monItemPre;

        private System.Collections.Generic.List<LvInfoGhostItem> _nowMonItems = new System.Collections.Generic.List<LvInfoGhostItem>();

        private JalmeDex.Data_Level _data;

        private void Start()
        {
            monItemPre.gameObject.SetActive(value: false);
        }

        public void Show()
        {
            Time.timeScale = 0.0001f;
            base.gameObject.SetActive(value: true);
            this.Refresh();
        }
        
        public void Hide()
        {
            Time.timeScale = 1f;
            Object.Destroy(base.gameObject);
        }

        private void Refresh()
        {
            // A row may already have been destroyed, so each is checked for null before Destroy;
            // the list is then emptied.
            foreach (var item in _nowMonItems)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            _nowMonItems.Clear();
            _data = Season2.ASingleton<S4BattleManager>.instance.normalBattle.dataLevel;
            System.Collections.Generic.List<GameObject> elitePreList = Season2.ASingleton<S4BattleManager>.instance.elitePreList;
            for (int i = 0; i < elitePreList.Count; i++)
            {
                GameObject obj = elitePreList[i];
                LvInfoGhostItem item = Instantiate<LvInfoGhostItem>(monItemPre, monItemPre.transform.parent);
                // Each row is filled from the prefab's Game_Role component.
                item.Show(obj.GetComponent<JalmeDex.Game_Role>());
                _nowMonItems.Add(item);
            }
        }
    }
}
