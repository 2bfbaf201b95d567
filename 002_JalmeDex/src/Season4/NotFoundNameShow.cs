/*
 * A name label that also activates one of its quests objects by point type: index 0 for start and
 * village, 1 for tower, 2 for fort, 3 for any other type.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class NotFoundNameShow : PointNameShow
    {
        public GameObject[] quests;
        public override void Show(AMapNode node, Color color)
        {
            base.Show(node, color);
            int gpIndex = node.gpIndex;
            MapPointData posData = Season4Data.Data.global.mapData.GetPos(gpIndex);
            if (posData.type == MapPointType.Start || posData.type == MapPointType.Village) //片头 和 城镇
            {
                ShowQuest(0);
            }
            else if(posData.type == MapPointType.Tower)
            {
                ShowQuest(1);
            }
            else if (posData.type == MapPointType.Fort)
            {
                ShowQuest(2);
            }
            else
            {
                ShowQuest(3);
            }
        }

        private void ShowQuest(int index)
        {
            // Activates only the matching entry; if quests has no entry at that index, all of them
            // are hidden.
            for(int i= 0; i < quests.Length; i++)
            {
                quests[i].SetActive(i == index);
            }
        }
    }
}
