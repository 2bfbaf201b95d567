/*
 * Stores and persists per-player season competition progress. SCompetEntity is the save record. It
 * holds the current competition id and mode, the last two competitions joined with their leftover
 * money, recently rewarded ids, completed guides, and the endless or trial progress. SCData keeps
 * one shared SCompetEntity in a static field and mirrors it in a component that survives scene
 * loads. Its Init hooks the game's save, load and clear events, so the record is written to JSON
 * under one key before saving and rebuilt from it after loading. Code reads and writes the record
 * through SCData.Data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using SCTrial;
using JalmeDex;
using UnityEngine;

namespace SCompet {

    [Serializable]
    public class SCompetDomain {
        public int      id;
        public string   mode;
        //中断游戏等情况先保存一下剩余钱数
        public int      normalMoney;
        public int      hardMoney;

    }

    [Serializable]
    public class SCompetEntity {

        public int                      competId;

        public string                   mode;

        public List<SCompetDomain>      cupList  = new List<SCompetDomain>(); 
        /// <summary>上次赛季弹出判断数据</summary>
        public string lastPopTime;

        /// <summary>记录玩家参加过的赛季，只保留最近的两个</summary>
        public List<SCompetDomain> joinedCompets = new List<SCompetDomain>();

        /// <summary>已发过奖励的赛季Id</summary>
        public List<int> rewardCompets = new List<int>();

        public SCEndlessEntity          endlessData = new SCEndlessEntity();
        public SCTrialEnity             trialData = new SCTrialEnity();

        public SCDifficultyMode         lastDifMod;

        public List<string>             guides = new List<string>();

        /// <summary>
        /// When the global skip-guide flag is set, the key is also recorded as done, so the guide
        /// stays complete after saving.
        /// </summary>
        public bool isGuideComplete(string key) {
            if (JalmeDex.Game_SaveLoad.isSkipGuide) {
                setGuideComplete(key);
                return true;
            }
            return guides.Contains(key);
        }

        public void setGuideComplete(string key) {
             if(!guides.Contains(key)) {
                guides.Add(key);
             }
        }

        /// <summary>
        /// mode is compared to SCGameMode member names. RogueLike resets the endless progress,
        /// Trial resets the trial progress, and any other string changes nothing.
        /// </summary>
        public void ClearSCData(string mode) {
            switch (mode) {
                case nameof(SCGameMode.RogueLike):
                    endlessData = new SCEndlessEntity();
                    break;

                case nameof(SCGameMode.Trial):
                    trialData = new SCTrialEnity();
                    break;
            } 
        }

        /// <summary>
        /// Common fields are always written. Only the progress object belonging to the current mode
        /// is included: a mode string that is not an SCGameMode name, or names another member,
        /// writes neither endlessData nor trialData.
        /// </summary>
        public static string ToJson(SCompetEntity entity) {
            Hashtable table = new Hashtable();
            table[nameof(competId)] = entity.competId;
            table[nameof(mode)] = entity.mode;
            table[nameof(lastPopTime)] = entity.lastPopTime;
            table[nameof(cupList)] = entity.cupList;
            table[nameof(lastDifMod)] = entity.lastDifMod;
            table[nameof(joinedCompets)] = entity.joinedCompets;
            table[nameof(rewardCompets)] = entity.rewardCompets;

            table[nameof(guides)] = entity.guides;

            SCGameMode gameMode;
            if (Enum.TryParse<SCGameMode>(entity.mode, out gameMode)) {
                switch (gameMode) {
                    case SCGameMode.RogueLike:
                        table[nameof(endlessData)] = entity.endlessData;
                        break;
                    case SCGameMode.Trial:
                        table[nameof(trialData)] = entity.trialData;
                        break;
                }
            }

            return LitJson.JsonMapper.ToJson(table);
        }

        /// <summary>
        /// Null input and any exception during deserialization both yield a fresh entity, so a
        /// corrupt save starts over instead of failing. Duplicate guide keys are dropped while
        /// keeping first-seen order, so ["a","b","a"] becomes ["a","b"].
        /// </summary>
        public static SCompetEntity Parse(string dataStr) {
            SCompetEntity entity;
            if (dataStr == null) {
                entity = new SCompetEntity();
            }
            else {

                try {
                    entity = LitJson.JsonMapper.ToObject<SCompetEntity>(dataStr);
                    List<string> removeRepeatGuides = new List<string>();
                    for (int i = 0; i < entity.guides.Count; i++) {
                        if(!removeRepeatGuides.Contains(entity.guides[i])) {
                            removeRepeatGuides.Add(entity.guides[i]);
                        }
                    }
                    entity.guides = removeRepeatGuides;
                } catch {
                    entity = new SCompetEntity();
                }

            }

            return entity;
        }

        /// <summary>进入副本，并保留之前余额，初始化难度信息</summary>
        public SCompetDomain JoinCompet(int competId, string mode) {

            // The clear uses the incoming mode, so only that mode's progress is reset when the
            // competition id changes.
            if(this.competId != competId) {//重新赛季清理每个赛季的数据
                ClearSCData(mode);
            }

            this.competId = competId;
            this.mode     = mode;

            SCompetDomain cDom = null;
            foreach (var dom in joinedCompets) {
                if (dom.id == competId) {
                    cDom = dom;

                    cDom.mode = mode;
                    break;
                }
            }

            // New entries go to the end, and the front is trimmed so that only the two most recent
            // competitions stay. For example, ids [5, 6] followed by a join of 7 become [6, 7].
            if(cDom == null) {
                cDom = new SCompetDomain();
                cDom.id = competId;
                cDom.mode = mode;
                joinedCompets.Add(cDom);
                while (joinedCompets.Count > 2) {
                    joinedCompets.RemoveAt(0);
                }
            }

            return cDom;
        }

        /// <summary>
        /// Finds or creates the current competition's entry the same way JoinCompet does, then
        /// copies the endless normal and hard money into it.
        /// </summary>
        public void UpdateMoney() {

            SCompetDomain cDom = null;
            foreach (var dom in joinedCompets) {
                if (dom.id == competId) {
                    cDom = dom;

                    cDom.mode = mode;
                    break;
                }
            }

            if (cDom == null) {
                cDom = new SCompetDomain();
                cDom.id = competId;
                cDom.mode = mode;
                joinedCompets.Add(cDom);
                while (joinedCompets.Count > 2) {
                    joinedCompets.RemoveAt(0);
                }
            }

            cDom.hardMoney = endlessData.hard.money;
            cDom.normalMoney = endlessData.normal.money;
        }

        /// <summary>
        /// Each cup becomes "mode,id", for example "Trial,3".
        /// </summary>
        public List<string> GetAllCups() {
            var result = new List<string>();
            foreach (var cup in cupList) {
                result.Add($"{cup.mode},{cup.id}");
            }

            return result;
        }

        public SCompetDomain GetCup(int competId) {
            foreach (var domain in cupList) {
                if (domain.id == competId) {
                    return domain; 
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty array when no cup has the mode, because FindAll returns an empty list
        /// rather than null.
        /// </summary>
        public SCompetDomain[] GetCupByMode(string competMode) {
            var values = cupList.FindAll(val => val.mode == competMode);

            if (values != null) {
                return values.ToArray();
            }

            return null;
        }

        //记录已发过奖励的赛季
        public void AddRewardCompet(int competId) {
            // A repeated id is not added twice. The oldest ids are then trimmed from the front so
            // at most three stay.
            if (!rewardCompets.Contains(competId)) {
                rewardCompets.Add(competId);
            }

            //只会存三个
            while(rewardCompets.Count > 3) {
                rewardCompets.RemoveAt(0);
            }
        }
    }


    /// <summary>统一存数据的管理，其他子游戏，自己的存储类直接存这里</summary>
    public class SCData : MonoBehaviour {

        private const string SAVE_KEY = "SCData";

        /// <summary>
        /// Guards against registering the save event handlers more than once.
        /// </summary>
        private static bool _inited;
        [SerializeField] private SCompetEntity _data = new SCompetEntity();
        private static SCData _instance;
        /// <summary>
        /// The shared record. It outlives the component and is what Data returns after the
        /// component has been destroyed.
        /// </summary>
        private static SCompetEntity staticData;
        /// <summary>
        /// Set in OnDestroy and cleared in Awake, it tells the static handlers whether the
        /// component can still be used.
        /// </summary>
        private static bool hasDestroy;

        public static void Init() {
            if (_inited) {
                return;
            }

            _inited = true;
            SaveLoad.beforeSaveEvent += BeforeSave;
            SaveLoad.afterLoadEvent += AfterLoad;
            SaveLoad.onClearEvent += OnClear;
        }

        /// <summary>
        /// Data resolves to either the component's copy or the static one, so saving works whether
        /// or not the component still exists.
        /// </summary>
        private static void BeforeSave(SaveLoad sData) {
            string json = SCompetEntity.ToJson(Data);
            sData.setData( SAVE_KEY, json);
        }

        /// <summary>
        /// When the component has not been destroyed, the instance getter may create it here. Its
        /// Awake then binds to the same new staticData.
        /// </summary>
        private static void AfterLoad(SaveLoad sData) {
            staticData = SCompetEntity.Parse(sData.getData<string>(SAVE_KEY, null));
            if (!hasDestroy) {
                instance._data = staticData;
            }
        }

        private static void OnClear(SaveLoad sData) {
            staticData = new SCompetEntity();
            if (!hasDestroy) {
                instance._data = staticData;
            }
        }

        /// <summary>
        /// Created on first access as a new GameObject. Awake then marks it to survive scene loads.
        /// </summary>
        public static SCData instance {
            get {
                if (_instance == null) {
                    var go = new GameObject("SeasonCompetData");
                    _instance = go.AddComponent<SCData>();
                }

                return _instance;
            }
        }

        public static bool isInSeasonCompet { get; set; }

        /// <summary>
        /// A new component adopts the existing shared record rather than its serialized default, so
        /// data loaded earlier is kept.
        /// </summary>
        private void Awake() {
            if (staticData == null) {
                staticData = new SCompetEntity();
            }
            _data = staticData;
            hasDestroy = false;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy() {
            hasDestroy = true;
        }

        public static SCompetEntity Data {
            get {
                if (hasDestroy) {
                    return staticData;
                }
                else {
                    return instance._data;
                }
            }
        }

        void Test() {
            print(SCompetEntity.ToJson(Data));
        }

    }
}
