/*
 * Handles one exchange entry for a special cavalier design, showing its icon and the ghost-point
 * cost from config. The info button builds a throwaway entity for the stats popup. Exchanging
 * checks the point balance and the free-member bag space, then deducts points, adds the new
 * member, saves, and has the parent view refresh every entry and play the fly effect from this
 * item.
 */
using Season2;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_Shop_GhostExchangeItem : MonoBehaviour
    {
        [SerializeField]
        private Ui_Shop_GhostPackDesc _ghostPackDesc;

        [SerializeField]
        private Ui_Shop_GhostExchangeView _root;

        [SerializeField]
        private Ui_Shop_GhostDataDesc _descView;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Text _ghostCost;

        [SerializeField]
        private Image _btnOk;

        [SerializeField]
        private Color[] _btnColor;

        private SpecialCavalierDesign _info;

        public void Init(SpecialCavalierDesign info)
        {
            _info = info;
            _icon.sprite = info.icon;
            _icon.SetNativeSize();
            RefreshBtn();
        }

        public void ui_btnShow()
        {
            // Creates a preview entity only. It is not added to the free list.
            var ghost = Season2.CavalierUtil.CreateSpecail(_info);
            // Passing isRight as false places the popup beside this item. No end callback is
            // given.
            _descView.Show(ghost, null, transform.position);
        }

        public void ui_btnExChange()
        {
            // Uses the same "btn" lock key and 1-second argument as the pack open button, and
            // returns early when locked.
            if (Ex.isLocked("btn", 1f)) return;
            var cfg = Vals_GhostPack.Inst.rCfg;
            // The point check comes before the bag check, so a player short on points sees that
            // tip even if the bag is full.
            if (Game_SaveLoad.rwGhostCost < cfg._minGhostCost)
            {
                Ex.fmod_eventPlay("", "UI/Click_Invalid");
                RefreshBtn();
                Ex.showTip("ui_btn_shop_ghostNotEchange".local(), Color.green);
                return;
            }
            var bagSize = FreeListDao.GetFreeMemberBagSize();
            if (Season2.Season2Data.Data.freeMembers.Count >= bagSize)
            {
                Ex.fmod_eventPlay("", "UI/Click_Invalid");
                Ex.showTip(Ex.local("s2_free_member_full"));
                return;
            }
            Ex.fmod_eventPlay("", "UI/Click_Exchange_Ghostpoint");
            // Points are deducted, then the member is added, then the save runs. For example, 150
            // points with a cost of 100 leaves 50.
            Game_SaveLoad.rwGhostCost -= cfg._minGhostCost;
            FreeListDao.AddNewMember(CavalierUtil.CreateSpecail(_info));
            Game_SaveLoad.save();
            // Refreshes every active entry's button and the pack panel's point text.
            _root.RefreshBtn();
            _root.PlayEffFly(transform.position);
        }

        public void RefreshBtn()
        {
            var cfg = Vals_GhostPack.Inst.rCfg;
            _ghostCost.textSet(cfg._minGhostCost.ToString());
            // _btnColor[1] marks an unaffordable entry and _btnColor[0] an affordable one, so the
            // array needs two entries.
            _btnOk.color = cfg._minGhostCost > Game_SaveLoad.rwGhostCost ? _btnColor[1] : _btnColor[0];
        }
    }
}
