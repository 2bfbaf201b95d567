/*
 * A settings panel with three tabs (numbers, tips, definition), whose title buttons decide which
 * content root is visible. _nowBtt remembers the last clicked tab, so reopening the panel restores
 * it; when it is null or the number tab, the number tab is shown. The definition tab shows
 * defintionPCRoot instead of defintionRoot when the current version type is Mac_Editor. Enabling
 * the panel raises the Ui_Menu mask and disabling it lowers the mask.
 */
namespace JalmeDex
{
    using CommonCode;
    using System;
    using UnityEngine;

    public class UI_DisplaySetPanel : MonoBehaviour
    {
        public UI_OperationTitleBtt numBtt;
        public UI_OperationTitleBtt tipBtt;
        public UI_OperationTitleBtt defintionBtt;
        public GameObject numShowRoot;
        public GameObject tipShowRoot;
        public GameObject defintionRoot;
        public GameObject defintionPCRoot;

        /// <summary>
        /// Last tab clicked in this panel. It is null until the first click, which OnEnable treats
        /// as the number tab, and OnDisable does not reset it.
        /// </summary>
        private UI_OperationTitleBtt _nowBtt;

        public void Show()
        {
            base.gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            if (this._nowBtt == this.tipBtt)
            {
                this.numBtt.UnSelect();
                this.defintionBtt.UnSelect();
                this.tipBtt.Select();
                this.numShowRoot.SetActive(false);
                this.tipShowRoot.SetActive(true);
                this.defintionRoot.SetActive(false);
                this.defintionPCRoot.SetActive(false);
            }
            else if (this._nowBtt == this.defintionBtt)
            {
                this.numBtt.UnSelect();
                this.tipBtt.UnSelect();
                this.defintionBtt.Select();
                this.numShowRoot.SetActive(false);
                this.tipShowRoot.SetActive(false);
                // Exactly one definition root is shown: the PC root for Mac_Editor and the plain
                // root for every other version.
                if (Vals.Inst._versionType._curVersion == versionType.Mac_Editor)
                {
                    this.defintionRoot.SetActive(false);
                    this.defintionPCRoot.SetActive(true);
                }
                else
                {
                    this.defintionRoot.SetActive(true);
                    this.defintionPCRoot.SetActive(false);
                }
            }
            else
            {
                this.numBtt.Select();
                this.defintionBtt.UnSelect();
                this.tipBtt.UnSelect();
                this.numShowRoot.SetActive(true);
                this.tipShowRoot.SetActive(false);
                this.defintionRoot.SetActive(false);
                this.defintionPCRoot.SetActive(false);
            }
            // Callbacks are assigned rather than added, so enabling the panel again replaces them
            // instead of stacking them. The title button runs these callbacks and then selects
            // itself.
            this.numBtt.onClickEvent = new Action<UI_OperationTitleBtt>(this.OnClickNumClick);
            this.tipBtt.onClickEvent = new Action<UI_OperationTitleBtt>(this.OnTipClick);
            this.defintionBtt.onClickEvent = new Action<UI_OperationTitleBtt>(this.OnDefinitionClick);
            // Paired with ShowMask(false) in OnDisable, so the mask is up only while this panel is
            // active.
            Glb<Ui_Menu>.Inst.ShowMask(true);
        }

        /// <summary>
        /// Shows the number tab and records it, so the next OnEnable returns to it.
        /// </summary>
        private void OnClickNumClick(UI_OperationTitleBtt btt)
        {
            this._nowBtt = btt;
            this.numBtt.Select();
            this.tipBtt.UnSelect();
            this.defintionBtt.UnSelect();
            this.numShowRoot.SetActive(true);
            this.tipShowRoot.SetActive(false);
            this.defintionRoot.SetActive(false);
            this.defintionPCRoot.SetActive(false);
        }

        private void OnTipClick(UI_OperationTitleBtt btt)
        {
            this._nowBtt = btt;
            this.numBtt.UnSelect();
            this.tipBtt.Select();
            this.defintionBtt.UnSelect();
            this.numShowRoot.SetActive(false);
            this.tipShowRoot.SetActive(true);
            this.defintionRoot.SetActive(false);
            this.defintionPCRoot.SetActive(false);
        }

        /// <summary>
        /// Records the definition tab and repeats the same version check as OnEnable, so both paths
        /// show the same root.
        /// </summary>
        private void OnDefinitionClick(UI_OperationTitleBtt btt)
        {
            this._nowBtt = btt;
            this.numBtt.UnSelect();
            this.tipBtt.UnSelect();
            this.defintionBtt.Select();
            this.numShowRoot.SetActive(false);
            this.tipShowRoot.SetActive(false);
            if (Vals.Inst._versionType._curVersion == versionType.Mac_Editor)
            {
                this.defintionRoot.SetActive(false);
                this.defintionPCRoot.SetActive(true);
            }
            else
            {
                this.defintionRoot.SetActive(true);
                this.defintionPCRoot.SetActive(false);
            }
        }

        public void Hide()
        {
            base.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            base.gameObject.SetActive(false);
            Glb<Ui_Menu>.Inst.ShowMask(false);
        }
    }
}
