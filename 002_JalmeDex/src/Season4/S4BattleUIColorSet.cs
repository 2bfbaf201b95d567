/*
 * Serializable bundle of colors for battle UI elements; it holds data only and has no behavior.
 */
using UnityEngine;
namespace Season4
{
    [System.Serializable]
    public class S4BattleUIColorSet
    {
        public Color exitBttBg;
        public Color exitTxt;
        public Color floorLabelTxt;
        public Color floorDesTxt;
        public Color barBg1;
        public Color barBg2;
        public Color bar;
    }
}
