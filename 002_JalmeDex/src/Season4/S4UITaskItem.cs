/*
 * Shows one task's description, progress and rewards, and claims those rewards. Refresh picks one
 * of three states from Season4Data: already received, finished but not yet claimed, or in
 * progress. It turns on the matching root, turns off the other two, and sets every count text and
 * fill bar. Receive grants the rewards and marks the task received. It then saves the Season 4
 * data and the main game data, redraws, and notifies onReceiveEvent.
 */
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4UITaskItem : MonoBehaviour
    {
        public Action<S4UITaskItem> onReceiveEvent;

        public GameObject noFinishRoot;
        public GameObject finishedRoot;
        public GameObject receivedRoot;
        public Text[] desTxts;
        public Text[] countTxts;

        public S4UITaskRewards[] rewards;

        public Image[] bars;

        S4TaskDomain _task;
        public void Show(S4TaskDomain taskDomain)
        {
            _task = taskDomain;

            Refresh();
        }

        void Refresh()
        {
            // The key is built from the task id, so id 7 reads s4Task_des_7. Every description
            // text gets the same string.
            string des = CommonCode.Ex.local($"s4Task_des_{_task.id}");
            foreach (Text t in desTxts)
            {
                t.text = des;
            }
            // The received state is checked first, so a claimed task always shows full progress
            // without reading the finished count.
            if (Season4Data.Data.self.HasReceiveTaskReward(_task.id))
            {
                receivedRoot.SetActive(true);
                finishedRoot.SetActive(false);
                noFinishRoot.SetActive(false);

                SetBar($"{_task.count}/{_task.count}", 1);

            }
            else
            {
                int finishCount = Season4Data.Data.self.GetTaskFinishedCount(_task.type);
                // The task counts as finished once the count reaches or passes the target. The bar
                // then shows target/target, so 12 of 10 displays as 10/10 and fills completely.
                if (finishCount >= _task.count)
                {
                    receivedRoot.SetActive(false);
                    finishedRoot.SetActive(true);
                    noFinishRoot.SetActive(false);

                    SetBar($"{_task.count}/{_task.count}", 1);
                }
                else
                {
                    receivedRoot.SetActive(false);
                    finishedRoot.SetActive(false);
                    noFinishRoot.SetActive(true);
                    // Multiplying by 1f forces float division: 3 of 4 gives 0.75, where integer
                    // division would give 0.
                    float p = finishCount / (_task.count * 1f);

                    SetBar($"{finishCount}/{_task.count}", p);
                }
            }
            foreach (S4UITaskRewards reward in rewards)
            {
                reward.Show(_task);
            }
        }

        void SetBar(string countStr, float p)
        {
            foreach (Text ct in countTxts)
            {
                ct.text = countStr;
            }
            foreach (Image img in bars)
            {
                img.fillAmount = p;
            }
        }

        public void Receive()
        {
            // Returns early for a task already marked received, so a repeated claim grants
            // nothing.
            if (Season4Data.Data.self.HasReceiveTaskReward(_task.id))
            {
                return;
            }
            foreach (S4TaskRewardDomain reward in _task.rewards)
            {
                if (reward.type == S4TaskRewardType.Gold)
                {
                    Season4Dao.AddMoney((int)reward.amount);
                }
                else
                {
                    // For non-gold rewards the item comes from the Game_Item on the loaded prefab.
                    // Equip items are not added. Runes are added through a newly generated rune,
                    // and other items are added by name, in each case with a count of 1.
                    Game_Item itemObj = reward.item.loaded.GetComponent<Game_Item>();
                    if (itemObj.rType != eItemType.equip)
                    {
                        if (itemObj.rType == eItemType.rune)
                        {
                            Game_SaveLoad.addItem(Game_ItemRune.genNewRune(itemObj.name, 1), 1, true);
                        }
                        else
                        {
                            Game_SaveLoad.addItem(itemObj.name, 1, true);
                        }
                    }
                }
            }
            JalmeDex.Ex.fmod_play("", "event:/s4/task_claim_reward", Vector3.zero);
            // The task is marked received before both saves, so the saved data already contains
            // the claim, and Refresh then draws the received state.
            Season4Data.Data.self.ReceiveTaskReward(_task.id);
            Season4Dao.SaveSelf();
            Game_SaveLoad.save();
            Refresh();

            // Fires last, after the saves and the redraw, so listeners see the updated data.
            onReceiveEvent?.Invoke(this);
        }
    }
}
