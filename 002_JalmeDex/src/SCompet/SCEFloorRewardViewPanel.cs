/*
 * Shows a horizontal strip of floor rewards, one cell per ten floors, and lets the player claim
 * every ten-floor reward between the last claimed floor and the best floor reached. Show lays out
 * the strip through Refresh and ShowAt, then animates the SCERewardLine from the claimed floor to
 * the record. Update keeps at most 21 cells live around the scrolled position by re-running
 * ShowAt. The claim handler grants items and currencies, shows a summary canvas whose close hides
 * the panel, and saves; two thin canvases host the panel for Normal and Hard and forward its
 * onHide.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SCompet
{
    public class SCEFloorRewardViewPanel : MonoBehaviour
    {
        public Action onHide;
        public SCERewardLine line;
        public UnityEngine.UI.ScrollRect scrollRt;
        public RectTransform contentRt;
        public UnityEngine.UI.Text curFloorTXt;
        public UnityEngine.UI.Text rankTxt;
        public GameObject rankRoot;
        public float beginPadding = 50;
        public float endPadding = 50;
        public int hardMoreFloorStep = 100;
        public UISCEFloorRewardItem rewardItemPre;
        /// <summary>
        /// Pool of cell instances reused by ShowAt; it grows on demand and is never shrunk.
        /// </summary>
        private List<UISCEFloorRewardItem> _rewardItems = new List<UISCEFloorRewardItem>();
        public GameObject validRewardBtt;
        public GameObject invalidRewardBtt;
        private void Start()
        {
            // The prefab is only a template cloned under the same parent, so it stays hidden.
            rewardItemPre.gameObject.SetActive( false );
        }
        public void Hide()
        {
            gameObject.SetActive( false );
            onHide?.Invoke();
        }
        private SCDifficultyMode _difMode;
        public void Show( SCDifficultyMode difMode )
        {
            _difMode = difMode;
            gameObject.SetActive( true );
            // Refresh must run first: through ShowAt it sets the line's window and width, which
            // GrowBar's position math reads.
            Refresh();

            var difData = SCData.Data.endlessData.GetDifModeData( difMode );

            line.GrowBar( ( int )difData.rewardFloor, ( int )difData.maxFloorRecord );

            if ( difMode == SCDifficultyMode.Hard )
            {
                rankRoot.SetActive( false );
                // Rank is only fetched for Hard; its row stays hidden until a rank arrives.
                StartCoroutine( RefreshRank() );
            }
        }

        /// <summary>
        /// Polls the rank request: code stays -1 while pending, becomes 0 on success and the
        /// failure code otherwise. On a nonzero code it waits one unscaled second, which still
        /// passes while the time scale is near zero, and retries as long as the panel stays active.
        /// </summary>
        IEnumerator RefreshRank()
        {
            int code = -1;

            NetSeasonRace.rInst.GetMyRank(
                ( int rank ) =>
                {
                    // Unity reports destroyed objects as null, so a reply arriving after the panel
                    // is gone is dropped.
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
                if ( this != null && gameObject.activeInHierarchy )
                {
                    yield return new WaitForSecondsRealtime( 1 );
                    yield return RefreshRank();
                }
            }
        }

        /// <summary>
        /// Ranks below 10000 print as numbers and anything from 10000 up shows the localized
        /// no-rank text: 9999 prints as is, 10000 does not.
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

        /// <summary>
        /// Centres the view on the record's ten-floor step and sets the claim button. Record 57
        /// with claimed 30 gives step 5, and 30/10 = 3 &lt; 5 shows the valid button; with claimed
        /// 50 both sides are 5 and the invalid one shows. A record below 10 still maps to step 1.
        /// </summary>
        private void Refresh()
        {
            var difData = SCData.Data.endlessData.GetDifModeData( _difMode );
            int endFloorStep = ( int )difData.maxFloorRecord / 10;

            endFloorStep = Mathf.Max( 1, endFloorStep );

            ShowAt( endFloorStep, true );


            // Normal shows the record over the configured cap; Hard shows the record alone.
            if (_difMode == ( int ) SCDifficultyMode.Normal )
            {
                curFloorTXt.text = SCData.Data.endlessData.normal.maxFloorRecord + "/" + SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor;
            }
            else
            {
                curFloorTXt.text = ( SCData.Data.endlessData.hard.maxFloorRecord ) + "";
            }

            if ( ( int )difData.rewardFloor / 10 < ( int )difData.maxFloorRecord / 10 )
            {
                invalidRewardBtt.SetActive( false );
                validRewardBtt.SetActive( true );
            }
            else
            {
                invalidRewardBtt.SetActive( true );
                validRewardBtt.SetActive( false );
            }
        }

        /// <summary>
        /// _nowShowStep is the viewport-centre step the current layout was built for, and Update
        /// compares against it; _cellW and _halfSRt cache the sizes that check needs.
        /// </summary>
        int _nowShowStep;
        float _cellW;
        float _halfSRt;

        /// <summary>
        /// Sizes the content and lays out cells up to 10 steps either side of floorStep. Cell i is
        /// centred at beginPadding + (i - 0.5) * cellW; with setPos the content scrolls so that
        /// centre sits mid-viewport: padding 50, cell 250, half viewport 400 and step 5 give 50 +
        /// 1125 - 400 = 775, so x = -775.
        /// </summary>
        private void ShowAt( int floorStep,bool setPos )
        {
            _nowShowStep = floorStep;

            float cellW = ( this.rewardItemPre.transform as RectTransform ).sizeDelta.x;
            this._cellW = cellW;
            float halfSRt = ( this.scrollRt.transform as RectTransform ).sizeDelta.x * 0.5f;
            this._halfSRt = halfSRt;

            float scrPos = this.beginPadding + ( floorStep - 0.5f ) * cellW - halfSRt;
            // Near the start the centring offset is negative and is clamped to 0, so the first
            // cells sit flush left.
            scrPos = Mathf.Max( 0, scrPos );

            int endFloorStep;
            // Total step count: Normal stops at the configured cap, Hard runs 15 steps past the
            // record, e.g. record 57 gives 207 / 10 = 20 steps.
            if (_difMode == ( int )SCDifficultyMode.Normal )
            {
                endFloorStep = ( int )SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor / 10;
            }
            else
            {
                endFloorStep = (SCData.Data.endlessData.hard.maxFloorRecord + 150) / 10;
            }

            float contendW = beginPadding;
            if (_difMode == ( int )SCDifficultyMode.Normal )
            {
                contendW += ( int )SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor / 10 * cellW;
            }
            else
            {
                contendW += endFloorStep * cellW;
            }
            contendW += endPadding;

            var spx = contentRt.sizeDelta;
            spx.x = contendW;
            contentRt.sizeDelta = spx;

            //对走到尽头不再继续滚动做预防
            if ( setPos )
            {
                // After scrolling, the centre step is recomputed from the real position exactly as
                // Update does, so the next Update sees no change; with the clamp, step 1 gives (0
                // + 400) / 250 + 1 = 2, not 1.
                var pos = contentRt.anchoredPosition;
                pos.x = -scrPos;
                contentRt.anchoredPosition = pos;

                //重算
                int nowShowStep = ( int )( ( -pos.x + _halfSRt ) / this._cellW ) + 1;
                nowShowStep = Mathf.Max( 1, nowShowStep );
                _nowShowStep = nowShowStep;
            }

            int beginFloorStep = floorStep - 10;
            int endFloorStep2 = floorStep + 10;

            // Window of at most 21 steps, clamped to step 1 and to the last step.
            beginFloorStep = Mathf.Max( 1, beginFloorStep );
            endFloorStep2 = Mathf.Min( endFloorStep2, endFloorStep );

            // All pooled cells are hidden first; those not reused for this window stay hidden.
            foreach ( var item in _rewardItems )
            {
                item.gameObject.SetActive( false );
            }

            int ri = 0;
            for ( int i = beginFloorStep; i <= endFloorStep2; i++ )
            {
                UISCEFloorRewardItem item;
                if ( ri < _rewardItems.Count )
                {
                    item = _rewardItems[ri];
                }
                else
                {
                    item = UnityEngine.Object.Instantiate<UISCEFloorRewardItem>(rewardItemPre, rewardItemPre.transform.parent);
                    _rewardItems.Add( item );
                }
                bool isFreeze = false;
                // Only the final step's cell gets the freeze flag.
                if ( i == endFloorStep )
                {
                    isFreeze = true;
                }

                item.ShowFloor( _difMode, i * 10, isFreeze );

                Vector2 pos = new Vector2( beginPadding + ( i - 0.5f ) * cellW, 0 );
                ( item.transform as RectTransform ).anchoredPosition = pos;

                item.gameObject.SetActive( true );

                ri++;
            }

            // cellWidth must be set before line.ShowAt, which uses it for the line's position and
            // width.
            line.cellWidth = cellW;
            line.ShowAt( floorStep, _difMode );
        }

        //手动滚动时限定在必要量以免生成过多ui
        private void Update()
        {
            // Converts the scroll offset into the step at the viewport centre; ShowAt without
            // setPos rebuilds only cells and size, leaving the user's scroll position alone.
            int nowShowStep = ( int )( ( -contentRt.anchoredPosition.x + _halfSRt ) / this._cellW ) + 1;
            nowShowStep = Mathf.Max( 1, nowShowStep );
            if ( nowShowStep != _nowShowStep )
            {
                ShowAt( nowShowStep, false );
            }
        }

        public void UI_RewardBttClick()
        {
            var difData = SCData.Data.endlessData.GetDifModeData( _difMode );

            // Zero-based step indices: the loop pays floor (fStep + 1) * 10 for each step after
            // the claimed one up to the record. Claimed 30 and record 57 give begin 2 and end 4,
            // paying floors 40 and 50; if both values fall in the same ten-floor step nothing is
            // paid.
            int beginFloorStep = ( int )difData.rewardFloor / 10 - 1;
            int endFloorStep = ( int )difData.maxFloorRecord / 10 - 1;

            if ( beginFloorStep >= endFloorStep )
            {
                return;
            }
            // Raises anything below -1 to -1, so the first floor paid is at least 10.
            beginFloorStep = Mathf.Max( -1, beginFloorStep );

            int diamond = 0;
            int gold = 0;
            int inscrip = 0;
            int ore1 = 0;
            int ore2 = 0;
            int ore3 = 0;
            int ore4 = 0;

            // Collects item rewards one by one; currency and ore totals are prepended after the
            // loop.
            List<SCERewardDomain> rewards = new List<SCERewardDomain>();

            var floorRewardSet = SingletonConfig<SCEndlessConfig>.instance.floorRewardSet.GetRewardSet( _difMode );

            for ( int fStep = beginFloorStep + 1; fStep <= endFloorStep; fStep++ )
            {
                int floor = ( fStep + 1 ) * 10;
                var reward = floorRewardSet.GetFloorReward( floor );

                // Currencies and ores are credited immediately and also summed for the summary.
                switch ( reward.type )
                {
                    case SCEFloorRewardType.Gold:
                        Game_SaveLoad.rwGold += ( int )reward.count;
                        gold += ( int )reward.count;
                        break;

                    case SCEFloorRewardType.Gem:
                        Game_SaveLoad.rwGem += ( int )reward.count;
                        diamond += ( int )reward.count;
                        break;

                    case SCEFloorRewardType.Coin:
                        Game_SaveLoad.rwCoin += ( int )reward.count;
                        inscrip += ( int )reward.count;
                        break;

                    case SCEFloorRewardType.Ore1:
                        Season6.S6Dao.AddOre( Season6.S6OreType.Ore1, ( int )reward.count );
                        ore1 += ( int )reward.count;
                        break;

                    case SCEFloorRewardType.Ore2:
                        Season6.S6Dao.AddOre( Season6.S6OreType.Ore2, ( int )reward.count );
                        ore2 += ( int )reward.count;
                        break;

                    case SCEFloorRewardType.Ore3:
                        Season6.S6Dao.AddOre( Season6.S6OreType.Ore3, ( int )reward.count );
                        ore3 += ( int )reward.count;
                        break;

                    case SCEFloorRewardType.Ore4:
                        Season6.S6Dao.AddOre( Season6.S6OreType.Ore4, ( int )reward.count );
                        ore4 += ( int )reward.count;
                        break;

                    default:
                        {
                            //直接添加包裹
                            var itemRef = reward.itemRef.loaded;
                            // An item reward whose reference is not loaded is neither granted nor
                            // listed.
                            if ( itemRef != null )
                            {
                                Game_Item item = itemRef.GetComponent<Game_Item>();
                                // Equipment and runes are generated as new items from the reward's
                                // level, plus quality and subtype for equipment; anything else is
                                // added by name and count.
                                if ( ( int )item.rType == ( int )eItemType.equip )
                                {
                                    string newEquip = Game_ItemEquip.genNewEquip( ( item.name ), reward.lv, reward.quality, ( item as Game_ItemEquip ).rSubType );
                                    Game_SaveLoad.addItem( newEquip, 1 );
                                }
                                else if ( item.rType == eItemType.rune )
                                {
                                    var rune = JalmeDex.Game_ItemRune.genNewRune( item.name, reward.lv );
                                    Game_SaveLoad.addItem( rune );
                                }
                                else
                                {
                                    Game_SaveLoad.addItem( itemRef.name, ( int )reward.count );
                                }

                                rewards.Add( reward );
                            }
                        }
                        break;

                }
            }

            // Each Insert goes to index 0, so the list ends up gold, gem, coin, ore1 to ore4, then
            // items; totals of zero are left out.
            CheckReward( ore4, SCEFloorRewardType.Ore4, rewards );
            CheckReward( ore3, SCEFloorRewardType.Ore3, rewards );
            CheckReward( ore2, SCEFloorRewardType.Ore2, rewards );
            CheckReward( ore1, SCEFloorRewardType.Ore1, rewards );
            CheckReward( inscrip, SCEFloorRewardType.Coin, rewards );
            CheckReward( diamond, SCEFloorRewardType.Gem, rewards );
            CheckReward( gold, SCEFloorRewardType.Gold, rewards );

            bool showCupGet = false;
            int cupFloor = SingletonConfig<SCEndlessConfig>.instance.floorRewardSet.cupFloor;
            // The cup check reads rewardFloor before it is advanced below: Hard only, and only
            // when this claim crosses cupFloor, e.g. claimed 90, record 120, cupFloor 100.
            if ( _difMode == SCDifficultyMode.Hard && difData.rewardFloor < cupFloor && difData.maxFloorRecord >= cupFloor )
            {
                if ( SCEndlessDao.NowCompetHasCup() )
                {
                    showCupGet = true;
                    SCEndlessDao.AddCup( SCData.Data.competId, SCData.Data.mode );
                }
            }

            // The summary's close callback hides this panel, which fires onHide and so destroys
            // the hosting canvas.
            Season2.AComCanvas<SCEGetFloorRewardCanvas>.instance.Show( rewards, showCupGet, () =>
            {
                Hide();
            } );

            // Marks everything up to the record as claimed before saving, so the same floors are
            // not paid twice.
            difData.rewardFloor = difData.maxFloorRecord;
            Game_SaveLoad.save( false );
        }

        void CheckReward( int value, SCEFloorRewardType type, List<SCERewardDomain> list )
        {
            if ( value > 0 )
            {
                SCERewardDomain di = new SCERewardDomain();
                di.type = type;
                di.count = ( DInt )value;
                list.Insert( 0, di );
            }
        }
    }
    /// <summary>
    /// Hosts the panel in Normal mode; the panel's Hide is routed to Hide here, which destroys this
    /// canvas and then runs the caller's callback.
    /// </summary>
    [Season2.Path( "Canvas_SCompet/SCENormalFloorRewardViewCanvas", true, true )]
    public class SCENormalFloorRewardViewCanvas : Season2.AComCanvas<SCENormalFloorRewardViewCanvas>
    {
        public SCEFloorRewardViewPanel viewPanel;
        Action _onClose;
        public void Show( Action onClose )
        {
            _onClose = onClose;
            this.gameObject.SetActive( true );
            viewPanel.onHide = Hide;
            viewPanel.Show( SCDifficultyMode.Normal );
        }
        public void Hide()
        {
            Destroy( this.gameObject );
            _onClose?.Invoke();
        }
    }
    /// <summary>
    /// Same host as the Normal one but opens the panel in Hard mode.
    /// </summary>
    [Season2.Path( "Canvas_SCompet/SCEHardFloorRewardViewCanvas", true, true )]
    public class SCEHardFloorRewardViewCanvas : Season2.AComCanvas<SCEHardFloorRewardViewCanvas>
    {
        public SCEFloorRewardViewPanel viewPanel;
        Action _onClose;
        public void Show( Action onClose )
        {
            _onClose = onClose;
            this.gameObject.SetActive( true );
            viewPanel.onHide = Hide;
            viewPanel.Show( SCDifficultyMode.Hard );
        }
        public void Hide()
        {
            Destroy( this.gameObject );
            _onClose?.Invoke();
        }
    }
}
