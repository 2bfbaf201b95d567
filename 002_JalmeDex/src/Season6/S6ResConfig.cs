/*
 * Config asset for season 6 that supplies effects, icons, pit areas, affix pools, and colors and
 * lighting per floor. ParseJson rebuilds the pit areas from JSON pool entries and sends the entry
 * named "space" to spaceAffixPool. Lookups turn node codes, names and floors into pools, areas and
 * color sets. The floor lookups expect floorColors to be ordered by ascending floor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season6
{
    [CreateAssetMenu(fileName = "S6ResConfig", menuName = "Season/S6ResConfig")]
    [ConfigPath("Config_S6/S6ResConfig")]
    public class S6ResConfig : SingletonConfig<S6ResConfig>
    {
        public RefGameObject oreCollectEffect;
        public RefGameObject oreFlyEffect;
        public RefGameObject teleportEffect;
        public RefGameObject enterEffect;

        [Header("空区域特性池")]
        public S6AffixPool spaceAffixPool = new S6AffixPool();

        public List<S6PitArea> pitAreas = new List<S6PitArea>();
        public List<Sprite> spaceNodeIcons = new List<Sprite>();
        public S6LightSet[] getOreLights = new S6LightSet[4];
        public float getOreLightTime = 1;//点击光暗所用的时间
        public AnimationCurve getOreCure;//点击光暗所用的曲线

        public Sprite[] gridOreIcons = new Sprite[4];
        public Sprite[] oreIcons = new Sprite[4];


        public List<S6FloorColor> floorColors = new List<S6FloorColor>();

        /// <summary>
        /// Pit index 0 in the node code means open space. Other indices are one-based positions in
        /// pitAreas, wrapped by GetPitArea; for example, pit index 3 reads pitAreas[2].
        /// </summary>
        public S6AffixPool GetAffixPoolByNodeCode(int nodeCode)
        {
            S6NodeCode.ParseNodeCode(nodeCode, out var pitIndex, out var status);
            if (pitIndex == 0)
            {
                return spaceAffixPool;
            }
            else
            {
                return GetPitArea(pitIndex - 1).affixPool;
            }
        }

        /// <summary>
        /// Returns the first area with that name, or logs an error and returns null.
        /// </summary>
        public S6PitArea GetPitAreaByName(string pitAreaName)
        {
            foreach (var pit in pitAreas)
            {
                if (pit.name == pitAreaName)
                {
                    return pit;
                }
            }
            Debug.LogError("未找到矿区:" + pitAreaName);
            return null;
        }

        /// <summary>
        /// When no name matches, logs an error and returns 0, the same value as for the first area.
        /// </summary>
        public int GetPitAreaIndex(string pitAreaName)
        {
            for (var index = 0; index < pitAreas.Count; index++)
            {
                if (pitAreas[index].name == pitAreaName)
                {
                    return index;
                }
            }
            Debug.LogError("未找到矿区:" + pitAreaName);
            return 0;
        }

        /// <summary>
        /// Returns null for an empty list, and otherwise wraps the index; for example, 5 with three
        /// areas gives 2. It expects a non-negative index, since % keeps the sign.
        /// </summary>
        public S6PitArea GetPitArea(int index)
        {
            if (pitAreas.Count == 0)
            {
                return null;
            }
            index = index % (pitAreas.Count);
            return pitAreas[index];
        }

        /// <summary>
        /// Uses one-based floor numbers and scans from the end, returning the last entry whose
        /// floor is at most floor + 1. It returns null when floor + 1 is below every entry.
        /// </summary>
        public S6FloorColor GetFloorColorSet(int floor)
        {
            var floorIndex = floor + 1;
            for (var index = floorColors.Count - 1; index >= 0; index--)
            {
                var floorColor = floorColors[index];
                if (floorIndex >= floorColor.floor)
                {
                    return floorColor;
                }
            }

            return null;
        }

        /// <summary>
        /// Between two entries the light is interpolated. At or past the last entry, that entry's
        /// light is returned, and below the first entry a default S6LightSet is returned. Example:
        /// entries at floors 1 and 11 with floor 5 give floorIndex 6 and rate (6-1)/(11-1) = 0.5,
        /// halfway in both color and intensity.
        /// </summary>
        public S6LightSet GetLightSet(int floor)
        {
            var floorIndex = floor + 1;
            var result = new S6LightSet();
            S6FloorColor border = null;
            for (var index = floorColors.Count - 1; index >= 0; index--)
            {
                var floorColor = floorColors[index];
                if (floorIndex >= floorColor.floor)
                {
                    // border is the next higher entry from the previous iteration, and it is null
                    // only when the match is the last entry.
                    if (border != null)
                    {
                        var rate = ((floorIndex - floorColor.floor) + 0f) / (border.floor - floorColor.floor);
                        result.color = Color.Lerp(floorColor.light.color, border.light.color, rate);
                        result.intensity = rate * (border.light.intensity - floorColor.light.intensity) +
                                           floorColor.light.intensity;
                        break;
                    }
                    return floorColor.light;
                }

                border = floorColor;
            }

            return result;
        }

        /// <summary>
        /// Clears pitAreas first, so the areas come out in JSON order without the "space" entry. A
        /// second "space" entry would be parsed into the same pool again.
        /// </summary>
        public void ParseJson(S6JsonAffixPool[] affixes)
        {
            pitAreas.Clear();
            for (var i = 0; i < affixes.Length; i++)
            {
                var pool = affixes[i];
                if (pool.name == "space")
                {
                    spaceAffixPool.ParseJson(pool);
                }
                else
                {
                    var pit = new S6PitArea();
                    var fixAffix = ResLoader.Load<AS6Affix>("Affixes_S6/" + pool.fixAffix);
                    // A missing affix asset is logged, but the null is still assigned.
                    if (fixAffix == null)
                    {
                        Debug.LogError("未找到s6词缀:" + pool.fixAffix);
                    }
                    pit.fixAffix = fixAffix;
                    // The JSON ore value is one-based. Values below 1 are raised to 1 and then
                    // shifted down, so 0 and 1 both map to ore type 0, and 3 maps to type 2. The
                    // clamped value is also written back into the input entry.
                    pool.ore=Mathf.Max(pool.ore, 1);
                    pit.ore = (S6OreType)(pool.ore-1);
                    pit.name = pool.name;
                    pit.light = pool.light;
                    pit.fog = pool.fog;
                    pit.weather = pool.weather;
                    pit.affixPool.ParseJson(pool);
                    pitAreas.Add(pit);
                }
            }
        }
    }

    [Serializable]
    public class S6FloorColor
    {
        public int floor;

        public List<Color> comColors = new List<Color>();
        public Sprite wall;
        public S6LightSet light = new S6LightSet();
    }

    [Serializable]
    public class S6JsonAffixPool
    {
        public string name;
        public string fog;
        public string light;
        public string weather;
        public string icons;
        public string fixAffix;
        public int ore = 1;
        public List<string> pool = new List<string>();
    }
}
