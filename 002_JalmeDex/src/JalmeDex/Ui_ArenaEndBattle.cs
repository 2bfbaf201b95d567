/*
 * Runs the arena result screen. onInit hides the result frames, score deltas and OK button. It
 * plays win or lose audio and fades a colour overlay onto the opponent. It then moves the copied
 * player skin under _playerCopyRect, starts its looping win or lose animation, fills in both names
 * and starts coProc. coProc slides in the result frame, then the player copy, reveals the names
 * and runs coShowScore to completion. Only after that does it show the OK button, so the screen
 * cannot be dismissed mid-animation.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using FMODUnity;
using Spine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using Debug = UnityEngine.Debug;

namespace JalmeDex
{
    public class Ui_ArenaEndBattle : Ui_Generic
    {
        /// <summary>
        /// Local scale given to the copied skin after it is reparented.
        /// </summary>
        [SerializeField]
        Vector3 _copyScale = new Vector3(200, 200, 200);
        [SerializeField]
        string _playerAniWin = "shengli_xh";
        [SerializeField]
        string _playerAniLose = "shibai_xh";

        [SerializeField]
        Text _playerName;
        [SerializeField]
        Text _playerName_1;

        [SerializeField]
        RectTransform _frameVictory;
        [SerializeField]
        RectTransform _frameFailed;

        /// <summary>
        /// Index 0 is the frame's start position and index 1 its end position for the slide in
        /// coProc; _playerPos is used the same way for the player copy.
        /// </summary>
        [SerializeField]
        Vector3[] _framePos;
        [SerializeField]
        Vector3[] _playerPos;

        [SerializeField]
        AnimationCurve _curvePos;

        [SerializeField]
        RectTransform _playerCopyRect;

        [SerializeField]
        Color _colorWin;
        [SerializeField]
        Color _colorLose;

        GameObject _fx;
        string _boneName;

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
        /// Holds the copied skin set in onInit; Update reads its skeleton.
        /// </summary>
        ExSpine_RtSkinChange _ani;

        [SerializeField]
        GameObject _btnOk;

        void Update()
        {
            if (_fx == null)
            {
                return;
            }
            Bone bone = _ani.rSkAni.Skeleton.FindBone(_boneName);
            Vector3 pos = new Vector3(bone.WorldX, bone.WorldY);
        }

        protected override void onInit()
        {
            Ex_GameObject.to(_frameVictory.gameObject, false);
            Ex_GameObject.to(_frameFailed.gameObject, false);
            Ex_GameObject.to(_addScore.gameObject, false);
            Ex_GameObject.to(_minusScore.gameObject, false);
            Ex_GameObject.to(_btnOk, false);
            _playerCopyRect.anchoredPosition3D = _playerPos[0];

            // Assumes the running level is an arena level; the as-cast yields null otherwise and
            // the next line throws.
            var arena = Game_Level.rwInst as Game_Level_Arena;
            var player = arena.rPlayer;
            var Dupkin = arena.rCopyPlayerSkin;
            var vsRole = arena.rVsRole;
            if (player.rIsAlive)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"], Vector3.zero, null);
                var playerStart = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleWin"]);
                Ex.fmod_play("", playerStart, Vector3.zero, null);
                // Tints the opponent from clear to _colorWin over 0.4 seconds along _curvePos; the
                // losing branch does the same with _colorLose.
                CommonCode.Ex.fromTo(0f, 1f, rate =>
                {
                    vsRole.wOverlayColor = Color.Lerp(Color.clear, _colorWin, rate);
                }, 0.4f, _curvePos);
            }
            else
            {
                var playerStart = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleLose"]);
                Ex.fmod_play("", playerStart, Vector3.zero, null);
                CommonCode.Ex.fromTo(0f, 1f, rate =>
                {
                    vsRole.wOverlayColor = Color.Lerp(Color.clear, _colorLose, rate);
                }, 0.4f, _curvePos);
            }
            var playerTrans = Dupkin.transform;
            // Assigning parent keeps the world pose, so the local rotation, position and scale are
            // reset afterwards to sit the copy at the rect's origin.
            playerTrans.parent = _playerCopyRect;
            playerTrans.localEulerAngles = Vector3.zero;
            playerTrans.localPosition = Vector3.zero;
            playerTrans.localScale = _copyScale;
            Dupkin.CheckAndCreateTempSuitSkin();
            Dupkin.SetSuitAvatarScale(3);
            if (player.rIsAlive)
            {
                // The win animation loops and raises its events every cycle; this captured flag
                // makes only the first event play the whistle sound.
                bool isPlayed = false;
                Dupkin.PlayAnimation(_playerAniWin, true).Event += (track, evt) => 
                {
                    if(isPlayed)
                        return;
                    var playerWhistle = player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaRoleWhistle"]);
                    Ex.fmod_play("", playerWhistle, Vector3.zero, null);
                    isPlayed = true;
                };
            }
            else
            {
                Dupkin.PlayAnimation(_playerAniLose, true);
            }
            Dupkin.SetSortingOrder(40);

            Dupkin.SetSuitAvatarUIFxSortingOrder(40);

            Dupkin.setShader("Spine/Skeleton", true);

            // Falls back to localized placeholder names when the arena has none.
            _playerName.textSet(arena.rPlayerName.isNotNull() ? arena.rPlayerName : CommonCode.Ex.local("you"));
            _playerName_1.textSet(arena.rVsRoleName.isNotNull() ? arena.rVsRoleName : CommonCode.Ex.local("otherPlayer"));

            // Name plates stay hidden until coProc reveals them after the player slide.
            Ex_GameObject.to(_playerName.transform.parent.gameObject, false);
            Ex_GameObject.to(_playerName_1.transform.parent.gameObject, false);
            _ani = Dupkin;
            StartCoroutine(coProc(arena));
        }

        /// <summary>
        /// Derives the pre-battle score by undoing the configured win or lose amount from the saved
        /// score. It then animates the number, the tier icon and the progress bar from the old
        /// score to the new one. The tier bar fills from the previous tier's threshold (or 0 for
        /// tier 0) up to the current tier's threshold.
        /// </summary>
        IEnumerator coShowScore(Game_Role player)
        {
            var oldScore = 0;
            var newScore = Game_SaveLoad.rwArenaScore; 
            // When the saved score equals the recorded old score, the panel shows 0 with an empty
            // bar and ends without showing a delta.
            if (newScore == Game_SaveLoad.rOldArenaScore)
            {
                _arenaScore.textSet(0.ToString());
                _arenaScoreBar.fillAmount = 0;
                yield return null;
                yield break;
            }
            if (player.rIsAlive)
            {
                oldScore = newScore - Vals.Inst._exVals._arenaWinScore;
                _addScore.textSet("+" + Vals.Inst._exVals._arenaWinScore.ToString());
                Ex_GameObject.to(_addScore.gameObject, true);
                Ex.fmod_play("", Vals_Audio.Inst["onArenaScoreAdd"], Vector3.zero, null);
            }
            else
            {
                oldScore = newScore - Vals.Inst._exVals._arenaLoseScore;
                // Shows the configured lose amount as-is, with no sign prefix added.
                _minusScore.textSet(Vals.Inst._exVals._arenaLoseScore.ToString());
                Ex_GameObject.to(_minusScore.gameObject, true);
                Ex.fmod_play("", Vals_Audio.Inst["onArenaScoreDec"], Vector3.zero, null);
            }
            _arenaScore.textSet(oldScore.ToString());
            var iconIndex = Vals.Inst.getArenaLv(oldScore);

            // The first icon is passed as the fallback argument for the tier index.
            _icArenaLv.sprite = Vals.Inst._arenaLvIcon.getVal(iconIndex, Vals.Inst._arenaLvIcon[0]);
            var iconIndexTo = Vals.Inst.getArenaLv(newScore);
            if (iconIndexTo == iconIndex)
            {
                // In the top tier the bar stays full and only the number counts up over 2 seconds.
                if (iconIndex == Vals.Inst.getArenaLvMax())
                {
                    _arenaScoreBar.fillAmount = 1f;
                    yield return CommonCode.Ex.fromTo_raw(0f, 1f, rate =>
                    {
                        _arenaScore.textSet(((int)Mathf.Lerp(oldScore, newScore, rate)).ToString());
                    }, 2f, Vals.Inst._curves._roleRotCurve);
                }
                else
                {
                    var baseVal = iconIndex > 0 ? Vals.Inst._exVals._arenaLv[iconIndex - 1] : (ObscuredInt)0;
                    var maxVal = Vals.Inst._exVals._arenaLv[iconIndex];
                    // Cast to float before dividing so the fraction is not truncated. Example:
                    // thresholds 100 and 250, oldScore 130 and newScore 160 give startRate 30/150
                    // = 0.2 and endRate 0.4.
                    var startRate = (float)(oldScore - baseVal) / (maxVal - baseVal);
                    var endRate = (float)(newScore - (int)baseVal) / (maxVal - baseVal);
                    yield return CommonCode.Ex.fromTo_raw(0f, 1f, rate =>
                    {
                        _arenaScore.textSet(((int)Mathf.Lerp(oldScore, newScore, rate)).ToString());
                        _arenaScoreBar.fillAmount = Mathf.Lerp(startRate, endRate, rate);
                    }, 2f, Vals.Inst._curves._roleRotCurve);
                }
            }
            else
            {
                // Promotion: fill the old tier's bar to 1 while counting to its threshold, swap
                // the icon, then fill the new tier from 0.
                if (iconIndexTo > iconIndex)
                {
                    var baseVal = iconIndex > 0 ? Vals.Inst._exVals._arenaLv[iconIndex - 1] : (ObscuredInt)0;
                    var maxVal = Vals.Inst._exVals._arenaLv[iconIndex];
                    var startRate = (float)(oldScore - baseVal) / (maxVal - baseVal);
                    yield return CommonCode.Ex.fromTo_raw(0f, 1f, rate =>
                    {
                        _arenaScore.textSet(((int)Mathf.Lerp(oldScore, maxVal, rate)).ToString());
                        _arenaScoreBar.fillAmount = Mathf.Lerp(startRate, 1f, rate);

                    }, 0.5f);
                    _icArenaLv.sprite = Vals.Inst._arenaLvIcon.getVal(iconIndexTo, Vals.Inst._arenaLvIcon[0]);
                    if (iconIndexTo == Vals.Inst.getArenaLvMax())
                    {
                        _arenaScoreBar.fillAmount = 1f;
                        yield return CommonCode.Ex.fromTo_raw(0f, 1f, rate =>
                        {
                            _arenaScore.textSet(((int)Mathf.Lerp(maxVal, newScore, rate)).ToString());
                        }, 1.5f, Vals.Inst._curves._roleRotCurve);
                    }
                    else
                    {
                        var baseNextVal = Vals.Inst._exVals._arenaLv[iconIndexTo];
                        // Example: maxVal 250, next threshold 500 and newScore 275 give endRate
                        // 25/250 = 0.1.
                        var endRate = (float)(newScore - maxVal) / (baseNextVal - maxVal);
                        _arenaScoreBar.fillAmount = 0f;
                        yield return CommonCode.Ex.fromTo_raw(0f, 1f, rate =>
                        {
                            _arenaScore.textSet(((int)Mathf.Lerp(maxVal, newScore, rate)).ToString());
                            _arenaScoreBar.fillAmount = Mathf.Lerp(0f, endRate, rate);
                        }, 1.5f, Vals.Inst._curves._roleRotCurve);
                    }

                }
                else
                {
                    // Demotion: baseVal is the lower tier's threshold. maxVal is the old tier's
                    // threshold, or the saved score when the old tier is the top one.
                    var baseVal = Vals.Inst._exVals._arenaLv[iconIndexTo];
                    var maxVal = iconIndex == Vals.Inst.getArenaLvMax() ? (ObscuredInt)Game_SaveLoad.rwArenaScore : Vals.Inst._exVals._arenaLv[iconIndex];
                    var startRate = (float)(oldScore - baseVal) / (maxVal - baseVal);
                    if (iconIndex == Vals.Inst.getArenaLvMax())
                    {
                        _arenaScoreBar.fillAmount = 1;
                        // In the top tier the bar is held full while the number counts down to
                        // baseVal.
                        yield return CommonCode.Ex.fromTo_raw(0f, 1f, rate =>
                        {
                            _arenaScore.textSet(((int)Mathf.Lerp(oldScore, baseVal, rate)).ToString());
                        }, 0.5f, Vals.Inst._curves._roleRotCurve);
                    }
                    else
                    {
                        yield return CommonCode.Ex.fromTo_raw(0f, 1f, rate =>
                        {
                            _arenaScore.textSet(((int)Mathf.Lerp(oldScore, baseVal, rate)).ToString());
                            _arenaScoreBar.fillAmount = Mathf.Lerp(startRate, 0f, rate);
                        }, .5f);

                    }
                    _icArenaLv.sprite = Vals.Inst._arenaLvIcon.getVal(iconIndexTo, Vals.Inst._arenaLvIcon[0]);
                    var baseNextVal = iconIndexTo > 0 ? Vals.Inst._exVals._arenaLv[iconIndexTo - 1] : (ObscuredInt)0;
                    // Example: lower tier floor 100, baseVal 250 and newScore 220 give endRate
                    // 120/150 = 0.8; the bar is first set full and then drains to that value.
                    var endRate = (float)(newScore - baseNextVal) / (baseVal - baseNextVal);
                    _arenaScoreBar.fillAmount = 1f;
                    yield return CommonCode.Ex.fromTo_raw(0f, 1f, rate =>
                    {
                        _arenaScore.textSet(((int)Mathf.Lerp(baseVal, newScore, rate)).ToString());
                        _arenaScoreBar.fillAmount = Mathf.Lerp(1f, endRate, rate);
                    }, 1.5f, Vals.Inst._curves._roleRotCurve);
                }
            }
            yield return null;
        }
        IEnumerator coProc(Game_Level_Arena arena)
        {
            var player = arena.rPlayer;
            if (player.rIsAlive)
            {
                _frameVictory.anchoredPosition3D = _framePos[0];
                Ex_GameObject.to(_frameVictory.gameObject, true);
                // This tween is not yielded, so the wait below overlaps it. The this check stops
                // the callback from touching a destroyed panel.
                CommonCode.Ex.fromTo(0f, 1f, rate =>
                {
                    if (this && _frameVictory != null)
                        _frameVictory.anchoredPosition3D = Vector3.Lerp(_framePos[0], _framePos[1], rate);
                }, 0.4f, _curvePos);
            }
            else
            {
                _frameFailed.anchoredPosition3D = _framePos[0];
                Ex_GameObject.to(_frameFailed.gameObject, true);
                CommonCode.Ex.fromTo(0f, 1f, rate =>
                {
                    if (this && _frameFailed != null)
                        _frameFailed.anchoredPosition3D = Vector3.Lerp(_framePos[0], _framePos[1], rate);
                }, 0.4f, _curvePos);
            }
            yield return CommonCode.Ex.waitAbs(.2f);

            // Yielded, unlike the frame tween, followed by a further 0.4-second pause before the
            // names appear.
            yield return CommonCode.Ex.fromTo(0f, 1f, rate =>
            {
                if (this && _playerCopyRect != null)
                    _playerCopyRect.anchoredPosition3D = Vector3.Lerp(_playerPos[0], _playerPos[1], rate);
            }, 0.4f, _curvePos);
            yield return CommonCode.Ex.waitAbs(0.4f);

            Ex_GameObject.to(_playerName.transform.parent.gameObject, true);
            Ex_GameObject.to(_playerName_1.transform.parent.gameObject, true);

            // Runs the score animation inline so the OK button appears only after it finishes.
            yield return coShowScore(player);

            Ex_GameObject.to(_btnOk, true);
        }
    }
}
