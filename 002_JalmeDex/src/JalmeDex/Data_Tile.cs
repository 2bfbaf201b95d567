/*
 * Describes a tile type's sprite ids grouped by edge shape. Each edge group falls back to the
 * plain _tile list when its own list is empty. TileEdge pairs a group type with a direction, and
 * TileGrp pairs a tag with sprite ids. The UV direction and flip settings are only exposed
 * read-only through properties.
 */
using System;
using UnityEngine;
namespace JalmeDex
{
    [Serializable]
    public class TileGrp
    {
        public string _tag;
        public string[] _sprId;
    }

    public struct TileEdge
    {
        public eTileGrpType _type;
        public eTileEdgeDir _dir;

        public TileEdge(eTileGrpType type, eTileEdgeDir dir) { this._type = type; this._dir = dir; }
        /// <summary>
        /// Shared value standing for "no edge": the plain tile group with no direction.
        /// </summary>
        public readonly static TileEdge _null = new TileEdge(eTileGrpType.tile, eTileEdgeDir.none);
    }

    public class Data_Tile : Data_Obj
    {
        public tk2dSprite _spr;
        [SerializeField]
        private string[] _tile;
        [SerializeField]
        private string[] _edge_1;
        [SerializeField]
        private string[] _edge_2;
        [SerializeField]
        private string[] _edge_2a;
        [SerializeField]
        private string[] _edge_3;
        [SerializeField]
        private string[] _edge_4;

        /// <summary>
        /// Defaults to -1 and is read through rFixedUvDir.
        /// </summary>
        [SerializeField]
        private int _fixedUvDir = 0 - 1; //是否计算时自己转换旋转uv
        /// <summary>
        /// Defaults to -1 and is read through rFixedUvFlip.
        /// </summary>
        [SerializeField]
        private int _fixedUvFlip = 0 - 1; //是否计算时自己转换翻转uv

        /// <summary>
        /// Only the five edge group types can report true; any other type, including the plain
        /// tile, returns false.
        /// </summary>
        public bool hasEdge(eTileGrpType type)
        {
            switch (type)
            {
                case eTileGrpType.edge_1:
                    return _edge_1.Length > 0;
                case eTileGrpType.edge_2:
                    return _edge_2.Length > 0;
                case eTileGrpType.edge_3:
                    return _edge_3.Length > 0;
                case eTileGrpType.edge_4:
                    return _edge_4.Length > 0;
                case eTileGrpType.edge_2a:
                    return _edge_2a.Length > 0;
            }
            return false;
        }

        /// <summary>
        /// Returns the group's own list when it is non-empty, otherwise _tile. Types without a
        /// case, such as the plain tile, also get _tile.
        /// </summary>
        public string[] getSprIdList(eTileGrpType type)
        {
            switch (type)
            {
                case eTileGrpType.edge_1:
                    return _edge_1.Length > 0 ? _edge_1 : _tile;
                case eTileGrpType.edge_2:
                    return _edge_2.Length > 0 ? _edge_2 : _tile;
                case eTileGrpType.edge_3:
                    return _edge_3.Length > 0 ? _edge_3 : _tile;
                case eTileGrpType.edge_4:
                    return _edge_4.Length > 0 ? _edge_4 : _tile;
                case eTileGrpType.edge_2a:
                    return _edge_2a.Length > 0 ? _edge_2a : _tile;
                default:
                    return _tile;
            }
        }

        public int rFixedUvDir => _fixedUvDir;
        public int rFixedUvFlip => this._fixedUvFlip;
    }
}
