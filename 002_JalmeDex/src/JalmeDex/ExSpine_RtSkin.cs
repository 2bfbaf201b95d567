/*
 * Records the sprite replacements per Spine slot for one skin category. Each part pairs a slot
 * name with a sprite, or with a GameObject for effects. ExSpine_RtSkinProxySlots keeps two
 * separate lists, equipment-derived parts and skin parts, along with the skin item data.
 * AddSkinSlot marks the proxy as having a skin, and ClearParts resets the lists, the flag and the
 * data together.
 */
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;
namespace JalmeDex
{
    public class ExSpine_RtSkinPart
    {
        [SpineSlot]
        public string _slot = null;
        public Sprite _spr = null;

        public ExSpine_RtSkinPart(string slot, Sprite spr)
        {
            this._slot = slot;
            this._spr = spr;
        }
    }

    public class ExSpine_RtSkinFxPart
    {
        [SpineSlot]
        public string _slot = null;
        public GameObject mobj = null;

        public ExSpine_RtSkinFxPart(string slot, GameObject _obj)
        {
            this._slot = slot;
            this.mobj = _obj;
        }
    }

    public class ExSpine_RtSkinProxySlots
    {
        //大套装
        private int mSkinType;
        private bool isSkinTake;//是否严格启用

        //小套装
        private int mReplaceEquip;//是否替换合成装备
        private Game_ItemSkin mData;

        /// <summary>
        /// The stored integer is cast to the enum on each read; typeindex exposes the raw value.
        /// </summary>
        public eSkinEquipType type { get { return (eSkinEquipType)mSkinType; } }
        public int typeindex { get { return mSkinType; } }
        public Game_ItemSkin data { get { return mData; } }
        public bool hasSkin { get { return isSkinTake; } }
        public List<ExSpine_RtSkinPart> equipParts { get { return this._EquipParts; } }
        public List<ExSpine_RtSkinPart> skinsParts { get { return this._SkinsParts; } }

        /// <summary>
        /// Both lists are preallocated with capacity 16 and reused across ClearParts calls.
        /// </summary>
        private List<ExSpine_RtSkinPart> _EquipParts = new List<ExSpine_RtSkinPart>(16);
        private List<ExSpine_RtSkinPart> _SkinsParts = new List<ExSpine_RtSkinPart>(16);

        public ExSpine_RtSkinProxySlots(int _type)
        {
            this.mSkinType = _type;
            this.isSkinTake = false;
        }

        /// <summary>
        /// Setting data does not touch hasSkin; only AddSkinSlot sets it.
        /// </summary>
        public void SetData(Game_ItemSkin _data)
        {
            this.mData = _data;
        }

        public void ClearParts()
        {
            this._EquipParts.Clear();
            this._SkinsParts.Clear();
            this.isSkinTake = false;
            this.mData = null;
        }

        public void AddEquipSlot(string slot, Sprite spr)
        {
            _EquipParts.Add(new ExSpine_RtSkinPart(slot, spr));
        }

        /// <summary>
        /// Any single skin part makes hasSkin true until the next ClearParts, whereas equipment
        /// parts never change it.
        /// </summary>
        public void AddSkinSlot(string slot, Sprite spr)
        {
            this.isSkinTake = true;
            _SkinsParts.Add(new ExSpine_RtSkinPart(slot, spr));
        }
    }
}
