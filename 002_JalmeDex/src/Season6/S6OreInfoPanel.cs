/*
 * Fills the info panel for an ore node at a grid position: one-based depth labels, the localized
 * ore name derived from the node type, the ore graphic for that ore, and the affix panel for the
 * node. The action and sweep buttons appear only when validPath is true. Only then does an
 * attached S6GuideSweep start its guide, and the guide's callback updates the sweep count on
 * S6ComNodeInfoCanvas.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using JalmeDex;
using Ex = CommonCode.Ex;

namespace Season6
{
    public class S6OreInfoPanel : MonoBehaviour
    {
        // 层数
        public Text[] depthTxts;
        // 矿物名称
        public Text[] oreTxts;
        public GameObject bttsRoot;
        public GameObject bttsSweep;
        // 随机词条
        public S6UIAffixPanel affixPanel;
        /// <summary>
        /// 0石英, 1土星铜, 2玫瑰矿, 3梦幻矿
        /// </summary>
        public GameObject[] oreShows = new GameObject[4];


        public void Show(Vector2Int pos, bool validPath)
        {
            gameObject.SetActive(true);

            string depth = Ex.local("s6_depth");
            foreach (var item in depthTxts)
            {
                item.text = depth + (pos.y+1);
            }
            int pitArea;
            int nodeType;
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[pos], out pitArea, out nodeType);
            int ore = S6NodeCode.GetOreIndex(nodeType);
            var oreStr = Ex.local(S6LanguageUtil.GetOrePitNameKey(ore));
            foreach (var item in oreTxts)
            {
                item.text = oreStr;
            }
            bttsRoot.SetActive(validPath);
            bttsSweep.SetActive(validPath);

            for (int i = 0; i < oreShows.Length; i++)
            {
                // Only the entry whose index equals the ore index stays active; an index outside
                // the array leaves every entry off.
                oreShows[i].gameObject.SetActive(i == ore);
            }
            affixPanel.Show(pos);
            if (validPath)
            {
                S6GuideSweep guideSweep = GetComponent<S6GuideSweep>();
                // The guide component is optional; without it no guide runs.
                if (guideSweep)
                {
                    guideSweep.Guide(() =>
                    {
                        S6ComNodeInfoCanvas.instance.SetBtnSweepCount();
                    });
                }
            }
        }
    }
}
