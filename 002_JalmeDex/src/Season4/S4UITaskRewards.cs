/*
 * Rebuilds a row of reward views for a task. It first destroys the earlier clones, then
 * instantiates the hidden template once per reward, in array order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    public class S4UITaskRewards : MonoBehaviour
    {
        public S4UITaskReward rewardPre;

        List<S4UITaskReward> _items = new List<S4UITaskReward>();

        private void Start()
        {
            // The template stays hidden; each clone is activated explicitly in Show.
            rewardPre.gameObject.SetActive(false);
        }

        public void Show(S4TaskDomain task)
        {
            foreach (S4UITaskReward item in _items)
            {
                GameObject.Destroy(item.gameObject);
            }
            _items.Clear();

            for (int i = 0; i < task.rewards.Length; i++)
            {
                S4UITaskReward item = GameObject.Instantiate(rewardPre, rewardPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Show(task.rewards[i]);

                _items.Add(item);
            }
        }
    }
}
