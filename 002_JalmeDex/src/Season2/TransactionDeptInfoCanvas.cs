/*
 * Shows the transaction department's item choice. On show it builds TransItemPanel from the
 * department design and the shop config, then selects the stored pId. If that id is not in the
 * panel, it falls back to the first item and saves it. Later selections are saved only when they
 * differ from the stored id. The panel lists the free items plus any loaded sale item whose
 * resource name isn't used by a loaded free item.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season2 {
    [Path("Canvas_S2/TransactionDeptInfoCanvas", true, true)]
    public class TransactionDeptInfoCanvas: AComDeptInfoCanvas<TransactionDeptInfoCanvas> {

        public TransItemPanel itemPanel;

        protected override void OnShowCanvas() {
            base.OnShowCanvas();
            DeptEntity curDeptEn = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            ADeptDesign design = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(curDeptEn.deptName);
            itemPanel.ShowDeptDesign(design);
            string nowPId = curDeptEn.pId;
            if (itemPanel.idList.Contains(nowPId)) {
                int index = itemPanel.idList.IndexOf(nowPId);
                itemPanel.Select(index, true);
            } else {
                // An empty idList would make this index throw.
                nowPId = itemPanel.idList[0];
                itemPanel.Select(0, true);
                DeptDao.SetTransactionItemId(groupIndex, deptIndex, nowPId);
                Season2Dao.Save(false);
            }
        }

        private void Start() {
            // Wired in Start, so selections made before Start are not saved.
            itemPanel.onSelectItemEvent = OnSelectItem;
        }

        private void OnSelectItem(TransItemBar btt) {
            DeptEntity curDeptEn = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            string idd = btt.id;
            // Skips writing and saving when the same item is picked again.
            if (curDeptEn.pId != idd) {
                DeptDao.SetTransactionItemId(groupIndex, deptIndex, idd);
                Season2Dao.Save(false);
            }
        }
    }

    public class TransItemBar: AComPropertyBar<TransItemBar> {

    }

    public class TransItemPanel: AComPropertyPanel<TransItemBar> {
        private List<Data_ShopSale> _itemList;

        private ADeptDesign _design;

        /// <summary>
        /// The whole free list is copied, loaded or not, but only loaded free items block sale
        /// duplicates. Example: free A and B loaded, sales B and C loaded, gives A, B, C.
        /// </summary>
        protected override void OnBeforeInit() {
            int reachLevel = Game_SaveLoad.rwReachLevel;
            var shopData = Vals.Inst.getShopCfg(reachLevel);
            _itemList = new List<Data_ShopSale>(shopData.freeList);
            List<string> resNames = new List<string>();
            foreach (var data in shopData.freeList) {
                if (data._pfb.loaded) {
                    resNames.Add(data._pfb.rResName);
                }
            }
            foreach (var data in shopData.salesList) {
                if (data._pfb.loaded && !resNames.Contains(data._pfb.rResName)) {
                    _itemList.Add(data);
                }
            }
        }

        public void ShowDeptDesign(ADeptDesign design) {
            _design = design;
            // The design is stored before Init, because GetItemInfoByIndex reads it for the
            // background color.
            Init(false);
        }

        /// <summary>
        /// The id is the resource name, and the label and description are localized keys built from
        /// it.
        /// </summary>
        protected override void GetItemInfoByIndex(int index, out string id, out string labelStr, out string desStr, out Color selectBgColor) {
            var data = _itemList[index];
            id = data._pfb.rResName;
            labelStr = ("item_name_" + id).local();
            desStr = ("item_desc_" + id).local();
            selectBgColor = _design.GetPanelTopBgColor();
        }

        protected override int GetTotalCount() {
            return _itemList.Count;
        }
    }
}
