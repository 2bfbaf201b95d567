/*
 * Draws the progress bar under the reward strip, spanning the same window of at most 21 ten-floor
 * steps as the panel's cells. ShowAt positions and sizes the line for that window and fills it up
 * to the record; GrowBar then animates between two floors. Both GrowBar and GetFloorP rely on the
 * window start and width that ShowAt stores.
 */
using UnityEngine;

namespace SCompet
{
    public class SCERewardLine : MonoBehaviour
    {
        public UnityEngine.UI.Image bg;
        public UnityEngine.UI.Image bar;

        int _beginFloorStep;
        int _endFloorStep;

        SCDifficultyMode _difMode;
        [SerializeField]
        private float _beginPadding = 100;

        [System.NonSerialized]
        public float cellWidth = 250f;
        /// <summary>
        /// Maps a floor to a fill fraction: its step's cell centre plus 70, measured from the
        /// line's left edge and divided by the width; floors before the window give 0 and the
        /// result is capped at 1.
        /// </summary>
        private float GetFloorP(int floor)
        {
            float pos = _beginPadding + (_beginFloorStep  - 1)* cellWidth;
            float p;
            int fs = floor / 10;
            if (fs < _beginFloorStep)
            {
                p = 0;
            }
            else
            {
                p = ( _beginPadding + ( fs - 0.5f ) * ( cellWidth) + 50 - pos + 20 ) / _width;
                p = Mathf.Min( 1, p );
            }
            return p;
        }

        public bool isGrowing { get; private set; } = false;
        public void GrowBar(int fromFloor, int toFloor)
        {
            float fromP = GetFloorP(fromFloor);
            float toP = GetFloorP(toFloor);

            StopAllCoroutines();

            StartCoroutine( DoGrow( fromP, toP ) );
        }

        /// <summary>
        /// Adds 0.16 per frame against a span of 1, so six interpolated frames follow the first,
        /// then the end value is set; the speed follows frame count, not elapsed time.
        /// </summary>
        System.Collections.IEnumerator DoGrow(float fromP,float toP)
        {
            bar.fillAmount = fromP;
            yield return null;

            float time = 1;
            float t = 0;
            while ( true )
            {
                t += 0.16f;
                if ( t >= time ) break;

                float p = t / time * ( toP - fromP ) + fromP;

                bar.fillAmount = p;

                yield return null;
            }
            bar.fillAmount = toP;
            isGrowing = false;
        }

        public void ShowAt( int floorStep, SCDifficultyMode difMode )
        {
            StopAllCoroutines();

            int floorSpan = 10;
            isGrowing = false;
            _difMode = difMode;

            int beginFloorStep = floorStep - floorSpan;
            int endFloorStep = floorStep + floorSpan;

            beginFloorStep = Mathf.Max( 1, beginFloorStep );
            // Only Normal caps the window end; Hard keeps floorStep + 10.
            if (difMode == ( int )SCDifficultyMode.Normal )
            {
                endFloorStep = Mathf.Min( ( int )SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor / 10, endFloorStep );
            }

            _beginFloorStep = beginFloorStep;
            _endFloorStep = endFloorStep;
            

            // Padding 100, cell 250, floorStep 5: begin 1, end 15, left 100, right 100 + 14.5 *
            // 250 + 100 = 3825, width 3725.
            float beginPos = this._beginPadding + ( beginFloorStep - 1 ) * cellWidth;
            float endr = this._beginPadding + ( endFloorStep - 0.5f ) * cellWidth + 100;

            var rt = this.transform as RectTransform;
            var pos = new Vector2( beginPos, 0 );
            rt.anchoredPosition = pos;
            var size = rt.sizeDelta;
            size.x = endr - beginPos;
            rt.sizeDelta = size;

            _width = size.x;

            float p1;
            int maxfs = ( int )SCData.Data.endlessData.GetDifModeData( difMode ).maxFloorRecord / 10;
            if ( maxfs < beginFloorStep )
            {
                p1 = 0;
            }
            else
            {
                // Same formula as GetFloorP: record step 5 gives (100 + 1125 + 70 - 100) / 3725 ≈
                // 0.32.
                p1 = ( this._beginPadding + ( maxfs - 0.5f ) * ( cellWidth) + 50 - beginPos + 20 ) / size.x;
                p1 = Mathf.Min( 1, p1 );
            }

            bar.fillAmount = p1;
        }

        private float _width;
    }
}
