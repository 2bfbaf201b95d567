/*
 * Runs a modal review prompt. While the prompt exists, the game clock is nearly stopped, and it
 * shows an initial view. From there the player goes either to a "like" view that opens a store
 * page or to a "dislike" view that sends written feedback. Each branch then waits on the current
 * animator through coYieldAniFinish. In a level with a player, it then grants the gem reward,
 * plays a gem drop and light effect, and destroys the prompt. Closing instead only marks the guide
 * finished, saves and destroys the prompt, and OnDestroy restores the time scale.
 */
using System;
using System.Collections;
using DataNet;
using FENNERA;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_ReviewGuide : MonoBehaviour
    {
        [SerializeField] private RectTransform _viewInit;
        [SerializeField] private RectTransform _viewLike;
        [SerializeField] private RectTransform _viewDiss;
        [SerializeField] private Animator _aniInit;
        [SerializeField] private Animator _aniLike;
        [SerializeField] private Animator _aniDiss;
        [SerializeField] private Text _textLikeNum;
        [SerializeField] private Text _textDissNum;
        [SerializeField] private InputField _inputMsg;
        [SerializeField] private Text _inputPlaceholder;

        /// <summary>
        /// _curView and _curAni track the view on screen, so close and the reward paths animate
        /// whichever view is current.
        /// </summary>
        private RectTransform _curView;
        private Animator _curAni;
        /// <summary>
        /// The first share or feedback click sets this flag, so later clicks return before a second
        /// send or reward.
        /// </summary>
        private bool isClick;
        
        private void Start()
        {
            // Nearly pauses gameplay behind the prompt; OnEnable repeats this and OnDestroy
            // restores the default.
            Game_ExFunc.timeScaleSet(0.00001f);
            
            _viewInit.gameObject.SetActive(true);
            _viewLike.gameObject.SetActive(false);
            _viewDiss.gameObject.SetActive(false);

            _curView = _viewInit;
            _curAni = _aniInit;
            // Speed 3 plays the show and hide clips at triple rate.
            _curAni.speed = 3;
            _curAni.Play("show");
        }

        private void OnEnable()
        {
            Game_ExFunc.timeScaleSet(0.00001f);
        }

        private void OnDestroy()
        {
            Game_ExFunc.timeScaleSet();
        }

        public void ui_btnClose()
        {
            if (_curAni != null)
            {
                _curAni.speed = 3;
                _curAni.Play("hide");
                // Marking the guide finished, saving and destroying all wait until the hide clip
                // has finished.
                StartCoroutine(coYieldAniFinish(_curAni, "hide", () =>
                {
                    Game_SaveLoad.finishReviewGuide();
                    Game_SaveLoad.save();
                    CommonCode.Ex_GameObject.safeDestory(gameObject);
                }));
            }
        }

        /// <summary>
        /// Waits one frame so that the Play call has taken effect, then polls layer 0 each frame
        /// until normalizedTime reaches 1 before running the optional action.
        /// </summary>
        public static IEnumerator coYieldAniFinish(Animator ani, string aniName, Action action)
        {
            yield return null;
            var stateinfo = ani.GetCurrentAnimatorStateInfo(0);
            while (stateinfo.normalizedTime < 1)
            {
                stateinfo = ani.GetCurrentAnimatorStateInfo(0);
                yield return null;
            }

           action?.Invoke();
        }

        public void ui_btnShowLikeWindow()
        {
            _aniInit.speed = 3;
            _aniInit.Play("hide");
            
            // Once the initial view has hidden, the like view becomes current, shows the reward
            // amount and plays its show clip.
            StartCoroutine(coYieldAniFinish(_aniInit, "hide", () =>
            {
                // Unity's null check skips the view if it has already been destroyed.
                if (_viewInit)
                {
                    _viewInit.gameObject.SetActive(false);
                }

                _curAni = _aniLike;
                _curView = _viewLike;
                _textLikeNum.textSet(Vals.Inst._exVals._reviewGuideAwardGem.ToString());
                _curView.gameObject.SetActive(true);
                    
                _curAni.speed = 3;
                _curAni.Play("show");
            }));
        }

        /// <summary>
        /// Shows a loading screen lock and sets isUrlLinkLock. The URL opens after a 0.1 delay, and
        /// the lock switches to the blinking message style after 2.
        /// </summary>
        private void openUrl(string url)
        {
            Game_GlbFunc.screenLock(("ui_loading".local()));
            Game_SaveLoad.isUrlLinkLock = true;
            CommonCode.Ex.delayCallAbsLite(2, () => { Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink); });
            CommonCode.Ex.delayCallAbsLite(0.1f, () => { Application.OpenURL(url); });
        }
        
        /// <summary>
        /// Picks the review page link from VersionConfigs based on the current build version.
        /// </summary>
        private string getUrl()
        {
            VersionConfigs data = VersionConfigs.Instance;
            if (Vals.Inst._versionType._curVersion == versionType.GooglePlay)
            {
                return data.URL_Android;
            }
            else if (Vals.Inst._versionType._curVersion == versionType.CN_TapTap)
            {
                return data.URL_TapTap;
            }
            else if (Vals.Inst._versionType._curVersion == versionType.GB_TapTap)
            {
                return data.URL_GB_TapTap;
            }
            else if (Vals.Inst._versionType._curVersion == versionType.OneStoreKR) {
                return data.URL_OneStore;
            }
            else
            {
                return data.URL_TapTap;    // 未添加商店id  先直接调用tap评论版本
            }
        }

        public void ui_btnShare()
        {
            if (isClick)
            {
                return;
            }

            isClick = true;

            openUrl(getUrl());
            
            // coShare waits one real second and then waits for _curAni's current state to finish;
            // it does not play a hide clip itself.
            StartCoroutine(coShare());
        }

        public IEnumerator coShare()
        {
            yield return new WaitForSecondsRealtime(1f);
            StartCoroutine(coYieldAniFinish(_curAni, "hide", () =>
            {
                // Outside a level, or without a player, the callback returns before the reward and
                // the destroy, so the prompt stays open.
                if (!Game_Level.rIsInLevel)
                {
                    return;
                }

                var role = Game_Level.rwInst.rPlayer;
                if (role == null)
                {
                    return;
                }

                GivingAward();
                
                int goldNum = Game_SaveLoad.rwGem;
                // This is the gem balance before the award, so the drop animates from the old
                // balance to the new one. For example, 150 after an award of 50 animates from 100.
                int goldCurNum = goldNum - Vals.Inst._exVals._reviewGuideAwardGem;
                
                Game_Event.dropGoldGemCoin(role, 1, goldCurNum, goldNum, 16, 0f, 0.1f, 2f, 16f);
                
                var worldPos = role.rTrans.position;
                Game_ExFunc.instFx(Vals.Inst._lightGiftItem.loaded, worldPos);
                CommonCode.Ex_GameObject.safeDestory(gameObject);
            }));
        }

        public void ui_inputEnd()
        {
            // The placeholder shows only while the input text is empty.
            _inputPlaceholder.gameObject.SetActive(_inputMsg.text.isNull());
        }

        public void ui_btnShowDissWindow()
        {
            _aniInit.speed = 3;
            _aniInit.Play("hide");
            
            StartCoroutine(coYieldAniFinish(_aniInit, "hide", () =>
            {
                if (_viewInit)
                {
                    _viewInit.gameObject.SetActive(false);
                }

                _curAni = _aniDiss;
                _curView = _viewDiss;
                _textDissNum.textSet(Vals.Inst._exVals._reviewGuideAwardGem.ToString());
                _curView.gameObject.SetActive(true);
                    
                _curAni.speed = 3;
                _curAni.Play("show");
            }));
        }

        public void ui_btnDiss()
        {
            if (isClick)
            {
                return;
            }
            
            isClick = true;

            // The feedback title combines the build version type and the app version; the body
            // holds the device model and the typed message. The send result is only logged.
            string title = Vals.Inst._versionType._curVersion + ":" + Application.version;
            Debug.Log(title);

            string comment = "机型：" + $"{SystemInfo.deviceModel}" + "，评论：" + _inputMsg.text;
            Debug.Log(comment);
            
            ViewNetDao.Send(title, comment, result =>
            {
                Debug.Log("反馈意见结果：" + result);
            });
            
            // Like coShare, this waits on the current state of the dissatisfied view, then grants
            // the same reward under the same level and player checks.
            StartCoroutine(coYieldAniFinish(_curAni, "hide", () =>
            {
                if (!Game_Level.rIsInLevel)
                {
                    return;
                }

                var role = Game_Level.rwInst.rPlayer;
                if (role == null)
                {
                    return;
                }

                GivingAward();
                
                int goldNum = Game_SaveLoad.rwGem;
                int goldCurNum = goldNum - Vals.Inst._exVals._reviewGuideAwardGem;
                Game_Event.dropGoldGemCoin(role, 1, goldCurNum, goldNum, 16, 0f, 0.1f, 2f, 16f);
                
                var worldPos = role.rTrans.position;
                Game_ExFunc.instFx(Vals.Inst._lightGiftItem.loaded, worldPos);
                CommonCode.Ex_GameObject.safeDestory(gameObject);
            }));
        }
        
        /// <summary>
        /// Marks the guide finished, adds the configured gems, saves, and reports the gems as a
        /// "reviewGuide" gameplay source to analytics.
        /// </summary>
        private void GivingAward()
        {
            Game_SaveLoad.finishReviewGuide();
            Game_SaveLoad.rwGem += (int)Vals.Inst._exVals._reviewGuideAwardGem;
            Game_SaveLoad.save();
            Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, (int)Vals.Inst._exVals._reviewGuideAwardGem, GA_itemType.gamePlay, "reviewGuide");
        }
    }
}
