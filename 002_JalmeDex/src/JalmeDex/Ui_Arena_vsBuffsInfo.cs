/*
 * Shows the buffs of one arena level, picked by scrolling horizontally along a strip of levels.
 * onInit reads the saved map level, places the content on it and fills the panel. Every frame,
 * Update turns the scroll offset into a fractional level position, rebuilds the text whenever the
 * rounded, clamped level changes, and passes the fractional value to each level widget. Dragging
 * stops any tween, and releasing snaps the strip to the nearest level. refreshLevelInfo reuses
 * pooled text cells for the versus buffs, recreates the weekend-buff cells, then resizes the frame
 * after a short delay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;
using Spine;
using Spine.Unity;
using DG.Tweening;
using UnityEngine.Rendering;
using System.Collections.Generic;
using UnityEngine.Video;

namespace JalmeDex {
    public class Ui_Arena_vsBuffsInfo : Ui_Generic_ex {
        [SerializeField] Ui_ArenaBuff_level[] _levels;
        [SerializeField] ScrollRect     _scrollRect;
        [SerializeField] RectTransform  _contents;
        /// <summary>
        /// Fractional level under the view, rewritten every Update from the content offset.
        /// </summary>
        [SerializeField] float          _standId = 0;
        /// <summary>
        /// Content units per level step: level n sits at x = -n * 200, so x = -400 is level 2.
        /// </summary>
        private float _distance = 200f;
        /// <summary>
        /// Highest selectable level; positions are clamped to 0..5.
        /// </summary>
        private int _lastStandId = 5;
        int             _curLevelId;
        [SerializeField] Text           _title;
        [SerializeField] GameObject     _cellProto;
        [SerializeField] GameObject     _weekEndProto;
        [SerializeField] RectTransform   _frames;
        List<Text>                      _cellLists      = new  List<Text>();
        List<GameObject>                _weekEndCellList= new  List<GameObject>();
        List<int>                       _weekEndBuffs;
        protected override void onInit() {
            // Keeps a reference to the shared weekly buff list; refreshLevelInfo works on a copy
            // so padding or trimming never alters the shared list.
            _weekEndBuffs = Ui_Arena.Inst._weekBuffs;
            _curLevelId = Game_SaveLoad.rwArenaMapLv;
            // Opens on the saved level, e.g. level 3 puts the content at x = -600.
            _contents.anchoredPosition = Vector2.left * _curLevelId * _distance;
            _cellProto.SetActive( false );
            _weekEndProto.SetActive( false );
            refreshLevelInfo();
        }
        private void refreshLevelInfo() {
            CommonCode.Ex.textSetLocal( _title, "ui_arena_vsBuffs_lv" + _curLevelId, LangPack.rFontS );

            // Null data, or data without versus buffs, leaves every pooled cell hidden.
            var data = Data_Arena.getPfb( Vals.Inst.randArenaId(_curLevelId) );
            // All pooled cells are hidden first and only as many as needed are reshown, so
            // leftover cells from a longer previous level stay hidden.
            foreach ( var cell in _cellLists ) {
                cell.transform.parent.gameObject.SetActive( false );
            }
            int cellCurId = 0;
            if ( data != null && data._vsBuffs != null ) {
                foreach ( var buffCmpt in data._vsBuffs ) {
                    if ( buffCmpt.loaded != null ) {
                        var buff = buffCmpt.loaded.GetComponent<Game_RoleBuff>();
                        if ( buff != null ) {
                            string descStr = buff.rDesc.local();
                            // Each line of a buff's localized description gets its own cell, taken
                            // from the pool in order.
                            var descStrs = descStr.Split('\n');
                            foreach ( var desc in descStrs ) {
                                var text = getCellDesc(cellCurId);
                                text.transform.parent.gameObject.SetActive( true );
                                text.textSet( desc, LangPack.rFontS );
                                cellCurId++;
                            }
                        }
                    }
                }
            }
            // Weekend cells are destroyed and rebuilt on every refresh instead of pooled.
            foreach ( var one in _weekEndCellList ) {
                GameObject.Destroy( one );
            }
            _weekEndCellList.Clear();
            if ( data != null && _weekEndBuffs.Count > 0 ) {
                List<int> weekEndBuffs = new List<int>();
                weekEndBuffs.AddRange( _weekEndBuffs );
                // 全部 buff 的数量 
                var buffCount = data._weekEnd._buffCount;
                // Missing entries continue from the last id plus one, wrapping modulo buffCount
                // and taking the first id not yet used. With buffCount 4 and [2]: 3 is added, then
                // 4 % 4 = 0, then 1, giving [2,3,0,1].
                if (weekEndBuffs.Count < buffCount) { // 继承上一周的buff配
                    for (int i = weekEndBuffs.Count; i < buffCount; i++) {
                        int randId = weekEndBuffs[weekEndBuffs.Count -1] + 1;
                        for (int j = 0; j < buffCount; j++) {
                            int newId = (randId + j) % buffCount;
                            if (weekEndBuffs.Contains(newId) == false) {
                                weekEndBuffs.Add(newId);
                                break;
                            }
                        }
                    }
                } else if (weekEndBuffs.Count > buffCount) {
                    // Surplus ids are removed from the end, so the first buffCount entries are
                    // kept.
                    for (int i = weekEndBuffs.Count -1; i >= buffCount; i--) {
                        weekEndBuffs.RemoveAt(i);
                    }
                }
                for ( int i = 0; i < weekEndBuffs.Count; i++) { // buff
                    if (data._weekEnd._buffs.Count == 0) {
                        break;
                    } 
                    // The modulo maps any id onto the configured weekend buffs, e.g. id 5 with 3
                    // buffs uses entry 2. An empty buff list stops the loop before dividing by
                    // zero.
                    int wBuff = weekEndBuffs[i] % data._weekEnd._buffs.Count;
                    var buffCmpt = data._weekEnd._buffs[wBuff]._buff;
                    if ( buffCmpt.loaded != null ) {
                        var buff = buffCmpt.loaded.GetComponent<Game_RoleBuff>();
                        if ( buff != null ) {
                            string descStr = buff.rDesc.local();
                            var cell = GameObject.Instantiate<GameObject>(_weekEndProto, _weekEndProto.transform.parent);
                            var text = cell.GetComponentInChildren<Text>();
                            _weekEndCellList.Add( cell );
                            cell.gameObject.SetActive( true );
                            // Each new cell moves to the front of its siblings, so later weekend
                            // buffs come before earlier ones in sibling order.
                            cell.transform.SetAsFirstSibling();
                            text.textSet( descStr, LangPack.rFontS );
                        }
                    }
                }
            }
            _frames.anchoredPosition = Vector3.zero;
            // The height is summed 0.01 s later rather than at once, so cell sizes are read after
            // this refresh's activation and text changes.
            CommonCode.Ex.delayCallAbsLite(0.01f, () => {
                // Height is 40 plus each visible cell's height plus 10 spacing. Two 60-high buff
                // cells and one 80-high weekend cell give 40 + 70 + 70 + 90 = 270, at a fixed
                // width of 880.
                float sizeY = 40f;
                foreach (var cell in _cellLists)
                {
                    // Hidden pooled cells are skipped so they add no height.
                    if (cell.isActiveAndEnabled)
                    {
                        sizeY += cell.transform.parent.GetComponent<RectTransform>().sizeDelta.y + 10f;
                    }
                }
                foreach (var cell in _weekEndCellList)
                {
                    RectTransform trans = cell.transform as RectTransform;
                    sizeY += trans.sizeDelta.y + 10f;
                } 
                _frames.sizeDelta = new Vector2(880, sizeY);
            });
        }
        /// <summary>
        /// Grows the pool one clone at a time. Callers request ids in order from 0, so a single new
        /// cell per call always covers the requested index.
        /// </summary>
        private Text getCellDesc(int cellId) {
            if (cellId >= _cellLists.Count) {
                var go = GameObject.Instantiate<GameObject>(_cellProto, _cellProto.transform.parent);
                _cellLists.Add( go.GetComponentInChildren<Text>() );
            }
            return _cellLists[ cellId ];
        }
        private void Update() {
            // E.g. content x = -330 gives 1.65, which rounds to level 2.
            _standId = -_contents.anchoredPosition.x / _distance;
            // The level is clamped to 0..5, and the refresh plus gear sound happen only when the
            // clamped level changes.
            if (_curLevelId != CommonCode.Ex.max( CommonCode.Ex.min(Mathf.RoundToInt( _standId), _lastStandId), 0)) {
                _curLevelId = CommonCode.Ex.max( CommonCode.Ex.min(Mathf.RoundToInt( _standId), _lastStandId), 0);
                refreshLevelInfo();
                Ex.fmod_play( "", Vals_Audio.Inst["onUiDungeonGear"], default(Vector3), null);
            }
            // Widgets receive the unrounded position, so they can follow the drag smoothly between
            // levels.
            foreach (var level in _levels) {
                level.refresh(_standId);
            }
        }
        public void onDragStart() {
            CommonCode.Ex.log("onDragStart");
            // Stops DOTween tweens on the content so nothing moves it while the user drags.
            _contents.DOKill();
        }
        public void onDragEnd() {
            CommonCode.Ex.log("onDragEnd");
            // Clears ScrollRect inertia so only the snap tween moves the content after release.
            _scrollRect.StopMovement();
            // Snaps to the nearest clamped level on release, using the same step as elsewhere.
            var toStandId = CommonCode.Ex.max( CommonCode.Ex.min(Mathf.RoundToInt( _standId), _lastStandId), 0);
            // Tweens x over 0.2 s along the scroll-stop curve. Releasing at x = -330 snaps to
            // -400.
            CommonCode.Ex.fromTo( _contents.anchoredPosition.x, -toStandId * _distance, (float val) => {
                // The callback may fire after the scroll rect is gone; it then does nothing.
                if ( _scrollRect == null || _scrollRect.content == null ) { return; }
                _scrollRect.content.anchoredPosition = new Vector2( val, 0 );
            }, 0.2f, Vals.Inst._curves._scrollStopCurve);
        }
    }
}
