/*
 * Runs a companion character that fights beside the player. It is a singleton component.
 * GuideManCfg turns raw config into bubble lines and skill sets, and the component creates or
 * adopts the companion from team 0. It also runs coroutines for the story entry, skill changes and
 * departure. The saved guide-man state picks the path: -1 means no story is running, and a
 * countdown in Game_SaveLoad.rwGuideManTime keeps a timed companion alive. A state of 1 checks
 * leaving and skill changes, and 2 checks entering. CheckGuideMan dispatches on that state.
 * CreateGuideMan and SetGuideManAniSkill build the role and its skills, and InitGuideManCallBack
 * links kill, skill and idle events to weighted speech bubbles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;

public class Vals_GuideMan : MonoBehaviour
{
    /// <summary>
    /// Raw bubble line from config. The constructor of GuideManCfg parses _buddleType into
    /// eBubbleType. _weight is the line's share of the 0 to 99 roll in onGuideManCallBack.
    /// </summary>
    [System.Serializable]
    public class Json_BubbleData
    {
        public int _weight = 0;
        public string _msg = "";
        public string _buddleType = "";
    }

    /// <summary>
    /// Runtime bubble line without a type. Its type is given by which of GuideManCfg's three arrays
    /// holds it.
    /// </summary>
    [System.Serializable]
    public class BubbleData
    {
        public int _weight = 0;
        public string _msg = "";

        public BubbleData(string msg, int weight)
        {
            _msg = msg;
            _weight = weight;
        }
    }

    /// <summary>
    /// Raw skill step. _skillName is a comma list of "name-cd" entries. For example, "slash-2.5,
    /// kick" becomes prefab pfb/skill/slash with cd 2.5 and pfb/skill/kick with no cd set.
    /// _passiveSkillName is a plain comma list of prefab names. CheckGuideMan plays _talkId when
    /// _level - 1 equals the reached level.
    /// </summary>
    [System.Serializable]
    public class Json_GuideSkill
    {
        public int _talkId;
        public string _ani;
        public int _level = 4;
        public string _skillName = "";
        public string _passiveSkillName = "";
    }

    /// <summary>
    /// Runtime skill step built from Json_GuideSkill. Each array slot matches one comma entry of
    /// the raw strings. _passiveSkillName stays unset when the raw string fails isNotNull.
    /// </summary>
    [System.Serializable]
    public class GuideSkill
    {
        public AutoSkill[] _skillName;
        public RefGameObject[] _passiveSkillName;
        public int _talkId;
        public string _ani;
        public int _level = 4;
    }


    /// <summary>
    /// Whole raw companion config, converted once by the GuideManCfg constructor. The enter and
    /// leave levels are 1-based, so callers subtract 1 before comparing them with the saved play
    /// level.
    /// </summary>
    [System.Serializable]
    public class Json_GuideMan
    {
        public int _lv;
        public float _exPower;
        public float _equipPower;
        public int _quality;
        public Json_BubbleData[] _buddleData;
        public Json_GuideSkill[] _guideSkill;

        public int _enterLevel = 5;// 进入冒险角色的关卡 (从1开始计数)
        public int _leaveLevel = 21;// 离开冒险角色的关卡 (从1开始计数)
        public int _enterTalkId = 13;// 剧情对话ID
        public int _leaveTalkId = 14;// 剧情对话ID
    }

    #region

    /// <summary>
    /// Runtime companion config, serialized inside the Vals_GuideTalk asset and read through its
    /// GuideManData. The bubble arrays are private and reached only through GetBuddleList.
    /// </summary>
    [System.Serializable]
    public class GuideManCfg
    {
        public int _lv;
        public float _exPower;
        public float _equipPower;
        public int _quality;
        [SerializeField] private BubbleData[] _buddle_skill;
        [SerializeField] private BubbleData[] _buddle_kill;
        [SerializeField] private BubbleData[] _buddle_await;

        public GuideSkill[] _guideSkill;

        /// <summary>
        /// Maps each bubble type to its array. eBubbleType.none and any other value give null.
        /// </summary>
        public BubbleData[] GetBuddleList(eBubbleType type)
        {
            if (type == eBubbleType.skill)
            {
                return _buddle_skill;
            }
            else if (type == eBubbleType.kill)
            {
                return _buddle_kill;
            }
            else if (type == eBubbleType.await)
            {
                return _buddle_await;
            }
            return null;
        }

        [SerializeField] private int _enterLevel = 5;// 进入冒险角色的关卡 (从1开始计数)
        [SerializeField] private int _leaveLevel = 21;// 离开冒险角色的关卡 (从1开始计数)
        [SerializeField] private int _enterTalkId = 13;// 剧情对话ID
        [SerializeField] private int _leaveTalkId = 14;// 剧情对话ID
        public int EnterLevel
        {
            get
            {
                return _enterLevel;
            }
        }

        public int LeaveLevel
        {
            get
            {
                return _leaveLevel;
            }
        }

        public int EnterTalkId
        {
            get
            {
                return _enterTalkId;
            }
        }

        public int LeaveTalkId
        {
            get
            {
                return _leaveTalkId;
            }
        }

        /// <summary>
        /// Copies the scalar values first. Then it groups bubble lines by parsed type and builds
        /// one GuideSkill per raw entry. Both cfg._buddleData and cfg._guideSkill are read through
        /// Length, so they must be set. Lines whose type parses to none are grouped but never
        /// stored in any array.
        /// </summary>
        public GuideManCfg(Json_GuideMan cfg)
        {
            _enterLevel = cfg._enterLevel;
            _leaveLevel = cfg._leaveLevel;
            _enterTalkId = cfg._enterTalkId;
            _leaveTalkId = cfg._leaveTalkId;

            _lv = cfg._lv;
            _exPower = cfg._exPower;
            _equipPower = cfg._equipPower;
            _quality = cfg._quality;

            // Lines keep their config order within each type, and onGuideManCallBack adds up the
            // weights in that order.
            Dictionary<eBubbleType, List<BubbleData>> tmp = new Dictionary<eBubbleType, List<BubbleData>>();
            for (int i = 0; i < cfg._buddleData.Length; i++)
            {
                eBubbleType type = cfg._buddleData[i]._buddleType.toEnum<eBubbleType>();
                BubbleData bubbleData = new BubbleData(cfg._buddleData[i]._msg, cfg._buddleData[i]._weight);
                if (!tmp.ContainsKey(type))
                {
                    List<BubbleData> data = new List<BubbleData>();
                    data.Add(bubbleData);
                    tmp.Add(type, data);
                }
                else
                {
                    List<BubbleData> data = tmp[type];
                    data.Add(bubbleData);
                    tmp[type] = data;
                }
            }

            foreach (var item in tmp)
            {
                if (item.Key == eBubbleType.skill)
                {
                    _buddle_skill = item.Value.ToArray();
                }
                else if (item.Key == eBubbleType.kill)
                {
                    _buddle_kill = item.Value.ToArray();
                }
                else if (item.Key == eBubbleType.await)
                {
                    _buddle_await = item.Value.ToArray();
                }
            }

            // Keeps the config order, so the saved skill index and the random index in
            // CreateGuideMan point at the same entries.
            _guideSkill = new GuideSkill[cfg._guideSkill.Length];
            for (int i = 0; i < cfg._guideSkill.Length; i++)
            {
                _guideSkill[i] = new GuideSkill();
                _guideSkill[i]._talkId = cfg._guideSkill[i]._talkId;
                _guideSkill[i]._level = cfg._guideSkill[i]._level;
                _guideSkill[i]._ani = cfg._guideSkill[i]._ani;
                if (cfg._guideSkill[i]._passiveSkillName.isNotNull())
                {
                    // Spaces are removed before splitting, so "a, b" and "a,b" give the same two
                    // prefab paths.
                    string[] passiveSkillName = cfg._guideSkill[i]._passiveSkillName.Replace(@" ", "").Split(',');
                    if (passiveSkillName.Length > 0)
                    {
                        _guideSkill[i]._passiveSkillName = new RefGameObject[passiveSkillName.Length];
                        for (int j = 0; j < _guideSkill[i]._passiveSkillName.Length; j++)
                        {
                            string path = string.Format("pfb/skill/{0}", passiveSkillName[j]);
                            RefGameObject skill = new RefGameObject();
                            skill.rwAssetPath = path;
                            _guideSkill[i]._passiveSkillName[j] = skill;
                        }
                    }
                }
                if (cfg._guideSkill[i]._skillName.isNotNull())
                {
                    string[] skillName = cfg._guideSkill[i]._skillName.Replace(@" ", "").Split(',');
                    _guideSkill[i]._skillName = new AutoSkill[skillName.Length];
                    for (int j = 0; j < skillName.Length; j++)
                    {
                        _guideSkill[i]._skillName[j] = new AutoSkill();
                        // A '-' separates the prefab name from an optional cooldown. Entry
                        // "slash-2.5" gives ["slash", "2.5"].
                        string[] skillInfo = skillName[j].Split('-');
                        if (skillInfo.Length > 0)
                        {
                            string path = string.Format("pfb/skill/{0}", skillInfo[0]);
                            if (path.isNotNull())
                            {
                                RefGameObject skill = new RefGameObject();
                                skill.rwAssetPath = path;
                                _guideSkill[i]._skillName[j]._skill = skill;
                            }
                            if (skillInfo.Length > 1)
                            {
                                // float.Parse throws on text that is not a number, which ends the
                                // constructor for the whole config.
                                _guideSkill[i]._skillName[j]._cd = float.Parse(skillInfo[1]);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only skill, await and kill have bubble arrays. Each is raised by its own callback:
    /// onSkillCallBack, ChangeStateCB on Idle, and onKillCallBack.
    /// </summary>
    public enum eBubbleType
    {
        none,
        skill,//释放技能时说话
        await,//待机时说话
        kill,//释放技能,击中敌人时说话
    }

    #endregion

    /// <summary>
    /// Created on first use of Inst as a new GameObject carrying this component. hasInst checks for
    /// an instance without creating one.
    /// </summary>
    private static Vals_GuideMan _buf;
    public static Vals_GuideMan Inst
    {
        get
        {
            if (_buf == null)
            {
                GameObject go = new GameObject("Vals_GuideMan");
                _buf = go.AddComponent<Vals_GuideMan>();
            }
            return _buf;
        }
    }

    public static bool hasInst
    {
        get
        {
            return _buf != null;
        }
    }


    /// <summary>
    /// Holds the latest InitGuideManCallBack so coLeavePlotGuideMan can stop it before sending the
    /// companion away.
    /// </summary>
    IEnumerator onInitGuideManCall;
    /// <summary>
    /// The running countdown coroutine. CreateGuideMan stops it before starting a new one, so only
    /// one countdown runs, and coGuideManTime clears it when it ends.
    /// </summary>
    public IEnumerator _coGuideManTime;
    /// <summary>
    /// Seconds left until the next countdown tick. It is lowered by scaled frame time, so the
    /// countdown pauses when timeScale is 0.
    /// </summary>
    private float timeStamp;
    /// <summary>
    /// Checked only by the timed path of CreateGuideMan. When it is false, no timed companion is
    /// created and the countdown is not restarted.
    /// </summary>
    public bool rwCanCreateGuideMan { get; set; } = true;

    /// <summary>
    /// Polls every frame while the offline-reward UI exists, then runs the save check once.
    /// </summary>
    public IEnumerator coWaitCheckGuideMan()
    {
        while (Ui_OfflineRes.hasInst)
        {
            yield return null;
        }
        CheckGuideMan();
    }

    //旧存档兼容检测
    public void CheckGuideMan()
    {
        // -1 means no story, so the timed companion path runs. 1 makes sure the companion exists
        // and may start the leave story or a skill change. 2 starts the entry story only on the
        // level before EnterLevel. For example, EnterLevel 5 triggers when rwPlayLevel is 4.
        int guideManState = Game_SaveLoad.GetGuideManState();
        if (guideManState != -1)//剧情中
        {
            Vals_GuideMan.GuideManCfg curGuideCfg = Vals_GuideTalk.Inst.GuideManData;

            if (guideManState == 1)//离开-检测是否还要在动作
            {
                //避免剧情中断
                if (Game_Level.rwInst.rGuideMan == null)
                {
                    // CreateGuideMan returns false only when it instantiated a new role, so only a
                    // new companion is moved to the start position.
                    if (!CreateGuideMan(-1, true))
                    {
                        Game_Level.rwInst.rGuideMan.rTrans.position = Game_Level.rwInst.getPlayerStartPos();
                    }
                }
                // LeaveLevel is 1-based, so LeaveLevel 21 triggers when rwPlayLevel is 20.
                if (Game_SaveLoad.rwPlayLevel == curGuideCfg.LeaveLevel - 1)
                {
                    Inst.StartCoroutine(coLeavePlotGuideMan());
                }

                int curGuideSkillIndex = Game_SaveLoad.GetGuideManSkillIndex();
                // The saved skill index points at the next step. Once it reaches the number of
                // steps, no more skill-change talks play.
                if (curGuideSkillIndex < Vals_GuideTalk.Inst.GuideManData._guideSkill.Length)
                {
                    Vals_GuideMan.GuideSkill curGuideSkill = Vals_GuideTalk.Inst.GuideManData._guideSkill[curGuideSkillIndex];
                    if (curGuideSkill._level - 1 == Game_SaveLoad.rwReachLevel)
                    {
                        Inst.StartCoroutine(ChangeEqGuideMan(curGuideSkill));
                    }
                }
            }
            else if (guideManState == 2)//进入-检测副本
            {
                if (Game_SaveLoad.rwPlayLevel == curGuideCfg.EnterLevel - 1)
                {
                    // Argument 0 forces the first config skill, so the entry story always shows
                    // the first skill set.
                    CreateGuideMan(0);//预先创建
                    Game_Level.rwInst.rGuideMan.rTrans.position = Game_Level.rwInst.getPlayerStartPos();
                    // The state switches to 1 and is saved only after the entry talk ends. If the
                    // talk is cut off, the state stays at 2 and the entry plays again next time.
                    Inst.StartCoroutine(EnterPlotGuideMan(curGuideCfg.EnterTalkId, () =>
                    {
                        Game_SaveLoad.SetGuideManState(1);
                        Game_SaveLoad.save();
                    }));
                }
            }
        }
        else
        {
            CreateGuideMan();
        }
    }

    /// <summary>
    /// Waits 2.5 s of real time, unaffected by timeScale. Then it hides both roles and deactivates
    /// the companion while the talk shows. The callback applies the new skill set and advances the
    /// saved skill index, so a finished talk never repeats.
    /// </summary>
    IEnumerator ChangeEqGuideMan(Vals_GuideMan.GuideSkill curGuideSkill)
    {
        yield return new WaitForSecondsRealtime(2.5f);

        Game_Level.rwInst.rGuideMan.setVisibleForStatus(false);
        Game_Level.rwInst.rPlayer.setVisibleForStatus(false);
        Game_Level.rwInst.rGuideMan.gameObject.SetActive(false);
        Ui_Guide_Talk.showGuide(curGuideSkill._talkId, () =>
        {
            Game_Level.rwInst.rGuideMan.gameObject.SetActive(true);
            Game_Level.rwInst.rGuideMan.rAi.to(true);
            //更换图片
            SetGuideManAniSkill(curGuideSkill);
            Game_SaveLoad.SetGuideManSkillIndex();
            Game_Level.rwInst.rGuideMan.setVisibleForStatus(true);
            Game_Level.rwInst.rPlayer.setVisibleForStatus(true);
        });
    }

    /// <summary>
    /// Same hide, talk and restore steps as the skill change. onEnd runs before the companion is
    /// made active again, and CheckGuideMan uses it to save state 1.
    /// </summary>
    IEnumerator EnterPlotGuideMan(int TalkId, System.Action onEnd)
    {
        yield return new WaitForSecondsRealtime(2.5f);

        Game_Level.rwInst.rGuideMan.gameObject.SetActive(false);
        Game_Level.rwInst.rGuideMan.setVisibleForStatus(false);
        Game_Level.rwInst.rPlayer.setVisibleForStatus(false);
        Ui_Guide_Talk.showGuide(TalkId, () =>
        {
            if (onEnd != null)
            {
                onEnd();
            }
            Game_Level.rwInst.rGuideMan.gameObject.SetActive(true);
            Game_Level.rwInst.rGuideMan.rAi.to(true);
            Game_Level.rwInst.rGuideMan.setVisibleForStatus(true);
            Game_Level.rwInst.rPlayer.setVisibleForStatus(true);
        });
    }

    /// <summary>
    /// Runs the leave coroutine on the singleton. With isGuide false there is no talk, no reward UI
    /// and no statistic events.
    /// </summary>
    public void LeavePlotGuideMan(bool isGuide = true)
    {
        Inst.StartCoroutine(coLeavePlotGuideMan(isGuide));
    }

    /// <summary>
    /// Sets _isImmortal on the companion before the 2.7 s real-time wait. With a talk, the
    /// waitGuide flag keeps the coroutine waiting until the talk callback. Without one, it polls
    /// each second until a level and a companion exist. Then it stops the pending callback hookup
    /// and calls GoOut. It saves state -1 only after rGuideMan has become null.
    /// </summary>
    IEnumerator coLeavePlotGuideMan(bool isGuide = true)
    {
        Vals_GuideMan.GuideManCfg curGuideCfg = Vals_GuideTalk.Inst.GuideManData;
        Game_Level.rwInst.rGuideMan.rMisc._isImmortal = true;
        yield return new WaitForSecondsRealtime(2.7f);
        bool waitGuide = true;
        if (isGuide)
        {
            Game_Level.rwInst.rGuideMan.gameObject.SetActive(false);
            Game_Level.rwInst.rGuideMan.setVisibleForStatus(false);
            Game_Level.rwInst.rPlayer.setVisibleForStatus(false);
            Ui_Guide_Talk.showGuide(curGuideCfg.LeaveTalkId, () =>
            {
                waitGuide = false;
                Game_Level.rwInst.rGuideMan.gameObject.SetActive(true);
                Game_Level.rwInst.rGuideMan.rAi.to(true);

                Game_Level.rwInst.rGuideMan.setVisibleForStatus(true);
                Game_Level.rwInst.rPlayer.setVisibleForStatus(true);
            });
        }
        else
        {
            int waitTime = 0;
            while (Game_Level.rwInst == null || Game_Level.rwInst.rGuideMan == null)
            {
                yield return new WaitForSecondsRealtime(1);
                waitTime++;
            }
            waitGuide = false;
            Game_Level.rwInst.rGuideMan.rAi.to(true);
        }

        while (waitGuide)
        {
            yield return null;
        }

        if (onInitGuideManCall != null)
        {
            Inst.StopCoroutine(onInitGuideManCall);
        }
        // Stops the hookup first, so a coroutine started by a recent CreateGuideMan cannot attach
        // bubble callbacks to the departing role.
        Game_Level.rwInst.rGuideMan.GetComponent<Game_RoleAi_GuideMan>().GoOut();

        if (isGuide)
        {
            Vals.Inst._ui_refs._uINovicesReward.loaded.glbInst();
            Game_ExFunc.sendYbEventStatistics("custom", "event_7");
            Game_ExFunc.sendYbEventStatistics("custom", "guide_5");
        }

        // Waits every frame until the level's companion reference is gone, and only then clears
        // the story state.
        while (Game_Level.rwInst == null || Game_Level.rwInst.rGuideMan != null)
        {
            yield return null;
        }

        Game_SaveLoad.SetGuideManState(-1);
        Game_SaveLoad.save();
    }

    /// <summary>
    /// Runs 2 s of scaled time after CreateGuideMan finds no companion with an expired countdown.
    /// If the countdown is still over and no story is active, it adopts any team-0 role carrying
    /// the prefab's game name and deletes it.
    /// </summary>
    IEnumerator coCheckGuideManExist()
    {
        yield return new WaitForSeconds(2f);
        if (Game_SaveLoad.rwGuideManTime <= 0 && Game_SaveLoad.GetGuideManState() == -1)
        {
            string GameName = Vals.Inst._pfbGuideMan.loaded.GetComponent<Game_Role>().rGameName;
            foreach (Game_Role member in Game_Role.rTeam_0)
            {
                if (member.rGameName == GameName)
                {
                    Game_Level.rwInst.rGuideMan = member;
                }
            }
            if (Game_Level.rwInst != null && Game_Level.rwInst.rGuideMan != null)
            {
                Game_Level.rwInst.rGuideMan.del();
            }
        }
    }

    /// <summary>
    /// Timed-companion entry point. When the countdown is over, it adopts an existing companion and
    /// sends it away without a talk, or schedules coCheckGuideManExist, then returns. Otherwise, if
    /// allowed, it creates a companion when none exists and this level permits one. Both later
    /// branches restart the countdown through _coGuideManTime. When called from coGuideManTime,
    /// this stops that running instance and starts a fresh one.
    /// </summary>
    public void CreateGuideMan()
    {
        if (Game_SaveLoad.rwGuideManTime <= 0)
        {
            if (Game_Level.rwInst != null)
            {
                string GameName = Vals.Inst._pfbGuideMan.loaded.GetComponent<Game_Role>().rGameName;
                foreach (Game_Role member in Game_Role.rTeam_0)
                {
                    if (member.rGameName == GameName)
                    {
                        Game_Level.rwInst.rGuideMan = member;
                    }
                }

                if(Game_Level.rwInst.rGuideMan != null)
                {
                    LeavePlotGuideMan(false);
                }
                else
                {
                    StartCoroutine(coCheckGuideManExist());
                }
            }
            return;
        }

        if (!rwCanCreateGuideMan)
        {
            return;
        }

        if (Game_Level.rwInst != null && Game_Level.rwInst.rGuideMan == null && CanHasGiudeMan())
        {
            // The false argument picks a random skill step and takes the level from the save
            // rather than from config.
            CreateGuideMan(-1, false);
            if (Game_Level.rwInst.rPlayer != null)
            {
                // Spawns at the player when one exists, otherwise at the level's player start.
                Game_Level.rwInst.rGuideMan.rTrans.position = Game_Level.rwInst.rPlayer.rTrans.position;
            }
            else
            {
                Game_Level.rwInst.rGuideMan.rTrans.position = Game_Level.rwInst.getPlayerStartPos();
            }
            if (_coGuideManTime == null)
            {
                _coGuideManTime = coGuideManTime();
                Inst.StartCoroutine(_coGuideManTime);
            }
            else
            {
                Inst.StopCoroutine(_coGuideManTime);
                _coGuideManTime = coGuideManTime();
                Inst.StartCoroutine(_coGuideManTime);
            }
        }
        else
        {
            if (_coGuideManTime != null)
            {
                Inst.StopCoroutine(_coGuideManTime);
            }
            _coGuideManTime = coGuideManTime();
            Inst.StartCoroutine(_coGuideManTime);
        }
    }

    /// <summary>
    /// A companion is allowed only outside the arena and only in a level that is not Game_Level_S7.
    /// </summary>
    private bool CanHasGiudeMan()
    {
        return !Game_SaveLoad.rwIsInArena && Game_Level.rwInst != null && (!(Game_Level.rwInst is Season7.Game_Level_S7));
    }

    /// <summary>
    /// Runs only while no story state is saved. Each frame it waits out loading. If the companion
    /// is missing, it waits 2 s and calls CreateGuideMan. Otherwise it takes one unit off
    /// rwGuideManTime about once per second of scaled time, then shows and saves the new value. For
    /// example, a value of 3 ticks at once, then after 1 s and 2 s, and the loop ends at 0.
    /// </summary>
    public IEnumerator coGuideManTime()
    {
        if (Game_SaveLoad.GetGuideManState() == -1)
        {
            while(Game_SaveLoad.rwGuideManTime > 0)
            {
                while(Game_Level.rwInst == null || Game_Level.isInLoading())
                {
                    yield return null;
                }

                if (Game_Level.rwInst.rGuideMan == null && CanHasGiudeMan())
                {
                    yield return new WaitForSecondsRealtime(2f);
                    CreateGuideMan();
                    yield return null;
                }
                else
                {
                    if (timeStamp > 0f)
                    {
                        timeStamp -= Time.deltaTime;
                    }
                    else
                    {
                        // Adds one second instead of resetting to 1, so leftover negative time
                        // counts toward the next tick.
                        timeStamp++;

                        if (Game_Level.rwInst == null || Game_Level.rwInst.rGuideMan == null)
                        {
                            yield return null;
                            continue;
                        }

                        Game_SaveLoad.rwGuideManTime--;
                        if (Game_Level.rwInst != null && Game_Level.rwInst.rGuideMan != null)
                        {
                            Game_Level.rwInst.rGuideMan.ShowTimeText(Game_SaveLoad.rwGuideManTime);
                        }
                        Game_SaveLoad.save();
                    }
                    yield return null;
                }
            }

            // On expiry the companion is deleted directly during loading or outside a level, and
            // otherwise leaves without a talk. With no stored reference, any team-0 role with the
            // prefab's game name is deleted.
            timeStamp = 0;
            if (Game_Level.rwInst != null && Game_Level.rwInst.rGuideMan != null)
            {
                if (Game_Level.isInLoading() || !Game_Level.rIsInLevel)
                    Game_Level.rwInst.rGuideMan.del();
                else
                    LeavePlotGuideMan(false);
            }
            else
            {
                string GameName = Vals.Inst._pfbGuideMan.loaded.GetComponent<Game_Role>().rGameName;
                foreach (Game_Role member in Game_Role.rTeam_0)
                {
                    if (member.rGameName == GameName)
                    {
                        member.del();
                    }
                }
            }

            Game_SaveLoad.save();
            // Clearing this lets CreateGuideMan start a new countdown later.
            _coGuideManTime = null;
        }
        else
        {
            _coGuideManTime = null;
        }
    }

    /// <summary>
    /// Any team-0 role whose rGameName matches the prefab is adopted and returns true, with its
    /// skills and level left as they are. Otherwise it instantiates the prefab and returns false.
    /// Argument 0 picks the first step. Any other value uses a saved index for the story, or a
    /// random 1 to Length for the timed companion. Index n maps to step n - 1, and 0 maps to step
    /// 0.
    /// </summary>
    public bool CreateGuideMan(int guideSkill = -1, bool isGuide = true)
    {
        GameObject go_pfb = Vals.Inst._pfbGuideMan.loaded;
        string GameName = go_pfb.GetComponent<Game_Role>().rGameName;
        foreach (Game_Role member in Game_Role.rTeam_0)
        {
            if (member.rGameName == GameName)
            {
                Game_Level.rwInst.rGuideMan = member;
                return true;
            }
        }
        GameObject go_new = Instantiate(go_pfb);
        Game_Level.rwInst.rGuideMan = go_new.GetComponent<Game_Role>();

        if (guideSkill != 0)
        {
            int curSkillIndex = 0;

            //检查存档
            if (isGuide)
            {
                curSkillIndex = Game_SaveLoad.GetGuideManSkillIndex();
            }
            else//火箭兔随机技能
            {
                //随机创建动作，战斗随机一个动作，引导中存档记录
                curSkillIndex = Random.Range(1, Vals_GuideTalk.Inst.GuideManData._guideSkill.Length + 1);
            }

            if (Vals_GuideTalk.Inst.GuideManData._guideSkill.Length <= curSkillIndex)
            {
                SetGuideManAniSkill(Vals_GuideTalk.Inst.GuideManData._guideSkill[Vals_GuideTalk.Inst.GuideManData._guideSkill.Length - 1]);
            }
            else
            {
                SetGuideManAniSkill(Vals_GuideTalk.Inst.GuideManData._guideSkill[Mathf.Max(curSkillIndex - 1, 0)]);
            }
        }
        else
        {
            SetGuideManAniSkill(Vals_GuideTalk.Inst.GuideManData._guideSkill[0]);
        }

        // The story companion uses the config's level and quality. The timed one uses the level
        // and quality of the first saved equip when that loads. Otherwise it falls back to the
        // role level with the config quality. Powers always come from config.
        if (isGuide)
        {
            Game_Level.rwInst.rGuideMan.setLv(Vals_GuideTalk.Inst.GuideManData._lv,
                Vals_GuideTalk.Inst.GuideManData._quality,
                Vals_GuideTalk.Inst.GuideManData._exPower,
                Vals_GuideTalk.Inst.GuideManData._equipPower);
        }
        else
        {
            string EquipList = Game_SaveLoad.rEquips[0] as string;
            if (EquipList.isNotNull())
            {
                string[] infos = EquipList.toItemData();
                Game_ItemEquip_Save itemEquip = Game_ItemEquip_Save.loadStr(infos[1]);
                if (itemEquip != null)
                {
                    Game_Level.rwInst.rGuideMan.setLv(itemEquip._lv, (int)itemEquip._quality,
                           Vals_GuideTalk.Inst.GuideManData._exPower,
                           Vals_GuideTalk.Inst.GuideManData._equipPower);
                }
                else
                {
                    Game_Level.rwInst.rGuideMan.setLv(Game_SaveLoad.rwRoleLv,
                   Vals_GuideTalk.Inst.GuideManData._quality,
                   Vals_GuideTalk.Inst.GuideManData._exPower,
                   Vals_GuideTalk.Inst.GuideManData._equipPower);
                }
            }
            else
            {
                Game_Level.rwInst.rGuideMan.setLv(Game_SaveLoad.rwRoleLv,
                   Vals_GuideTalk.Inst.GuideManData._quality,
                   Vals_GuideTalk.Inst.GuideManData._exPower,
                   Vals_GuideTalk.Inst.GuideManData._equipPower);
            }
        }

        // Sets the player as summoner. The callback hookup starts after these steps and is stored
        // so a later leave can stop it.
        Game_Level.rwInst.rGuideMan.instCdAllSkills();
        Game_Level.rwInst.rGuideMan.rwSummoner = Game_Level.rwInst.rPlayer;

        onInitGuideManCall = InitGuideManCallBack();
        Inst.StartCoroutine(onInitGuideManCall);
        return false;
    }

    /// <summary>
    /// Finds the Spine data whose name equals _ani and applies it through the skin changer. Each
    /// AutoSkill's _skill becomes an active skill, and the passives come straight from the step.
    /// Runtime skills are cleared before initSkills builds from the lists just set.
    /// </summary>
    void SetGuideManAniSkill(Vals_GuideMan.GuideSkill guideSkill)
    {
        ExSpine_RtSkinChange rtSkinChange = Game_Level.rwInst.rGuideMan.rAni.GetComponent<ExSpine_RtSkinChange>();
        Spine.Unity.SkeletonDataAsset data_ani = Game_Level.rwInst.rGuideMan.GetComponent<Game_SpineAni>()._ani.find(val => val.name == guideSkill._ani);
        rtSkinChange.setAni(data_ani);
        rtSkinChange.apply();

        Game_Level.rwInst.rGuideMan.GetComponent<Game_RoleAi_GuideMan>()._autoSkills = guideSkill._skillName;
        RefGameObject[] rts_passive = new RefGameObject[guideSkill._skillName.Length];
        for (int i = 0; i < guideSkill._skillName.Length; i++)
        {
            rts_passive[i] = guideSkill._skillName[i]._skill;
        }
        Game_Level.rwInst.rGuideMan.setSkills(rts_passive);
        Game_Level.rwInst.rGuideMan.setPassiveSkills(guideSkill._passiveSkillName);
        Game_Level.rwInst.rGuideMan.ClearRtSkills();
        Game_Level.rwInst.rGuideMan.initSkills();
    }

    /// <summary>
    /// Waits one frame before hooking up the callbacks. If the companion was removed during that
    /// frame, nothing is attached.
    /// </summary>
    IEnumerator InitGuideManCallBack()
    {
        yield return null;

        if (Game_Level.rwInst.rGuideMan == null)
        {
            yield break;
        }
        Game_Level.rwInst.rGuideMan.onKillCallBack = onKillCallBack;
        Game_Level.rwInst.rGuideMan.rAi.onChangeStateCB = ChangeStateCB;
        Game_Level.rwInst.rGuideMan.onSkillCallBack = onSkillCallBack;
    }

    /// <summary>
    /// Only a change into Idle raises the await bubble. Every other state is ignored.
    /// </summary>
    private void ChangeStateCB(AI_State_Type type)
    {
        if (type != AI_State_Type.Idle)
        {
            return;
        }

        Vals_GuideMan.GuideManCfg guideManCfg = Vals_GuideTalk.Inst.GuideManData;
        onGuideManCallBack(eBubbleType.await);
    }

    void onKillCallBack()
    {
        onGuideManCallBack(eBubbleType.kill);
    }

    void onSkillCallBack()
    {
        onGuideManCallBack(eBubbleType.skill);
    }

    /// <summary>
    /// When the countdown is over and no story is active, any event sends the companion away
    /// instead of showing a bubble. Otherwise each key is a running total of weights. With weights
    /// 30 and 50, the keys are 30 and 80. A roll under 30 picks the first line, 30 to 79 the
    /// second, and 80 to 99 nothing.
    /// </summary>
    void onGuideManCallBack(eBubbleType bubbleType)
    {
        if (Game_Level.rwInst.rGuideMan == null)
        {
            return;
        }

        if (Game_SaveLoad.rwGuideManTime <= 0 && Game_SaveLoad.GetGuideManState() == -1)
        {
            LeavePlotGuideMan(false);
            return;
        }

        Vals_GuideMan.BubbleData[] datas = Vals_GuideTalk.Inst.GuideManData.GetBuddleList(bubbleType);
        Dictionary<int, string> msgs = new Dictionary<int, string>();

        int curWeight = 0;
        for (int i = 0; i < datas.Length; i++)
        {
            msgs.Add(curWeight += datas[i]._weight, datas[i]._msg);
        }

        int r = Random.Range(0, 100);
        string msg = string.Empty;
        foreach (var item in msgs)
        {
            if (r < item.Key)
            {
                msg = item.Value;
                break;
            }
        }

        if (msg.isNotNull())
        {
            Game_Level.rwInst.rGuideMan.ShowBubbleText(msg, 2);
        }
    }
}
