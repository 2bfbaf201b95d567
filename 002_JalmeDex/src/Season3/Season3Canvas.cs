/*
 * Season 3 menu canvas kept as a lazily created singleton that pauses the game while it is shown.
 * Show nearly stops time, or destroys the canvas if there is no living player. Enabling creates
 * the top canvas and registers an Esc handler; disabling undoes both, hides the right float canvas
 * and raises OnHideEvent. ExitMenu destroys the canvas, brings back the game mode UI and releases
 * the two Season 3 configs.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season3
{
    public class Season3Canvas : Ui_Generic
    {
        private static Season3Canvas _instance;
        public static event System.Action OnHideEvent;

        public int order;

        public static Season3Canvas instance
        {
            get
            {
                // Unity's == treats a destroyed object as null, so after a destroy the next read
                // searches the scene again or loads a new copy.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<Season3Canvas>();
                    if (_instance == null)
                    {
                        _instance = Instantiate(ResLoader.Load<Season3Canvas>("Canvas_S3/Season3Canvas"));
                    }
                }

                return _instance;
            }
        }
        
        public static void Release()
        {
            SingletonConfig<Season3Config>.Release();
            SingletonConfig<Season3BattleConfig>.Release();
            // Clears _instance as well, so the next access to instance builds a fresh canvas.
            DestroyIfNotNull();
        }

        public static void DestroyIfNotNull()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        private void Start()
        {
            // Covers a canvas placed in the scene that was never reached through the getter.
            _instance = this;
        }

        protected override void onInit()
        {
            base.onInit();
        }

        public static bool IsInstanceShow()
        {
            if (_instance != null && _instance.gameObject.activeInHierarchy)
            {
                return true;
            }

            return false;
        }

        public void DestroyBeforeBattle()
        {
            // Leaves _instance set, but the destroyed object then compares equal to null.
            Destroy(gameObject);
        }

        public void Show()
        {
            // Without a living player, the canvas is destroyed instead of being shown.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer==null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                DestroyIfNotNull();
                return;
            }

            // Time is nearly stopped rather than set to zero while the menu is open.
            Game_ExFunc.timeScaleSet(0.0001f);
            gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            S3UITopCanvas.CreateInstance();
            if (SingletonConfig<Season3Config>.instance)
            {
            }

            // Registers EscExit as this object's Esc callback; OnDisable removes it again.
            Game_SaveLoad.addUIItem(gameObject, EscExit);
            
        }
        
        private void OnTopNavBtnClick()
        {
            DestroyIfNotNull();
        }

        private void OnDisable()
        {
            Game_SaveLoad.removeUIItem(gameObject);
            S3UITopCanvas.DestroyInstance();
            Season2.RightFloatCanasManager.HideNowCanvas();
            OnHideEvent?.Invoke();
        }

        private void EscExit()
        {
            // Esc is ignored while S3SpaceManager reports that it is running.
            if (S3SpaceManager.IsInRunning)
            {
                return;
            }
            ExitMenu();
        }

        public void ExitMenu()
        {
            // Destroy is deferred, so the OnDisable cleanup and OnHideEvent run after this method
            // returns.
            DestroyIfNotNull();
            Game_GlbRtData._gStopLootTimeCost = false;
            // If the game mode UI has no global instance, one is created from its loaded
            // reference; the bgm volume is set to 0.5 and both time scales are held near or at
            // zero.
            if (!Glb<Ui_GameMode>.hasInst)
            {
                Glb.glbInst(Vals.Inst._ui_refs._uiGameMode.loaded).gameObject.SetActive(true); //恢复主界面
                Game_ExFunc.timeScaleSet(0.0001f);
                JalmeDex.Ex.fmod_volume("bgm", 0.5f);
                
                DG.Tweening.DOTween.timeScale = 0f;
            }
            else
            {
                Glb<Ui_GameMode>.Inst.gameObject.SetActive(true);
            }

            // Its own DestroyIfNotNull call does nothing here, because _instance was already
            // cleared above.
            Release();
        }
    }
}
