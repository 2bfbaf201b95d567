/*
 * Drives the temporary-pack panel. The title shows the count of temporarily held items, and the
 * collect button appears only when the backpacks are not all full and items are waiting. When all
 * backpacks are full, a disabled button appears instead and shows a tip. Collecting moves the
 * items, then refreshes this panel and the backpack panel.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode.Ex;
using static CommonCode.Ex_GameObject;

namespace JalmeDex
{
    public class Ui_TempPack : Ui_Generic_ex
    {
        [SerializeField] Text _title;
        [SerializeField] string _titleMsg;
        [SerializeField] Ui_text_spliteShow _desc;
        [SerializeField] string _descMsg;
        [SerializeField] GameObject _btnOk;
        [SerializeField] GameObject _btnDisable;

        private void Start()
        {
            refresh();
        }

        void refresh()
        {
            // The localized title is a format string that receives the temp item count as {0}.
            CommonCode.Ex.textSet(_title, string.Format(CommonCode.Ex.local(_titleMsg), Game_SaveLoad.getAllTempItemCount()), LangPack.rFontS);
            _desc.OnTextChange(CommonCode.Ex.local(_descMsg));
            CommonCode.Ex_GameObject.to(_btnOk, !Bp_dataHelper.rIsAllBackpackFull && Game_SaveLoad.getAllTempItemCount() > 0);
            CommonCode.Ex_GameObject.to(_btnDisable, Bp_dataHelper.rIsAllBackpackFull);
            // Forces an immediate layout rebuild so the description's size matches the new text in
            // the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_desc.GetComponent<RectTransform>());
        }
        
        public void ui_btnCollectTempItems()
        {
            Game_ExFunc.collectTempItems();
            refresh();
            // Redraws the backpack so the collected items appear there.
            Glb<Ui_Backpack>.Inst.refresh(true);
        }

        public void ui_btnDisable()
        {
            Ex.showTip( CommonCode.Ex.local("packFull"), Color.yellow, true);
        }
    }
}
