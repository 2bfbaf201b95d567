/*
 * Fills one difficulty's card on the entry screen and routes its buttons. Show sets floor and
 * record texts and the unclaimed-reward tip, and chooses between the finished tip, Continue and
 * Battle; for Hard it also starts a rank fetch and sets a lock state. Battle and Continue go
 * through SCEEnterCanvas.BeginBattle, so enterCanvas must be set before use, and the reward button
 * opens the matching reward canvas and refreshes the tip when it closes.
 */
using DataNet;
using Season;
using Season2;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SCompet
{
    public class SCEModeEnterPanel : MonoBehaviour
    {
        /// <summary>
        /// Set at runtime by SCEEnterCanvas rather than in the inspector.
        /// </summary>
        [NonSerialized]
        public SCEEnterCanvas enterCanvas;
        public SCDifficultyMode difMode { get; private set; }
        public UnityEngine.UI.Text curFloorTxt;
        public UnityEngine.UI.Text maxTxt;
        public UnityEngine.UI.Text rankTxt;
        public GameObject rankRoot;
        public GameObject finishedTip;
        public GameObject battleBtt;
        public GameObject continueBtt;
        public CustomUiState _btnState;
        //有可领取的层数奖励
        public GameObject rewardTip;
        public void Show( SCDifficultyMode difMode )
        {
            this.difMode = difMode;

            // The tip shows when the record is in a higher ten-floor step than the last claim:
            // record 57 and claimed 40 give 5 > 4.
            var difData = SCData.Data.endlessData.GetDifModeData( difMode );

            //奖励层很小芽TIP
            rewardTip.SetActive( ( int )difData.maxFloorRecord / 10 > ( int )difData.rewardFloor / 10 );

            if (difMode == ( int )SCDifficultyMode.Normal )
            {
                curFloorTxt.text = difData.floor + "/" + SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor;
                maxTxt.text = difData.maxFloorRecord + "";

                // Reaching the configured cap finishes Normal, so both buttons are hidden.
                if ( ( int )difData.maxFloorRecord >= ( int )SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor )
                {
                    //完成普通挑战...
                    finishedTip.SetActive( true );
                    continueBtt.SetActive( false );
                    battleBtt.SetActive( false );
                }
                else
                {
                    finishedTip.SetActive( false );
                    // Continue replaces Battle once a run is underway: the floor is past 1 or
                    // there is saved progress.
                    if ( ( int )difData.floor > 1 || difData.lastProgress > 0 )
                    {
                        continueBtt.SetActive( true );
                        battleBtt.SetActive( false );
                    }
                    else
                    {
                        continueBtt.SetActive( false );
                        battleBtt.SetActive( true );
                    }
                }
            }
            else
            {
                curFloorTxt.text = difData.floor + "";
                maxTxt.text = difData.maxFloorRecord + "";

                if ( ( int )difData.floor > 1 || difData.lastProgress > 0 )
                {
                    continueBtt.SetActive( true );
                    battleBtt.SetActive( false );
                }
                else
                {
                    continueBtt.SetActive( false );
                    battleBtt.SetActive( true );
                }

                //刷新排名
                rankRoot.SetActive( false );
                StartCoroutine( RefreshRank() );
            }

            // The lock look here and the check in UI_BattleClick use the same completion count, so
            // they agree.
            if ( difMode == SCDifficultyMode.Hard && _btnState != null )
            {
                if ( Game_SaveLoad.getEndlessBossCompleteTimes(500) > 0 )
                {
                    _btnState.Change( "unlock" );
                }
                else
                {
                    _btnState.Change( "lock" );
                }
            }
        }
        void RefreshRewardTip()
        {
            var difData = SCData.Data.endlessData.GetDifModeData( difMode );
            //奖励层很小芽TIP
            rewardTip.SetActive( ( int )difData.maxFloorRecord / 10 > ( int )difData.rewardFloor / 10 );
        }
        /// <summary>
        /// Same polling and one-second unscaled retry as the reward panel's rank fetch.
        /// </summary>
        IEnumerator RefreshRank()
        {
            int code = -1;

            NetSeasonRace.rInst.GetMyRank(
                ( int rank ) =>
                {
                    if (this == null)
                        return;
                    Debug.Log( "排名:" + rank );
                    code = 0;
                    SetRank( rank );
                    rankRoot.SetActive( true );
                },
                ( int code2 ) =>
                {
                    code = code2;
                }
                );
            while ( code < 0 )
            {
                yield return null;
            }
            if ( code != 0 )
            {
                if (this != null && gameObject.activeInHierarchy )
                {
                    yield return new WaitForSecondsRealtime( 1 );
                    yield return RefreshRank();
                }
            }
        }

        /// <summary>
        /// Same 10000 cutoff as the reward panel: 9999 prints, 10000 shows the no-rank text.
        /// </summary>
        void SetRank( int rank )
        {
            if ( rankTxt != null )
            {
                //排名大于九千九百九则显示暂无排名
                if ( rank < 10000 )
                {
                    rankTxt.text = rank + "";
                }
                else
                {
                    rankTxt.text = CommonCode.Ex.local( "sc_no_rank" );
                }
            }
        }

        public void UI_RuleBttClick()
        {
            if ( SeasonRankUI.instance )
                SeasonRankUI.instance.ui_destroy();
            Season2.AComCanvas<SCEModeRuleCanvas>.instance.Show( difMode );

        }

        /// <summary>
        /// Hides the entry canvas's rank mask, then opens the shared rank UI with an empty close
        /// callback.
        /// </summary>
        public void UI_ViewRankClick()
        {
            enterCanvas.ShowRankMask( false );
            SeasonRankUI.instance.Show( new Action( () =>
            {
            } ) );
            SeasonRankUI.instance.RefreshRankPair( 0 );
            SeasonRankUI.instance.RefreshRankPair( 1 );
            SeasonRankUI.instance.ui_clickRankBtn( 1 );
        }

        /// <summary>
        /// Refuses while another gameplay blocks entry; Hard also needs the completion count used
        /// for the lock state.
        /// </summary>
        public void UI_BattleClick()
        {
            if ( !Check.isCanEnterOtherGameplay() )
            {
                Ex.showTip( CommonCode.Ex.local( "hint_InSpecialNotEnter" ), Color.red, true, false, default );
                return;
            }

            if ( difMode == SCDifficultyMode.Hard )
            {
                if ( Game_SaveLoad.getEndlessBossCompleteTimes( 500 ) <= 0 )
                {
                    Ex.showTip( CommonCode.Ex.local( "hint_scEnterLock" ), Color.red, true, false, default );
                    return;
                }
            }

            enterCanvas.BeginBattle( difMode );
        }

        /// <summary>
        /// Continue checks only the gameplay block; unlike Battle it has no Hard lock check.
        /// </summary>
        public void UI_ContinueBttClick()
        {
            if ( !Check.isCanEnterOtherGameplay() )
            {
                Ex.showTip( CommonCode.Ex.local( "hint_InSpecialNotEnter" ), Color.red, true, false, default );
                return;
            }
            enterCanvas.BeginBattle( difMode );
        }

        /// <summary>
        /// Opens the reward canvas for this card's mode; its close callback re-evaluates only the
        /// tip, since claiming changes rewardFloor.
        /// </summary>
        public void UI_GetRewardClick()
        {
            if (difMode == ( int )SCDifficultyMode.Normal )
            {
                AComCanvas<SCENormalFloorRewardViewCanvas>.instance.Show( () =>
                {
                    RefreshRewardTip();
                } );
            }
            else
            {
                AComCanvas<SCEHardFloorRewardViewCanvas>.instance.Show( () =>
                {
                    RefreshRewardTip();
                } );
            }
        }

        /// <summary>
        /// Removes any rank UI when the card is disabled, so it does not stay open after the card
        /// goes away.
        /// </summary>
        public void OnDisable()
        {
            if ( SeasonRankUI.instance )
                SeasonRankUI.instance.ui_destroy();
        }

    }
}
