/*
 * Drives the Season 6 battle overlay: a progress bar tinted per ore type, ore and kill counters, a
 * row of goblin entries, and rate-limited collect effects that fly to the bar. Init resets the bar
 * and rebuilds the goblin entries from a hidden template, while ShowAsComLv and ShowAsBoss choose
 * whether the level info block is visible. All bar changes go through SetBarProgress, which either
 * sets the fill at once or animates it in a coroutine, and each new call cancels the previous
 * animation. Hide and HideIfNotNull destroy the object and clear the shared _instance field.
 */
using CommonCode;
using Season2;
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season6
{
    [Path("Canvas_S6/S6BattleUI", true, true)]
    public class S6BattleUI : AComCanvas<S6BattleUI>
    {
        /// <summary>
        /// Found among the parents in Start; marked NonSerialized so an Inspector value is never
        /// kept.
        /// </summary>
        [System.NonSerialized]
        public Canvas canvas;

        public GameObject lvInfoRoot;
        public Image progressBar;
        public Transform barPoint;
        public Text oreCountTxt;
        public Image oreImg;

        public Text killOreCountTxt;
        public GameObject killOreCountRoot;
        public Text killCountLabelTxt;

        /// <summary>
        /// Indexed by (int)oreType in Init, so it needs one entry per ore type value.
        /// </summary>
        public Color[] barColors = new Color[ 4 ];
        public S6BattleBarGoblinUI goblinUIPre;
        /// <summary>
        /// Fill units per second for the animated bar: at 1, a change from 0.2 to 0.8 takes 0.6 s.
        /// </summary>
        public float barSpeed = 1;
        /// <summary>
        /// Clones made by Init for the current wave; the next Init destroys them before building
        /// new ones.
        /// </summary>
        private List<S6BattleBarGoblinUI> _nowGoblinUIs = new List<S6BattleBarGoblinUI>();

        private void Start()
        {
            canvas = transform.GetComponentInParent<Canvas>();
            // The template stays hidden so that only its clones appear in the row.
            goblinUIPre.gameObject.SetActive( false );
            _collectCount = 0;
            _lastCollectTime = 0;
        }

        /// <summary>
        /// Burst limiter state: the accepted calls in the current 0.1 s window and the time of the
        /// last accepted call.
        /// </summary>
        private int _collectCount;
        private float _lastCollectTime;
        public void PlayCollectEffect(S6OreType oreType)
        {
            // Each accepted call moves the window forward, so a fast stream lets five effects
            // through and drops the sixth and later ones. Dropped calls do not update the time, so
            // a 0.1 s pause after the last accepted call resets the count.
            if( _lastCollectTime + 0.1f > Time.time )
            {
                //0.1秒以内的投球，限制在5个以内
                if( _collectCount >= 5 )
                {
                    return;
                }
            }
            else
            {
                _collectCount = 0;
            }
            _collectCount++;
            _lastCollectTime = Time.time;
            S6OreCollectEffectPool.PlayEffectAtPos( barPoint.transform.position, oreType, transform );
        }

        public void ShowKillOreCount(int killCount, int totalCount)
        {
            killOreCountTxt.text = killCount + "/" + totalCount;
            killOreCountRoot.SetActive( true );

            // Adding 0f forces float division: 3 kills of 10 gives 0.3 instead of integer 0.
            var value = killCount / (totalCount + 0f);
            SetBarProgress( value );
        }

        public void HideKillOreCount()
        {
            killOreCountRoot.SetActive( false );
        }

        /// <summary>
        /// 刷新显示，传入矿石类型，影响：进度条颜色，哥布林战术显示，矿石Ico
        /// </summary>
        /// <param name="oreType"></param>
        /// <param name="goblins"></param>
        public void Init(S6OreType oreType, List<Game_Role> goblins)
        {
            // The same index selects both the ore icon and the bar colour.
            var index = (int)oreType;

            this.oreImg.sprite = SingletonConfig<S6ResConfig>.instance.oreIcons[index];
            this.oreImg.SetNativeSize();

            this.progressBar.color = barColors[index];
            // Set directly so a new wave starts empty instead of sliding down from the last value.
            SetBarProgress( 0, true );

            //清空上一波哥布林
            foreach( var item in _nowGoblinUIs )
            {
                // Destroyed Unity objects compare equal to null, so entries already removed
                // elsewhere are skipped.
                if( item != null )
                {
                    GameObject.Destroy( item.gameObject );
                }
            }
            _nowGoblinUIs.Clear();

            foreach( var item in goblins )
            {
                // Clones share the template's parent, so they join the same layout as siblings.
                var ui = GameObject.Instantiate<S6BattleBarGoblinUI>( goblinUIPre, goblinUIPre.transform.parent );
                ui.gameObject.SetActive( true );
                ui.Show( item );
                _nowGoblinUIs.Add( ui );
            }
        }


        //*******************************************
        public void ShowOreCount(int count)
        {
            oreCountTxt.text = count.ToString() ?? "";
        }

        public static void HideIfNotNull()
        {
            if( _instance != null )
            {
                GameObject.Destroy( _instance.gameObject );
                _instance = null;
            }
        }

        protected override void onInit()
        {
            // Reparents under the battle UI, resets the local transform, then stretches to fill
            // the parent through 0..1 anchors.
            transform.SetParent( Ui_Battle.Inst.transform );
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            var rt = transform as RectTransform;
            rt.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, 0 );
            rt.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, 0, 0 );
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
        }


        /// <summary>
        /// 功能区
        /// </summary>
        public void Exit()
        {
            // A near-zero time scale freezes gameplay while the confirm box is open; both
            // callbacks set it back to 1.
            Time.timeScale = 0.0001f;

            var str = Ex.local( "s6_exitBattle_sure" );
            Game_ExFunc.popMsgBox( "hint", str
                , "ok", false, () => {
                    Time.timeScale = 1;
                    // The overlay is destroyed before the manager runs its exit.
                    Hide();
                    
                    ASingleton<S6BattleManager>.instance.ManualExit();
                }, () => {
                    Time.timeScale = 1;
                } );
        }

        void OnDestroy()
        {
        }

        public void ShowAsComLv()
        {
            gameObject.SetActive( true );
            lvInfoRoot.SetActive( true );
            SetBarProgress( 0, true );
            //ore矿的话，显示击杀数，塔的话，显示爬塔层数
            if( Game_Level.rwInst != null )
            {
                var lv = Game_Level.rwInst as Game_Level_S6;
                if( lv != null )
                {
                    if( lv.IsTowerLv() )
                    {
                        killCountLabelTxt.text = Ex.local( "s6_label_towerCount" );
                    }
                    else
                    {
                        killCountLabelTxt.text = Ex.local( "s6_label_oreCount" );
                    }
                }
            }
        }

        public void ShowAsBoss()
        {
            gameObject.SetActive( true );
            lvInfoRoot.SetActive( false );
            SetBarProgress( 0, true );
        }

        public void Hide()
        {
            _instance = null;
            GameObject.Destroy( gameObject );
        }

        private void SetPValue(float value)
        {
            progressBar.fillAmount = value;
        }

        //*******************************************
        public void SetBarProgress(float value, bool direct = false)
        {
            // Stopping by string only affects coroutines started by name, which matches the
            // StartCoroutine call below.
            StopCoroutine( "SmoothSetBar" );
            // A coroutine cannot run on an inactive object, so hidden bars and direct requests
            // take the value at once.
            if( direct || !gameObject.activeInHierarchy )
            {
                SetPValue( value );
                return;
            }

            StartCoroutine( "SmoothSetBar", value );
        }

        private IEnumerator SmoothSetBar(float value)
        {
            // Duration is |diff| / barSpeed. Going from 0.2 to 0.8 at speed 1 lasts 0.6 s, and at
            // 0.3 s the fill is 0.5.
            var diff = value - progressBar.fillAmount;
            var time = Mathf.Abs( diff / barSpeed );
            var fromV = progressBar.fillAmount;
            if( time > 0 )
            {
                var beginTime = Time.time;
                while( beginTime + time > Time.time )
                {
                    var past = (Time.time - beginTime) / time;
                    past = Mathf.Clamp01( past );
                    var rValue = Mathf.Lerp( fromV, value, past );

                    SetPValue( rValue );

                    yield return null;
                }
            }
            // After the lerp loop, one more frame passes and the exact target is written, because
            // the last frame of the loop can stop short of it.
            yield return null;
            SetPValue( value );
        }

        public void OnLvInfoBttClick()
        {
            var manager = ASingleton<S6BattleManager>.instance;
            // Opens the level info for the manager's current dataLevel.
            S6LvInfoCanvas.instance.Show( manager.dataLevel );
        }
    }
}
