/*
 * Shows the result panel after an NPC arena fight. onInit reads the arena level's player, opponent
 * and copied player skin. It tints the opponent, parents the skin copy into the panel, plays the
 * win or lose animation and audio, then starts DoWin. DoWin loads the week-end rewards, slides the
 * frame and the player copy in, then runs coShowScore to animate the score text, the level icon
 * and the bar. OpenBox reveals one reward per call, and OnOK grants all rewards, saves and
 * destroys the panel. Both depend on _rewardsList, which DoWin sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;
using Spine.Unity;
using Spine;
using CodeStage.AntiCheat.ObscuredTypes;

namespace JalmeDex
{
    public class Ui_ArenaNpcEndBattle : Ui_Generic
    {
        #region single
        static Ui_ArenaNpcEndBattle _instance;
        /// <summary>
        /// Instantiates the prefab from ResLoader on first access and caches it. Once the object is
        /// destroyed, Unity's overloaded null check makes the next access build a fresh copy.
        /// </summary>
        public static Ui_ArenaNpcEndBattle instance
        {
            get
            {
                if (_instance == null)
                {

                    _instance = GameObject.Instantiate<Ui_ArenaNpcEndBattle>(ResLoader.Load<Ui_ArenaNpcEndBattle>("ui/Ui_ArenaNpcEndBattle"));
                }
                return _instance;
            }
        }
        public void Show()
        {            
            gameObject.SetActive(true);
        }

        #endregion

        #region binder
        [SerializeField] Text _playerName;
        [SerializeField] Text _playerName_1;
        [SerializeField] RectTransform _frameVictory;
        [SerializeField] RectTransform _frameFailed;
        /// <summary>
        /// Index 0 is the start position and index 1 the end position of the slide-in tweens in
        /// DoWin, so each array needs at least two entries.
        /// </summary>
        [SerializeField] Vector3[] _framePos;
        [SerializeField]Vector3[] _playerPos;
        [SerializeField] AnimationCurve _curvePos;
        [SerializeField]RectTransform _playerCopyRect;
        /// <summary>
        /// This local scale is applied to the skin copy after it is reparented under
        /// _playerCopyRect.
        /// </summary>
        [SerializeField]Vector3 _copyScale = new Vector3(200, 200, 200);
        [SerializeField]
        Color _colorWin;
        [SerializeField]
        Color _colorLose;
        [SerializeField]
        Image _icArenaLv;
        [SerializeField]
        Text _arenaScore;
        [SerializeField]
        Image _arenaScoreBar;
        [SerializeField]
        Text _addScore;
        [SerializeField]
        Text _minusScore;
        /// <summary>
        /// These Spine animation names are looped on the skin copy, one on a win and the other on a
        /// loss.
        /// </summary>
        [SerializeField]
        string _playerAniWin =          "shengli_xh";
        [SerializeField]
        string _playerAniLose =         "shibai_xh";

        [SerializeField]
        GameObject _btnOk ;
        #endregion

        /// <summary>
        /// This is the horizontal spacing between revealed rewards; OpenBox centres the whole row
        /// around zero.
        /// </summary>
        public float rewardWidth = 300f;

        public float rewardFlyTime = 0.5f;

        /// <summary>
        /// This template is cloned once per reward in OpenBox, and Start hides the template itself.
        /// </summary>
        public Ui_AreanWeekNpcRewardItem rewardPre;
        public RectTransform  rewardsRoot;
        public SkeletonAnimation boxAni;
        public Text itemCountTxt;
        public RectTransform rewardFromP;
        public AnimationCurve rewardFlyPathCure;
        public AnimationCurve rewardFlyScaleCure;
        /// <summary>
        /// Holds the clones made by OpenBox. DoWin destroys and clears them first, so a rerun does
        /// not stack old rewards.
        /// </summary>
        List<Ui_AreanWeekNpcRewardItem> _nowRewardItems = new List<Ui_AreanWeekNpcRewardItem>();

        /// <summary>
        /// Index of the next reward OpenBox reveals. DoWin resets it to 0, and it also drives the
        /// remaining-count text.
        /// </summary>
        int _nextShowRewardIndex = 0;
        List<ArenaWeekEndRewardItem> _rewardsList;
        void Start()
        {
            rewardPre.gameObject.SetActive(false);
        }

        GameObject _fx;
        ExSpine_RtSkinChange _ani;
        string _boneName;
        void Update()
        {
            if (_fx == null) return;

            Spine.Bone bone = _ani.rSkAni.Skeleton.FindBone(_boneName);
            var boneWorld = new UnityEngine.Vector3(bone.WorldX, bone.WorldY ,0);
        }

        /// <summary>
        /// Hides the frames, score deltas, OK button and nameplates here, so that DoWin and
        /// coShowScore can reveal them in sequence.
        /// </summary>
        protected override void onInit()
        {
            _frameVictory.gameObject.to( false);
            _frameFailed.gameObject.to( false);
            _addScore.gameObject.to(false);
            _minusScore.gameObject.to(false);
            _btnOk.gameObject.to(false);
            _playerCopyRect.anchoredPosition3D = _playerPos[0];
            var level = Game_Level.rwInst as Game_Level_Arena;
            var player = level.rPlayer;            
            var infoC = level.rCopyPlayerSkin;
            var vsRole = level.rVsRole;


            // rIsAlive decides win or lose for the audio, the tint, the skin animation and, later,
            // the score direction in coShowScore.
            if (player.rIsAlive)
            {
                Ex.fmod_play("",Vals_Audio.Inst["onLevelVictory"]);
                var aud = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleWin"]);
                Ex.fmod_play("", aud);
                // Fades the opponent's overlay colour from clear to _colorWin over 0.4 s, eased by
                // _curvePos.
                CommonCode.Ex.fromTo(0, 1, (rate) =>
                {
                    vsRole.wOverlayColor = Color.Lerp(Color.clear, _colorWin, rate);
                }, 0.4f, _curvePos); ;
            }
            else
            {
                var aud = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleLose"]);
                Ex.fmod_play("", aud);
                CommonCode.Ex.fromTo(0, 1, (rate) =>
                {
                    vsRole.wOverlayColor = Color.Lerp(Color.clear, _colorLose, rate);
                }, 0.4f, _curvePos); ;
            }

            // Reparenting and then zeroing rotation and position puts the copy at the rect's
            // origin, so it moves with _playerCopyRect during the slide.
            infoC.transform.parent = _playerCopyRect;
            
            infoC.transform.localEulerAngles = Vector3.zero;
            infoC.transform.localPosition = Vector3.zero;
            infoC.transform.localScale = _copyScale;
            infoC.CheckAndCreateTempSuitSkin();
            infoC.SetSuitAvatarScale(3);
            if (player.rIsAlive)
            {
                // The win animation loops, so its Event handler fires repeatedly. isPlayed lets
                // the whistle sound play only on the first event.
                bool isPlayed = false;
                infoC.PlayAnimation(_playerAniWin,true).Event +=delegate(TrackEntry track,Spine.Event evt) {                    
                    if (isPlayed) return;
                    var aud = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleWhistle"]);
                    Ex.fmod_play("", aud);
                    isPlayed = true;

                };
            }
            else
            {
                infoC.PlayAnimation(_playerAniLose, true);
            }
            // The avatar and its UI effects get the same sorting order, so they draw at the same
            // layer.
            infoC.SetSortingOrder(51);
            infoC.SetSuitAvatarUIFxSortingOrder(51);
            infoC.setShader("Spine/Skeleton", true);

            // Falls back to localized default names when the level's names fail the isNotNull
            // check.
            CommonCode.Ex.textSet(_playerName, CommonCode.Ex.isNotNull(level.rPlayerName) ? level.rPlayerName : CommonCode.Ex.local("you"), null);
            CommonCode.Ex.textSet(_playerName_1, CommonCode.Ex.isNotNull(level.rVsRoleName) ? level.rVsRoleName : CommonCode.Ex.local("otherPlayer"), null);
            _playerName.transform.parent.gameObject.to(false);
            _playerName_1.transform.parent.gameObject.to(false);
            // Stored for Update, which looks up _boneName on this skin each frame while _fx is
            // set.
            _ani = infoC;
            StartCoroutine(DoWin());
        }

         void TestWin()
        {
            StopAllCoroutines();
            StartCoroutine(DoWin());
        }
        IEnumerator DoWin()
        {
            Game_Level_Arena level = Game_Level.rwInst as Game_Level_Arena;
            Game_Role player = level.rPlayer;

            foreach (var rItem in _nowRewardItems)
            {
                GameObject.Destroy(rItem.gameObject);
            }
            _nowRewardItems.Clear();
            // The arena data is chosen through randArenaId of the saved map level, and the rewards
            // come from its _weekEnd._rewards.
            Data_Arena _dataArena = Data_Arena.getPfb(Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv));

            _rewardsList = _dataArena._weekEnd._rewards;
            _nextShowRewardIndex = 0;

            // With no rewards the box stays hidden and OK appears at once. Otherwise the box shows
            // the count and OK stays hidden until OpenBox empties the box.
            if (_rewardsList.Count == 0)
            {
                boxAni.gameObject.SetActive(false);
                _btnOk.gameObject.SetActive(true);
            }
            else
            {
                boxAni.gameObject.SetActive(true);
                itemCountTxt.text = _rewardsList.Count.ToString();
                _btnOk.SetActive(false);
                // Waits one frame after activating the box before starting its idle loop
                // animation.
                yield return null;

                boxAni.PlayAnimation("youbao_xh", true);
            }

            _frameVictory.anchoredPosition3D = _framePos[0];

            _frameVictory.gameObject.to(true);
            // The frame tween is not awaited, so it runs alongside the next steps. `if (this)`
            // stops it from touching the panel after it has been destroyed.
            CommonCode.Ex.fromTo(0, 1, (rate) => {
                if (this)
                {
                    if (_frameVictory != null)
                    {
                        _frameVictory.anchoredPosition3D = Vector3.Lerp(_framePos[0], _framePos[1], rate);
                    }
                }

            }, 0.4f, _curvePos);

            yield return CommonCode.Ex.waitAbs(0.2f);

            // This slide is awaited, so the nameplates and score only appear after the player copy
            // reaches _playerPos[1].
            yield return CommonCode.Ex.fromTo(0, 1, (rate) => {
                if (_playerCopyRect != null)
                {
                    _playerCopyRect.anchoredPosition3D = Vector3.Lerp(_playerPos[0], _playerPos[1], rate);
                }

            }, 0.4f, _curvePos);


            yield return CommonCode.Ex.waitAbs(0.4f);

            _playerName.transform.parent.gameObject.to(true);
            _playerName_1.transform.parent.gameObject.to(true);
            yield return coShowScore(player);
        }
        /// <summary>
        /// Rebuilds the pre-battle score by subtracting the fixed gain or loss from the saved
        /// score. It then compares the level indices before and after and plays one of three
        /// animations: same level, level up or level down.
        /// </summary>
        IEnumerator coShowScore(Game_Role player)
        {
            int oldScore = 0;
            int newScore = Game_SaveLoad.rwArenaScore;
            if (newScore == Game_SaveLoad.rOldArenaScore)
            {                
                //note：表示本次没能改变玩家积分，而且界面上原本也显示clear-0                
                CommonCode.Ex.textSet(_arenaScore, 0.ToString(), null);
                _arenaScoreBar.fillAmount = 0f;
                yield return null;
                yield break;
            }

            //改变界面的初始显示数值为上次的积分
            if (player.rIsAlive)
            {
                var curArenaId = Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv);
                var exScore = (int)Data_Arena.getPfb(curArenaId)._weekEnd._npcWinScore;
                // Example: newScore 150 and _npcWinScore 30 give oldScore 120, and "+30" is shown.
                oldScore = newScore - exScore;

                CommonCode.Ex.textSet(_addScore, "+" + exScore, null);
                _addScore.gameObject.to(true);
                Ex.fmod_play("", Vals_Audio.Inst["onArenaScoreAdd"]);
            }
            else
            {
                // On a loss the old score is the current score plus... more precisely, it is
                // newScore minus _arenaLoseScore, and the minus label shows that value with no
                // sign added.
                oldScore = newScore - (int)Vals.Inst._exVals._arenaLoseScore;
                CommonCode.Ex.textSet(_minusScore, "" + Vals.Inst._exVals._arenaLoseScore, null);
                _minusScore.gameObject.to(true);
                Ex.fmod_play("", Vals_Audio.Inst["onArenaScoreDec"]);
            }
            CommonCode.Ex.textSet(_arenaScore, "" + oldScore, null);            

            //设置当前显示星级的图标
            var iconIndexFrom = Vals.Inst.getArenaLv(oldScore);
            // _arenaLvIcon[0] is passed to getVal as the fallback sprite for the level index.
            _icArenaLv.sprite = CommonCode.Ex.getVal(Vals.Inst._arenaLvIcon, iconIndexFrom, Vals.Inst._arenaLvIcon[0]);
            
            var iconIndexTo = Vals.Inst.getArenaLv(newScore);            
            #region same lv
            //播放进度条转动
            if (iconIndexTo == iconIndexFrom)
            {
                // At the top level the bar stays full and only the number counts up over 2 s.
                if (iconIndexFrom == Vals.Inst.getArenaLvMax())
                {
                    _arenaScoreBar.fillAmount = 1;

                    yield return CommonCode.Ex.fromTo_raw(0f, 1, (rate) => {
                        CommonCode.Ex.textSet(_arenaScore, ((int)(Mathf.Lerp(oldScore, newScore, rate))).ToString(), null);
                    }, 2, Vals.Inst._curves._roleRotCurve);
                }
                else
                {
                    // _arenaLv[i-1] and _arenaLv[i] are the lower and upper bounds of level i's
                    // band, and level 0 starts at 0.
                    ObscuredInt start = iconIndexFrom > 0 ? Vals.Inst._exVals._arenaLv[iconIndexFrom - 1] : 0;
                    ObscuredInt end = Vals.Inst._exVals._arenaLv[iconIndexFrom];

                    // Bar fractions are taken inside the band. Example: band 100–200, old 120 and
                    // new 170 give startRate 0.2 and endRate 0.7.
                    var startRate = (oldScore - (int)start) * 1f / ((int)end - (int)start);
                    var endRate = (newScore - (int)start) * 1f / ((int)end - (int)start);
                    yield return CommonCode.Ex.fromTo_raw(0f, 1, (rate) => {
                        _arenaScoreBar.fillAmount = Mathf.Lerp(startRate, endRate, rate);
                        CommonCode.Ex.textSet(_arenaScore, ((int)(Mathf.Lerp(oldScore, newScore, rate))).ToString(), null);
                    }, 2, Vals.Inst._curves._roleRotCurve);
                }
            }
            #endregion
            #region lv + 1
            else if (iconIndexTo > iconIndexFrom)
            {
                // Level up runs in two phases. First the bar fills from the old fraction to 1
                // while the number climbs to maxVal. Example: band 100–200 with old 180 gives
                // startRate 0.8.
                ObscuredInt minVal = iconIndexFrom > 0 ? Vals.Inst._exVals._arenaLv[iconIndexFrom - 1] : 0;
                ObscuredInt maxVal = Vals.Inst._exVals._arenaLv[iconIndexFrom];
                var startRate = (oldScore - (int)minVal) * 1f / ((int)maxVal - (int)minVal);


                yield return CommonCode.Ex.fromTo_raw(
                    0, 1,
                    (rate) => {
                        CommonCode.Ex.textSet(_arenaScore, ((int)(Mathf.Lerp(oldScore, (int)maxVal, rate))).ToString(), null);
                        _arenaScoreBar.fillAmount = Mathf.Lerp(startRate, 1, rate);
                    }, 0.5f);

                // The icon switches between the two phases, after the old band is full.
                _icArenaLv.sprite = CommonCode.Ex.getVal(Vals.Inst._arenaLvIcon, iconIndexTo, Vals.Inst._arenaLvIcon[0]);

                if (iconIndexTo == Vals.Inst.getArenaLvMax())
                {
                    _arenaScoreBar.fillAmount = 1;

                    yield return CommonCode.Ex.fromTo_raw(
                        0, 1,
                        (rate) => {
                            CommonCode.Ex.textSet(_arenaScore, ((int)(Mathf.Lerp((int)maxVal, newScore, rate))).ToString(), null);
                        }, 1.5f, Vals.Inst._curves._roleRotCurve);
                }
                else
                {
                    // Second phase: the bar refills from 0 within the new band. Example: maxVal
                    // 200, newMaxVal 300 and new 250 give endRate 0.5.
                    ObscuredInt newMaxVal = Vals.Inst._exVals._arenaLv[iconIndexTo];
                    var endRate = (newScore - (int)maxVal) * 1f / ((int)newMaxVal - (int)maxVal);
                    _arenaScoreBar.fillAmount = 0;

                    yield return CommonCode.Ex.fromTo_raw(
                        0, 1,
                        (rate) => {
                            _arenaScoreBar.fillAmount = Mathf.Lerp(0, endRate, rate);
                            CommonCode.Ex.textSet(_arenaScore, ((int)(Mathf.Lerp((int)maxVal, newScore, rate))).ToString(), null);
                        }, 1.5f, Vals.Inst._curves._roleRotCurve);
                }
            }
            #endregion
            #region lv - 1
            else
            {
                // Level down: endScore is the top of the new, lower band, and the old band runs
                // from endScore to oldMaxScore. Example: bands 100–200 and 200–300, old 210 gives
                // rate_old_bar 0.1.
                ObscuredInt endScore = Vals.Inst._exVals._arenaLv[iconIndexTo];
                ObscuredInt oldMaxScore = iconIndexFrom != Vals.Inst.getArenaLvMax() ? Vals.Inst._exVals._arenaLv[iconIndexFrom] : (ObscuredInt)Game_SaveLoad.rwArenaScore;

                var rate_old_bar = (oldScore - (int)endScore) * 1f / ((int)oldMaxScore - (int)endScore);


                // If the old level was the top one, the bar is held full while the number drops.
                // Otherwise the bar drains from rate_old_bar to 0.
                if (iconIndexFrom == Vals.Inst.getArenaLvMax())
                {
                    _arenaScoreBar.fillAmount = 1f;
                    yield return CommonCode.Ex.fromTo_raw(0f, 1, (rate) => {
                        CommonCode.Ex.textSet(_arenaScore, ((int)(Mathf.Lerp(oldScore, (int)endScore, rate))).ToString(), null);
                    }, 0.5f, Vals.Inst._curves._roleRotCurve);
                }
                else
                {
                    yield return CommonCode.Ex.fromTo_raw(
                    0, 1,
                    (rate) => {
                        CommonCode.Ex.textSet(_arenaScore, ((int)(Mathf.Lerp(oldScore, (int)endScore, rate))).ToString(), null);
                        _arenaScoreBar.fillAmount = Mathf.Lerp(rate_old_bar, 0, rate);


                    }, 0.5f);
                }



                _icArenaLv.sprite = CommonCode.Ex.getVal(Vals.Inst._arenaLvIcon, iconIndexTo, Vals.Inst._arenaLvIcon[0]);
                ObscuredInt oldStartScore = iconIndexTo > 0 ? Vals.Inst._exVals._arenaLv[iconIndexTo - 1] : 0;

                // Continuing the example, new 190 in band 100–200 gives rateNew 0.9, so the bar
                // falls from 1 to 0.9 while the number goes from 200 to 190.
                var rateNew = (newScore - (int)oldStartScore) * 1f / ((int)endScore - (int)oldStartScore);

                _arenaScoreBar.fillAmount = 1f;
                yield return CommonCode.Ex.fromTo_raw(
                        0, 1,
                        (rate) => {
                            CommonCode.Ex.textSet(_arenaScore, ((int)(Mathf.Lerp((int)endScore, newScore, rate))).ToString(), null);
                            _arenaScoreBar.fillAmount = Mathf.Lerp(1, rateNew, rate);
                        }, 1.5f, Vals.Inst._curves._roleRotCurve);
            }
            #endregion

            yield return null;
        }
        /// <summary>
        /// Each call reveals the next reward. It clones the template, flies it from rewardFromP
        /// along an arc to its slot while scaling it from 0 to 1, and updates the remaining count.
        /// </summary>
        public void OpenBox()
        {
            if (_nextShowRewardIndex < _rewardsList.Count)
            {
                var data = _rewardsList[_nextShowRewardIndex];
                var nowObj = Instantiate(rewardPre, rewardPre.transform.parent);
                nowObj.gameObject.SetActive(true);
                nowObj.Show(data);

                // Centres the row of rewards. Example: with 3 rewards and rewardWidth 300, indices
                // 0, 1 and 2 land at -300, 0 and 300.
                float toAnchor = (_nextShowRewardIndex - (_rewardsList.Count-1) * 0.5f) * rewardWidth;

                var toP = new Vector3(toAnchor, 0,0);
                var fromP = rewardFromP.localPosition;
                // The path's midpoint is raised 100 units above the straight line, so the reward
                // travels in an arc.
                var middleP = (toP + fromP) * 0.5f;
                middleP.y += 100;
                var nowRectTr = nowObj.transform as RectTransform;


                nowRectTr.localPosition = fromP;
                _nowRewardItems.Add(nowObj);
                nowRectTr.DOLocalPath(new Vector3[] { fromP, middleP, toP },rewardFlyTime,DG.Tweening.PathType.Linear).SetEase(rewardFlyPathCure);
                nowRectTr.localScale = Vector3.zero;
                nowRectTr.DOScale(1,rewardFlyTime).SetEase(rewardFlyScaleCure);
                Ex.fmod_play("", Vals_Audio.Inst["onUiBossChestOpen"]);
                _nextShowRewardIndex++;

                itemCountTxt.text = (_rewardsList.Count - _nextShowRewardIndex).ToString();
                // When the open animation ends, the box either plays its empty animation and is
                // then hidden with OK shown, or, if rewards remain, returns to its idle loop.
                boxAni.PlayAnimation("youbao_cf", false,()=> {
                    if (_nextShowRewardIndex >= _rewardsList.Count)
                    {
                        boxAni.PlayAnimation("kong_tc", false, () => {
                            boxAni.gameObject.SetActive(false);
                            _btnOk.gameObject.SetActive(true);
                        });

                    }
                    else
                    {
                        boxAni.PlayAnimation("youbao_xh", true);
                    }


                });

            }
            else
            {
                // An empty reward list still ends with the box hidden and OK shown. Calls made
                // after every reward is revealed do nothing.
                if (_rewardsList.Count == 0)
                {
                    Debug.LogError("NPC挑战奖励不能为空");

                    boxAni.PlayAnimation("kong_tc", false, () => {
                        boxAni.gameObject.SetActive(false);
                        _btnOk.gameObject.SetActive(true);
                    });

                }
            }
        }
        /// <summary>
        /// Adds each reward to the save _count times, one unit per call. Rune items are added as a
        /// single string from genNewRune, reused for every unit. Items of type equip are not added
        /// here. Ends by saving and destroying the panel.
        /// </summary>
        public void OnOK()
        {
            for (int i = 0; i < _rewardsList.Count; i++)
            {
                var data = _rewardsList[i];
                var it = data._item.loaded.GetComponent<Game_Item>();
                if (it.rType != eItemType.equip)
                {
                    if (it.rType == eItemType.rune)
                    {
                        string rune = Game_ItemRune.genNewRune(it.name, 1);
                        for (int j = 0; j < data._count; j++)
                        {
                            Game_SaveLoad.addItem(rune, 1);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < data._count; j++)
                        {
                            Game_SaveLoad.addItem(it.name, 1);
                        }
                    }
                }
            }
            Game_SaveLoad.save();


            ui_destroy();
        }
    }
}
