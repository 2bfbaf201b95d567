/*
 * Central season config: version numbers, a ban flag, club size, tower and shop buff lists,
 * affixes and map-building ranges. OnInit fills the nested data object from a hot-fix JSON file.
 * BuildMapData generates a map from a seed: it draws sizes, gives each buff or debuff tower a buff
 * index, gives the map a shop seed and picks one affix per area. GetTowerBuffRef and
 * GetTowerDeBuffRef later resolve those buff indices. CreateAffixesForOld repeats the affix choice
 * for maps built earlier, and the record helpers capture the live lighting into evSets while
 * playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using JalmeDex;
using Season3;

namespace Season4
{
    /// <summary>
    /// S4 内容配置
    /// </summary>
    [ConfigPath("Config_S4/Season4Config")]
    [CreateAssetMenu(fileName = "Season4Config", menuName = "Season/Season4Config")]
    public class Season4Config : SingletonConfig<Season4Config>
    {
        [Header("赛季5版本号")]
        public int s5Num = 501;
        [Header("赛季4版本号")]
        public int SeasonNum = 401;
        public bool ban;


        public DInt clubMaxMember = 10;
        public S4ConfigData data = new S4ConfigData();
        public Vector3 uiAngle;


        public S4AffixesSetting affixes = new S4AffixesSetting();
        public MapBuildSetting mapBuildSet = new MapBuildSetting();
        public EnvironmentSetting[] evSets;
        public List<RefGameObject> towerDebuffs = new List<RefGameObject>();
        public List<RefGameObject> towerBuffs1 = new List<RefGameObject>();
        public List<RefGameObject> towerBuffs2 = new List<RefGameObject>();
        public List<RefGameObject> towerBuffs3 = new List<RefGameObject>();
        public List<RefGameObject> shopBuffs = new List<RefGameObject>();
        public NodeStringSetting nodeNames = new NodeStringSetting();


        protected override void OnInit()
        {
            var str = SG_HotFix.Instance.SynRead("s4_config.txt");
            if (!string.IsNullOrEmpty(str))
            {
                S4JsonConfigData json = CommonCode.JsonRW.loadStr<S4JsonConfigData>(str);
                // ParseTo writes into the existing data object, so other holders of that object
                // see the loaded values. Nothing changes when the file is missing or empty.
                json.ParseTo(data);
            }
        }
        /// <summary>
        /// Returns null for an index past the end of shopBuffs.
        /// </summary>
        public RefGameObject GetShopBuffRef(int index)
        {
            if (index < shopBuffs.Count)
            {
                return shopBuffs[index];
            }
            return null;
        }
        /// <summary>
        /// Returns the skill name, which is the asset path with the pfb/skill/ prefix removed. It
        /// does so only when the loaded prefab has a Game_RoleSkill component; otherwise it returns
        /// null.
        /// </summary>
        public string GetShopBuff(int index)
        {
            var s = GetShopBuffRef(index);
            if (s != null && s.loaded.GetComponent< Game_RoleSkill>()!=null)
            {
                return s.rwAssetPath.Replace("pfb/skill/", "");
            }
            return null;
        }
        /// <summary>
        /// buffIndex is one index over towerBuffs1, towerBuffs2 and towerBuffs3 laid end to end, as
        /// BuildMapData assigns it. Example: with lengths 4, 3 and 2, index 5 gives towerBuffs2[1].
        /// Whatever remains after subtracting all three lengths is taken modulo the towerBuffs1
        /// length.
        /// </summary>
        public RefGameObject GetTowerBuffRef(int gpIndex)
        {

            var index = Season4Data.Data.global.mapData.GetPos(gpIndex).buffIndex;
            if (index < towerBuffs1.Count) { return towerBuffs1[index]; }
            index -= towerBuffs1.Count;
            if (index < towerBuffs2.Count) { return towerBuffs2[index]; }
            index -= towerBuffs2.Count;
            if (index < towerBuffs3.Count) { return towerBuffs3[index]; }
            index %= towerBuffs1.Count;
            return towerBuffs1[index];
        }
        public RefGameObject GetTowerDeBuffRef(int gpIndex)
        {
            // The modulo keeps the index inside towerDebuffs; an empty list makes it throw
            // DivideByZeroException.
            var index = Season4Data.Data.global.mapData.GetPos(gpIndex).buffIndex % towerDebuffs.Count;
            if (index < towerDebuffs.Count) { return towerDebuffs[index]; }
            return null;
        }
        public MapData BuildMapData(int seed)
        {
            // Every random choice below comes from this one generator in order, so changing the
            // number or order of Rand calls changes the map built from a given seed.
            var rd = new MyRandom(seed);
            // Point and event counts are drawn from the configured ranges, with y + 1 passed as
            // the upper bound.
            int pointCount = rd.Rand(this.mapBuildSet.pointCount.x, this.mapBuildSet.pointCount.y + 1);
            var option = new MapBuildOption()
            {
                pointCount = pointCount,
                eventPCount = rd.Rand(this.mapBuildSet.eventPCont.x, this.mapBuildSet.eventPCont.y + 1),
                maxTower = this.mapBuildSet.maxTower,
                initPathCount = mapBuildSet.initPathCount,
                seed = seed,
                disRange=mapBuildSet.disRange
            };
            var map = MapBuilder.BuildMap(option);
            // namePosOff is drawn from rd after the map is built, so it also follows the seed.
            map.namePosOff = rd.Rand(0, 1000);

            //设置起始点
            var area = map.areas[0];
            // Only the start point of the first area begins as Found.
            area.points[area.startP].status = MapPointStatus.Found;
            // Used indices are shared across all areas, so towers get distinct buffs, and distinct
            // debuffs, until a pool runs out.
            List<int> tBuffIndexs = new List<int>();
            List<int> tDeBuffIndexs = new List<int>();
            //设置塔的样式

            List<List<RefGameObject>> bufflist = new List<List<RefGameObject>>();
            foreach (var item in map.areas)
            {
                foreach (var p in item.points)
                {
                    // Tries the three buff lists in random order. In each list it walks from a
                    // random start to the first unused flattened index (list offset plus
                    // position). If a list is used up it tries the next one, and if all are used
                    // up buffIndex is left unchanged.
                    if (p.towerType == TowerType.Buff)
                    {
                        bufflist.Clear();
                        bufflist.Add(this.towerBuffs1);
                        bufflist.Add(this.towerBuffs2);
                        bufflist.Add(this.towerBuffs3);
                        while (bufflist.Count > 0)
                        {
                            int bIndex = rd.Rand(0, bufflist.Count);
                            var buff = bufflist[bIndex];
                            bufflist.RemoveAt(bIndex);

                            int startIndex = 0;
                            if (buff == towerBuffs2)
                            {
                                startIndex = towerBuffs1.Count;
                            }
                            else if (buff == towerBuffs3)
                            {
                                startIndex = towerBuffs1.Count + towerBuffs2.Count;
                            }
                            bool isFind = false;
                            var start = rd.Rand(0, buff.Count);
                            for (int i = 0; i < buff.Count; i++)
                            {
                                var index = startIndex + (start + i) % buff.Count;
                                if (!tBuffIndexs.Contains(index))
                                {
                                    tBuffIndexs.Add(index);
                                    isFind = true;
                                    p.buffIndex = index;
                                    break;
                                }
                            }
                            if (isFind)
                            {
                                break;
                            }
                        }
                    }
                    else if (p.towerType == TowerType.Debuff)
                    {
                        // Walks from a random start to the first unused debuff index. When all are
                        // used, start keeps the random roll, so debuffs repeat only once the pool
                        // is exhausted.
                        int start = rd.Rand(0, this.towerDebuffs.Count);
                        for (int i = 0; i < this.towerDebuffs.Count; i++)
                        {
                            int index = (start + i) % this.towerDebuffs.Count;
                            if (!tDeBuffIndexs.Contains(index))
                            {
                                start = index;
                                tDeBuffIndexs.Add(index);
                                break;
                            }
                        }
                        p.buffIndex = start;
                    }
                }

            }
            //设置随机商店
            S4ShopConfig.instance.CreateRandShops(map);

            //构建词缀
            CreateAffixes(map, rd);

            return map;
        }
        /// <summary>
        /// Gives each area one affix index, preferring ones not used by earlier areas and skipping
        /// any S4GuchengAffix for area 0. If no candidate fits, start keeps the random roll. The
        /// chosen affix's OnCreateMapData then adds its own data for that area.
        /// </summary>
        void CreateAffixes(MapData mapData, MyRandom rd)
        {
            if (this.affixes.list.Count == 0) { return; }
            List<int> createIndexs = new List<int>();
            for (int i = 0; i < mapData.areas.Count; i++)
            {
                var area = mapData.areas[i];
                int start = rd.Rand(0, this.affixes.list.Count);
                for (int j = 0; j < this.affixes.list.Count; j++)
                {
                    int index = (start + j) % this.affixes.list.Count;
                    if (!createIndexs.Contains(index))
                    {
                        if (!(i == 0 && (this.affixes.list[index].loaded.GetComponent<AS4NodeAffix>() is S4GuchengAffix)))
                        {
                            createIndexs.Add(index);
                            start = index;
                            break;
                        }
                    }
                }
                area.affix = start;
                this.affixes.list[start].loaded.GetComponent<AS4NodeAffix>().OnCreateMapData(mapData, i);
            }
        }
        /// <summary>
        /// 基于老地图创建词缀数据（只有矿洞的特殊词缀需要数据）
        /// </summary>
        /// <param name="mapData"></param>
        public void CreateAffixesForOld(MapData mapData)
        {
            if (this.affixes.list.Count == 0) { return; }
            // Rebuilds the generator from the map's stored buildSeed and picks one affix per area
            // as CreateAffixes does. It accepts only affixes whose NeedCreateMapData returns false
            // and never calls OnCreateMapData.
            MyRandom rd = new MyRandom(mapData.buildSeed);
            List<int> createIndexs = new List<int>();
            for (int i = 0; i < mapData.areas.Count; i++)
            {
                var area = mapData.areas[i];
                int start = rd.Rand(0, this.affixes.list.Count);
                for (int j = 0; j < this.affixes.list.Count; j++)
                {
                    int index = (start + j) % this.affixes.list.Count;
                    if (!createIndexs.Contains(index))
                    {
                        var affix = this.affixes.list[index].loaded.GetComponent<AS4NodeAffix>();
                        if (affix != null)
                        {
                            if (!affix.NeedCreateMapData())
                            {
                                if (!(i == 0 && (affix is S4GuchengAffix)))
                                {
                                    createIndexs.Add(index);
                                    start = index;
                                    break;
                                }
                            }
                        }
                    }
                }
                area.affix = start;
            }
        }
        public MapData BuildMapData()
        {
            // Draws a random seed and passes it to the seeded overload.
            var seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            return BuildMapData(seed);
        }
        #region 环境记录

        /// <summary>
        /// RecordEvn1 to RecordEvn3 capture the live environment into evSets 0, 1 and 2, so evSets
        /// needs at least three entries.
        /// </summary>
        void RecordEvn1()
        {
            RecordLightEnv(0);
        }
        void RecordEvn2()
        {
            RecordLightEnv(1);
        }
        void RecordEvn3()
        {
            RecordLightEnv(2);
        }
        void RecordLightEnv(int index)
        {
            RecordEnvrionmentSet(evSets[index]);
            if (Application.isPlaying)
            {
                Debug.Log("记录成功");
            }
        }
        /// <summary>
        /// Same capture as Season4BattleConfig.RecordEnvrionmentSet: it works only at runtime and
        /// overwrites set's fog and light fields from the camera, the shader values, the ambient
        /// light and the managed light.
        /// </summary>
        public static void RecordEnvrionmentSet(EnvironmentSetting set)
        {
            if (!Application.isPlaying)
            {
                Debug.Log("只能运行时使用");
                return;
            }
            var cam = Game_CamMgr.Inst.rCam;
            var shaderVals = Game_ShaderVals.Inst;
            var lightMgr = Game_LightMgr.Inst;

            set.fog._color = cam.backgroundColor;
            set.fog._density = shaderVals.rwFogDensity;
            set.fog._range = shaderVals.rwFogRange;
            set.fog._skyFogDensity = shaderVals.rwSkyFogDensity;
            set.fog._skyFogColor = shaderVals.rwSkyFogColor;
            set.fog._skyFogType = shaderVals.rwSkyFogType;
            set.fog._skyFogSpd = shaderVals.rwSkyFogSpd;

            set.light._ambColor = RenderSettings.ambientLight;
            set.light._color = lightMgr.rLight.color;
            set.light._range = lightMgr.rLight.range;
            set.light._power = lightMgr.rLight.intensity;
            set.light._offset = lightMgr.rwOffset;
        }
        #endregion
    }
}
