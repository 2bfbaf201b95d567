/*
 * Lists the tasks of one map area by cloning a hidden template item once per task taken from
 * S4TaskConfig. It then forwards any item's reward claim to onReceiveEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    public class S4UITaskContentPanel : MonoBehaviour
    {
        public Action onReceiveEvent;

        public S4UITaskItem itemPre;

        List<S4UITaskItem> _nowItems = new List<S4UITaskItem>();

        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        public void Show(int areaIndex)
        {
            // Destroys the earlier clones before building, so calling Show for another area
            // replaces the list instead of appending to it. The template is never added to
            // _nowItems.
            foreach (S4UITaskItem item in _nowItems)
            {
                GameObject.Destroy(item.gameObject);
            }
            _nowItems.Clear();

            List<S4TaskDomain> tasks = SingletonConfig<S4TaskConfig>.instance.GetAreaTasks(areaIndex);
            for (int i = 0; i < tasks.Count; i++)
            {
                S4UITaskItem item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Show(tasks[i]);
                _nowItems.Add(item);

                // The handler is attached after item.Show has run, so it only fires on a later
                // claim.
                item.onReceiveEvent = OnReceive;
            }
        }

        /// <summary>
        /// The item argument is dropped, so listeners only learn that some task in the list was
        /// claimed.
        /// </summary>
        void OnReceive(S4UITaskItem item)
        {
            onReceiveEvent?.Invoke();
        }
    }
}
