/*
 * Smelt item prefab adding a random property tag, an extra type and a legend effect flag, each
 * exposed read-only.
 */
using UnityEngine;
namespace JalmeDex
{
    public class Game_ItemSmelt : Game_Item
    {
        [Header("------")]
        [SerializeField] private eSmeltRandPropTag _randomPropTag;
        [SerializeField] private eSmeltExType _exType;
        [SerializeField] private bool _isShowLegendExFx;
        public eSmeltRandPropTag rRandPropTag { get { return _randomPropTag; } }
        public eSmeltExType rExType { get { return _exType; } }
        public bool rShowLegendExFx { get { return _isShowLegendExFx; } }
    }
}
