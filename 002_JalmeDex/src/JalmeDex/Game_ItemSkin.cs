/*
 * Skin items are stored as the prefab name, a '+', and a JSON-serialized Game_ItemSkin_Save.
 * genNewSkin builds a fresh save named after the skin prefab found through Ui_SkinChange, and
 * updateSaveData swaps in new save data while keeping the item name. The prefab class only exposes
 * its serialized display settings.
 */
using CommonCode;
using System;
using UnityEngine;
namespace JalmeDex
{
    public class Game_ItemSkin : Game_Item
    {
        [Header("------")]
        [SerializeField] private eSkinQuality _quality;
        [SerializeField] private string _suitName;
        [SerializeField] private KeyValSpr[] _skSlotSpr;
        [SerializeField] private KeyValObj[] _appendFxs;
        [SerializeField] private RefGameObject _footprintFx;
        [SerializeField] private eSkinEquipType _equipType = eSkinEquipType.feet;
        [SerializeField] private float _hpHightPos;
        public static string genNewSkin(string pfbName)
        {
            // The save records the looked-up prefab's name, while the string prefix keeps the
            // pfbName argument.
            var skinPfb = Ui_SkinChange.getSkinPfb(pfbName);
            var save = new Game_ItemSkin_Save()
            {
                _SkinName = skinPfb.name
            };
            var saveStr = JsonRW.saveStr(save, false, -1);
            return $"{pfbName}+{saveStr}";
        }
        public static string updateSaveData(string itemStr, Game_ItemSkin_Save newSave)
        {
            var ss = itemStr.toItemData();
            // Only the name field of the old string survives; all earlier save data is replaced by
            // the serialized newSave.
            return $"{ss[0]}+{JsonRW.saveStr(newSave, false, -1)}";
        }
        public KeyValSpr[] rSkSlotSpr { get { return _skSlotSpr; } }
        public KeyValObj[] rAppendFxs { get { return _appendFxs; } }
        public RefGameObject FootprintFx { get { return _footprintFx; } }
        public string SuitName { get { return _suitName; } }
        public eSkinQuality Quality { get { return _quality; } }
        public eSkinEquipType _EquipType { get { return _equipType; } }
        public float hpHightPos { get { return _hpHightPos; } }
        public override int getSortOrder(string saveStr = null)
        {
            return base.getSortOrder(saveStr);
        }
    }
    [Serializable]
    public class Game_ItemSkin_Save
    {
        /// <summary>
        /// A save built with new takes a fresh id from Game_Item.genId, including the one
        /// genNewSkin creates.
        /// </summary>
        public long _id = Game_Item.genId();
        public string _SkinName;
        public bool _isLocked;
        public static string saveStr(Game_ItemSkin_Save saveData)
        {
            return JsonRW.saveStr(saveData, false, -1);
        }
        public static Game_ItemSkin_Save loadStr(string str)
        {
            return JsonRW.loadStr<Game_ItemSkin_Save>(str, false);
        }
    }
}
