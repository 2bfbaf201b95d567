/*
 * One requirement row: an ore icon and a needed count, shown in one of two text styles depending
 * on whether the stored ore covers it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6CraftTUpNeed : MonoBehaviour
    {
        public Image iconImg;
        public Text fitCountTxt;
        public Text noFitCountTxt;

        int _oreIndex;
        int _needCount;
        public void Show( int oreIndex, int needCount )
        {
            _oreIndex = oreIndex;
            _needCount = needCount;

            this.iconImg.sprite = SingletonConfig<S6ResConfig>.instance.oreIcons[oreIndex];
            this.iconImg.SetNativeSize();

            this.fitCountTxt.text = needCount.ToString() ?? "";
            this.noFitCountTxt.text = needCount.ToString() ?? "";

            // Needing 5 while holding 5 counts as covered, so the fit text is shown.
            if( S6Data.Data.GetOreCount( oreIndex ) >= needCount )
            {
                this.noFitCountTxt.gameObject.SetActive( false );
                this.fitCountTxt.gameObject.SetActive( true );
            }
            else
            {
                this.noFitCountTxt.gameObject.SetActive( true );
                this.fitCountTxt.gameObject.SetActive( false );
            }
        }
    }
}
