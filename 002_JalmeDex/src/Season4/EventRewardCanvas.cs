/*
 * Shows and grants the rewards of a map event choice. Show resolves the event from the global
 * point index and picks the result text and reward list for the chosen option. It also expands
 * potion rewards into distinct random potion names and builds one row per reward. OK grants the
 * rewards, records the event point as triggered, saves and hides. Hiding runs the finish callback
 * once and destroys the canvas.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Season4
{
    [Season2.Path("Canvas_S4/EventRewardCanvas", isAddRoot: true, keepActive: true)]
    public class EventRewardCanvas : Season2.ARightFloatCanvas<EventRewardCanvas>
    {
        public UnityEngine.UI.Text resultDesTxtTop;

        public UnityEngine.UI.Text resultDesTxtMid;

        public UIEventRewardItem rewardPre;

        private List<UIEventRewardItem> _nowItems = new List<UIEventRewardItem>();

        private int _gpIndex;

        private System.Action _onFinish;
        private List<string> _potions = new List<string>();

        private List<S4EventRewardDomain> _rewards = new List<S4EventRewardDomain>();

        private void Start()
        {
            rewardPre.gameObject.SetActive(false);
        }

        private void SetDesTxt(string str)
        {
            resultDesTxtTop.text = str;
            resultDesTxtMid.text = str;
        }
        /// <summary>
        /// selIndex 0 and 1 choose the a and b outcomes. Any other value picks c1 or c2 with equal
        /// chance, since Random.Range(0, 2) on ints yields 0 or 1.
        /// </summary>
        public void Show(int gpIndex, int selIndex, System.Action onFinish)
        {
            JalmeDex.Ex.fmod_play("", "event:/s4/event_reward");
            _gpIndex = gpIndex;
            gameObject.SetActive(true);
            _onFinish = onFinish;
            _potions.Clear();
            _rewards.Clear();

            // Rows from an earlier Show are destroyed so repeated calls don't stack them.
            foreach (var item in _nowItems)
            {
                Destroy(item.gameObject);
            }

            _nowItems.Clear();
            MapData.ChangeGlobalToLocal(gpIndex, out var index, out var level);
            var pointData = Season4Data.Data.global.mapData.GetPos(gpIndex);
            var eventDomain = SingletonConfig<S4EventConfig>.instance.GetEvent(level, pointData.eventIndex);
            var langDomain = LangSingletonConfig<S4EventLangConfig>.instance.GetEvent(level, pointData.eventIndex);
            if (selIndex == 0)
            {
                SetDesTxt(langDomain.aResult);
                _rewards.AddRange(eventDomain.aRewards);
            }
            else if (selIndex == 1)
            {
                SetDesTxt(langDomain.bResult); 
                _rewards.AddRange(eventDomain.bRewards);
            }
            else
            {
                if (Random.Range(0, 2) == 0)
                {
                    SetDesTxt(langDomain.cResult1);
                    _rewards.AddRange(eventDomain.c1Rewards);
                }
                else
                {
                    SetDesTxt(langDomain.cResult2);
                    _rewards.AddRange(eventDomain.c2Rewards);
                }
            }

            // The text position is chosen before potion entries are removed, so an outcome with
            // only potion rewards still uses the top text.
            if (_rewards.Count > 0)
            {
                resultDesTxtTop.gameObject.SetActive(true);
                resultDesTxtMid.gameObject.SetActive(false);
            }
            else
            {
                resultDesTxtTop.gameObject.SetActive(false);
                resultDesTxtMid.gameObject.SetActive(true);
            }
            // Walks backwards so RemoveAt keeps unvisited indices valid. Each potion reward
            // becomes amount names: a random start index is scanned cyclically for the first name
            // not yet chosen. With pool [A, B, C], start 1 and B already taken, C is added. Names
            // never repeat, so picks beyond the pool size add nothing.
            for (int i = _rewards.Count - 1; i >= 0; i--)
            {
                var item = _rewards[i];
                if (item.type == S4EventRewardType.Postion)
                {
                    _rewards.RemoveAt(i);
                    for (int j = 0; j < (int) item.amount; j++)
                    {
                        var op = Random.Range(0, SingletonConfig<S4EventConfig>.instance.potions.Count);
                        for (int k = 0; k < SingletonConfig<S4EventConfig>.instance.potions.Count; k++)
                        {
                            var useIndex = (op + k) % SingletonConfig<S4EventConfig>.instance.potions.Count;
                            var itemName = SingletonConfig<S4EventConfig>.instance.potions[useIndex];
                            if (_potions.Contains(itemName) == false)
                            {
                                _potions.Add(itemName);
                                break;
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < _rewards.Count; i++)
            {
                var item = Instantiate(rewardPre, rewardPre.transform.parent);
                item.gameObject.SetActive(true);
                // Non-potion rewards get their rows first, followed by one row per chosen potion.
                item.ShowNoPotion(_rewards[i], pointData.eventIndex);
                _nowItems.Add(item);
            }

            for (int i = 0; i < _potions.Count; i++)
            {
                var item = Instantiate(rewardPre, rewardPre.transform.parent);
                item.gameObject.SetActive(true);
                item.ShowPotion(_potions[i], pointData.eventIndex);
                _nowItems.Add(item);
            }
        }
        
        protected override void OnEnable()
        {
            // Registers OK as this canvas's UI item action with Game_SaveLoad each time it becomes
            // enabled.
            JalmeDex.Game_SaveLoad.addUIItem(base.gameObject, new System.Action(OK));
        }
        
        protected override void OnHideCanvas()
        {
            base.OnHideCanvas();
            // The finish callback is cleared after use so it runs at most once.
            _onFinish?.Invoke();
            _onFinish = null;
            Object.Destroy(base.gameObject);
        }

        /// <summary>
        /// Point rewards go to AddMoney and Phy rewards to AddPhy, both cast to int. Item rewards
        /// read Game_Item from the loaded prefab and skip equipment. Runes are added as a newly
        /// generated rune, and other items are added by name.
        /// </summary>
        public void OK()
        {
            for (int i = 0; i < _rewards.Count; i++)
            {
                var item = _rewards[i];
                if (item.type == S4EventRewardType.Point)
                {
                    Season4Dao.AddMoney((int)item.amount);
                }
                else if (item.type == S4EventRewardType.Phy)
                {
                    Season4Dao.AddPhy((int)item.amount);
                }
                else if (item.type == S4EventRewardType.Item)
                {
                    var rItem = item.item.loaded.GetComponent<JalmeDex.Game_Item>();
                    if (rItem.rType != JalmeDex.eItemType.equip)
                    {
                        if (rItem.rType == JalmeDex.eItemType.rune)
                        {
                            JalmeDex.Game_SaveLoad.addItem(JalmeDex.Game_ItemRune.genNewRune(rItem.name, 1));
                        }
                        else
                        {
                            JalmeDex.Game_SaveLoad.addItem(rItem.name);
                        }
                    }
                }
            }
          
            // Potions are added through Season.SeasonDataOp rather than Game_SaveLoad.addItem.
            for (int i = 0; i < _potions.Count; i++)
            {
                Season.SeasonDataOp.addItem(_potions[i]);
            }
            // The task count, triggered point and point statuses are updated before both saves, so
            // the saved state includes this event.
            Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.EventPoint, 1);
            Season4Data.Data.self.AddTriggerEventPoint(_gpIndex);
            Season4Data.Data.RefreshPointsStatus();
            Season4Dao.SaveSelf(false);
            JalmeDex.Game_SaveLoad.save();
            Hide();
        }
    }
}
