/*
 * Fills the info panel for a node that is not an ore: depth labels, then a title, a description
 * and visuals chosen by the node's pit area. A node inside a pit area shows that area's localized
 * texts and the ore graphic for its ore type. A node outside any pit area shows the generic
 * space-area texts with the common graphic and no ore graphic.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using JalmeDex;
using Ex = CommonCode.Ex;

namespace Season6
{
    public class S6NoDigInfoPanel : MonoBehaviour
    {
        // 层数
        public Text[] depthTxts;
        // 矿物名称
        public Text[] titleTxts;
        // 矿物描述
        public Text desTxt;
        public GameObject comRoot;
        public GameObject[] oreRoots;

        public void Show(Vector2Int pos, bool validPath)
        {
            gameObject.SetActive(true);

            string depth = Ex.local("s6_depth");
            string str;
            int pitArea;
            int nodeType;

            // Depth is shown one-based, so row pos.y 0 reads as depth 1.
            str = depth + (pos.y + 1);
            foreach (var item in depthTxts)
            {
                item.text = str;
            }

            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[pos], out pitArea, out nodeType);
            if (pitArea > 0)
            {
                S6PitArea ruPitArea = SingletonConfig<S6ResConfig>.instance.GetPitArea(pitArea - 1);
                // The localization keys are the pit area's name plus _name or _des.
                string title = Ex.local(ruPitArea.name + "_name");
                string des = Ex.local(ruPitArea.name + "_des");
                foreach (var item in titleTxts)
                {
                    item.text = title;
                }
                desTxt.text = des;
                comRoot.SetActive(false);
                for (int i = 0; i < oreRoots.Length; i++)
                {
                    oreRoots[i].SetActive(false);
                }
                // All ore roots are turned off first, so only the root indexed by the area's ore
                // value stays on.
                oreRoots[(int)ruPitArea.ore].SetActive(true);
            }
            else
            {
                string title = Ex.local("s6_spaceArea_name");
                string des = Ex.local("s6_spaceArea_des");
                foreach (var item in titleTxts)
                {
                    item.text = title;
                }
                desTxt.text = des;
                comRoot.SetActive(true);
                foreach (var item in oreRoots)
                {
                    item.SetActive(false);
                }
            }
        }
    }
}
