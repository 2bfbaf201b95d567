/*
 * Fills a scrolling grid with one Ui_DropEquip_Slot for each piece of equipment a dungeon can
 * drop. InitDropEquips looks up the dungeon config and merges its regular drop loot with its boss
 * loot. It then walks the merged list, reusing slots pooled in _slots from earlier calls and
 * cloning _slotProto for any extra, and sizes _content to the rows used. Every slot gets the boss
 * item config's quality and level, plus two callbacks: one puts _pairs into state 1 when the slot
 * is clicked, the other puts it back to state 0 through the close callback handed to the item
 * popup. CloseBntClick undoes the Glb registration that InitDropEquips makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using CommonCode;

namespace JalmeDex
{
    public class Ui_DropEquip : Ui_Generic
    {
        [SerializeField] Ui_DropEquip_Slot _slotProto;
        [SerializeField] RectTransform _content;
        [SerializeField] ui_popPosStatePairs _pairs;
        /// <summary>
        /// Slot pool indexed like the merged loot list, so entry i always shows list item i. It
        /// only grows: slots past the current list length get to(false) instead of being destroyed,
        /// and a later call with a longer list reuses them first.
        /// </summary>
        List<Ui_DropEquip_Slot> _slots = new List<Ui_DropEquip_Slot>();
        public void InitDropEquips(string dungeonId)
        {
            // Set on every init and set back to null in CloseBntClick, so Glb<Ui_DropEquip> refers
            // to this panel from init until close.
            Glb<Ui_DropEquip>.Inst = this;

            var dgData = Vals.Inst.getDungeon(dungeonId);
            var dropLoot = dgData._dropLoot;
            var list = Vals.Inst.getEquipLoots(dropLoot);
            var bossLoot = dgData._bossLoot;
            var equipLootBoss = Vals.Inst.getEquipLoots(bossLoot);
            // Appends only the boss loot entries the drop list does not already contain, so an
            // item in both tables gets one slot. The order is drop loot first, then new boss loot
            // in config order. The list returned for the drop loot is the one being appended to.
            for (int i = 0; i < equipLootBoss.Count; i++)
            {
                if (!list.Contains(equipLootBoss[i]))
                    list.Add(equipLootBoss[i]);
            }

            // Quality and level come from the boss item config and are the same for every slot.
            // Ui_DropEquip_Slot.InitSlot then replaces them for book items and forces normal
            // quality for types other than equip and book.
            var itemQuality = dgData._rBossItemCfg._dropItemQuality;
            var level = dgData._rBossItemCfg._dropItemLv;
            var len = list.Count;
            // State 0 is set before the slots are rebuilt; it is the same state each slot's close
            // callback sets.
            _pairs.SetPair(0);
            for (int i = 0; i < len; i++)
            {
                var equip = list[i].loaded.GetComponent<Game_Item>();
                // A pooled slot exists for this index and is reused. It keeps the anchored
                // position set when it was created, and that is still the right grid cell because
                // the position depends only on the index.
                if (i < _slots.Count)
                {
                    _slots[i].gameObject.to(true);
                    _slots[i].InitSlot(equip, itemQuality, level, HandbookType.Dungeon, () =>
                    {
                        _pairs.SetPair(1);
                    }, () =>
                    {
                        _pairs.SetPair(0);
                    });
                }
                else
                {
                    var slot = GameObject.Instantiate(_slotProto, _content).GetComponent<Ui_DropEquip_Slot>();
                    slot.gameObject.to(true);
                    // Three columns 230 units apart and 320 units down per row. x = 230 * ((i % 3)
                    // - 1) + 10 gives -220, 10 and 240 for columns 0 to 2. For i = 4 that is
                    // column 1, row 4 / 3 = 1, so the slot sits at (10, -320).
                    slot.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                        230 * ((i % 3) - 1) + 10
                        , -320 * (i / 3));
                    slot.InitSlot(equip, itemQuality, level, HandbookType.Dungeon, () =>
                    {
                        _pairs.SetPair(1);
                    }, () =>
                    {
                        _pairs.SetPair(0);
                    });
                    _slots.Add(slot);
                }
            }
            var len2 = _slots.Count;
            // Slots left over from a longer earlier list get to(false) and stay in the pool.
            for (int i = len; i < len2; i++)
            {
                _slots[i].gameObject.to(false);
            }
            // Height is 320 per row plus 30, with rows = (len - 1) / 3 + 1 in integer division.
            // For 7 items that is 6 / 3 + 1 = 3 rows, so 990. With 0 items C# truncates -1 / 3 to
            // 0, giving one row (350). The next line raises any height under 620.8 to 620.8.
            var sizeY = 320 * ((len - 1) / 3 + 1) + 30;
            _content.sizeDelta = new Vector2(722, sizeY > 620.8f ? sizeY : 620.8f);
            // _slotProto is only the clone source. It gets to(false) after the loop, while each
            // clone got to(true) on its own when it was created.
            _slotProto.gameObject.to(false);
        }
        /// <summary>
        /// Runs to(false) on the panel, clears the Glb reference set in InitDropEquips, then calls
        /// Game_ExFunc.closeAllDesc. The slots open their popups through Game_ExFunc.popItemDesc.
        /// </summary>
        public void CloseBntClick()
        {
            this.gameObject.to(false);
            Glb<Ui_DropEquip>.Inst = null;
            Game_ExFunc.closeAllDesc();
        }
    }
}
