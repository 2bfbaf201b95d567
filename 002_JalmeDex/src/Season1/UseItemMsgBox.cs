/*
 * A message box describing an item with an optional Use button. Init fills in the localized name
 * and description, shows or hides the button, and stores the callbacks. Use refuses with a red tip
 * while a sumo battle runs; otherwise it destroys the box and calls onUse. Every ui_destroy calls
 * onCancel before the base teardown.
 */
using CommonCode;
using SeasonActivity;
using JalmeDex;
using System; using global::System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    public class UseItemMsgBox : Ui_Generic_ex
    {
        private GameObject m_goSelf;
        [SerializeField] GameObject m_btnUse;
        [SerializeField] Text m_txtName;
        [SerializeField] Text m_txtDesc;

        private System.Action m_onUse;
        private System.Action m_onCancel;
        override public void ui_destroy()
        {
            m_onCancel?.Invoke();
            base.ui_destroy();
        }

        public void Init(string strName, string strDesc, bool bUseBtn = true, System.Action onUse = null,System.Action onCancel = null)
        {        
            // This reference is set only here, so Init must run before Use.
            m_goSelf = gameObject;
            m_txtName.textSetLocal(strName, LangPack.rFontL);
            m_txtDesc.textSetLocal(strDesc, LangPack.rFontS);
            m_btnUse.to(bUseBtn);
            // onUse is kept only when the button is shown, so a box with the button hidden never
            // calls it.
            if (bUseBtn && onUse != null) m_onUse = onUse;
            m_onCancel = onCancel;
        }
        public void Use()
        {
            if (SABattleManager.rRunning && SingletonUnity<SABattleManager>.Instance.rGameMode == eSAGameMode.Sumo)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("tip_sumo_agentiaForbidden"), Color.red);
                return;
            }
            Ex_GameObject.safeDestory(m_goSelf);
            m_onUse?.Invoke();
        }
    }
}
