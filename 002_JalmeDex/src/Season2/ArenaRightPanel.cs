/*
 * Shows the arena department canvas with a list of gift nodes to pick from, and keeps the choice
 * saved in the department data. On show the canvas hands the department's skills design to the
 * gift panel. It then selects the saved node id, or, if that id is missing, selects the first node
 * and saves its id. Confirming a different row stores its id only when it differs from the saved
 * one. The gift panel collects nodes whose id starts with "gift" across the arena maps listed for
 * the current map level and turns each node's reward data into text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Shimmer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
    [Path("Canvas_S2/ArenaDeptInfoCanvas", true, true)]
    public class ArenaDeptInfoCanvas : AComDeptInfoCanvas<ArenaDeptInfoCanvas>
    {
        public ArenaGiftPanel giftPanel;

        protected override void OnShowCanvas()
        {
            base.OnShowCanvas();
            DeptEntity deptData = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            
            // The cast requires this department's design to be an ASkillsDeptDesign.
            ASkillsDeptDesign cfg = (ASkillsDeptDesign) SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptData.deptName);

            giftPanel.ShowDeptDesign(cfg);

            string id = deptData.pId;
            if (giftPanel.idList.Contains(id))
            {
                int index = giftPanel.idList.IndexOf(id);
                giftPanel.Select(index, true);
            }
            else
            {
                // The fallback needs at least one gift node. Select with complete true does not
                // raise the panel's select event, so the id is saved here directly.
                id = giftPanel.idList[0];
                giftPanel.Select(0, true);
                DeptDao.SetArenaNodeId(groupIndex, deptIndex, id);
                Season2Dao.Save();
            }
        }

        private void Start()
        {
            // The panel raises this only when a row is confirmed, not on a plain click.
            giftPanel.onSelectItemEvent = OnSelectItem;
        }

        private void OnSelectItem(ArenaGiftBar btt)
        {
            DeptEntity deptData = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            string currId = btt.id;
            
            if (deptData.pId != currId)
            {
                DeptDao.SetArenaNodeId(groupIndex, deptIndex, currId);
                Season2Dao.Save();
            }
        }
    }
    public class ArenaGiftBar : AComPropertyBar<ArenaGiftBar>
    {
    }
    
    public class ArenaGiftPanel : AComPropertyPanel<ArenaGiftBar>
    {
        public class ArenaGiftKVDomain
        {
            public string id;
            public Data_Arena_Node node;
        }

        private List<ArenaGiftKVDomain> nodeList;

        private ASkillsDeptDesign _design;

        protected override void OnBeforeInit()
        {
            nodeList = new List<ArenaGiftKVDomain>();
            // Row order follows the index list for the current map level, then each map's node
            // order.
            ArenaIndex index = CommonCode.Ex.getVal(Vals.Inst.arenaIndexList, Game_SaveLoad.rwArenaMapLv, default (ArenaIndex));
            for (int i = 0;i< index._indexList.Length; i++)
            {
                KeyValI kv = index._indexList[i];
                var cfg = Data_Arena.getPfb(kv._key);
                for (int j = 0;j< cfg.nodesDefine.Length; j++)
                {
                    Data_Arena_Node node_1 = cfg.nodesDefine[j];
                    if (node_1._id.StartsWith("gift"))
                    {
                        nodeList.Add(new ArenaGiftKVDomain()
                        {
                            id = kv._key,
                            node = node_1
                        });
                    }
                }
            }
        }

        protected override int GetTotalCount()
        {
            return nodeList.Count;
        }

        public void ShowDeptDesign(ASkillsDeptDesign design)
        {
            // The design must be set before the first build because GetItemInfoByIndex reads it;
            // Init without force returns once items exist, so later calls keep the bars built from
            // the first design.
            _design = design;
            Init();
        }

        protected override void GetItemInfoByIndex(int index, out string id, out string labelStr, out string desStr,
            out Color selectBgColor)
        {
            var kv = nodeList[index];
            // The bar id is the node id, not the map key stored with it; the canvas compares this
            // node id with the saved pId.
            id = kv.node._id;
            labelStr = null;
            
            desStr = GetDesStr(kv.node._nodeData);
            selectBgColor = _design.GetPanelTopBgColor();
        }

        
        /// <summary>
        /// Reused across calls and cleared at the start of each.
        /// </summary>
        private StringBuilder _tempSb = new StringBuilder();

        private string GetDesStr(string nodeStr)
        {
            if (nodeStr.isNotNull())
            {
                // The first five characters are removed before unpacking.
                nodeStr = nodeStr.Remove(0, 5);
            }

            var _giftAry = Game_GlbFunc.unpackGift(nodeStr, ' ', true, GA_itemType.arena, "default");

            _tempSb.Clear();
            // Entries are joined with ';', so entries of gold 50 and gem 3 become the localized
            // gold name with x50, then ';', then the gem name with x3. An item entry shows x1, an
            // item that cannot be found is skipped, and an unknown type becomes the text error.
            for (int j = 0; j < _giftAry.Count; j++)
            {
                string strgift = null;
                string[] _gift = _giftAry[j];
                string giftType = _gift.getVal(0, "");
                switch (giftType)
                {
                    case "gold":
                        strgift = $"{"gold".local()}x{_gift.getVal(1, 0)}";
                        break;

                    case "gem":
                        strgift = $"{"gem".local()}x{_gift.getVal(1, 0)}";
                        break;

                    case "item":
                        Game_Item targetItem = Game_Item.getPfb(_gift.getVal(1, ""));
                        if (targetItem == null)
                        {
                            continue;
                        }

                        strgift = $"{targetItem.rGameName.local()}x{1}";
                        break;

                    default:
                        strgift = "error";
                        break;
                }

                if (j != 0)
                {
                    _tempSb.Append(";");
                }

                _tempSb.Append(strgift);
            }

            return _tempSb.ToString();
        }
    }
}
