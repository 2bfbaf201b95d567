/*
 * Lazily loads the cooking-workshop activity asset on first access and serves its data through
 * rInfo. When a hot-update file has usable content, that JSON replaces the serialized activity
 * data. The asset also carries editor-set goal icons with names, and a count of goals to show on
 * the level-select screen, and the hot-update step leaves these alone.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "GActivity_CookingWorkshop", menuName = "GameActivity/GActivity_CookingWorkshop")]
    public class GActivity_CookingWorkshop : ScriptableObject
    {
        private static GActivity_CookingWorkshop _instance;

        /// <summary> 挑战目标icon </summary>
        public List<GoalData> _goalIcons = new List<GoalData>();

        /// <summary> ui选关界面通关目标显示个数 </summary>
        public int _uiGoalNum = 3;

        public static GActivity_CookingWorkshop instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance =
                        ResLoader.Load<GActivity_CookingWorkshop>(
                            "Config/GameActivity/GActivity_CookingWorkshop");
                    _instance.Init();
                }

                return _instance;
            }
        }

        [SerializeField] private Game_ActivityCookingWorkshop _info;

        private void Init()
        {
            // Any exception from reading or parsing is swallowed, so the asset's own serialized
            // data stays in place.
            try
            {
                HotReadData();
            }
            catch
            {
            }
        }

        private void HotReadData()
        {
            string data = SG_HotFix.Instance.SynRead("cookingWorkshop.txt");
            if (data.isNotNull())
            {
                var cfg = JsonRW.loadStr<Game_ActivityCookingWorkshop>(data, false);
                // A parse that yields null keeps the previous data instead of clearing it.
                if (cfg == null)
                {
                    return;
                }

                _info = cfg;
            }
        }

        public static Game_ActivityCookingWorkshop rInfo
        {
            get { return instance._info; }
        }

        [System.Serializable]
        public class GoalData
        {
            //预览图
            public Sprite _icon;

            public string _name;
        }

    }
}
