/*
 * Three MonoBehaviours run one-time tutorial steps for the season competition. Each step is keyed
 * by a string, and SCData skips the step once that key is marked complete and the save is written.
 * A step sets the time scale to 0.0001 so play nearly stops, shows a Ui_Guide bubble, then waits
 * in a coroutine until the bubble's onOpSucc callback clears a local flag. A caller starts
 * SCGuideBag and SCGuideFloorAffix through GuidEnter and is told through its callback when they
 * end. SCGuideEnter is polled through the static CheckGuide, which creates its own hidden host
 * object and destroys it when the guide ends.
 */
namespace SCompet
{
    using CommonCode;
    using JalmeDex;
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using DataNet;
    using Season2;

    /// <summary>
    /// Shows the bag button hint once, and only while the endless run is on floor 4.
    /// </summary>
    public class SCGuideBag : MonoBehaviour
    {
        private const string GUIDE_KEY = "bag";
        private const string word1 = "sc_guide_bag1";
        public Transform bagBttPos;

        /// <summary>
        /// Calls onFinish at once when the guide is already done or the floor is not 4. Otherwise
        /// the callback fires only after the coroutine has marked the guide complete and saved.
        /// </summary>
        public void GuidEnter(Action onFinish)
        {
            if (SCData.Data.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
            }
            else if (SCEndlessBHandler.nowFloor != 4)
            {
                onFinish?.Invoke();
            }
            else
            {
                StartCoroutine(DoEnterGuid(onFinish));
            }
        }

        private IEnumerator DoEnterGuid(Action onFinish)
        {
            // Play is almost stopped while the hint is up, and the scale goes back to 1 right
            // after the click.
            Game_ExFunc.timeScaleSet(0.0001f);
            yield return TalkClick(word1, bagBttPos, new Vector2(100, 100), GuidePos.RightDown);
            Game_ExFunc.timeScaleSet(1f);
            // Completion is saved immediately, so a restart on floor 4 does not show the hint
            // again.
            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save();
            onFinish?.Invoke();


        }
        /// <summary>
        /// Waits in real time because the time scale is 0.0001. A scaled 0.3 second wait would last
        /// 0.3 / 0.0001 = 3000 real seconds.
        /// </summary>
        private IEnumerator TalkClick(string word, Transform guidPos, Vector2 opSize, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);

            var wait = true;
            // The op area holds the target's world position and the size; the Vector2 size becomes
            // a Vector3 with z = 0. The bubble reports success through onOpSucc when the player
            // operates on that area.
            Vector3 opPos = guidPos.position;
            Ui_Guide.showGuide(new GuideInfos(word) { posType = posType, opArea = new Vector3[] { opPos, opSize }, animDataId = 0, onOpSucc = (eventData) => { wait = false; } });
            // Polls once per frame until the onOpSucc callback sets the flag to false.
            while (wait)
                yield return null;
        }
        /// <summary>
        /// Works like TalkClick but uses GuideOpType.NoOp, so no target area is given and the same
        /// callback ends the wait.
        /// </summary>
        private IEnumerator TalkOnly(string word, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);

            var wait = true;
            Ui_Guide.showGuide(new GuideInfos(word) { posType = posType, opType = GuideOpType.NoOp, animDataId = 0, onOpSucc = (eventData) => { wait = false; } });
            while (wait)
                yield return null;
        }

    }


    /// <summary>
    /// Once the season competition is unlocked, points the player from the battle head icon through
    /// the menu to the season race screen.
    /// </summary>
    public class SCGuideEnter : MonoBehaviour
    {
        public static string GUIDE_KEY = "enter";
        private const string word1 = "sc_guid_enter1";
        private const string word2 = "sc_guid_enter2";

        /// <summary>
        /// Lazily created host object. Because the getter uses Unity's null check, a destroyed host
        /// reads as null and a new one is built on the next access. HideAndDontSave keeps it out of
        /// the hierarchy and out of saved scenes.
        /// </summary>
        private static SCGuideEnter _instance;
        private static SCGuideEnter instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("SCGuideEnter");
                    _instance = go.AddComponent<SCGuideEnter>();
                    go.hideFlags = HideFlags.HideAndDontSave;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns true only when it has just started the guide. Every other gate returns false
        /// with no side effect, except when competition data is not loaded: then LoadCompetList is
        /// requested so a later call can get past that gate.
        /// </summary>
        public static bool CheckGuide()
        {
            if (Check.isSeasonCompetUnlocked())
            {
                if (Check.isInEndlessLevel || Check.isS3Battle || Check.isS4Battle || Check.isS6Battle || Check.isS7Battle || Check.isInArena())
                {
                    return false;
                }
                if (Check.isDungeonLevel) return false;
                if (Game_Level.rwInst != null && Game_Level.rwInst.rIsInBossFight) return false;
                if (SCData.Data.isGuideComplete(GUIDE_KEY))
                {
                    return false;
                }
                // A time scale under 0.01 means play is already slowed, as the guides here do with
                // 0.0001, so the guide does not start on top of one.
                if (Time.timeScale < 0.01f)
                {
                    return false;
                }
                if (NetSeasonRace.rInst.rCurCompet != null)
                {
                    SeasonCompetEntity entity = NetSeasonRace.rInst.rCurCompet;
                    // Only a competition in RogueLike mode qualifies.
                    if (entity.mode != "RogueLike")
                        return false;
                    // Server time is read as ticks. The guide starts only strictly between the
                    // parsed begin and end times, so a time equal to either bound does not start
                    // it.
                    var curTime = new DateTime(Game_SaveLoad.rTimeOnServer);
                    DateTime startDate = System.DateTime.Parse(entity.beginTime);
                    DateTime endTime = System.DateTime.Parse(entity.endTime);
                    if ((startDate < curTime) && (endTime > curTime))
                    {
                        instance.StartGuide();
                        return true;
                    }
                    return false;
                }
                else
                {
                    NetSeasonRace.rInst.LoadCompetList();
                    return false;
                }
            }
            return false;
        }

        private void StartGuide()
        {
            // Slows play before the coroutine's first frame so nothing moves while the battle UI
            // is checked.
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(DoGuide(() =>
            {
                // Destroying the host object lets the instance getter build a fresh one if
                // CheckGuide starts the guide again.
                Destroy(base.gameObject);
            }));
        }

        /// <summary>
        /// The extra frame gives the battle UI time to appear. When it is absent, the coroutine
        /// restores the time scale and destroys its object without marking completion.
        /// </summary>
        private IEnumerator DoGuide(Action onFinish)
        {
            yield return null;
            if (!Ui_Battle.hasInst || !Ui_Battle.Inst.gameObject.activeSelf)
            {
                Game_ExFunc.timeScaleSet(1f);
                onFinish?.Invoke();
                yield break;
            }
            yield return Talk(word1, Ui_Battle.Inst.rHeadIconTransform, new Vector2(100, 100), GuidePos.LeftDown);
            yield return new WaitForSecondsRealtime(0.5f);
            // Opens the menu; the next frame lets the menu build before its season item is looked
            // up.
            Ui_Battle.Inst.ui_btnMenu();
            yield return null;
            var item = Ui_Menu.Inst.GetFunctionItemTransform(eMenuFunctionType.season);
            if (item == null)
            {
                SCData.Data.setGuideComplete(GUIDE_KEY);
                yield break;
            }
            yield return Talk(word2, item.transform, new Vector2(100, 100), GuidePos.LeftCenter_Up);
            // Presses the season item, then opens the season race view. The half-second real-time
            // wait lets that view appear before completion is saved.
            item.BtnShow();
            Ui_SeasonView.OpenSeasonRace();
            yield return new WaitForSecondsRealtime(0.5f);
            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save();
            onFinish?.Invoke();
        }

        /// <summary>
        /// Same click step as in the other guides: a 0.3 second real-time delay, then a bubble over
        /// the target's position and size, polled until onOpSucc fires.
        /// </summary>
        private IEnumerator Talk(string word, Transform guidPos, Vector2 opSize, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);

            var wait = true;
            Vector3 opPos = guidPos.position;
            Ui_Guide.showGuide(new GuideInfos(word) { posType = posType, opArea = new Vector3[] { opPos, opSize }, animDataId = 0, onOpSucc = (eventData) => { wait = false; } });
            while (wait)
                yield return null;
        }

    }

    /// <summary>
    /// Explains the floor affix button the first time GuidEnter runs, with no floor condition.
    /// </summary>
    public class SCGuideFloorAffix : MonoBehaviour
    {
        private const string GUIDE_KEY = "floorAffix";
        private const string word1 = "sc_guide_floorAffix1";
        private const string word2 = "sc_guide_floorAffix2";
        public Transform affixBttPos;

        public void GuidEnter(Action onFinish)
        {
            if (SCData.Data.isGuideComplete(GUIDE_KEY))
            {
                onFinish?.Invoke();
            }
            else
            {
                StartCoroutine(DoEnterGuid(onFinish));
            }
        }

        private IEnumerator DoEnterGuid(Action onFinish)
        {
            Game_ExFunc.timeScaleSet(0.0001f);
            yield return TalkClick(word1, affixBttPos, new Vector2(100, 50), GuidePos.LeftDown);
            // The affix canvas is opened between the click step and the message-only bubble, so
            // the second bubble appears over the opened canvas.
            AComCanvas<SCEFloorAffixCanvas>.instance.Show(true, true, true);
            yield return TalkOnly(word2, GuidePos.LeftDown);
            SCData.Data.setGuideComplete(GUIDE_KEY);
            Game_SaveLoad.save();
            onFinish?.Invoke();
        }
        private IEnumerator TalkClick(string word, Transform guidPos, Vector2 opSize, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);

            var wait = true;
            Vector3 opPos = guidPos.position;
            Ui_Guide.showGuide(new GuideInfos(word) { posType = posType, opArea = new Vector3[] { opPos, opSize }, animDataId = 0, onOpSucc = (eventData) => { wait = false; } });
            while (wait)
                yield return null;
        }
        private IEnumerator TalkOnly(string word, GuidePos posType)
        {
            yield return new WaitForSecondsRealtime(0.3f);

            var wait = true;
            Ui_Guide.showGuide(new GuideInfos(word) { posType = posType, opType = GuideOpType.NoOp, animDataId = 0, onOpSucc = (eventData) => { wait = false; } });
            while (wait)
                yield return null;
        }
    }
}
