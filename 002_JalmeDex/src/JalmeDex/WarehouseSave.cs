/*
 * Holds the player's warehouse contents as item groups, each with numbered pages of item stacks,
 * and stores them as JSON in Game_SaveLoad's warehouse string. The singleton loads that string
 * when its component wakes. Save writes it back and also runs Game_SaveLoad.save; Recycle updates
 * the string and destroys the object without saving. AddItem, RemoveItem and AddPageNum change the
 * in-memory data only, create groups and pages on demand, and raise the add, remove and refresh
 * events. WarehouseConfig supplies the per-page capacity used by IsWareHouseFull.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class WarehouseSave : MonoBehaviour
    {
        // 单例模式获取实例
        private static WarehouseSave _instance = null;
        
        [SerializeField]
        private WarehouseSaveEntity _data;

        /// <summary>
        /// Item strings that were added as new stacks, kept without duplicates; nothing in this
        /// class removes them.
        /// </summary>
        [HideInInspector] public List<string> _hintNewItems = new(); //提示新获得物品

        /// <summary>
        /// Events receive the stack object itself, so listeners see its current _num; the remove
        /// event fires after the stack has left its page.
        /// </summary>
        public Action<WarehouseSaveItemInfo> onAddItemEvent;           //添加物品事件通知
        public Action<WarehouseSaveItemInfo> onRemoveItemEvent;        //移除物品事件通知
        public Action<WarehouseSaveItemInfo> onRefreshItemNumEvent;    //刷新物品数量事件通知
        
        public static WarehouseSave instance
        {
            get
            {
                // Does not look for an existing component; AddComponent runs Awake straight away,
                // so the data is loaded before the instance is returned.
                if (_instance == null)
                {
                    GameObject go = new GameObject("WarehouseSave");
                    _instance = go.AddComponent<WarehouseSave>();
                }
                return _instance;
            }
        }

        public static bool rHasInstance => instance != null;
        
        public static WarehouseSaveEntity Data
        {
            get
            {
                if (instance)
                {
                    return instance._data;
                }
                return null;
            }
        }
        
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            // Loading in Awake means every new instance starts from the last value in
            // Game_SaveLoad.rwWarehouse.
            ReLoad();
        }

        /// <summary>
        /// 重载数据
        /// </summary>
        public void ReLoad()
        {
            Load();
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public void Save()
        {
            if (_data == null)
            {
                return;
            }
            // Serializes the whole entity into the save field, then writes the full game save.
            Game_SaveLoad.rwWarehouse = JsonRW.saveStr(_data, false, -1);
            Game_SaveLoad.save();
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        private void Load()
        {
            WarehouseSaveEntity saveInfo = JsonRW.loadStr<WarehouseSaveEntity>(Game_SaveLoad.rwWarehouse,false);
            // An empty or unreadable save string yields a fresh entity with the default groups.
            if (saveInfo == null)
            {
                saveInfo = new WarehouseSaveEntity();
            }
            _data = saveInfo;
        }

        /// <summary>
        /// 数据回收---生命周期结束的时候调用
        /// </summary>
        public static void Recycle()
        {
            if (_instance != null)
            {
                // Stores the current data in the save field without calling Game_SaveLoad.save,
                // then destroys the object; clearing _instance makes the next access build a new
                // one that loads again.
                Game_SaveLoad.rwWarehouse = JsonRW.saveStr(instance._data, false, -1);
                Ex_GameObject.safeDestory(instance.gameObject);
                _instance = null;
            }
        }
        
        #region Logic

        /// <summary>
        /// 获取指定ItemGroup的数据配置信息
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <returns></returns>
        public WarehouseSaveInfo GetSaveInfo(ItemGroup itemGroup)
        {
            // Returns the first info for the group, or null when the save has none for it.
            return _data._info.find(val=> val.group == itemGroup);
        }

        /// <summary>
        /// A group the save has no info for, such as Enchant in the default save, gets it on first
        /// store, with one unlocked page.
        /// </summary>
        private WarehouseSaveInfo AddSaveInfo(ItemGroup itemGroup)
        {
            // _items starts as the field initializer's empty list, so the new group has no page
            // records yet.
            var info = new WarehouseSaveInfo() { group = itemGroup, _unlockPage = 1 };
            // _info is an array, so it is copied into a list, extended and converted back.
            _data._info = new List<WarehouseSaveInfo>(_data._info) { info }.ToArray();
            return info;
        }

        /// <summary>
        /// 获取解锁页数
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <returns></returns>
        public int GetPageNum(ItemGroup itemGroup)
        {
            WarehouseSaveInfo info = GetSaveInfo(itemGroup);
            if (info == null)
            {
                // A group without saved info reports one page, the same count AddSaveInfo starts
                // with.
                return 1;
            }

            return info._unlockPage;
        }

        /// <summary>
        /// 新增仓库解锁页数
        /// </summary>
        /// <param name="addNum"></param>
        public void AddPageNum(ItemGroup itemGroup, int addNum = 1)
        {
            WarehouseSaveInfo info = GetSaveInfo(itemGroup) ?? AddSaveInfo(itemGroup);
            // Example: with 1 unlocked page and addNum 2 the count becomes 3, and one empty page
            // record numbered 3 is appended.
            info._unlockPage += addNum;
            
            info._items.Add(new WarehousePageInfo()
            {
                _page = info._unlockPage,
                _items = new List<WarehouseSaveItemInfo>()
            });
            // The analytics event reports the count minus one, for example Equip_1 when Equip goes
            // from 1 to 2 pages.
            Game_ExFunc.sendGa("Warehouse",new[]{"unlock",string.Format("{0}_{1}",itemGroup.ToString(),info._unlockPage - 1)});
        }
        
        /// <summary>
        /// 获取存储的物品id列表
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public string[] GetItems(ItemGroup itemGroup, int page)
        {
            WarehouseSaveInfo info = GetSaveInfo(itemGroup);
            if (info == null)
            {
                return new string[]{};
            }

            // Pages are found by their _page number, not by list position, because AddItem appends
            // pages in whatever order they are first used.
            WarehousePageInfo page_ = info._items.Find(val => val._page == page);
            if (page_ == null)
            {
                return new string[]{};
            }

            // One entry per stack, in stored order; stack sizes in _num are not expanded.
            var ret = new string[page_._items.Count];
            for (int i = 0; i < page_._items.Count; i++)
            {
                ret[i] = page_._items[i]._item;
            }
            return ret;
        }

        /// <summary>
        /// 获取所有物品列表信息
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public WarehouseSaveItemInfo[] GetItemsInfo(ItemGroup itemGroup, int page)
        {
            WarehouseSaveInfo info = GetSaveInfo(itemGroup);
            if (info == null)
            {
                return new WarehouseSaveItemInfo[]{};
            }

            WarehousePageInfo page_ = info._items.Find(val => val._page == page);
            if (page_ == null)
            {
                return new WarehouseSaveItemInfo[]{};
            }

            // The array is new, but its elements are the live stack objects, so changing them
            // changes the save data.
            return page_._items.ToArray();
        }
        
        /// <summary>
        /// 获取物品信息
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <param name="page"></param>
        /// <param name="itemData"></param>
        /// <returns></returns>
        public WarehouseSaveItemInfo GetItemInfo(ItemGroup itemGroup, int page, string itemData)
        {
            WarehouseSaveInfo info = GetSaveInfo(itemGroup);
            if (info == null)
            {
                return null;
            }

            WarehousePageInfo page_ = info._items.Find(val => val._page == page);
            if (page_ == null)
            {
                return null;
            }

            // Stacks match on the exact item string, and the first match is returned.
            WarehouseSaveItemInfo itemInfo = page_._items.Find(val => val._item == itemData);
            return itemInfo;
        }

        /// <summary>
        /// 删除指定物品
        /// </summary>
        /// <param name="itemData"></param>
        /// <param name="page">页数，如果为-1则查找所有页面中的item</param>
        /// <param name="itemGroup">物品分组，筛选规则：ItemGroup参数 > 检查配置组 > 根据物品类型判断</param>
        public void RemoveItem(string itemData, ItemGroup itemGroup = ItemGroup.None, int page = -1)
        {
            Game_Item pfb = Game_Item.getPfb(itemData.toItemData()[0]);
            // Without an explicit group, the group comes from the prefab type: equip, rune, smelt
            // and enchant map to their own groups, and any other type or an unknown prefab goes to
            // Other.
            if (itemGroup == ItemGroup.None)
            {
                //根据类型拆分
                itemGroup = ItemGroup.Other;
                if (pfb != null)
                {
                    switch (pfb.rType)
                    {
                        case eItemType.equip:
                            itemGroup = ItemGroup.Equip;
                            break;
                               
                        case eItemType.rune:
                            itemGroup = ItemGroup.Rune;
                            break;
                        
                        case eItemType.smelt:
                            itemGroup = ItemGroup.Smelt;
                            break;
                        
                        case eItemType.enchant:
                            itemGroup = ItemGroup.Enchant;
                            break;
                    }
                }
            }

            WarehouseSaveInfo info = GetSaveInfo(itemGroup);
            if (info == null)
            {
                return;
            }
            
            // With page -1, the first matching stack is removed from each page, so one call can
            // remove several stacks, each raising onRemoveItemEvent.
            if (page == -1)
            {
                //没有指定页数 如果有多个物品就遍历查找移除 
                for (int i = 0; i < info._items.Count; i++)
                {
                    WarehousePageInfo page_ = info._items[i];
                    if (page_ == null)
                    {
                        continue;
                    }

                    WarehouseSaveItemInfo itemInfo = page_._items.Find(val => val._item == itemData);
                    if (itemInfo != null)
                    {
                        page_._items.Remove(itemInfo);
                        onRemoveItemEvent?.Invoke(itemInfo);
                    }
                }

                return;
            }
            
            //指定了页数
            WarehousePageInfo curPage = info._items.Find(val => val._page == page);
            if (curPage == null)
            {
                return;
            }

            // The whole stack is removed, whatever its _num.
            WarehouseSaveItemInfo info_ = curPage._items.Find(val => val._item == itemData);
            if (info_ == null)
            {
                return;
            }

            curPage._items.Remove(info_);
            onRemoveItemEvent?.Invoke(info_);
        }

        /// <summary>
        /// 放入一件物品
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <param name="page"></param>
        /// <param name="itemData"></param>
        /// <param name="num"></param>
        public void AddItem(ItemGroup itemGroup, int page, string itemData, int num = 1)
        {
            // A count of 0 changes nothing and sends no analytics.
            if (num == 0)
            {
                return;
            }

            WarehouseSaveInfo info = GetSaveInfo(itemGroup);
            if (info == null)
            {
                // Taking items from a group with no saved info is ignored; adding creates the
                // info.
                if (num < 0)
                {
                    return;
                }
                info = AddSaveInfo(itemGroup);
            }
            // A missing page is created even when num is negative, which leaves an empty page
            // record.
            WarehousePageInfo page_ = info._items.Find(val => val._page == page);
            if (page_ == null)
            {
                page_ = new WarehousePageInfo
                {
                    _page = page,
                    _items = new List<WarehouseSaveItemInfo>()
                };
                info._items.Add(page_);
            }

            // 添加物品、   数量、分组、页数、物品数据 、背景提示
            WarehouseSaveItemInfo itemInfo = page_._items.Find(val => val._item == itemData);
            // A new stack is made only for a positive num; a negative num with no matching stack
            // changes nothing here.
            if (itemInfo == null && num > 0)
            {
                itemInfo = new WarehouseSaveItemInfo();
                itemInfo._item = itemData;
                itemInfo._num = num;
                page_._items.Add(itemInfo);
                // New stacks are recorded in _hintNewItems only once.
                if (!_hintNewItems.Contains(itemData))
                {
                    _hintNewItems.Add(itemData);
                }
                onAddItemEvent?.Invoke(itemInfo);
            }
            else if (itemInfo != null)
            {
                itemInfo._num += num;
                // Example: a stack of 3 with num -5 drops to -2 and is removed with
                // onRemoveItemEvent; with num -1 it becomes 2 and onRefreshItemNumEvent fires.
                if (itemInfo._num <= 0)
                {
                    page_._items.Remove(itemInfo);
                    onRemoveItemEvent?.Invoke(itemInfo);
                }
                else
                {
                    onRefreshItemNumEvent?.Invoke(itemInfo);
                }
            }
            
            //发送事件
            string[] itemdata = itemData.toItemData();
            // Analytics are sent for every non-zero call that reaches this point, whether or not a
            // stack changed, and only for equipment and runes.
            if (itemdata != null)
            {
                Game_Item item = Game_Item.getPfb(itemdata[0]);
                if (item != null)
                {
                    if (item.rType == eItemType.equip)
                    {
                        // For equipment, the second field of the item data is parsed as the
                        // equipment save.
                        Game_ItemEquip_Save itemSave = Game_ItemEquip_Save.loadStr(itemdata[1]);
                        var equip = (item as Game_ItemEquip);
                        //计算 重铸提示是否有的词条 红色品质的材料要展示下
                        string canUpText = (itemSave.rCanRebuild || CommonCode.Ex.isNotNull(itemSave.rRandPropLegend)) ? "yse" : "no";
                        // Reports group, equipment type, quality, and whether the item can be
                        // rebuilt or has a legend random property.
                        Game_ExFunc.sendGa("Warehouse",new[]{"putortake",itemGroup.ToString()+"_"+equip.rEquipType.ToString()+"_"+itemSave._quality.ToString()+"_"+canUpText});
                    }
                    else if (item.rType == eItemType.rune)
                    {
                        Game_ItemRune_Save itemSave = new Game_ItemRune_Save(itemData);
                        var equip = (item as Game_ItemRune);
                        string canUpText = equip.rIsRuneforced ? "yes" : "no";
                        // Reports group, rune level and the rune's rIsRuneforced flag.
                        Game_ExFunc.sendGa("Warehouse",new[]{"putortake",string.Format("{0}_{1}_{2}",itemGroup.ToString(),itemSave._lv,canUpText)});
                    }
                }
            }
        }

        /// <summary>
        /// 物品存储是否超过上限
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public bool IsWareHouseFull(ItemGroup itemGroup, int page)
        {
            string[] items = instance.GetItems(itemGroup, page);
            WarehouseGroupInfo info = SingletonConfig<WarehouseConfig>.instance.GetGroupInfo(itemGroup);
            // Counts stacks on the page, not items: with a configured _count of 30, thirty stacks
            // make the page full whatever their sizes.
            return items.Length >= info._count;
        }

        #endregion
    }
    
    [Serializable]
    public class WarehouseSaveEntity
    {
        /// <summary>
        /// Default save has Equip, Rune, Smelt and Other groups; Enchant has none until AddItem or
        /// AddPageNum adds it.
        /// </summary>
        public WarehouseSaveInfo[] _info = new[]
        {
            new WarehouseSaveInfo()
            {
                group = ItemGroup.Equip,
                _items = new List<WarehousePageInfo>(),
                _unlockPage = 1
            },
            new WarehouseSaveInfo()
            {
                group = ItemGroup.Rune,
                _items = new List<WarehousePageInfo>(),
                _unlockPage = 1
            },
            new WarehouseSaveInfo()
            {
                group = ItemGroup.Smelt,
                _items = new List<WarehousePageInfo>(),
                _unlockPage = 1
            },
            new WarehouseSaveInfo()
            {
                group = ItemGroup.Other,
                _items = new List<WarehousePageInfo>(),
                _unlockPage = 1
            },
        };
    }

    [Serializable]
    public class WarehouseSaveInfo
    {
        public ItemGroup group;
        /// <summary>
        /// Number of unlocked pages, kept apart from the page records in _items, which can be fewer
        /// or numbered differently.
        /// </summary>
        public int _unlockPage;
        public List<WarehousePageInfo> _items = new List<WarehousePageInfo>();
    }

    [Serializable]
    public class WarehousePageInfo
    {
        public int _page; //页面
        /// <summary>
        /// Has no initializer; AddItem and AddPageNum set this list whenever they create a page.
        /// </summary>
        public List<WarehouseSaveItemInfo> _items; //物品信息 
    }

    [Serializable]
    public class WarehouseSaveItemInfo
    {
        public string _item; //物品
        public int _num; //数量
    }
}
