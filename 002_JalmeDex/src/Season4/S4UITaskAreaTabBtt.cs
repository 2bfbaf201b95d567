/*
 * A task-area tab that adds a badge of collectable rewards. The selected tab hides its badge. An
 * unselected tab counts its area's tasks whose reward is not yet taken and whose required count is
 * reached.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Season4
{
    public class S4UITaskAreaTabBtt : ComTabBtt
    {
        public GameObject tipRoot;
        public Text tipCounTxt;

        public override void Select(bool value)
        {
            base.Select(value);

            if (value)
            {
                tipRoot.SetActive(false);
            }
            else
            {
                //获取当前group_area 信息 显示红点
                var list = SingletonConfig<S4TaskConfig>.instance.GetAreaTasks(index);
                // index, set by AreaTaskCanvas before the first Select, picks this area's task
                // list; two finished, unclaimed tasks show "2".
                var count = GetCanReceiveTask(list);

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
        }

        int GetCanReceiveTask(List<S4TaskDomain> list)
        {
            int count = 0;
            for(int i = 0; i < list.Count; i++)
            {
                S4TaskDomain domain = list[i];

                if(!Season4Data.Data.self.HasReceiveTaskReward(domain.id) && Season4Data.Data.self.GetTaskFinishedCount(domain.type) >= domain.count)
                {
                    count++;
                }
            }
            return count;
        }
    } 
}
