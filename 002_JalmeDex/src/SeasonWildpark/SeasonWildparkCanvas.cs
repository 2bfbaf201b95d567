/*
 * Runs the main screen of one hunting-ground event. Show stores the SWInfo in a static field,
 * registers the canvas in Glb, opens the battle tab and starts a countdown that refreshes every
 * 0.1 real seconds. The shop, rank and battle tabs share one switch routine that updates the
 * button states, plays the center animator's Hide, swaps the active view after _aniTime and then
 * plays Show. When enabled, the canvas waits briefly and then runs its guide steps in order,
 * waiting between steps until no guide is on screen. Hide releases the canvas and clears both the
 * static info and the Glb reference.
 */
using CommonCode;
using DataNet;
using SeasonWildpark;
using Season2;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections;
using JalmeDex;
using System.Collections.Generic;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    [Path("ui/SeasonWildparkCanvas", true)]
    public class SeasonWildparkCanvas : AComCanvas<SeasonWildparkCanvas>
    {
        [SerializeField] Text _textTypeName;
        [SerializeField] Text _textTime;
        [SerializeField] GameObject _shopView;
        [SerializeField] GameObject _rankView;
        [SerializeField] GameObject _battleView;//战斗界面
        [SerializeField] CustomUiState _btnShopState;//商店按钮状态
        [SerializeField] CustomUiState _btnRankState;//排行榜按钮状态
        [SerializeField] CustomUiState _btnBattleState;//战斗界面按钮状态
        [SerializeField] Animator _centerAni;
        [SerializeField] float _aniTime;

        [SerializeField] Text _textRulesName;
        [SerializeField] Text _textRulesMsg;
        [SerializeField] Transform _rulesBtn;
        [SerializeField] GameObject _rulesView;

        CustomUiState _curBtnState;
        GameObject _curView;
        /// <summary>
        /// Static and shared by all instances; set in Show and cleared in Hide.
        /// </summary>
        public static SWInfo _info;//当前界面是什么赛季信息

        Coroutine _coShowView;
        /// <summary>
        /// Guide coroutines created once in Start and walked in order by coCheckGuide.
        /// </summary>
        List<IEnumerator> _guideList = new List<IEnumerator>();

        void Start()
        {
            // The rules panel and all three views start hidden; Show then opens the battle tab.
            _rulesView.SetActive(false);
            _shopView.SetActive(false);
            _rankView.SetActive(false);
            _battleView.SetActive(false);
            AddCheckGuide();
        }

        private void OnEnable()
        {
            // Registers Hide with Game_SaveLoad's UI list while the canvas is active; OnDisable
            // removes it again.
            Game_SaveLoad.addUIItem(gameObject, Hide);
            // OnEnable runs before Start, so the 0.2-second delay gives Start time to fill
            // _guideList before coCheckGuide walks it.
            Ex.delayCallAbs(0.2f, () =>
            {
                StartCoroutine(coCheckGuide());
            });
        }

        private void OnDisable()
        {
            Game_SaveLoad.removeUIItem(gameObject);
        }

        public void Show(SWInfo info)
        {
            if (info == null)
            {
                Hide();
                return;
            }
            Glb<SeasonWildparkCanvas>.Inst = this;
            gameObject.SetActive(true);
            _info = info;
            _textTypeName.textSetLocal("seasonWildpark_" + _info._typeStr);
            RefreshTime();
            BtnShowBattle();
            // Repeats RefreshTime every 0.1 s of real time, so the countdown keeps running while
            // Time.timeScale is 0.
            StartCoroutine(coRefreshTime());
        }

        public void RefreshTime()
        {
            DateTime endTime = DateTime.Parse(_info._endTime);
            DateTime time = Game_SaveLoad.rDateNow;
            TimeSpan diffTime = endTime - time;
            // Any time left shows as a countdown; zero or a past end time shows the localized
            // "over" text instead.
            if (diffTime.TotalSeconds > 0)
            {
                _textTime.textSet(GetTimeStr(diffTime));
                _textTime.MyBestFit();
            }
            else
            {
                _textTime.textSetLocal("ui_over");
                _textTime.MyBestFit();
            }
        }

        public string GetTimeStr(TimeSpan time)
        {
            // Only the two largest leading units appear: 1 day 5 h 30 min shows days and hours, 2
            // h 7 min shows hours and minutes, and 45 s shows seconds alone.
            long days = time.Days;
            long hours = time.Hours;
            long seconds = time.Seconds;
            long minutes = time.Minutes;
            string msg = "";
            if (days > 0)
            {
                msg = $"{days}{Ex.local("ui_day")}{hours}{Ex.local("ui_hour")}";
            }
            else if (hours > 0)
            {
                msg = $"{hours}{Ex.local("ui_hour")}{minutes}{Ex.local("ui_minute")}";
            }
            else if (minutes > 0)
            {
                msg = $"{minutes}{Ex.local("ui_minute")}{seconds}{Ex.local("ui_second")}";
            }
            else
            {
                msg = $"{seconds}{Ex.local("ui_second")}";
            }
            return msg;
        }

        public IEnumerator coRefreshTime()
        {
            while (true)
            {
                RefreshTime();
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        public void Hide()
        {
            Release();
            _info = null;
            Glb<SeasonWildparkCanvas>.Inst = null;
        }

        public void BtnShowBattle()
        {
            BtnShowCnavas(_btnBattleState, _battleView);
        }

        public void BtnShowShop()
        {
            BtnShowCnavas(_btnShopState, _shopView);
        }

        public void BtnShowRank()
        {
            BtnShowCnavas(_btnRankState, _rankView);
        }

        public void BtnShowRule()
        {
            _textRulesName.textSetLocal("seasonWildpark_" + _info._typeStr);
            _textRulesName.MyBestFit();
            _textRulesMsg.textSetLocal("SeasonWildparkCanvas_ruleMsg");
            {
                // Sets the parent panel's height to the text's preferred height so the whole rule
                // text fits inside it.
                var rect = _textRulesMsg.transform.parent.GetComponent<RectTransform>();
                var size = rect.sizeDelta;
                size.y = _textRulesMsg.preferredHeight;
                rect.sizeDelta = size;
            }
            _rulesView.SetActive(true);
        }

        public void BtnCloseRule()
        {
            _rulesView.SetActive(false);
        }

        public void BtnShowCnavas(CustomUiState selectState, GameObject view)
        {
            // Unity's object bool check is false on the first call, before any tab has been
            // selected.
            if (_curBtnState)
            {
                _curBtnState.Change("notSelect");
            }
            _curBtnState = selectState;
            _curBtnState.Change("select");
            // Stops a pending switch so only the latest tab's switch runs; the interrupted switch
            // leaves its view untouched.
            if(_coShowView != null)
            {
                StopCoroutine(_coShowView);
            }
            _coShowView = StartCoroutine(coShowView(view));
        }

        IEnumerator coShowView(GameObject view)
        {
            // The old view stays visible during the Hide animation and is swapped only after
            // _aniTime real seconds.
            _centerAni.Play("Hide");
            yield return new WaitForSecondsRealtime(_aniTime);
            if (_curView)
            {
                _curView.gameObject.SetActive(false);
            }
            _curView = view;
            _curView.gameObject.SetActive(true);
            _centerAni.Play("Show");
        }


        //检查引导
        IEnumerator coCheckGuide()
        {
            foreach (var item in _guideList)
            {
                // Runs each guide step to completion as a nested coroutine, then waits while
                // Ui_Guide still shows a guide.
                yield return item;
                while (Ui_Guide.isInGuide())
                {
                    yield return null;
                }
            }
        }

        void AddCheckGuide()
        {
            _guideList.Add(coGuideFirst());
            _guideList.Add(coGuideShop());
        }

        IEnumerator coGuideFirst()
        {
            // Skipped once its flag is saved; otherwise it highlights a 55 by 60 area on the rules
            // button and waits for the tap, which opens the rules panel.
            bool isGuide = Game_SaveLoad.isGuideComplete("_guide_sw_first1");
            if (isGuide)
            {
                yield break;
            }
            bool isOk = false;

            Vector3 pos = _rulesBtn.position;
            Vector3 size = new Vector3(55f, 60f);
            var info = new GuideInfos("ui_guide_sw_first3");
            info.opType = GuideOpType.OpArea;
            info.posType = GuidePos.RightCenter_Down;
            info.opArea = new Vector3[] { pos, size };
            info.onOpSucc = (eventData) =>
            {
                BtnShowRule();
                isOk = true;
            };
            Ui_Guide.showGuide(info, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }

            Game_SaveLoad.setGuideComplete("_guide_sw_first1");
        }

        IEnumerator coGuideShop()
        {
            // Offered only while rwSWCoin is above zero; the tap on the highlighted shop button
            // opens the shop tab.
            if(Game_SaveLoad.rwSWCoin <= 0)
            {
                yield break;
            }
            bool isGuide = Game_SaveLoad.isGuideComplete("_guide_sw_shop");
            if (isGuide)
            {
                yield break;
            }
            bool isOk = false;

            Vector3 pos = _btnShopState.transform.position;
            Vector3 size = new Vector3(90f, 80f);
            var info = new GuideInfos("ui_guide_sw_shop1");
            info.opType = GuideOpType.OpArea;
            info.posType = GuidePos.RightCenter_Down;
            info.opArea = new Vector3[] { pos, size };
            info.onOpSucc = (eventData) =>
            {
                BtnShowShop();
                isOk = true;
            };
            Ui_Guide.showGuide(info, EInputAction.None);

            while (!isOk)
            {
                yield return null;
            }
        }
        
    }
}
