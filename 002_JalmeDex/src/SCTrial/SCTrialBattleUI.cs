/*
 * Battle HUD for the trial mode: floor number and boss tip, a shield gauge with a fading danger
 * tip, a progress bar that eases toward its target and plays effects, affix slots whose
 * descriptions appear while held, and an exit confirmation. Init must run when a battle starts; it
 * resets the eased progress, records the floor and fills the affix slots. Each frame Update moves
 * the displayed progress toward the value from SetBarProgress, where the whole part counts filled
 * bars and the fraction fills the current bar. Dialogs and guides pause play by setting a
 * near-zero time scale, so timed waits here use real time.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season2;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCTrial
{
    [Path("Canvas_SCTrial/SCTrialBattleUI", deleteOld: true, alwaysCreate: true)]
    public class SCTrialBattleUI : AComCanvas<SCTrialBattleUI>
    {
        /// <summary>
        /// Shield fraction at or below which the danger tip fades in; at an empty shield it is
        /// fully opaque.
        /// </summary>
        public float shieldDangerP = 0.25f;
        public float barSpeed = 1;
        [System.NonSerialized]
        public Canvas canvas;
        public GameObject barRoot;
        public Transform barPoint;
        public Transform barEndPoint;
        public Text floorTxt;
        public Image progressBar;
        public Animator shieldBarAni;
        public CanvasGroup shieldDangerTip;
        public Transform shieldArrow;
        public Text shieldValueTxt;
        public GameObject bossTip;

        public GameObject getProgressEffect;
        public ParticleSystem getProgressPs;
        public GameObject doubleShieldEffect;
        public SCTrialTaskUI taskUI;
        public GameObject fullEffect;
        public SCTrialAffixDesPanel leftAffixDesPanel;
        public SCTrialAffixDesPanel rightAffixDesPanel;
        public List<SCTrialAffixUI> affixUIList = new List<SCTrialAffixUI>();

        public GameObject selAffixFullSceenEffectPre;
        public SCTrialMainGuide guide;

        /// <summary>
        /// Last values passed to SetShieldProgress, kept so that unchanged calls return early; both
        /// start at 0.
        /// </summary>
        int _totalShield;
        int _nowShield;
        /// <summary>
        /// Target progress from SetBarProgress; each whole unit is one filled bar.
        /// </summary>
        float _totalProgressSinceStartup;
        /// <summary>
        /// Displayed progress, eased toward the target in Update.
        /// </summary>
        float _nowTotalProgress;
        /// <summary>
        /// Progress that the eased value must reach before the gain effect may stop.
        /// </summary>
        float _getPEffectToProgress = 0;
        bool _playingEffect = false;
        /// <summary>
        /// Real-time start of the current gain effect, used to keep it running for at least 3
        /// seconds.
        /// </summary>
        float _playingEffectTime = 0;
        
        int _beginFloor = 0;
        int _nowFloor = 0;
        
        List<ParticleSystem> _progressGetPsList = new List<ParticleSystem>();
        /// <summary>
        /// Distinct active affix indices, in first-seen order, mapped onto the slot list.
        /// </summary>
        List<int> _activeAffixList = new List<int>();
        public override void onAwake_Ex()
        {
            base.onAwake_Ex();
            fullEffect.SetActive(false);
        }

        void Start()
        {
            canvas = transform.GetComponentInParent<Canvas>();
            doubleShieldEffect.SetActive(false);
            getProgressEffect.SetActive(false);
        }

        void OnEnable()
        {
            getProgressEffect.SetActive(false);
            // Destroys leftover particle objects and clears the effect flag so a HUD shown again
            // does not start with stale effects.
            foreach (var ps in _progressGetPsList)
            {
                if (ps != null)
                {
                    Destroy(ps.gameObject);
                }
            }
            _progressGetPsList.Clear();
            _playingEffect = false;
            leftAffixDesPanel.gameObject.SetActive(false);
            rightAffixDesPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Holds the affix-selection full-screen effect so OnDisable can remove it if the HUD
        /// closes before the delayed destroy runs.
        /// </summary>
        private GameObject _fullScreenEffect;
        void OnDisable()
        {
            if (_fullScreenEffect != null)
            {
                Destroy(_fullScreenEffect);
                _fullScreenEffect = null;
            }
        }

        public void OnShowAffixSelCanvas()
        {
            leftAffixDesPanel.Hide();
            rightAffixDesPanel.Hide();
        }

        public void OnSelectAffix()
        {
            // Spawned under this HUD at the world origin; the delayed call destroys whatever the
            // field holds when it fires.
            GameObject effect = Instantiate(selAffixFullSceenEffectPre, transform);
            effect.transform.position = Vector3.zero;
            effect.transform.localScale = Vector3.one;
            effect.gameObject.SetActive(true);
            _fullScreenEffect = effect;
            Ex.delayCall(this, 1, () =>
            {
                Destroy(_fullScreenEffect);
                _fullScreenEffect = null;
            });
        }

        public void ShowDoubleShieldEffect(bool value)
        {
            doubleShieldEffect.SetActive(value);
        }

        /// <summary>
        /// OnGoToNextFloor runs first to set the floor label and boss tip, then progress is zeroed
        /// and the start floor recorded before the affix slots are filled for that floor.
        /// </summary>
        public void Init(int nowFloor)
        {
            doubleShieldEffect.SetActive(false);
            OnGoToNextFloor(nowFloor);
            _totalProgressSinceStartup = 0;
            _nowTotalProgress = 0;
            _beginFloor = nowFloor;
            _nowFloor = nowFloor;
            RefreshAffixesShow();
        }

        public void OnGoToNextFloor(int nowFloor)
        {
            taskUI.CheckShow();
            floorTxt.text = nowFloor.ToString();
            gameObject.SetActive(true);
            barRoot.SetActive(true);
            bool isBoss = false;
            // Floors whose last digit is 0, 3 or 6 show the boss tip: floor 13 shows it, floor 14
            // does not.
            switch (nowFloor % 10)
            {
                case 0:
                case 3:
                case 6:
                    isBoss = true;
                    break;
            }
            bossTip.SetActive(isBoss);
            shieldBarAni.SetBool("safe", true);

            _nowFloor = nowFloor;
            // The pass guide is offered only while the HUD is active in the hierarchy.
            if (gameObject.activeInHierarchy)
            {
                guide.GuidPass(null);
            }
        }

        public static void HideIfNotNull()
        {
            // Destroys the shared instance, if any, and clears the static reference.
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        protected override void onInit()
        {
            // Parents the HUD under the battle UI and resets its local transform; the anchors set
            // below make the rect cover the whole parent area.
            transform.SetParent(Glb<Ui_Battle>.Inst.transform);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            
            RectTransform myTransf = transform as RectTransform;
            myTransf.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, 0f);
            myTransf.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, 0f);
            
            myTransf.anchorMin = Vector2.zero;
            myTransf.anchorMax = Vector2.one;
        }

        public void Exit()
        {
            // Without a living player the call does nothing.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null ||
                !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }

            ComBattleUtil.EnableBattle(false);
            // A near-zero time scale freezes play behind the dialog; both the confirm and the
            // cancel callbacks turn battle back on and restore a time scale of 1.
            Time.timeScale = 0.0001f;
            
            Game_ExFunc.popMsgBox("hint", Ex.local("scTrial_exitBattleSure"), "ok", false, () =>
            {
                ComBattleUtil.EnableBattle(true);
                Time.timeScale = 1;
                Hide();

                Game_Level_SC_Trial level = Game_Level.rwInst as Game_Level_SC_Trial;
                // On confirm, the level's current shield progress is written into trial data
                // before the save and the manager's Exit.
                SCData.Data.trialData.shieldProgress = level.GetNowShieldP();
                Game_SaveLoad.save();
                ASingleton<SCBattleManager>.instance.Exit();
            }, ()=>
            {
                ComBattleUtil.EnableBattle(true);
                Time.timeScale = 1;
            });
        }

        public void ShowAsNormal()
        {
            gameObject.SetActive(true);
            barRoot.SetActive(true);
        }

        /// <summary>
        /// Boss floors keep the HUD but hide the progress bar.
        /// </summary>
        public void ShowAsBoss()
        {
            gameObject.SetActive(true);
            barRoot.SetActive(false);
        }


        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        void SetPValue(float value)
        {
            progressBar.fillAmount = value;
        }

        public void SetShieldProgress(int nowShield, int totalShield)
        {
            // Example: 30 of 120 gives p = 0.25, an arrow at 135 degrees and "safe" false because
            // p is not above 0.25; with shieldDangerP 0.25 the tip alpha works out to 0.
            if (nowShield == _nowShield && totalShield == _totalShield)
            {
                return;
            }
            
            // Each real change first asks for the shield guide, which returns at once when that
            // guide is already complete.
            guide.GuidShield(null);
            _totalShield = totalShield;
            _nowShield = nowShield;
            
            // Adding 0f forces float division; p is capped at 1, so an over-full shield still
            // shows as full.
            float p = nowShield / (totalShield+0f);
            p = Mathf.Min(1, p);
            shieldValueTxt.text = nowShield.ToString();
            // A full shield leaves the arrow at 0 degrees and an empty one turns it to 180.
            float angle = (1 - p) * 180;
            
            shieldArrow.localEulerAngles = new Vector3(0,0,angle);
            shieldBarAni.SetBool("safe", p>0.25f);

            if (p > shieldDangerP)
            {
                shieldDangerTip.alpha = 0;
            }
            else
            {
                // Alpha rises linearly from 0 at the threshold to 1 at empty: with a threshold of
                // 0.25, p = 0.1 gives 0.6.
                float value = (shieldDangerP - p) / shieldDangerP;
                shieldDangerTip.alpha = value;
            }
        }

        public void UI_FloorInfoClick()
        {
        }

        public void PlayGetProgressEffect(float toProgress)
        {
            if (gameObject.activeInHierarchy)
            {
                // Toggling each object off and then on restarts the effect and its particles even
                // while they are already playing.
                _getPEffectToProgress = toProgress;
                getProgressEffect.SetActive(false);
                getProgressEffect.SetActive(true);
                getProgressPs.gameObject.SetActive(false);
                getProgressPs.gameObject.SetActive(true);
                getProgressPs.Play();
                _playingEffect = true;
                _playingEffectTime = Time.realtimeSinceStartup;
                // Cancels pending delayed hides so that one left from an earlier run cannot switch
                // off this new effect.
                CancelAllDelay();
            }
        }

        void Delay(float waitTime, System.Action onFinish)
        {
            // Delays wait in real time, so they still finish while the time scale is near zero.
            StartCoroutine(DoDelay(waitTime, onFinish));
        }

        void CancelAllDelay()
        {
            StopAllCoroutines();
        }

        IEnumerator DoDelay(float waitTime, System.Action onFinish)
        {
            yield return new WaitForSecondsRealtime(waitTime);
            onFinish?.Invoke();
        }

        public void SetBarProgress(float totalProgress)
        {
            // Only records the target; Update eases the display toward it.
            _totalProgressSinceStartup = totalProgress;
        }
        
        void CheckGetEffect(float oldP, float nowP)
        {
            // A change in the whole part means a bar filled: going from 2.97 to 3.01 plays the
            // full effect once.
            if ((int)oldP != (int)nowP)
            {
                PlayFullEffect(); 
            }
                
            if (!_playingEffect)
            {
                return;   
            }

            // The effect stops only after the eased value has reached the recorded target and at
            // least 3 real seconds have passed; the particles get 1 second to fade before both
            // objects are hidden.
            if (oldP >= _getPEffectToProgress && _playingEffectTime + 3 <= Time.realtimeSinceStartup)
            {
                _playingEffect = false;
                getProgressPs.Stop();
                Delay(1, () =>
                {
                    getProgressPs.gameObject.SetActive(false);
                    getProgressEffect.SetActive(false);                    
                });
            }
        }

        void Update()
        {
            float oldP = _nowTotalProgress;
            // Covers 10% of the remaining gap per frame, so speed depends on frame rate: from 0
            // toward 1 the values run 0.1, 0.19, 0.271 and so on.
            _nowTotalProgress = Mathf.Lerp(_nowTotalProgress, _totalProgressSinceStartup, 0.1f);
            CheckGetEffect(oldP,_nowTotalProgress);
            
            // The fraction fills the bar: 2.4 shows 40%, and an exact whole number shows an empty
            // bar.
            float nowProgressP = _nowTotalProgress - (int)_nowTotalProgress;

            SetPValue(nowProgressP);
        }

        void OnAffixUIClickDown(SCTrialAffixUI affixUI)
        {
            if (affixUI.affixIndex < 0)
            {
                return;
            }
            var level = Game_Level.rwInst as Game_Level_SC_Trial;
            // Slots 0 to 2 open the right-hand panel and later slots the left one, each placed at
            // the pressed slot.
            if (affixUI.index < 3)
            {
                rightAffixDesPanel.Show(affixUI.affixIndex, level.floor);
                rightAffixDesPanel.transform.position = affixUI.transform.position;
            }
            else
            {
                leftAffixDesPanel.Show(affixUI.affixIndex, level.floor);
                leftAffixDesPanel.transform.position = affixUI.transform.position;
            }
        }
        
        void OnAffixUIClickUp(SCTrialAffixUI affixUI)
        {
            rightAffixDesPanel.Hide();
            leftAffixDesPanel.Hide();
        }


        public void RefreshAffixesShow()
        {
            // Keeps indices from 0 to 9999 once each, in first-seen order: [2, 5, 2, -1] gives [2,
            // 5].
            _activeAffixList.Clear();
            foreach (var app in SCData.Data.trialData.affixes)
            {
                if (app >= 0 && app < 10000)
                {
                    if (!_activeAffixList.Contains(app))
                    {
                        _activeAffixList.Add(app);
                    }
                }
            }

            for (int i = 0; i < affixUIList.Count; i++)
            {
                affixUIList[i].index = i;
                // Assignment replaces the callbacks, so repeated refreshes do not stack handlers.
                affixUIList[i].onClickUpEvent = OnAffixUIClickUp;
                affixUIList[i].onClickDownEvent = OnAffixUIClickDown;
                if (i < _activeAffixList.Count)
                {
                    affixUIList[i].Show(_activeAffixList[i], _nowFloor);
                }
                else
                {
                    // Slots beyond the active count show as empty, and affixes beyond the slot
                    // count are not shown.
                    affixUIList[i].Show(-1, _nowFloor);
                }
            }
        }

        void PlayFullEffect()
        {
            if (gameObject.activeInHierarchy)
            {
                // Each filled bar clones the template beside it; the template itself stays
                // inactive from onAwake_Ex.
                GameObject eff = Instantiate(fullEffect, fullEffect.transform.parent);
                eff.SetActive(true);
            }
        }
    }
}
