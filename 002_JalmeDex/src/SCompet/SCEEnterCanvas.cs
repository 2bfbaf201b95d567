/*
 * Pauses the game and shows the endless-competition entry screen with one panel per difficulty.
 * Show switches saved data to the current network competition if it belongs to another one, prints
 * the competition's date range and wires both SCEModeEnterPanel instances back to this canvas. A
 * panel then calls BeginBattle, which destroys the canvas and starts a rogue-like battle, while
 * Hide or Esc restore the saved time scale. The onHide callback receives true when leaving for
 * battle and false on a plain close.
 */
using CommonCode;
using Season;
using Season2;
using JalmeDex;
using System;

namespace SCompet
{
    [Season2.Path( "Canvas_SCompet/SCEEnterCanvas", true, true )]
    public class SCEEnterCanvas : AComCanvas<SCEEnterCanvas>
    {
        public UnityEngine.Canvas[] canvases;
        public UnityEngine.GameObject rankMask;
        public UnityEngine.UI.Text timeTxt;
        /// <summary>
        /// Gives every listed canvas the main camera as its world camera.
        /// </summary>
        protected override void onInit()
        {
            base.onInit();
            foreach ( var c in canvases )
            {
                c.worldCamera = UnityEngine.Camera.main;
            }
        }

        public SCEModeEnterPanel normal;
        public SCEModeEnterPanel hard;
        public SCGuidMainUI guide;

        private float _oldTimeScale;
        System.Action<bool> _onHide;
        public void Show( System.Action<bool> onHide = null )
        {
            this._onHide = onHide;

            // Saved before pausing so Hide can restore it; BeginBattle does not restore it.
            _oldTimeScale = UnityEngine.Time.timeScale;
            Game_ExFunc.timeScaleSet( 0.0001f );
            ComBattleUtil.EnableBattle( false );
            this.gameObject.SetActive( true );

            var info = JalmeDex.NetSeasonRace.rInst.rCurCompet;

            // JoinCompet runs only when the saved id differs, so it is skipped when reopening
            // within the same competition.
            if ( info.id != SCData.Data.competId )
            {
                SCData.Data.JoinCompet( info.id, info.mode );
            }

            DateTime be = DateUtil.ParseDateTimeOrZero(info.beginTime);
            DateTime end = DateUtil.ParseDateTimeOrZero(info.endTime);
            be = DateUtil.GetRealTime( be );
            end = DateUtil.GetRealTime( end );
            
            string formater = "yyyy/MM/dd";
            string beStr = be.ToString( formater );
            string endStr = end.ToString( formater );
            string key = CommonCode.Ex.local( "sc_activityTime" );
            timeTxt.text = key + "(" + beStr + "-" + endStr + ")";

            // Panels need this back-reference before their Show, since their buttons call
            // BeginBattle and ShowRankMask on it.
            normal.enterCanvas = this;
            hard.enterCanvas = this;
            rankMask.gameObject.SetActive( false );
            normal.Show( SCDifficultyMode.Normal );
            hard.Show( SCDifficultyMode.Hard );

            guide.GuidEnter( null );
        }

        public void ShowRankMask( bool value )
        {
            rankMask.gameObject.SetActive( value );
        }

        public void Hide()
        {
            gameObject.SetActive( false );
            Game_ExFunc.timeScaleSet( _oldTimeScale );
            ComBattleUtil.EnableBattle( true );
            _onHide?.Invoke( false );
        }

        void OnEnable()
        {
            _enteringBattle = false;
        }

        private void OnDisable()
        {
            this.gameObject.SetActive( false );
        }

        void EscExit()
        {
            if ( _enteringBattle )//已点击了战斗按钮则不让esc退出
                return;
            Hide();
        }

        bool _enteringBattle;
        /// <summary>
        /// Sets the flag first so Esc cannot also close the canvas, then destroys it and reports
        /// true before recording the difficulty and starting the battle.
        /// </summary>
        public void BeginBattle( SCDifficultyMode mode )
        {
            _enteringBattle = true;
            UnityEngine.Object.Destroy( this.gameObject );
            _onHide?.Invoke( true );

            SCData.Data.lastDifMod = mode;

            ASingleton<SCBattleManager>.instance.Begin( SCGameMode.RogueLike, mode );
        }
    }

}
