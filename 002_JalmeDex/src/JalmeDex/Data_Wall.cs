/*
 * Holds the sprite id lists for a wall, by segment position, plus a configurable height. Left,
 * right and standalone segments fall back to the middle list when their own list is empty.
 */
using UnityEngine;
namespace JalmeDex
{
    public class Data_Wall : MonoBehaviour
    {
        public tk2dSprite _spr;
        [SerializeField]
        private string[] _mid;
        [SerializeField]
        private string[] _left;
        [SerializeField]
        private string[] _right;
        [SerializeField]
        private string[] _indie;
        [SerializeField]
        private float _height = 2; //高度
        /// <summary>
        /// 最终墙高度，高度乘以瓦片大小
        /// 1就代表和一格瓦片一样高
        /// 2就代表和两格瓦片一样高
        /// </summary>
        public float rWallHeight => _height * Const._tileSize.x;

        /// <summary>
        /// _mid is the base list and has no fallback of its own. For example, a wall with an empty
        /// _left list uses _mid sprites for its left end.
        /// </summary>
        public string[] getSprIdList(eWallGrpType type)
        {
            switch (type)
            {
                case eWallGrpType.mid:
                    return _mid;
                case eWallGrpType.left:
                    return _left.Length > 0 ? _left : _mid;
                case eWallGrpType.right:
                    return _right.Length > 0 ? _right : _mid;
                case eWallGrpType.indie:
                    return _indie.Length > 0 ? _indie : _mid;
                default:
                    return _mid;
            }
        }
    }
}
