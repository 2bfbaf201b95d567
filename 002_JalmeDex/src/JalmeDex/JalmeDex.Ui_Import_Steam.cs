/*
 * Panel for a Steam import activity that shows its gem and gold rewards and whether they were
 * claimed. It refreshes each time it is enabled, and BtnGoto hands the action to the activity's
 * info object and refreshes again when that object calls back.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Import_Steam : MonoBehaviour
    {
        [SerializeField] private GameObject _btn;

        [SerializeField] private Transform _lsItems;


        public void OnEnable()
        {
            Refresh();
        }

        public void BtnGoto()
        {
            JalmeDex.GActivity_ImportSteam.rInfo.BtnGoTo(() =>
            {
                Refresh();
            });
        }

        public void Refresh()
        {
            bool bx = JalmeDex.GActivity_ImportSteam.rInfo.GetIsGetAward();

            // The first child shows the gem amount and the second the gold amount, both in
            // toKMBStr form; every child's Image follows GetIsGetAward.
            for (int i = 0; i < _lsItems.childCount; i++)
            {
                var itrans = _lsItems.GetChild(i);
                if (i == 0)
                {
                    itrans.Find("num").GetComponent<Text>().text = GActivity_ImportSteam.rInfo.GemNum.toKMBStr();
                }
                else if (i == 1)
                {
                    itrans.Find("num").GetComponent<Text>().text = GActivity_ImportSteam.rInfo.GoldNum.toKMBStr();
                }
                
                Shimmer.Helper.SetActive(itrans.Find("Image"), bx, false);
            }

        }
    }
}
