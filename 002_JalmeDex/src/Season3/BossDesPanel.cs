/*
 * Builds a scrollable description panel for one boss: an optional block of exclusive drop items
 * laid out in rows of three, followed by up to ten localized description entries stacked top to
 * bottom. Show is the only entry point. It destroys the previous description entries, reuses or
 * creates exclusive item cells through getExclusiveItem, and adds up a running height from topAdd,
 * through each block, to bottomAdd. It then sizes contentRt to that height and scrolls to the top.
 * Exclusive cells are pooled across calls, while description entries are recreated every time. A
 * clicked cell is remembered so OnDisable can destroy it.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season3
{
    public class BossDesPanel : MonoBehaviour
    {
        /// <summary>
        /// Reset to the top at the end of every Show.
        /// </summary>
        public ScrollRect scroll;
        /// <summary>
        /// Template cloned for each description entry; Start hides it so only the clones are
        /// visible.
        /// </summary>
        public BossDesItem itemPre;

        /// <summary>
        /// Padding in content units, added before the first block and after the last one.
        /// </summary>
        public float topAdd;
        public float bottomAdd;

        public RectTransform contentRt;

        /// <summary>
        /// Height of one row of three exclusive items; the block height is rows times this value.
        /// </summary>
        public float exclusiveItmeHight = 150;
        
        /// <summary>
        /// Extra spacing added to the exclusive title's height, only while the exclusive block is
        /// shown.
        /// </summary>
        public float exclusiveRootAdd = 40;
        public RectTransform exclusiveRoot;
        public RectTransform exclusiveTitle;
        public RectTransform exclusiveItems;
        /// <summary>
        /// Template for exclusive drop cells; clones are created on demand by getExclusiveItem.
        /// </summary>
        public Ui_SeasonRaceView_DataItem _exclusiveItem;

        /// <summary>
        /// Pool of exclusive cells, where index i serves loot item i; unused cells are hidden, not
        /// destroyed.
        /// </summary>
        private List<Ui_SeasonRaceView_DataItem> _exclusiveItemList = new List<Ui_SeasonRaceView_DataItem>();
        
        /// <summary>
        /// Description entries created by the last Show, destroyed at the start of the next one.
        /// </summary>
        private List<BossDesItem> _nowItems = new List<BossDesItem>();

        /// <summary>
        /// Cell last passed to ItemClickOnBack, destroyed when the panel is disabled.
        /// </summary>
        private Game_Cell _curPopItem;
        
        
        // Start is called before the first frame update
        void Start()
        {
            itemPre.gameObject.SetActive(false);
            _exclusiveItem.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if (_curPopItem != null)
            {
                Ex_GameObject.safeDestory(_curPopItem.gameObject);
            }
        }

        public void Show(string bossName)
        {
            gameObject.SetActive(true);

            foreach (var old in _nowItems)
            {
                Destroy(old.gameObject);
            }
            _nowItems.Clear();

            // Running vertical offset: each description entry is placed at -hight and then
            // advances it by its own height.
            float hight = topAdd;


            var data = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            var exclusiveLoot = data._exclusiveDropLoot;
            
            // The block is shown only when the boss config has an exclusive drop loot string.
            exclusiveRoot.gameObject.SetActive(Ex.isNotNull(exclusiveLoot));
            if (Ex.isNotNull(exclusiveLoot))
            {
                var items = Vals.Inst.GetLootItem(exclusiveLoot, false, eItemType.equip);
                // Hides pooled cells left over from a boss with more items, e.g. 5 pooled cells
                // and 3 items hides indexes 3 and 4.
                for (int i = items.Length; i < _exclusiveItemList.Count; i++)
                {
                    Ex_GameObject.to(_exclusiveItemList[i].gameObject, false);
                }
                // Only non-null items are counted for the row layout; a null item still takes
                // index i, and its cell is hidden.
                int useItemCount = 0;
                for (var i = 0; i < items.Length; i++)
                {
                    var item = items[i];
                    if (item != null)
                    {
                        useItemCount++;
                        var rtf = getExclusiveItem(i);

                        // Equip items use the boss's drop quality for the title colour and frame;
                        // runes and other types use index 0.
                        switch (item.rType)
                        {
                            case eItemType.equip:
                            {
                                var quality = data._levelData._rBossItemCfg._dropItemQuality;
                                var lv = data._levelData._rBossItemCfg._dropItemLv;
                                
                                rtf._title.color = Vals.Inst._itemQuaColorBright[(int) quality];
                                rtf._bg.sprite = Vals.Inst._equipFrameSquare[(int) quality];
                                
                                // Generates a sample equip at the boss's drop level and quality to
                                // use as the cell's item data.
                                var equipData = Game_ItemEquip.genNewEquip(item.gameObject.name, lv, quality, "", null, null, false, 0f, false, true, GenEquipType.None);
                                var savedata = Ex.toItemData(equipData);

                                // The second element of the save data is parsed, its random props
                                // are emptied and its suit name cleared, then the equip is rebuilt
                                // from the first element, so the preview carries no random
                                // properties or suit.
                                var equipSave = Game_ItemEquip_Save.loadStr(savedata[1]);
                                equipSave._randProps = new Dictionary<string, object[]>();
                                equipSave._suitName = string.Empty;
                                
                                equipData = Game_ItemEquip.updateSaveData(savedata[0], equipSave);
                                
                                rtf._itemData = equipData;

                                break;
                            }
                            case eItemType.rune:
                            {
                                var lv = data._levelData._rBossItemCfg._dropItemLv;
                                var rune = Game_ItemRune.genNewRune(item.gameObject.name, lv);
                                
                                rtf._title.color = Vals.Inst._itemQuaColorBright[0];
                                rtf._bg.sprite = Vals.Inst._equipFrameSquare[0];
                                
                                rtf._itemData = rune;
                                break;
                            }
                            default:
                            {
                                // Other item types store only the item's object name as their
                                // data.
                                rtf._itemData = item.gameObject.name;
                                
                                rtf._title.color = Vals.Inst._itemQuaColorBright[0];
                                rtf._bg.sprite = Vals.Inst._equipFrameSquare[0];

                                break;
                            }
                        }

                        rtf._item.sprite = item.rIcon;
                        rtf._item.SetNativeSize();
                        Ex.textSetLocal(rtf._title,item.rGameName);
                        // The click callback records the cell so OnDisable can destroy it.
                        rtf._onClick = ItemClickOnBack;
                        rtf.gameObject.SetActive(true);
                    }
                    else
                    {
                        getExclusiveItem(i).gameObject.SetActive(false);
                    }
                }

                hight += exclusiveTitle.sizeDelta.y + exclusiveRootAdd;

                // Rows are useItemCount / 3 rounded up: 7 items gives 2, plus 1 for the remainder,
                // so 3 rows, or 450 at the default height of 150.
                int y = useItemCount/ 3;
                if (useItemCount % 3 != 0)
                {
                    y++;
                }
                hight += y*exclusiveItmeHight;
            
            }

            // Reads at most 10 entries and stops at the first index for which GetBossDes returns
            // null, so entries must be numbered consecutively from 0.
            for (var i = 0; i < 10; i++)
            {
                var des = S3LanguageUtil.GetBossDes(i, bossName, out var titleKey);
                if(des == null)break;
                
                var item  = Instantiate(itemPre, itemPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Show(titleKey, des);
                
                (item.transform as RectTransform).anchoredPosition = new Vector2(0, -hight);
                
                hight += item.height;
                _nowItems.Add(item);
            }

            hight += bottomAdd;

            // The content height is set to the accumulated total so the scroll range covers every
            // block.
            var add = contentRt.sizeDelta;
            add.y = hight;
            contentRt.sizeDelta = add;
            
            // A value of 1 is the top of a vertical ScrollRect.
            scroll.verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Returns the pooled cell at i, or clones a new one. Show requests indexes in increasing
        /// order from 0, so the appended cell lands at index i. Each new cell gets a random tilt of
        /// -5 to 5 degrees once and keeps it whenever it is reused.
        /// </summary>
        private Ui_SeasonRaceView_DataItem getExclusiveItem(int i)
        {
            if (i < _exclusiveItemList.Count)
            {
                return _exclusiveItemList[i];
            }
            
            var rtf = Instantiate(_exclusiveItem, _exclusiveItem.transform.parent).GetComponent<Ui_SeasonRaceView_DataItem>();
            rtf.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-5f, 5f));
            _exclusiveItemList.Add(rtf);

            return rtf;
        }

        public void ItemClickOnBack(Game_Cell item)
        {
            _curPopItem = item;
        }
    }
}
