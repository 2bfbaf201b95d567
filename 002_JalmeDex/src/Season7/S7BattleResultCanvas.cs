/*
 * Shows the S7 battle result. Show stores the data, counts the battle as a win only when every
 * position was won, prepares a player skin copy and starts DoShow. DoShow slides the panel in,
 * greys out one star slot per position and calls RoleAppear. When a level instance exists,
 * RoleAppear poses and animates the copy and, for non-training battles, starts DoFinishBattle in
 * parallel. DoShow then flies killCount+spaceCount stars into the slots. The OK button appears
 * only once _hasSaveSuccess is true. Hide stops all work, kills tweens, and destroys the copy and
 * the canvas before calling back.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season7
{
    /// <summary>
    /// 战斗结果
    /// </summary>
    public class S7BattleResultData
    {
        /// <summary>
        /// Compared with totalPosCount in Show: 3 of 3 is a win, 2 of 3 a loss.
        /// </summary>
        public int winCount;
        /// <summary>
        /// Number of star slots shown in DoShow.
        /// </summary>
        public int totalPosCount;
        public bool isTrain;//是否是训练
        public int pointIndex;//关卡index
        public int killCount;//击杀部队数量
        public int spaceCount;//剩余血量空格数量
    }

    /// <summary>
    /// s7战斗结果界面
    /// </summary>
    [Path("Canvas_S7/S7BattleResultCanvas", true, true)]
    public class S7BattleResultCanvas : AComCanvas<S7BattleResultCanvas>
    {
        /// <summary>
        /// Hidden when the current level is a Game_Level_S7, shown otherwise.
        /// </summary>
        public GameObject maskRoot;
        System.Action _onHide;
        bool _win;
        S7BattleResultData _battleData;
        public Image headIconImg;
        public S7BattleResultGuide guide;
        public Transform guidePos;

        public Image expBar;
        public Text titleTxt;
        public Text nextExpTxt;
        public RectTransform winRoot;
        public RectTransform failRoot;
        public RectTransform panelRoot;
        /// <summary>
        /// The panel jumps to the hide position and tweens to the show position over 0.3.
        /// </summary>
        public Vector2 panelRootHidePos;
        public Vector2 panelRootshowPos;
        public Text playerName;
        public int roleSortingOrder = 51;
        /// <summary>
        /// Uniform local scale given to the copied skin after it is parented under roleRoot.
        /// </summary>
        public float roleScale = 160;
        public Text scoreTxt;
        public Text addScoreTxt;
        public Text addExpTxt;
        public RectTransform roleRoot;
        /// <summary>
        /// Duration of roleRoot's path tween; DoShow waits this long in real time before dropping
        /// stars.
        /// </summary>
        public float roleAppearTime = .5f;
        public AnimationCurve rolePosCure;
        /// <summary>
        /// Their local positions become the path points roleRoot follows in RoleAppear.
        /// </summary>
        public List<Transform> rolePosList = new List<Transform>();
        [SerializeField] string _playerAniWin = "shengli_xh";
        [SerializeField] string _playerAniLose = "shibai_xh";
        public Vector3 okBttHidePos;
        public Vector3 okBttShowPos;
        public float okBttShowTime = .3f;
        public RectTransform okBtt;
        private JalmeDex.ExSpine_RtSkinChange _playerSkin;

        //星星
        public RectTransform flyStarPre;
        public Vector3 flyStarFromAngle = new Vector3(0, 0, -180);
        public Vector3 flyStarToAngle;
        /// <summary>
        /// A random x in this range is added to the path midpoint to bend each star's flight.
        /// </summary>
        public Vector2 flyStarXOffSet = new Vector2(100, 200);
        public float flyStarTime = .3f;
        public float flyStarInterval = .1f;
        public float dropStarDelay;
        public AnimationCurve starFlyCure;
        public GameObject flyStarHitEffectPre;
        /// <summary>
        /// DropStar indexes this array from 0 up to killCount+spaceCount-1, so that sum has to stay
        /// within its length.
        /// </summary>
        public Image[] stars = new Image[5];
        /// <summary>
        /// Tint of an empty slot; a slot turns white when a star lands on it.
        /// </summary>
        public Color noStarColor;

        //震动
        public Vector3 shakeDir = new Vector3(10, 10, 0);
        public float shakeTime = .5f;
        public float shakeStrength = 10;
        public int shakeStr = 10;
        public float shakeE = 1;

        //test
        public int testStarCount = 3;
        public int testStarTotalCount = 5;

        /// <summary>
        /// Keeps pointIndex and isTrain from the last shown battle, so a replay of a non-training
        /// battle runs DoFinishBattle again. killCount is set only when an earlier battle exists.
        /// </summary>
        void Test()
        {
            S7BattleResultData data = new S7BattleResultData();
            data.winCount = testStarCount;
            data.totalPosCount = testStarTotalCount;
            if (_battleData != null)
            {
                data.pointIndex = _battleData.pointIndex;
                data.isTrain = _battleData.isTrain;
                data.killCount = testStarCount;
            }
            Show(data, _onHide);
        }

        /// <summary>
        /// The templates are hidden so that only the clones made per star or per hit appear.
        /// </summary>
        void Start()
        {
            flyStarPre.gameObject.SetActive(false);
            flyStarHitEffectPre.gameObject.SetActive(false);
        }

        void PlayStarHitEffectAtPos(Vector3 pos)
        {
            var effect = Instantiate(flyStarHitEffectPre, flyStarHitEffectPre.transform.parent);
            effect.transform.localPosition = pos;
            effect.gameObject.SetActive(true);
            // The clone is queued for destruction through fixedDelayCall with 2.
            CommonCode.Ex.fixedDelayCall(this, 2, () => { Destroy(effect); });
        }

        public void Show(S7BattleResultData battleData, Action onHide)
        {
            if(Game_Level.rwInst is Game_Level_S7)
            {
                maskRoot.SetActive(false);
            }
            else
            {
                maskRoot.SetActive(true);
            }
            // Reset so the OK button waits again for this battle's save.
            _hasSaveSuccess = false;
            _win = false;
            _battleData = battleData;
            if (_battleData.winCount == _battleData.totalPosCount)
            {
                _win = true;
            }
            _onHide = onHide;
            addScoreTxt.gameObject.SetActive(false);
            addExpTxt.gameObject.SetActive(false);
            gameObject.SetActive(true);
            // Must run before DoShow, because RoleAppear uses _copyPlayerSkin without a null
            // check.
            CopyPlayers();
            JalmeDex.Ui_ChangeHead.ApplyHeadToImage(headIconImg);
            StartCoroutine(DoShow());
        }

        IEnumerator DoShow()
        {
            okBtt.gameObject.SetActive(false);
            if (_win)
            {
                winRoot.gameObject.SetActive(true);
                failRoot.gameObject.SetActive(false);
            }
            else
            {
                winRoot.gameObject.SetActive(false);
                failRoot.gameObject.SetActive(true);
            }
            panelRoot.anchoredPosition = panelRootHidePos;
            panelRoot.DOAnchorPos(panelRootshowPos, .3f).UseCustomTimeScale();
            //显示发射的星星
            int starCount = _battleData.totalPosCount;
            for (int i = 0; i < stars.Length; i++)
            {
                if(i < starCount)
                {
                    stars[i].gameObject.SetActive(true);
                    stars[i].color = noStarColor;
                }
                else
                {
                    stars[i].gameObject.SetActive(false);
                }
            }

            RoleAppear();

            // Real-time waits keep the sequence moving even when the game time scale is near zero.
            yield return new WaitForSecondsRealtime(roleAppearTime);

            //出现元素根据击杀数量分发
            yield return DropStar();

            // Polls each frame. The flag is set at once for training, or after the server finish
            // call and the info reload both succeed.
            while (!_hasSaveSuccess)
            {
                yield return null;
            }
            yield return ShowOkBtt();

        }

        IEnumerator ShowOkBtt()
        {
            guide.GuidEnter(null);
            okBtt.gameObject.SetActive(true);
            okBtt.anchoredPosition = okBttHidePos;
            okBtt.DOAnchorPos(okBttShowPos, okBttShowTime).UseCustomTimeScale();
            yield return new WaitForSecondsRealtime(okBttShowTime);
        }

        /// <summary>
        /// Example with killCount 2 and spaceCount 1: three stars launch flyStarInterval apart and
        /// land in slots 0, 1 and 2. Each one follows a three-point local path and spins from
        /// flyStarFromAngle to flyStarToAngle over flyStarTime.
        /// </summary>
        IEnumerator DropStar()
        {
            yield return new WaitForSecondsRealtime(dropStarDelay);
            RectTransform shakeRoot;
            if (_win)
            {
                shakeRoot = winRoot;
            }
            else
            {
                shakeRoot = failRoot;
            }
            for (int i = 0; i < _battleData.killCount + _battleData.spaceCount; i++)
            {
                var from = flyStarPre.transform.localPosition;
                Vector3 globalPos = stars[i].transform.position;
                // DOLocalPath works in local coordinates, so the slot's world position is
                // converted into the template parent's space.
                var to = flyStarPre.transform.parent.InverseTransformPoint(globalPos);
                var heightPos = (from + to) * .5f;
                heightPos.x += UnityEngine.Random.Range(flyStarXOffSet.x, flyStarXOffSet.y);
                var path = new Vector3[] { from, heightPos, to };
                var flyStar = Instantiate(flyStarPre, flyStarPre.transform.parent);
                flyStar.gameObject.SetActive(true);
                // C# shares one for-loop variable across iterations, so the completion callback
                // captures this copy instead of i.
                var tempIndex = i;
                // Tracked so that Hide can kill tweens on stars still flying; each star is removed
                // when it lands.
                _flyStars.Add(flyStar);
                //发射完成
                flyStar.transform.DOLocalPath(path, flyStarTime).SetEase(starFlyCure).
                    OnComplete(() =>
                    {
                        PlayStarHitEffectAtPos(flyStar.transform.localPosition);
                        Destroy(flyStar.gameObject);
                        //让目标值是星星
                        stars[tempIndex].color = Color.white;
                        shakeRoot.DOPunchPosition(shakeDir, shakeTime, shakeStr, shakeE).UseCustomTimeScale();
                        _flyStars.Remove(flyStar);
                        flyStar.DOKill();
                    }).UseCustomTimeScale();
                flyStar.transform.localEulerAngles = flyStarFromAngle;
                float ratio = 0;
                Tweener tw = null;
                tw = DOTween.To(() => ratio, (value) =>
                {
                    ratio = value;
                    var ag = Vector3.Lerp(flyStarFromAngle, flyStarToAngle, ratio);
                    // Once the star is destroyed on landing, Unity's null check makes the rotation
                    // setter skip it.
                    if (flyStar != null)
                    {
                        flyStar.transform.localEulerAngles = ag;
                    }

                }, 1, flyStarTime).UseCustomTimeScale();
                _starTws.Add(tw);
                yield return new WaitForSecondsRealtime(flyStarInterval);
            }
        }

        /// <summary>
        /// Gate for the OK button, checked every frame by DoShow.
        /// </summary>
        bool _hasSaveSuccess;
        /// <summary>
        /// A tempCode of -1 means no reply yet. Code 0 goes on to DoLoadNewInfo. Any other code
        /// shows a retry box, and after a retry the coroutine reruns itself with hasLoading true so
        /// the screen is locked meanwhile.
        /// </summary>
        IEnumerator DoFinishBattle(bool hasLoading = false)
        {
            okBtt.gameObject.SetActive(false);
            if (hasLoading)
            {
                // The lock is released by DoLoadNewInfo after a successful reload.
                Game_GlbFunc.screenLock("ui_loading");
            }
            int tempCode = -1;
            int killCount = _battleData.killCount;
            S7Dao.FinishBattle(_battleData.pointIndex, killCount, _battleData.spaceCount, (code, startCount) =>
            {
                tempCode = code;
            });
            while (tempCode < 0)
            {
                yield return null;
            }
            if (tempCode == 0)
            {
                yield return DoLoadNewInfo();
            }
            else
            {
                //显示失败，点击刷新
                Debug.Log($@"完成s7战斗失败:" + tempCode);
                bool bRetry = false;
                Game_ExFunc.popMsgBox("error", "s7_error_msgBox_finishBattle", "retry", true, () =>
                {
                    bRetry = true;
                }, null, 0, TextAnchor.UpperLeft, 1);
                while (!bRetry)
                {
                    yield return null;
                }
                yield return DoFinishBattle(true);
            }
        }

        /// <summary>
        /// Reloads the player's member info. On success it redraws the score and exp and shows the
        /// gains against the values saved in RoleAppear, for example an old score of 120 and a new
        /// one of 150 shows "+30". It then unlocks the screen and opens the OK gate. On failure it
        /// retries through a message box, like DoFinishBattle.
        /// </summary>
        IEnumerator DoLoadNewInfo()
        {
            int tempCode = -1;
            S7Dao.LoadMyMemberInfo((code2) =>
            {
                tempCode = code2;
                if (code2 == 0)
                {
                    var myMemberInfo = S7Data.Data.GetMyMemberInfo();
                    ShowScoreAndExp(myMemberInfo.gangFightScoring, myMemberInfo.titleExp);
                    int addScore = myMemberInfo.gangFightScoring - _oldScore;
                    addScoreTxt.gameObject.SetActive(true);
                    addScoreTxt.text = "+" + addScore;
                    int addExp = myMemberInfo.titleExp - _oldExp;
                    addExpTxt.gameObject.SetActive(true);
                    addExpTxt.text = "+" + addExp;
                }
            });
            while (tempCode < 0)
            {
                yield return null;
            }
            if (tempCode == 0)
            {
                Game_GlbFunc.screenLock("", false);
                _hasSaveSuccess = true;
            }
            else
            {
                Debug.Log($@"完成s7战斗后拉取信息失败:" + tempCode);
                bool bRetry = false;
                Game_ExFunc.popMsgBox("error", "s7_error_msgBox_finishBattle", "retry", true, () =>
                {
                    bRetry = true;
                }, null, 0, TextAnchor.UpperLeft, 1);
                while (!bRetry)
                {
                    yield return null;
                }
                yield return DoLoadNewInfo();
            }
        }

        /// <summary>
        /// Captured in RoleAppear before the finish call, so they hold the pre-battle values.
        /// </summary>
        int _oldScore;
        int _oldExp;
        /// <summary>
        /// The config derives the exp needed for the next level and the bar fill from the total
        /// exp. The text reads, for example, "350/500" when exp is 350 and upExp is 500.
        /// </summary>
        void ShowScoreAndExp(long score, long exp)
        {
            var scoreLable = CommonCode.Ex.local("s7_label_score");
            scoreTxt.text = scoreLable + score;
            S7Config config = SingletonConfig<S7Config>.instance;
            config.CalUserTitleLv(exp, out long upExp, out float barScale);
            var title = config.GetUserTitle(exp);
            titleTxt.text = title;
            expBar.fillAmount = barScale;
            nextExpTxt.text = exp.ToString() + "/" + upExp;
        }

        /// <summary>
        /// Reused across Show calls until Hide destroys whatever object it refers to, including one
        /// taken from the S7 level.
        /// </summary>
        JalmeDex.ExSpine_RtSkinChange _copyPlayerSkin;
        /// <summary>
        /// Creates a level player from the prefab first if none exists. Then it takes the first
        /// available skin: the existing copy, the S7 level's copy, or a new clone of the level
        /// player with its skins, kept inactive until RoleAppear.
        /// </summary>
        void CopyPlayers()
        {
            if (Game_Level.rwInst.rPlayer == null)
            {
                var player_ = UnityEngine.Object.Instantiate(Vals.Inst._pfbPlayer.loaded).GetComponent<Game_Role>();
                Game_Level.rwInst.wPlayer = player_;
                player_.initSkills(false);
                player_.initPlayerSkillsSlot();
                player_.setEquips(Game_SaveLoad.rEquips, true);
                player_.instCdAllSkills();
                player_.setPerks(Game_SaveLoad.getPerks(), true);
            }
            if (_copyPlayerSkin != null) return;
            //把关卡场景的玩家角色直接拿下来用
            if (Game_Level.rwInst is Game_Level_S7)
            {
                Game_Level_S7 s7 = (Game_Level_S7)Game_Level.rwInst;
                _copyPlayerSkin = s7.rCopyPlayerSkin;
            }
            if (_copyPlayerSkin != null) return;

            JalmeDex.Game_Role player;
            JalmeDex.ExSpine_RtSkinChange player2;
            player = Game_Level.rwInst.rPlayer;
            player2 = RoleHelpFun.copyRole(player, "playerCopy", true).GetComponent<JalmeDex.ExSpine_RtSkinChange>();
            _copyPlayerSkin = player2;
            _copyPlayerSkin.AddAllSkins(player.rSkins);
            _copyPlayerSkin.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only when a level instance exists: saves the old score and exp, starts the server save
        /// or opens the gate for training, and poses the copy under roleRoot. It then plays the win
        /// or lose sounds and looping animation. roleRoot always follows the path through
        /// rolePosList.
        /// </summary>
        void RoleAppear()
        {
            if (Game_Level.rwInst != null)
            {
                var myMemberInfo = S7Data.Data.GetMyMemberInfo();
                if (myMemberInfo != null)
                {
                    _oldScore = myMemberInfo.gangFightScoring;
                    _oldExp = myMemberInfo.titleExp;
                    ShowScoreAndExp(myMemberInfo.gangFightScoring, myMemberInfo.titleExp);
                }
                if (!_battleData.isTrain)
                {//拉取结算
                    StartCoroutine(DoFinishBattle());
                }
                else
                {
                    _hasSaveSuccess = true;
                }
                // The live player supplies the audio replacement lookups, while the copy is the
                // one animated.
                var player = Game_Level.rwInst.rPlayer;
                var player2 = _copyPlayerSkin;
                _playerSkin = player2;
                player2.gameObject.SetActive(true);
                player2.transform.parent = roleRoot;
                player2.transform.localEulerAngles = Vector3.zero;
                player2.transform.localPosition = Vector3.zero;
                player2.transform.localScale = Vector3.one * roleScale;
                player2.CheckAndCreateTempSuitSkin();
                if (player2._suitAvatar != null)
                {
                    player2.SetSuitAvatarScale(3);
                }
                player2.SetSortingOrder(roleSortingOrder);
                player2.SetSuitAvatarUIFxSortingOrder(roleSortingOrder);
                player2.setShader("Spine/Skeleton");
                var playerName_ = Game_SaveLoad.rwRoleName;
                this.playerName.textSet(playerName_.isNotNull() ? playerName_ : CommonCode.Ex.local("you"));
                if (_win)
                {
                    JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"], default, null);
                    string whistle = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleWin"]);
                    JalmeDex.Ex.fmod_play("", whistle,default,null);
                    bool isPlayed = false;
                    var track = player2.PlayAnimation(_playerAniWin, true);
                    // The track loops, so isPlayed limits the whistle to the first animation
                    // event.
                    track.Event += (entry, evt) =>
                    {
                        if (isPlayed) return;
                        string sound = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleWhistle"]);
                        JalmeDex.Ex.fmod_play("", sound,default,null);
                        isPlayed = true;
                    };
                }
                else
                {
                    string whistle = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleLose"]);
                    JalmeDex.Ex.fmod_play("", whistle,default,null);
                    player2.PlayAnimation(_playerAniLose, true);
                }
            }

            var pos = new List<Vector3>();
            for (int i = 0; i < rolePosList.Count; i++)
            {
                pos.Add(rolePosList[i].localPosition);
            }
            roleRoot.DOLocalPath(pos.ToArray(), roleAppearTime).
                SetEase(rolePosCure).
                OnComplete(() =>
                {

                }).UseCustomTimeScale();
        }

        /// <summary>
        /// Coroutines stop first so that no pending retry or star launch keeps running. Then the
        /// panel, flying-star and rotation tweens are killed and the copy is destroyed. Unity
        /// defers Destroy to the end of the frame, so the callback still runs before the canvas
        /// disappears.
        /// </summary>
        public void Hide()
        {
            StopAllCoroutines();
            panelRoot.DOKill();
            roleRoot.DOKill();
            okBtt.DOKill();
            winRoot.DOKill();
            failRoot.DOKill();
            foreach (var rect in _flyStars)
            {
                if (rect != null)
                {
                    rect.DOKill();
                }
            }
            foreach (var twt in _starTws)
            {
                if (twt != null)
                {
                    twt.Kill();
                }
            }
            if (_copyPlayerSkin != null)
            {
                Destroy(_copyPlayerSkin.gameObject);
                _copyPlayerSkin = null;
            }
            Destroy(gameObject);
            _onHide?.Invoke();
        }

        private void Update()
        {
            //在timescale小于0.1的时候才可以使用这种方法
            if(_copyPlayerSkin != null && Time.timeScale < .1f)
            {
                float timeScale = Time.timeScale;
                // Example: with timeScale 0.05 and an unscaled delta of 0.016, the skeleton and
                // any suit avatar get an extra 0.0152 of update.
                float deli = (1 - timeScale) * Time.unscaledDeltaTime;
                _copyPlayerSkin.rSkAni.Update(deli);
                if (_copyPlayerSkin._suitAvatar != null)
                {
                    _copyPlayerSkin._suitAvatar._ani.Update(deli);
                }
            }
        }

        /// <summary>
        /// Both lists are filled by DropStar and only used by Hide to kill leftover tweens.
        /// </summary>
        List<RectTransform> _flyStars = new List<RectTransform>();
        List<Tweener> _starTws = new List<Tweener>();
    }
}
