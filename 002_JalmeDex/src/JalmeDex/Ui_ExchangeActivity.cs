/*
 * Switches the exchange activity between its task view and its exchange view, and shows how many
 * of each consume item the player holds. On each enable the task view is chosen while the activity
 * is starting. The counts are then rewritten as "x" plus the stored amount.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// Pairs a consume item id with the icon that exchange rows use to show it.
    /// </summary>
    [System.Serializable]
    public class Ui_ExchangeActivity_Consume
    {
        public string _consumeID;
        public Sprite _icon;
    }

    public class Ui_ExchangeActivity : MonoBehaviour
    {
        [SerializeField]
        private GameObject _task;
        [SerializeField]
        private GameObject _taskBg;

        [SerializeField]
        private GameObject _exchange;
        [SerializeField]
        private GameObject _exchangeBg;

        [SerializeField]
        private Text[] _itemCount;
        public Ui_ExchangeActivity_Consume[] _uiConsume;


        private void OnEnable()
        {
            ShowView(Vals_GameActivity.Inst.rExchangeActivityCfg.rIsStartingActivity);
            Refresh();
        }

        public void ShowView(bool isTask)
        {
            _task.SetActive(isTask);
            _taskBg.SetActive(isTask);
            _exchange.SetActive(!isTask);
            _exchangeBg.SetActive(!isTask);
        }

        public void Refresh()
        {
            var cfg = Vals_GameActivity.Inst.rExchangeActivityCfg._consumeCfg;
            // Count texts with no matching configured item keep their previous content.
            for(int i = 0; i < _itemCount.Length; i++)
            {
                if (cfg._items.Length > i)
                    _itemCount[i].textSet("x" + Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityConsumeCount(cfg._items[i]._consumeID).ToString());
            }
        }
    }
}
