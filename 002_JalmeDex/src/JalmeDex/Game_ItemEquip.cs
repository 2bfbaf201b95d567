/*
 * Holds equipment prefab data and static builders for equipment item strings of the form
 * "prefabName+json", where the JSON is a serialized Game_ItemEquip_Save. genNewEquip rolls a new
 * save (level, quality, power, suit, random and legend properties, runes) from the prefab and the
 * Vals tables, and can advance season achievement counters. updateSaveData and GetSaveData
 * re-serialize a changed save under a name. getSortOrder reads the save to order items by quality
 * and level, and getRandVariantEquip picks a weighted variant.
 */
using CommonCode;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_ItemEquip : Game_Item
    {
        [Header( "------" )]
        [SerializeField] private eItemQuality         _quality;
        [SerializeField] private eItemEquipType       _equipType;
        [SerializeField] private string               _subType;
        [SerializeField] private Game_Role_PropMod[]  _roleDataMod;
        [SerializeField] private SkeletonDataAsset    _ani;
        [SerializeField] private int[]                _slotCfg = new int[] { 1, 4 };
        [SerializeField] private KeyValSpr[]          _skSlotSpr;

        [Header( "------" )]
        [SerializeField] private RefGameObject        _baseSkill;
        [SerializeField] private RefGameObject        _bindSkill;
        [SerializeField] private RefGameObject[]      _enchantSkill;
        [SerializeField] private KeyValI[]            _enchantCost;
        [SerializeField] private eRolePropType[]      _propDesc;
        [SerializeField] private string               _origRebuildProp;

        /// <summary>
        /// Unless allowRandPropType is "none", it is prefixed with the prefab's equip type name and
        /// a space before suit rolling. "none" also makes the random property count 0. pfbName
        /// changes when a forced rebuild renames the item.
        /// </summary>
        public static string genNewEquip(string pfbName, int lv, eItemQuality qua = eItemQuality.normal,
            string allowRandPropType = "", Vector3[] cfg = null, string[] runes = null, bool checkNewLegend = false, float equipPower = 0, bool forceRebuild = false, bool isCheckVariant = true, GenEquipType genEquipType = GenEquipType.Normal)
        {
            var pfb = getPfb(pfbName) as Game_ItemEquip;
            if (allowRandPropType != "none")
            {
                allowRandPropType = string.Format("{0} {1}", pfb.rEquipType.ToString(), allowRandPropType);
            }

            var save = new Game_ItemEquip_Save();
            // Level is clamped to 1..(_itemLvMaxBase + quality value * _itemLvMaxPerQuality). With
            // base 10, 5 per quality and quality value 2, lv 35 becomes 20 and lv 0 becomes 1.
            save._lv = Mathf.Clamp(lv, 1, (int)Vals.Inst._exVals._itemLvMaxBase + (int)qua * (int)Vals.Inst._exVals._itemLvMaxPerQuality);
            save._quality = qua;
            if (cfg != null)
            {
                save.setEquipPower(Game_ExFunc.genEquipPowerFromCfg(cfg));
            }

            // Runs after the cfg step, so -1 forces power 0 even when cfg was given.
            if (equipPower == -1)
            {
                save.setEquipPower(0);
            }

            if (forceRebuild == true)
            {
                // RebuildEquip returns a new save that replaces the one built so far, and may
                // report a new prefab name through the callback.
                save = save.RebuildEquip(pfb, false, (newName) => { pfbName = newName; });
            }

            {
                // A suit is rolled only when getExRandPropNum is below 1. A name that fails
                // isNotNull leaves _suitName as it was.
                int suitCnt = save.getExRandPropNum();
                if ( suitCnt < 1)
                {
                    string sp = Vals.Inst._suitCfgs.genRandSuitName(qua, allowRandPropType);
                    if (sp.isNotNull())
                    {
                        save._suitName = sp;
                    }
                }
            }

            // The quality's base random property count plus the save's extra count, or 0 for
            // "none".
            int randCnt =  (allowRandPropType != "none") ?  Vals.Inst.getRandPropNum(qua) + save.getExRandPropNum() : 0;
            var randPropCfgs = Vals.Inst.genItemRandProps(randCnt,
                save.getRandPropAllowType(pfb), qua);
            foreach (var cfgData in randPropCfgs)
            {
                var modType = (cfgData._modType);
                float val = cfgData.genRateVal(0);
                var propLv = Vals.Inst.genRandPropLv(qua);

                // A modType that names a skill prefab is stored without an operator; other types
                // keep cfgData._op.
                if (Game_RoleSkill.getPfb( modType ) != null)
                {
                    save.setRandProp(cfgData._id,modType, 0, propLv, val);
                }
                else
                {
                    save.setRandProp(cfgData._id,modType, cfgData._op, 0, propLv, val);
                }
                
            }
            
            save.genRandPropLegend(pfb, genEquipType);
            
            if (runes != null)
            {
                // Runes given by the caller replace whatever the save held.
                save._rune = runes;
            }

            var saveStr = JsonRW.saveStr( save,false,-1 );
            // The two achievement checks are independent, so one item advances both counters when
            // legend quality also passes isMaxQuality.
            if (checkNewLegend
            && qua == eItemQuality.legend )
            {
                Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.LegendEquipCnt,1);
            }
            
            if (checkNewLegend
                && Check.isMaxQuality(qua ))
            {
                Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.UniqueEquipCnt,1);
            }
            return string.Format( "{0}+{1}", pfbName, saveStr );
        }
        
        
        /// <summary>
        /// Keeps the name part of an existing item string and replaces its save with newSave.
        /// </summary>
        public static string updateSaveData(string itemStr, Game_ItemEquip_Save newSave)
        {
            var itemData = Ex.toItemData(itemStr);
            var saveStr = JsonRW.saveStr(newSave, false, -1);
            return string.Format("{0}+{1}", itemData[0], saveStr);
        }
        
        /// <summary>
        /// Builds the same "name+json" format from a bare item name.
        /// </summary>
        public static string GetSaveData(string itemName, Game_ItemEquip_Save newSave)
        {
            var saveStr = JsonRW.saveStr(newSave, false, -1);
            return string.Format("{0}+{1}", itemName, saveStr);
        }
        
        /// <summary>
        /// Parses the save part of an item string and returns its suit name.
        /// </summary>
        public static string getSpName(string itemStr)
        {
            var save = Game_ItemEquip_Save.loadStr( itemStr.toItemData()[1] );
            return save._suitName;
        }

        public eItemQuality rQuality
        {
            get { return _quality; }
        }

        public eItemEquipType rEquipType
        {
            get { return _equipType; }
        }

        public string rSubType
        {
            get { return _subType; }
        }

        public SkeletonDataAsset rAni
        {
            get { return _ani; }
        }

        public Game_Role_PropMod[] rRoleDataMod
        {
            get { return _roleDataMod; }
        }

        public KeyValSpr[] rSkSlotSpr
        {
            get { return _skSlotSpr; }
        }

        public RefGameObject rBaseSkill
        {
            get { return _baseSkill; }
        }

        public RefGameObject rBindSkill
        {
            get { return _bindSkill; }
        }

        public RefGameObject[] rEnchantSkill
        {
            get { return _enchantSkill; }
        }

        public KeyValI[] rEnchantCost
        {
            get { return _enchantCost; }
        }

        public eRolePropType[] rPropDesc
        {
            get { return _propDesc; }
        }

        public int[] rSlotCfg
        {
            get { return _slotCfg; }
        }
        
        public string rOrigRebuildProp
        {
            get { return _origRebuildProp; }
        }

        /// <summary>
        /// Subtracts quality * 100000 + lv * 1000 from the base order, so higher quality and level
        /// give smaller values and come first under ascending sortCmp. Quality outweighs level
        /// while lv stays below 100. Example: order 50, quality value 3 and lv 20 give 50 - 320000
        /// = -319950.
        /// </summary>
        public override int getSortOrder(string saveStr)
        {
            var value = base.getSortOrder(saveStr);
            var equipData = Game_ItemEquip_Save.loadStr(saveStr);
            return value - ((int)equipData._quality * 100000 + equipData._lv * 1000);
        }

	    [SerializeField] private variantCfg[]                     _variantList;
	    /// <summary>
	    /// True only for a non-null, non-empty variant list.
	    /// </summary>
	    public bool hasVariant { get { return _variantList != null && _variantList.Length > 0; } }
	    public variantCfg[] rVariantCfgs { get { return _variantList; } }
	    /// <summary>
	    /// Returns null for a missing or empty list, and the only entry without a roll when there
	    /// is one. Otherwise it rolls Ex.rand(0, sum) and subtracts each _rate until the roll drops
	    /// below zero. Example: with rates 1 and 3 (sum 4), a roll of 0 picks the first entry and
	    /// rolls of 1 to 3 pick the second.
	    /// </summary>
	    public RefGameObject getRandVariantEquip()
	    {
		    if (_variantList == null)
		    {
			    return null;
		    }

		    if (_variantList.Length < 1)
		    {
			    return null;
		    }

		    if (_variantList.Length == 1)
		    {
			    return _variantList[0]._variantEquip;
		    }

		    var sum = 0;
		    foreach (var variant in _variantList)
		    {
			    sum += variant._rate;
		    }

		    var rVal = Ex.rand(0, sum);
		    foreach (var variant in _variantList)
		    {
			    rVal -= variant._rate;
			    if (rVal < 0)
			    {
				    return variant._variantEquip;
			    }
		    }
		    return null;
	    }
    }
}
