/*
 * Swaps a role's Spine skin on events. The start key applies _skinChange, and the end key restores
 * the skin seen on the first call. Any other key steps through _skinList in a loop.
 */
using CommonCode;
using Spine;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ChangeSkin : Game_RoleSkillEvt
    {
        public string _startKey;
        public string _endKey;
        public string _skinChange;

        [Header("矿坑5命石头怪专用")]
        [SerializeField]
        private string[] _skinList;
        int _skinIndex = 0;

        private string _skinLast;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_skinLast.isNull())
            {
                // Recorded once, from the current skin or from the skeleton's default skin when
                // none is set.
                _skinLast = (role.rAni.Skeleton.Skin ?? role.rAni.Skeleton.Data.DefaultSkin).Name;
            }

            // An empty start or end key disables that branch, so such keys fall through to
            // cycling.
            if(_startKey != "" && key == _startKey)
            {
                role.rAni.Skeleton.SetSkin(_skinChange);
            }
            else if(_endKey != "" && key == _endKey)
            {
                role.rAni.Skeleton.SetSkin(_skinLast);
            }
            else
            {
                if (_skinList.Length < 1)
                {
                    return;
                }
                // Cycles round. With three skins, successive calls apply indices 0, 1, 2, then 0
                // again.
                role.rAni.Skeleton.SetSkin(_skinList[_skinIndex]);
                ++_skinIndex;
                if (_skinIndex >= _skinList.Length)
                {
                    _skinIndex = 0;
                }
            }
        }
    }
}
