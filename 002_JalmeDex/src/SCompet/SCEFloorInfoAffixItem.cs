/*
 * Fills one floor row with the floor number and an affix description text supplied by the caller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    public class SCEFloorInfoAffixItem : MonoBehaviour
    {
        public Text floorTxt;
        public Text affixDesTxt;


        public void Show(int floor, string affixDesStr)
        {
            floorTxt.text = floor.ToString() ?? "";
            affixDesTxt.text = affixDesStr;
        }
    }
}
