/*
 * Runs the season-six map screen as a singleton canvas that is found in the scene or loaded from a
 * prefab on first access. Show nearly freezes game time, opens the grid and plays the intro guide,
 * whose callback handles one-off compensation and then the tool guide. Battle runs DoEnterBattle,
 * which plays the entry effect, waits in real time, restores time and audio, builds battle data
 * from the floor cell and hands it to S6BattleManager before destroying the canvas. ExitMenu
 * instead returns to the game-mode UI and releases the configs. Update and OnDisable write dirty
 * data to the save.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using Season2;

namespace Season6
{
    public class S6Canvas : Ui_Generic
    {
        private static S6Canvas _instance;
        /// <summary>
        /// Hides the base instance. It looks for an existing canvas in the scene and otherwise
        /// instantiates the prefab. Because Unity reports destroyed objects as null, the next
        /// access after DestroyIfNotNull finds or loads a fresh one.
        /// </summary>
        public new static S6Canvas instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<S6Canvas>();
                    if (_instance == null)
                    {
                        _instance = Instantiate(ResLoader.Load<S6Canvas>("Canvas_S6/S6Canvas"));
                    }
                }

                return _instance;
            }
        }
        
        /// <summary>
        /// Releases both season configs and destroys the canvas; ExitMenu calls it last, after the
        /// camera has been told to exit.
        /// </summary>
        public static void Release()
        {
            SingletonConfig<S6Config>.Release();
            SingletonConfig<S6ResConfig>.Release();
            DestroyIfNotNull();
        }
        
        /// <summary>
        /// True only when a canvas exists and is active in the hierarchy, not merely enabled on its
        /// own object.
        /// </summary>
        public static bool IsActive()
        {
            if (_instance != null && _instance.gameObject.activeInHierarchy)
            {
                return true;
            }
            
            return false;
        }

        public static void DestroyIfNotNull()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
            }
        }
        
        public GameObject screenEffect;
        
        public S6MapGridCanvas mapGrid;
        
        public Season4.S4UICameraPosSet camPosSet;

        public GameObject hint;
        public UnityEngine.UI.Text textHint;

        /// <summary>
        /// Real-time seconds the battle entry effect plays before time, input and audio are
        /// restored.
        /// </summary>
        public float battleDelay = 1f;

        /// <summary>
        /// Set while DoEnterBattle runs so that EscExit cannot close the canvas in the middle of
        /// the transition.
        /// </summary>
        private bool _enteringBattle;

        void Start()
        {
            this.screenEffect.SetActive(false);
            this.HideHint();
        }

        public void Show()
        {
            // Nearly freezes scaled game time while the map is open, and sets DOTween's global
            // multiplier to 1.
            Time.timeScale = 0.0001f;
            DOTween.timeScale = 1f;
            base.gameObject.SetActive(true);
            ShowMapGrid(true);
            this.GetComponent<S6Guide>().GuidEnter(() =>
            {
                // One-time step on first open. If goblins are on record, their ore is refunded
                // through the return canvas. Otherwise compensation is granted and saved before
                // its canvas opens.
                if (!S6Data.Data.hasCp2)
                {
                    S6Data.Data.hasCp2 = true;
                    if (S6Data.Data.goblinDatas.Count > 0)
                    {
                        AComCanvas<S6ReturnOreCanvas>.instance.Show();
                    }
                    else
                    {
                        if (JalmeDex.Game_SaveLoad.rwCreateRoleSeasonNumber >= 8)
                        {
                            // This return also skips the tool guide below for this opening.
                            return;
                        }

                        S6Dao.SetCompensateNum((int) SingletonConfig<S6Config>.instance.data.compensateNum);
                        S6Dao.Save(false);
                        JalmeDex.Game_SaveLoad.save(true, null, null);
                        AComCanvas<S6CompensateCanvas>.instance.Show();
                    }
                }

                // The tool guide is optional and runs only if that component sits on this object.
                var tool = this.GetComponent<S6GuideTool>();
                if (tool)
                {
                    tool.GuideTool(null);
                }
            });
        }
        
        public void ShowMapGrid(bool value)
        {
            this.mapGrid.gameObject.SetActive(value);
        }

        public void Refresh()
        {
            this.mapGrid.gameObject.SetActive(true);
            this.mapGrid.Refresh(false, true, true);
        }

        public void ShowHint(string msg)
        {
            // Leaves the hint untouched when Ex.isNull reports the message as null.
            if (Ex.isNull(msg))
            {
                return;   
            }
            
            CommonCode.Ex.textSetLocal(this.textHint, msg);
            this.textHint.MyBestFit();
            this.hint.SetActive(true);
        }
        
        public void HideHint()
        {
            this.hint.SetActive(false);
        }

        #region 生命周期

        private void OnEnable()
        {
            // Registers EscExit as this item's back action and blocks touch on the battle UI while
            // the map is up. OnDisable undoes both and also re-enables input that DoEnterBattle
            // may have left off.
            JalmeDex.Game_SaveLoad.addUIItem(this.gameObject, this.EscExit);
            this._enteringBattle = false;
            if (CommonCode.Glb<JalmeDex.Ui_Battle>.hasInst)
            {
                CommonCode.Glb<JalmeDex.Ui_Battle>.Inst.wCanTouch = false;
            }
        }

        private void OnDisable()
        {
            JalmeDex.Game_SaveLoad.removeUIItem(this.gameObject);
            UIEventSystem.EnableInput = true;
            if (CommonCode.Glb<JalmeDex.Ui_Battle>.hasInst)
            {
                CommonCode.Glb<JalmeDex.Ui_Battle>.Inst.wCanTouch = true;
            }

            // Pending season data goes through the global save when the canvas closes. Then the
            // child canvases that belong to the map are closed.
            if (S6Dao.dirty)
            {
                JalmeDex.Game_SaveLoad.save(true, null, null);   
            }

            S6ComNodeInfoCanvas.DestroyIfNotNull();
            S6CraftCanvas.DestroyIfNotNull();
            S6OreDesShowCanvas.HideIfNotNull();
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
        }
        
        void EscExit()
        {
            if (this._enteringBattle)
            {
                return;
            }
            
            this.ExitMenu();
        }
        #endregion

        public void ExitMenu()
        {
            // Destroy is deferred to the end of the frame, so the steps below still run on this
            // instance.
            DestroyIfNotNull();
            JalmeDex.Game_GlbRtData._gStopLootTimeCost = false;
            JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
            // With no game-mode UI, it is created from the loaded reference, background music is
            // halved and DOTween is paused. Otherwise the existing one is just reactivated.
            if (!CommonCode.Glb<JalmeDex.Ui_GameMode>.hasInst)
            {
                CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiGameMode.loaded).gameObject.SetActive(true);
                JalmeDex.Ex.fmod_volume("bgm", 0.5f);
                DOTween.timeScale = 0f;
            }
            else
            {
                Glb<JalmeDex.Ui_GameMode>.Inst.gameObject.SetActive(true);
            }
            
            this.camPosSet.OnExitMenu();
            Release();
        }

        IEnumerator DoEnterBattle(Vector2Int pos)
        {
            // Input stays blocked during the effect delay so that no other map action can start.
            this._enteringBattle = true;
            UIEventSystem.EnableInput = false;
            // Turning it off and then on re-triggers the effect's OnEnable even if it was still
            // active.
            this.screenEffect.SetActive(false);
            this.screenEffect.SetActive(true);
            this.mapGrid.EnterBattleAni(pos);
            // Waits in real time, because scaled time is nearly frozen while the map is shown.
            yield return new WaitForSecondsRealtime(this.battleDelay);
            UIEventSystem.EnableInput = true;
            Time.timeScale = 1f;
            DOTween.timeScale = 1f;
            JalmeDex.Ex.fmod_volume("bgm", 1f);
            JalmeDex.Game_GlbRtData._gStopLootTimeCost = false;
            if (CommonCode.Glb<JalmeDex.Ui_Battle>.hasInst)
            {
                CommonCode.Glb<JalmeDex.Ui_Battle>.Inst.gameObject.to(true);
                CommonCode.Glb<JalmeDex.Ui_Battle>.Inst.slowUpdate();
            }

            var data = new S6BattleMapData();
            data.pos = pos;
            // The integer overload of Random.Range excludes the upper bound.
            data.seed = Random.Range(-10000000, 10000000);
            //根据解析关卡数据来获取矿石type样式
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[pos], out var grade, out var oreIndex);
            var oreType = S6NodeCode.GetOreIndex(oreIndex);
            data.oreType = (S6OreType) oreType;
            data.affixes = S6Data.Data.floorData.GetAffixes(pos);
            // screenEffect is handed to the battle manager before this canvas is destroyed below.
            ASingleton<S6BattleManager>.instance.EnterBattle(data, this.screenEffect);
            JalmeDex.Ex.fmod_play("", "event:/s6/dig_battle_start", default, null);
            // Destruction is deferred to the end of the frame, so the final reset of
            // _enteringBattle still runs.
            DestroyIfNotNull();
            JalmeDex.Ui_GameMode.onDestroy();
            this._enteringBattle = false;
        }

        public void Battle(Vector2Int pos)
        {
            // Stopping earlier coroutines makes a repeated call restart the entry instead of
            // running two at once.
            StopAllCoroutines();
            StartCoroutine(DoEnterBattle(pos));
        }

        public void EnterBattle()
        {
            // Enters the battle at grid position (0,0).
            this.Battle(Vector2Int.zero);
        }

        public void BuyHole()
        {
            // Buying is refused when one more batch would go past the maximum. Example: rwHole 8,
            // holeNumPerBuy 2 and maxHole 10 give 10, which is allowed; rwHole 9 gives 11 and
            // shows the tip.
            if (S6Data.Data.rwHole + (int) SingletonConfig<S6Config>.instance.data.holeNumPerBuy >
                (int) SingletonConfig<S6Config>.instance.data.maxHole)
            {
                JalmeDex.Ex.showTip("s6_buyHole_maxTip".local(), default, false);
                return;
            }

            AComCanvas<S6BuyHoleCanvas>.instance.Show();
        }

        /// <summary>
        /// Real-time moment of the last throttled save. Starting at 0 means no save happens before
        /// ten seconds have passed since startup.
        /// </summary>
        private float _lastSaveTime;

        void Update()
        {
            // Saves at most once per ten real seconds, and only when the data is dirty. With the
            // last save at 3 s and a change at 5 s, the write happens on the first frame after 13
            // s.
            if (_lastSaveTime + 10 < Time.realtimeSinceStartup)
            {
                //保存优化
                if (S6Dao.dirty)
                {
                    _lastSaveTime = Time.realtimeSinceStartup;
                    S6Dao.dirty = false;
                    S6Dao.Save(false);
                    JalmeDex.Game_SaveLoad.save(true, null, null);
                }
            }
        }
    }
}
