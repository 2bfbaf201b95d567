/*
 * Horizontal snap carousel for choosing a depth, with one item for every 100 depth up to the
 * configured maxDepth. Show builds the items, sizes the scroll content and scrolls to the player's
 * current depth. Each frame, Update turns the scroll position into a fractional index, updates the
 * selection and cost, and restyles the items; OnEndDrag snaps to the selected item. The OK click
 * checks the target and the hoe balance, then moves the player behind a screen lock.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season6
{
    [Path("Canvas_S6/S6ChangeDepthCanvas", true, true)]
    public class S6ChangeDepthCanvas : AEscComCanvas<S6ChangeDepthCanvas>
    {
        public S6ChangeDepthItem itemPre;
        public HorizontalLayoutGroup hLayout;
        public ScrollRect scroll;

        public GameObject okBtt;
        public Text costTxt;

        private float _totalW;
        private float _halfW;
        /// <summary>
        /// Layout sizes cached by Show and used by GetPosX and Update to convert between index and
        /// scroll position.
        /// </summary>
        private float _itemW;
        private List<S6ChangeDepthItem> _nowItems = new List<S6ChangeDepthItem>();

        private int _selectIndex;

        void Start()
        {
        }

        public void Show()
        {
            gameObject.SetActive( true );
            itemPre.gameObject.SetActive( false );

            foreach( var item in _nowItems )
            {
                if( item != null )
                {
                    GameObject.Destroy( item.gameObject );
                }
            }
            _nowItems.Clear();

            // A maxDepth of 1000 gives indexes 0 to 10, which is eleven items.
            var maxIndex = (int)SingletonConfig<S6Config>.instance.data.maxDepth / 100;
            for( int i = 0; i <= maxIndex; i++ )
            {
                var item = GameObject.Instantiate( itemPre, itemPre.transform.parent );
                item.gameObject.SetActive( true );

                var depth = i * 100;
                if( i == 0 )
                {
                    // The first item stands for depth 1 rather than 0.
                    depth = 1;
                }
                item.Init( i, depth );
                _nowItems.Add( item );
            }

            // roleNodePos.y is treated as zero-based, hence +1: y = 99 gives depth 100 and index
            // 1.
            var showIndex = Mathf.RoundToInt( (S6Data.Data.floorData.roleNodePos.y + 1) / 100f );

            var itemW = (itemPre.transform as RectTransform).sizeDelta.x;
            var halfW = (this.scroll.transform as RectTransform).sizeDelta.x * 0.5f;
            _halfW = halfW;
            _itemW = itemW;
            // Content width is both paddings, plus all items, plus the gaps between them. Paddings
            // of 10 and 10, three items 200 wide and spacing 20 give 660.
            float totalW = hLayout.padding.left + hLayout.padding.right;
            totalW += _nowItems.Count * itemW;
            totalW += (_nowItems.Count - 1) * hLayout.spacing;
            this._totalW = totalW;

            var ctSize = scroll.content.sizeDelta;
            ctSize.x = totalW;
            scroll.content.sizeDelta = ctSize;

            var posX = GetPosX( showIndex );
            scroll.content.anchoredPosition = new Vector2( posX, 0 );
            this._selectIndex = showIndex;
            RereshCost();
        }

        private void RereshCost()
        {
            // Depths up to one past the recorded maximum are reachable, the same rule
            // S6ChangeDepthItem.Init uses to unlock items.
            var maxDepth = S6Data.Data.GetMaxDepth() + 1;
            var selectDepth = this._selectIndex * 100;
            selectDepth = Mathf.Max( 1, selectDepth );
            if( selectDepth <= maxDepth )
            {
                okBtt.SetActive( true );

                // The cost scales with the distance between the current depth and the target
                // depth.
                var offset = Mathf.Abs( (S6Data.Data.floorData.roleNodePos.y + 1) - selectDepth );
                var cost = SingletonConfig<S6Config>.instance.data.GetChangeDepthCost( offset );

                costTxt.text = cost.toKMBStr();
            }
            else
            {
                okBtt.SetActive( false );
            }
        }

        public void OnBeginDrag()
        {
        }

        public void OnEndDrag()
        {
            scroll.StopMovement();

            // Update already keeps the index at 0 or above, so only the upper end is clamped here.
            if( _selectIndex >= _nowItems.Count )
                _selectIndex = _nowItems.Count - 1;

            var pos = new Vector2( GetPosX( _selectIndex ), 0 );
            DOTween.timeScale = 1;
            this.scroll.content.DOKill();
            // SetUpdate(true) runs the snap tween on unscaled time.
            this.scroll.content.DOAnchorPos( pos, 0.2f ).SetEase( Vals.Inst._curves._scrollStopCurve ).SetUpdate( true );
        }

        private void RefreshUI()
        {
            this.RereshCost();
        }

        private float GetPosX(int index)
        {
            // Returns the content offset that centres item index in the viewport. With padding 10,
            // width 200, spacing 20 and half width 300, index 2 gives -(10 + 440 + 100 - 300) =
            // -250.
            return -(hLayout.padding.left + index * (_itemW + hLayout.spacing) + _itemW * 0.5f - _halfW);
        }

        private float _scrollIndex;
        private void Update()
        {
            // Reverses GetPosX: an offset of -250 becomes (250 + 300 - 10 - 100) / 220 = 2.
            float value = -scroll.content.anchoredPosition.x;
            value += _halfW;
            value -= hLayout.padding.left;
            value -= _itemW * 0.5f;
            _scrollIndex = value / (_itemW + hLayout.spacing);

            // Negative positions round to 0. Each change of the selected index refreshes the cost
            // and plays a gear sound.
            if( _selectIndex != Ex.max( Mathf.RoundToInt( _scrollIndex ), 0 ) )
            {
                _selectIndex = Ex.max( Mathf.RoundToInt( _scrollIndex ), 0 );
                this.RefreshUI();

                JalmeDex.Ex.fmod_play( "", Vals_Audio.Inst["onUiDungeonGear"] );
            }

            foreach( var item in _nowItems )
            {
                item.RefreshShow( _scrollIndex );
            }
        }

        public void UI_OnOkClick()
        {
            //换层消耗
            var maxDepth = S6Data.Data.GetMaxDepth() + 1;
            var selectDepth = this._selectIndex * 100;
            selectDepth = Mathf.Max( 1, selectDepth );
            if( selectDepth <= maxDepth )
            {
                var offset = Mathf.Abs( (S6Data.Data.floorData.roleNodePos.y + 1) - selectDepth );
                // A distance of 0 means the player is already at this depth.
                if( offset == 0 )
                {
                    JalmeDex.Ex.showTip( Ex.local( "s6_tip_hasInTheDepth" ) );
                    return;
                }

                var cost = SingletonConfig<S6Config>.instance.data.GetChangeDepthCost( offset );
                // The cost is paid from rwHole, the hoe balance.
                if( cost > (int)S6Data.Data.rwHole )
                {
                    JalmeDex.Ex.showTip( Ex.local( "s6_tip_noEnoughHoe" ) );
                    return;
                }
                Game_ExFunc.popMsgBox( "hint", "s6_tip_sureChangeDepth", "ok", false, () => {
                    Game_GlbFunc.screenLock( "ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading", () => {
                        S6Dao.AddHoe( -cost );
                        // The stored position is zero-based, so depth 100 is saved as y = 99.
                        S6Dao.SetFloorPlayerPos( new Vector2Int( 0, selectDepth - 1 ), true );
                        Game_SaveLoad.save( false );

                        Hide();
                        S6Canvas.instance.Refresh();
                        Game_GlbFunc.screenLock( "ui_loading", false );
                    } );
                } );
            }
        }
    }
}
