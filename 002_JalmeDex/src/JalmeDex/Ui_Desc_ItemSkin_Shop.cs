/*
 * Shows a description popup for one shop item skin. init parses the input string, looks up the
 * skin config from its first element and fills the explain box. It also stores an optional close
 * callback and toggles the black frame. Hide and ui_destroy each run that callback once and then
 * clear it, while ExDestory destroys the popup without running it.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Desc_ItemSkin_Shop : Ui_Generic_ex
    {
        public Ui_Shop_Skinexplainbox mBox;
        public GameObject mBlackFrame;

        private Action onClose;
        void Start()
        {

        }

        public void Hide()
        {
            this.gameObject.to(false);
            // Clearing the callback after the call means a later Hide or ui_destroy will not run
            // the same callback a second time.
            if (onClose != null)
            {
                onClose();
                onClose = null;
            }
        }

        public void ExDestory()
        {
            base.ui_destroy();
            CommonCode.Ex_GameObject.safeDestory(gameObject);
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            CommonCode.Ex_GameObject.safeDestory(gameObject);
            if (onClose != null)
            {
                onClose();
                onClose = null;
            }
        }

        public void init(string runeStr, Action _onClose = null, bool isShowBlackFrame = false)
        {
            // init expects the parsed array to have at least one element, because only arr[0] is
            // read below.
            string[] arr = runeStr.toItemData();
            this.gameObject.to(true);

            Game_ItemSkin itemSkinCfg = Ui_SkinChange.getSkinPfb(arr[0]);
            mBox.Show(itemSkinCfg);
            // This replaces any callback from an earlier init that was never fired, so that
            // callback is dropped.
            onClose = _onClose;
            mBlackFrame.SetActive(isShowBlackFrame);

        }
    }
}
