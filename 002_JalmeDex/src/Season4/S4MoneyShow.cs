/*
 * Writes the player's money as a K/M/B string every frame and fills it in Start before the first
 * render. Text set through Show lasts only until the next Update, unless the component is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4MoneyShow : MonoBehaviour
    {
        public Text countTxt;

        public void Show(string str)
        {
            countTxt.text = str;
        }

        void Start()
        {
            Update();
        }

        void Update()
        {
            countTxt.text = CommonCode.Ex.toKMBStr((int)(Season4Data.Data.self.money));
        }
    }
}
