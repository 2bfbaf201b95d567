/*
 * Holds the season's battle settings as a singleton asset: effect, camera and environment
 * references set in the inspector, plus level and boss tables. OnInit replaces the serialized
 * level and boss lists with entries built from hot-fix text files when those files return text, so
 * later lookups see the file data. getLevelByArea and GetBossDataLevel search these lists by area,
 * and GetBossDataLevel picks a boss at random using a weight chosen by map point type.
 * RecordEnvrionmentSet copies the live camera, fog and light values into an environment setting
 * and only does so while the game is running.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using Ex = CommonCode.Ex;
namespace Season4
{
    [ConfigPath("Config_S4/Season4BattleConfig")]
    [CreateAssetMenu(fileName = "Season4BattleConfig", menuName = "Season/Season4BattleConfig")]
    public class Season4BattleConfig : SingletonConfig<Season4BattleConfig>
    {
        #region 战关卡
        public GameObject normalFinishUIEffect;//非boss战胜利出现的ui特效
        //怪物出生
        public S4Temple temple;

        public string ghostCamera = "s2_boss";
        public RefGameObject[] ghostSkills = new RefGameObject[3];


        public float battleReadyTime = 1f;
        public Season3.EnvironmentSetting battleEnv;


        public CameraStateSetting cameraStateSet = new CameraStateSetting();


        /// <summary>
        /// Serialized defaults. OnInit overwrites both lists whenever the matching hot-fix file
        /// returns text, and leaves them untouched when it returns null or empty.
        /// </summary>
        public List<S4MapDataLevel> levels = new List<S4MapDataLevel>();
        public List<S4BossDataLevel> bosses = new List<S4BossDataLevel>();
        protected override void OnInit()
        {
            var levelJsonStr = SG_HotFix.Instance.SynRead("s4_level_area.txt");
            if (!string.IsNullOrEmpty(levelJsonStr))
            {
                // Each JSON entry is wrapped by the S4MapDataLevel constructor. The array is
                // filled first and the list is cleared only afterwards, so an exception while
                // parsing or converting leaves the old list in place.
                S4JsonMapDataLevel[] levels = CommonCode.JsonRW.loadStr<S4JsonMapDataLevel[]>(levelJsonStr);
                S4MapDataLevel[] t = new S4MapDataLevel[levels.Length];
                for (int i = 0; i < levels.Length; i++)
                {
                    var d = new S4MapDataLevel(levels[i]);
                    t[i] = d;
                }
                this.levels.Clear();
                this.levels.AddRange(t);
            }

            var bossJsonStr = SG_HotFix.Instance.SynRead("s4_level_boss.txt");
            if (!string.IsNullOrEmpty(bossJsonStr))
            {
                S4JsonBossDataLevel[] levels = CommonCode.JsonRW.loadStr<S4JsonBossDataLevel[]>(bossJsonStr);
                S4BossDataLevel[] t = new S4BossDataLevel[levels.Length];
                for (int i = 0; i < levels.Length; i++)
                {
                    var d = new S4BossDataLevel(levels[i]);
                    t[i] = d;
                }
                this.bosses.Clear();
                this.bosses.AddRange(t);
            }

        }

        /// <summary>
        /// Linear search that returns the first level whose _area equals areaIndex. When none
        /// matches, it logs the index in red and returns null, so callers must handle null.
        /// </summary>
        public S4MapDataLevel getLevelByArea(int areaIndex)
        {
            foreach (var item in levels)
            {
                if (item._area == areaIndex)
                {
                    return item;
                }
            }
            Ex.log(string.Format("S4获取关卡错误：{0}", areaIndex), Color.red);
            return null;
        }


        public S4BossDataLevel GetBossDataLevel(int areaIndex, MapPointType pointType)
        {
            // Maps the point type to a column of each boss's _weights: default, Village and Tower
            // use column 0, Fort uses column 1, and every other type uses column 2.
            int wIndex = -1;
            if (pointType == default(MapPointType) || pointType == MapPointType.Village)
            {
                wIndex = 0;
            }
            else if (pointType == MapPointType.Tower)
            {
                wIndex = 0;
            }
            else if (pointType == MapPointType.Fort)
            {
                wIndex = 1;
            }
            else
            {
                wIndex = 2;
            }

            // Roulette selection over the bosses in this area: sum their weights, roll a float in
            // that range, then return the first boss whose running total passes the roll. Example:
            // weights 2 and 3 give a total of 5, and a roll of 3.5 is passed at the second boss
            // (running totals 2, then 5). With no boss in the area, neither loop matches and the
            // method returns null.
            float allWeight = 0;
            for (int i = 0; i < bosses.Count; i++)
            {
                var item = bosses[i];
                if (item._area == areaIndex)
                {
                    float weight = item._weights[wIndex];
                    allWeight += weight;
                }
            }
            float randWeigth = UnityEngine.Random.Range(0, allWeight);
            float currWeigth = 0;
            for (int i = 0; i < bosses.Count; i++)
            {
                var item = bosses[i];
                if (item._area == areaIndex)
                {
                    float weight = item._weights[wIndex];
                    currWeigth += weight;
                    if (currWeigth > randWeigth)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        #endregion






        #region 环境记录
        /// <summary>
        /// 记录战斗环境
        /// </summary>
        void RecordBeforeEnv()
        {
            // Captures the current scene look into battleEnv. The success message is logged only
            // in play mode, which is the only time the capture writes anything.
            RecordEnvrionmentSet(battleEnv);
            if (Application.isPlaying)
            {
                Debug.Log("记录环境成功");
            }
        }


        /// <summary>
        /// Works only at runtime: outside play mode it logs and returns without touching set.
        /// Otherwise it overwrites set's fog fields from the main camera background and the shader
        /// values, and its light fields from RenderSettings and the managed light.
        /// </summary>
        public static void RecordEnvrionmentSet(Season3.EnvironmentSetting set)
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
    [Serializable]
    public class CameraStateSetting
    {
        /// <summary>
        /// Two camera state transitions, one used for normal play and one for battle.
        /// </summary>
        public CameraStateChangeSet normal = new CameraStateChangeSet();
        public CameraStateChangeSet battle = new CameraStateChangeSet();
    }

    [Serializable]
    public class AreaTempleMonSetting
    {
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public Data_Level_MonPack[] _monList = new Data_Level_MonPack[0];
    }
}
