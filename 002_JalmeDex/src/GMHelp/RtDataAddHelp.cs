/*
 * A scene component that adds potions, equipment, runes, other items, dungeon shards and head
 * icons to the current player's data at runtime. Each nested domain class is a serializable
 * settings block exposed as a field. Its Add method checks the configured id against config data,
 * logs an error and stops when the id is missing, and otherwise writes through the save APIs.
 * Start stores the component in a static field, and Invoke defers a callback by one frame.
 */
using UnityEngine;
using System.Collections;
using JalmeDex;
using System;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Ex = JalmeDex.Ex;

namespace GMHelp
{
    /// <summary>
    /// 用于运行时给玩家添加魔药，符文，装备等数据
    /// </summary>
    public class RtDataAddHelp : MonoBehaviour
    {
        [Serializable]
        public class PotionAddDomain
        {
            public string id;
            public bool select = true;
            public int count = 1;


            /// <summary>
            /// The id is checked against season item config first, so an unknown id adds nothing.
            /// The logged total is read back after adding; for example, 3 owned plus a count of 2
            /// logs 5.
            /// </summary>
            public void Add()
            {
                var data = Vals_Season.Inst.getS1ItemData(this.id);
                if (data == null)
                {
                    Debug.LogError("添加魔药失败,未找到魔药:" + this.id);
                    return;
                }
               
                Season.SeasonDataOp.addItem(id, count);
                int n = Season.SeasonDataOp.getItemNum(id);
                print("成功添加魔药" + id + ",数量：" + count +",现有数量:"+n);
            }

        }
        [Serializable]
        public class ItemAddDomain
        {
            /// <summary>
            /// Equipment, runes and plain items all come from this prefab or from the id. lv and
            /// quality feed equipment generation, and lv also feeds rune generation. suitName,
            /// sureP and pLvMax apply to equipment only.
            /// </summary>
            public Game_Item itemPre;
            public string id;
            public bool select = true;
            public bool ignoreBook = true;
            public int lv = 1;
            public int count = 1;
            public string suitName;

            /// <summary>
            /// 必定刷出的随机属性
            /// </summary>
            [Tooltip("必定刷出的随机属性")]
            public string sureP;
            /// <summary>
            /// 指定的随机属性等级为最大等级
            /// </summary>
            [Tooltip("指定的随机属性等级为最大等级")]
            public bool pLvMax;
            public eItemQuality quality;
            public void Add()
            {
                // Each AddItem call adds one item, so every equipment copy is generated
                // separately. A count of 0 or less adds nothing.
                for (int i = 0; i < this.count; i++)
                {
                    AddItem(this);
                }
            }
            public static void AddItem(ItemAddDomain domain)
            {
                Game_Item itemPfb = null;
                // With select true, the item is looked up by id. With select false, the assigned
                // prefab is used, and an unassigned prefab still falls back to the id lookup.
                if (!domain.select) itemPfb = domain.itemPre;
                if (null == itemPfb)
                {
                    itemPfb = Game_Item.getPfb(domain.id);
                }
                if(null==itemPfb){
                    Debug.LogError("添加物品失败,未找到物品:" + domain.id);
                    return;
                }
               
                if(itemPfb.rType==eItemType.equip){
                    Data_SpSuitPropPair tSuitPropCfg = null;
                    // The suit is checked before the equipment is generated, so an unknown suit
                    // name aborts with nothing added.
                    if (!string.IsNullOrEmpty(domain.suitName))
                    {
                        tSuitPropCfg =Vals.Inst._suitCfgs.getSuitCfg(domain.suitName);
                        if (tSuitPropCfg == null)
                        {
                            Debug.LogError("添加失败，未找到套装属性:" + domain.suitName);
                            return;
                        }
                    }
                    Game_ItemEquip tEquip = itemPfb as Game_ItemEquip;
                    // The returned id is read below as the prefab name, one separator character
                    // and the equipment save JSON.
                    string id = Game_ItemEquip.genNewEquip(itemPfb.name, domain.lv, domain.quality, tEquip.rSubType, null, null,
                        false, 0.0f, false,true);
                    if (tSuitPropCfg != null || !string.IsNullOrEmpty(domain.sureP))
                    {
                        // Skips the name and its one-character separator. For example, a prefab
                        // named "Sword" gives Substring(6).
                        var appendStr = id.Substring(itemPfb.name.Length + 1);
                        Game_ItemEquip_Save equipSave = CommonCode.JsonRW.loadStr<Game_ItemEquip_Save>(appendStr, false);
                        if(tSuitPropCfg!=null){
                            equipSave._suitName = domain.suitName;
                        }
                        if (!string.IsNullOrEmpty(domain.sureP))
                        {
                            var c = Vals.Inst.getItemRandProp(domain.sureP);
                            // An unknown property aborts here, after generation but before
                            // addItem, so no equipment is added.
                            if (c == null)
                            {
                                Debug.LogError("添加失败，未找到随机属性:" + domain.sureP);
                                return;
                            }
                            equipSave.randRemoveProp();
                            Game_RoleSkill roleSkillPfb = Game_RoleSkill.getPfb(c._modType);
                            float v;
                            //属性等级
                            int appendLv = 0;
                            // With pLvMax, the level is the last index of the value range and the
                            // value is 1; for example, five ranges give level 4. Otherwise the
                            // value comes from genRateVal and the level is rolled for the chosen
                            // quality.
                            if (domain.pLvMax) {
                                //追加的属性到达最大
                                appendLv = c._valRange.Length - 1;
                                v = 1;
                            } else {
                                v = c.genRateVal(0, 0.0f);
                                appendLv = Vals.Inst.genRandPropLv(domain.quality);
                            }
                            // When no role skill prefab matches the property's mod type, the
                            // overload that takes the property's op is used; otherwise the
                            // overload without it is used.
                            if (null == roleSkillPfb)
                            {
                                var op = c._op;
                                equipSave.setRandProp(c._id, c._modType, op, 0, appendLv, v);
                            }
                            else
                            {
                                equipSave.setRandProp(c._id, c._modType, 0, appendLv, v);
                            }
                            object[] randProp = equipSave.getRandProp(c._id);
                            Ex.getVal<int>(randProp, randProp.Length - 2, 0);

                        }
                        // Re-serializes the edited save and rebuilds the id in the same name, "+",
                        // JSON form before adding.
                        appendStr = JsonRW.saveStr(equipSave, false);
                        id = itemPfb.name + "+" + appendStr;
                    }
                    Game_SaveLoad.addItem(id, 1);
                    Debug.Log(string.Format("添加装备成功, 添加了{0}个",1));
                }
				else if (itemPfb.rType == eItemType.rune)
                {
                    // Runes are generated at the configured level. Every other type is added by
                    // prefab name alone, one per call.
                    Game_SaveLoad.addItem(Game_ItemRune.genNewRune(itemPfb.name, domain.lv));
                    Debug.Log(string.Format("成功添加物品:{0}, 添加了{1}个",itemPfb.name,1));
				}else{
                    Game_SaveLoad.addItem(itemPfb.name);
                    Debug.Log(string.Format("成功添加物品:{0}, 添加了{1}个", itemPfb.name, 1));
                }
            }
        }
        [Serializable]
        public class DungeonShardAddDomain
        {
            /// <summary>
            /// The list field is filled by View as a readout of the owned shards. count is applied
            /// by Add.
            /// </summary>
            public string id;
            public bool select = true;
            public int count = 1;
            public List<IdCountPaire> list = new List<IdCountPaire>();
            public void Add()
            {
                // Unknown shard ids are rejected before anything is written. The logged total is
                // read back after adding.
                var data = Vals.Inst.getDungeonShard(this.id);
                if (data == null)
                {
                    Debug.LogError("添加副本碎片失败,未找到碎片:" + this.id);
                    return;
                }
                Game_SaveLoad.addDungeonShard(id, count, false);
                int n = Game_SaveLoad.getDungeonShardNum(id);
                print("成功添加副本碎片" + id + ",数量：" + count +",现有数量:"+n);
            }

            public void View()
            {
                // Rebuilds the list from scratch with one entry per owned shard id. Ids without
                // shard config data are filtered out by the predicate.
                list.Clear();
                var shards = Game_SaveLoad.getDungeonShards(delegate(string shardId) {
                    var data = Vals.Inst.getDungeonShard(shardId);
                    if(data==null){
                        return false;
                    }
                    return true;
                });
                foreach (var v in shards)
                {
                    IdCountPaire paire = new IdCountPaire();
                    paire.id = v.Key;
                    paire.count = v.Value;
                    list.Add(paire);
                }

            }
            void ClearAll()
            {
                var shards = Game_SaveLoad.getDungeonShards(delegate (string shardId) {
                    var data = Vals.Inst.getDungeonShard(shardId);
                    if (data == null)
                    {
                        return false;
                    }
                    return true;
                });
                foreach (var v in shards)
                {
                    // Adds the negative of each owned count, which brings every configured shard
                    // to zero. Shards without config data are filtered out and left untouched.
                    Game_SaveLoad.addDungeonShard(v.Key, -v.Value,false,false);
                }
            }

            public void SetList()
            {

            }
        }
        /// <summary>
        /// An inspector-visible pair of id and count that fills the shard readout list.
        /// </summary>
        [Serializable]
        public struct IdCountPaire
        {
            public string id;
            public int count;
        }
        
        public PotionAddDomain potion;
        public DungeonShardAddDomain shard;
        public ItemAddDomain item;
        public string headIconName;
        /// <summary>
        /// Assigned in Start, so a component started later replaces an earlier one.
        /// </summary>
        private static RtDataAddHelp _instance;

        private void ManualSaveToServer()
        {
            Debug.Log("调用保存到服务器");
            Game_SaveLoad.save();
        }
        void AddHeadIcon()
        {
            // The icon name is checked against head portrait config first. The portrait save is
            // written back only when AddHead reports a newly added icon; an icon the player
            // already owns just logs.
            HeadPortraitSave headPortraitSave = Game_AccountSaveLoad.GetHeadPortraitSave();
            if (Vals_HeadPortrait.Inst.GetData(headIconName)==null)
            {
                Debug.Log("未找到头像:" + headIconName);
                return;
            }
            var bo = headPortraitSave.AddHead(this.headIconName);
            if (bo)
            {
                Game_AccountSaveLoad.SetHeadPortraitSave(headPortraitSave);
                Debug.Log("添加头像成功:" + headIconName);
            }
            else {
                Debug.Log("原来已经有头像:"+headIconName);
            }
        }
        // Use this for initialization
        void Start()
        {
            _instance = this;

           
        }

        /// <summary>
        /// Runs cbFun one frame later through a coroutine on this component. A null callback does
        /// nothing.
        /// </summary>
        private void Invoke(Action cbFun)
        {
            StartCoroutine(DoIEInvoke(cbFun));
        }
        System.Collections.IEnumerator DoIEInvoke(Action cbFun){
            yield return null;
            cbFun?.Invoke();
        }
    }

}
