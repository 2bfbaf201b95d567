/*
 * Shows a badge counting the task rewards that can be collected across the three task areas, and
 * opens the area task panel when clicked. The count refreshes on enable, when the panel closes,
 * and on each reward event the panel passes on. Other code can ask for a refresh through
 * TryRefreshTip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season4
{
    public class S4TaskShowBtt : MonoBehaviour,IPointerClickHandler
    {
        static S4TaskShowBtt _instance;

        /// <summary>
        /// Returns the cached instance and searches the scene only when none is cached or the
        /// cached one has been destroyed.
        /// </summary>
        public static S4TaskShowBtt intance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<S4TaskShowBtt>();
                }
                return _instance;
            }
        }

        public static void TryRefreshTip()
        {
            if(intance != null)
            {
                intance.RefeshTip();
            }
        }

        public GameObject tipRoot;
        public Text tipCounTxt;

        void Start()
        {
            // Start caches this object so later lookups skip the scene search.
            _instance = this;
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Click();
        }

        public void Click()
        {
            // The panel calls RefeshTip when it hides. onReceiveEvent is set after Show, which
            // still works because the panel reads it only when an event fires.
            Season2.AComCanvas<AreaTaskCanvas>.instance.Show(() => { RefeshTip(); });
            Season2.AComCanvas<AreaTaskCanvas>.instance.onReceiveEvent = RefeshTip;
        }

        private void OnEnable()
        {
            RefeshTip();
        }

        void RefeshTip()
        {
            int count = GetCanReceiveTask(SingletonConfig<S4TaskConfig>.instance.task.area0);
            count += GetCanReceiveTask(SingletonConfig<S4TaskConfig>.instance.task.area1);
            count += GetCanReceiveTask(SingletonConfig<S4TaskConfig>.instance.task.area2);

            if (count > 0)
            {
                tipCounTxt.text = count.ToString() + "";
                tipRoot.SetActive(true);
            }
            else
            {
                tipRoot.SetActive(false);
            }
        }

        int GetCanReceiveTask(List<S4TaskDomain> list)
        {
            int count = 0;
            for (int i = 0; i < list.Count; i++)
            {
                S4TaskDomain domain = list[i];

                // A task counts when its reward is not yet taken and the finished tasks of its
                // type reach the required count: if it needs 5, 5 finished counts and 4 finished
                // does not.
                if (!Season4Data.Data.self.HasReceiveTaskReward(domain.id) && Season4Data.Data.self.GetTaskFinishedCount(domain.type) >= domain.count)
                {
                    count++;
                }
            }
            return count;
        }
    } 
}
