/*
 * Lists legendary properties grouped under quality headings, either across all Season 3 boss loot
 * or for a single boss. Init builds a cached all-boss list once, triggered from Start or ShowAll
 * when the cache is empty; Show(bossName) builds a fresh list for one boss. Both gather equipment
 * from the main loot pool and from the first loot name of each boss loot field. Each equip gets a
 * sample to ask which legendary prop ids it can roll, and only props whose allowed quality can be
 * reached are kept. RefreshDesc then draws _curLegendProp using pooled title and entry objects
 * ordered by sibling index.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season3
{
    public class LegendPropPanel : MonoBehaviour
    {
        [SerializeField]
        private LegendPropPanel_Item _descItem;
        [SerializeField]
        private GameObject _titleItem;
        /// <summary>
        /// Localization keys indexed by the quality value; _titleColor uses the same index, so both
        /// arrays must cover every quality that appears.
        /// </summary>
        [SerializeField]
        private string[] _titleQuaStr;
        [SerializeField]
        private Color[] _titleColor;

        /// <summary>
        /// Cache filled by Init and never cleared; Init skips props that are already present.
        /// </summary>
        List<Vals_LegendProp.legendProp> _allLegendProp = new List<Vals_LegendProp.legendProp>();
        /// <summary>
        /// Title and entry objects are pooled and reused across refreshes; RefreshDesc hides them
        /// all before drawing.
        /// </summary>
        List<GameObject> _titleList = new List<GameObject>();

        List<LegendPropPanel_Item> _descItemList = new List<LegendPropPanel_Item>();

        public void Start() 
        {
            _descItem.gameObject.SetActive(false);
            _titleItem.gameObject.SetActive(false);

            // Skipped if ShowAll has already filled the cache before Start runs.
            if (_allLegendProp.Count <= 0)
            {
                Init();
            }
        }

        public void Init()
        {
            var allBossLoot = new List<string>();
            // Highest drop quality among bosses with level data; a prop joins the full list only
            // if its allowed quality is at most this value.
            int maxQuality = 0;
            foreach (var bossItem in SingletonConfig<Season3BattleConfig>.instance.bosses)
            {
                if (bossItem._levelData != null)
                {
                    if ((int)bossItem._levelData._rBossItemCfg._dropItemQuality > maxQuality)
                    {
                        maxQuality = (int)bossItem._levelData._rBossItemCfg._dropItemQuality;
                    }
                    if (Ex.isNotNull(bossItem._levelData._bossLoot))
                    {
                        // Only the first space-separated token is used as the loot name, e.g.
                        // "lootA 3" gives "lootA".
                        var loots = bossItem._levelData._bossLoot.Split(' ');
                        if (loots!=null && loots.Length>0 && !allBossLoot.Contains(loots[0]))
                        {
                            allBossLoot.Add(loots[0]);
                        }
                    }
                    if (Ex.isNotNull(bossItem._levelData._bossLootEx))
                    {
                        var loots = bossItem._levelData._bossLootEx.Split(' ');
                        if (!allBossLoot.Contains(loots[0]))
                        {
                            allBossLoot.Add(loots[0]);
                        }
                    }
                    if (Ex.isNotNull(bossItem._levelData._dropLoot))
                    {
                        var loots = bossItem._levelData._dropLoot.Split(' ');
                        if (!allBossLoot.Contains(loots[0]))
                        {
                            allBossLoot.Add(loots[0]);
                        }
                    }
                }
            }

            // The main loot pool is the base list, and boss loot items are appended without
            // duplicates.
            var itemList = new List<Game_Item>(Vals.Inst.GetLootItems(null, LootType.Main));
            foreach (var bossLoot in allBossLoot)
            {
                var array = Vals.Inst.GetLootItem(bossLoot, false, eItemType.equip);
                foreach (var item in array)
                {
                    if (!itemList.Contains(item))
                    {
                        itemList.Add(item);
                    }
                }
            }

            foreach (var item in itemList)
            {
                var equip = item as Game_ItemEquip;
                if (equip!=null)
                {
                    // A level-1 normal-quality equip is generated only so its parsed save data
                    // (the second element) can report the allowed random prop types.
                    var equipSave = Game_ItemEquip_Save.loadStr(Ex.toItemData(Game_ItemEquip.genNewEquip(equip.gameObject.name, 1, eItemQuality.normal))[1]);
                
                    var legendProps = Vals_LegendProp.Inst.getValidLegendPropIds(equip.gameObject.name, equipSave.getRandPropAllowType(equip, false));
                    foreach (var legendPropid in legendProps)
                    {
                        var propData = Vals_LegendProp.Inst.GetLegendPropCfg(legendPropid);
                        if (maxQuality >= (int) propData._allowQuality)
                        {
                            //最大品质可获得这个传说属性
                            var type = equip.rEquipType;

                            if (!_allLegendProp.Contains(propData))
                            {
                                // Keeps props of one type adjacent by inserting a new one before
                                // the first of its type: [A1, B1] plus A2 gives [A2, A1, B1].
                                int index = _allLegendProp.FindIndex(val => val._allowType == propData._allowType);
                                if (index <= -1)
                                {
                                    _allLegendProp.Add(propData);
                                }
                                else
                                {
                                    _allLegendProp.Insert(index, propData);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// List drawn by RefreshDesc; in show-all mode it is the cache itself, and RefreshDesc only
        /// reads it.
        /// </summary>
        List<Vals_LegendProp.legendProp> _curLegendProp; 
        /// <summary>
        /// Passed to each entry, which hides its can-drop marker in show-all mode.
        /// </summary>
        bool _isShowAll;

        public void ShowAll()
        {
            if (_allLegendProp.Count <= 0)
            {
                Init();
            }

            _curLegendProp = _allLegendProp;
            _isShowAll = true;
            RefreshDesc();
        }

        /// <summary>
        /// Same collection as Init, but for one boss, using that boss's drop quality as the limit.
        /// The list is rebuilt on every call and not cached. A boss without level data yields an
        /// empty list.
        /// </summary>
        public void Show(string bossName)
        {
            var equipItems = Vals.Inst.GetLootItems(null, LootType.Main);
            List<Vals_LegendProp.legendProp> legends = new List<Vals_LegendProp.legendProp>();
            
            var itemList = new List<Game_Item>(equipItems);
            List<string> loots = new List<string>();
            var bossData = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            if (bossData._levelData != null)
            {
                if (Ex.isNotNull(bossData._levelData._bossLoot))
                {
                    var lootsArr = bossData._levelData._bossLoot.Split(' ');
                    if (lootsArr!=null && lootsArr.Length>0 && !loots.Contains(lootsArr[0]))
                    {
                        loots.Add(lootsArr[0]);
                    }
                }
                if (Ex.isNotNull(bossData._levelData._bossLootEx))
                {
                    var lootsArr = bossData._levelData._bossLootEx.Split(' ');
                    if (!loots.Contains(lootsArr[0]))
                    {
                        loots.Add(lootsArr[0]);
                    }
                }
                if (Ex.isNotNull(bossData._levelData._dropLoot))
                {
                    var lootsArr = bossData._levelData._dropLoot.Split(' ');
                    if (!loots.Contains(lootsArr[0]))
                    {
                        loots.Add(lootsArr[0]);
                    }
                }
            }
            
            for (int i = 0; i < loots.Count; i++)
            {
                var array = Vals.Inst.GetLootItem(loots[i], false, eItemType.equip);

                foreach (var item in array)
                {
                    if(!itemList.Contains(item))
                        itemList.Add(item);
                }
            }

            foreach (var item in itemList)
            {
                var equip = item as Game_ItemEquip;

                if (equip!=null)
                {
                    var equipSave = Game_ItemEquip_Save.loadStr(Ex.toItemData(Game_ItemEquip.genNewEquip(equip.gameObject.name, 1, eItemQuality.normal))[1]);
                    
                    var legendProps = Vals_LegendProp.Inst.getValidLegendPropIds(equip.gameObject.name, equipSave.getRandPropAllowType(equip, false));
                    foreach (var legendPropid in legendProps)
                    {
                        var propData = Vals_LegendProp.Inst.GetLegendPropCfg(legendPropid);
                        if (bossData._levelData != null && bossData._levelData._rBossItemCfg._dropItemQuality >= propData._allowQuality)
                        {
                            //最大品质可获得这个传说属性
                            if (!legends.Contains(propData))
                            {
                                int index = legends.FindIndex(val => val._allowType == propData._allowType);
                                if (index <= -1)
                                {
                                    legends.Add(propData);
                                }
                                else
                                {
                                    legends.Insert(index, propData);
                                }
                            }
                        }
                    }
                }
            }

            _curLegendProp = legends;
            _isShowAll = false;
            RefreshDesc();
        }

        /// <summary>
        /// Groups props by allowed quality, draws the groups in ascending quality, keeps list order
        /// within each group and skips duplicates.
        /// </summary>
        public void RefreshDesc()
        {
            var legends = _curLegendProp;

            foreach (var item in _titleList)
            {
                item.gameObject.SetActive(false);
            }
            foreach (var item in _descItemList)
            {
                item.gameObject.SetActive(false);
            }

            Dictionary<int, List<Vals_LegendProp.legendProp>> descDict = new Dictionary<int, List<Vals_LegendProp.legendProp>>();
            List<int> qualityKeys = new List<int>();
            //排序
            foreach (var item in legends)
            {
                if (!descDict.ContainsKey((int) (item._allowQuality)))
                {
                    descDict.Add((int) (item._allowQuality), new List<Vals_LegendProp.legendProp>());
                    qualityKeys.Add((int)item._allowQuality);
                }

                if(!descDict[(int) (item._allowQuality)].Contains(item))
                    descDict[(int) (item._allowQuality)].Add(item);
            }
            qualityKeys.Sort();

            // useTitle counts every row placed, titles and entries alike, and is the next sibling
            // index. With quality 1 holding 2 props and quality 3 holding 1, titles go to 0 and 3
            // and entries to 1, 2 and 4, when all share one parent.
            int useDesc = 0;
            int useTitle = 0;
            for (var i = 0; i < qualityKeys.Count; i++)
            {
                var allowQuality = qualityKeys[i];
                if (descDict.ContainsKey(allowQuality))
                {
                    if (descDict[allowQuality].Count > 0)
                    {
                        // Title objects are pooled per group position i, and clones are created as
                        // needed.
                        if (_titleList.Count <= i)
                        {
                            var title = Instantiate(_titleItem, _titleItem.transform.parent);
                            _titleList.Add(title);
                        }
                        _titleList[i].gameObject.SetActive(true);
                        _titleList[i].transform.SetSiblingIndex(useTitle);
                        useTitle++;
                        var titleText = Ex.uiText(_titleList[i], "text");
                        // Fills the localized title template with the localized quality name.
                        Ex.textSet(titleText, string.Format(Ex.local("ui_s3LegendPropTitle"), Ex.local(_titleQuaStr[allowQuality])));
                        titleText.color = _titleColor[allowQuality];
                        _titleList[i].SetActive(true);
                        for (int j = 0; j < descDict[allowQuality].Count; j++)
                        {
                            if (_descItemList.Count <= useDesc)
                            {
                                var descItem = Instantiate(_descItem, _descItem.transform.parent);
                                _descItemList.Add(descItem);
                            }
                            _descItemList[useDesc].Init(descDict[allowQuality][j],_isShowAll);
                            _descItemList[useDesc].gameObject.SetActive(true);
                            _descItemList[useDesc].transform.SetSiblingIndex(useTitle);
                            useDesc++;
                            useTitle++;
                        }
                    }
                }
            }
        }

        public void ui_btnClose()
        {
            gameObject.SetActive(false);
        }
    }
}
