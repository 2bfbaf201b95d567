/*
 * An item description popup. init places the layout with a preset and fills the icon, name and
 * description from the item whose id comes before the first '+'. It hides the description rect and
 * shows it at the given position after a short delayed call. Start registers the instance in Glb
 * and OnDestroy clears it. ui_destroy runs the base teardown and then the close callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_Desc_ItemGood : Ui_Generic_ex
    {
        [SerializeField]
        private Image _goodIcon;
        [SerializeField]
        private Text _goodName;
        [SerializeField]
        private Text _goodDesc;
        [SerializeField]
        private Transform _rectDesc;
        [SerializeField]
        private ui_popPosStatePairs _pairs;

        private Action _onClose;


        public void init(string goodStr, Vector3 pos, Action onClose = null, int posId = 0)
        {
            // When goodStr.isNull() is true nothing changes, not even _onClose.
            if (goodStr.isNull()) return;

            _onClose = onClose;
            _pairs.SetPair(posId);

            // For example, "abc+3" looks up "abc"; a string with no '+' is used whole.
            var strs = goodStr.Split('+');
            var good = Game_Item.getPfb(strs[0]);
            _goodIcon.sprite = good.rIcon;
            _goodName.textSetLocal(good.rGameName, LangPack.rFontL);
            _goodDesc.textSetLocal(good.rDesc, LangPack.rFontS);
            _rectDesc.gameObject.to(false);


            Ex.delayCallAbsLite(0.001f, () =>
            {
                // A destroyed Unity object compares equal to null, so the callback does nothing if
                // the popup is gone before it fires.
                if (_rectDesc == null) return;
                _rectDesc.gameObject.to(true);
                _rectDesc.position = pos;
            });
        }

        void Start()
        {
            Glb<Ui_Desc_ItemGood>.Inst = this;
        }

        void OnDestroy()
        {
            if (Glb<Ui_Desc_ItemGood>.hasInst)
            {
                Glb<Ui_Desc_ItemGood>.Inst = null;
            }
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            // _onClose is null when init was called without a callback.
            if (_onClose != null)
            {
                _onClose();
            }
        }
    }
}
