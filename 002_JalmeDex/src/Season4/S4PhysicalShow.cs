/*
 * Shows stamina as "current/max" every frame, with current clamped to the maximum. For example,
 * 130 with max 100 shows "100/100". Start fills the label before the first render.
 */
using DInt = SDG.Int.DInt;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4PhysicalShow : MonoBehaviour
    {
        public Text countTxt;
        

        void Start()
        {
            Update();
        }

        public void Show(string str)
        {
            countTxt.text = str;
        }

        void Update()
        {
            var max = Season4Data.Data.self.maxPhy;
            var p = Season4Data.Data.self.physical;

            p = (DInt) Mathf.Min((int) p, max);
            countTxt.text = $"{p.ToString()}/{max.ToString()}";
        }
    }
}
