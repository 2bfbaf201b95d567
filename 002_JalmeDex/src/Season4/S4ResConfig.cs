/*
 * Config asset holding map UI prefabs and the node prefab table. It also loads area renderers by
 * index on first request and keeps them for later calls.
 */
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;

namespace Season4
{
    [ConfigPath("Config_S4/S4ResConfig")]
    [CreateAssetMenu(fileName = "S4ResConfig", menuName = "Season/S4ResConfig")]
    public class S4ResConfig : SingletonConfig<S4ResConfig>
    {
        public S4NavigateRing nagigateRing;
        public MapEdge edgePre;
        public TempMarkTip tempMarkTip;
        public WiilLookTip willLookTip;
        public SelectNodeTip selectTip;
        public AreaNodePrefabsSetting nodePrefabs = new AreaNodePrefabsSetting();
        /// <summary>
        /// areaIndex is ignored; every area shares the one edge prefab.
        /// </summary>
        public MapEdge GetEdgePre(int areaIndex)
        {
            return edgePre;
        }
        Dictionary<int, MapAreaRenderer> _areas = new Dictionary<int, MapAreaRenderer>();
        /// <summary>
        /// The first call for index 2 loads "Prefabs_S4/area2", and later calls return the cached
        /// result. Whatever the load returns, null included, is stored and reused without another
        /// load.
        /// </summary>
        public MapAreaRenderer GetArea(int areaIndex)
        {
            if (_areas.ContainsKey(areaIndex))
                return _areas[areaIndex];
            var area = ResLoader.Load<MapAreaRenderer>("Prefabs_S4/area" + areaIndex.ToString());
            _areas[areaIndex] = area;
            return area;
        }
    }
}
