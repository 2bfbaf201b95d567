/*
 * Every frame writes the raw rwHole count from S6Data.Data into countTxt, without capping it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6UIHoeShow : MonoBehaviour
    {
        public Text countTxt;

        void Update()
        {
            countTxt.text = S6Data.Data.rwHole.ToString() ?? "";
        }
    }
}
