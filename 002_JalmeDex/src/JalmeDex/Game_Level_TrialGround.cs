/*
 * Sets up a practice level. It loads three maps, makes the player immortal and deathless, and
 * hides the usual battle frames behind an exit panel. The panel's quit button asks for
 * confirmation, then restores the player and UI and teleports back to the saved play level. The
 * buy button nearly freezes time and opens the purchase UI. Game_Level_TrialGroundConfig is a
 * lazily loaded asset that supplies the exit panel prefab.
 */
namespace JalmeDex
{
  using System.Collections;
  using CommonCode;
  using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;


    // =================================================
    public class Game_Level_TrialGround : Game_Level
  {

    //
    private static IProduct create(params object[] msg)
    {
      GameObject go_script = msg.getVal(0, (GameObject)null);
      if (go_script == null) { return null; }

      Game_Level_TrialGround _ins = go_script.AddComponent<Game_Level_TrialGround>();
      return _ins;
    }

    // =====================================================
    public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
    {
      _data = data;
      _isInfinite = isInfinite;
      _mode = mode;
      _exData = exData;

      // Copied from the level's _monNum before exInit runs.
      fbi = _data._monNum;

      exInit();


      Game_Event.isInS3Space = false;

      rwPauseAutoAgentia = true;

      //
      initLoadMap();
      initPlayer(player);
      initTouchPlane();
      initUiAndOthers();

      CommonCode.Ex.log("level init end");
        }

    protected void initLoadMap()
    {
      CommonCode.Ex.timeMark("init load");
      if (_isInfinite == false)
      {
        // Outside infinite mode the first map is the start room, with the replacement room taking
        // priority, and it is loaded without counting as a generated map. Two generated maps
        // follow.
        var startRoom = _repStartRoom == null ? _data._startRoom : _repStartRoom;
        GameObject de = startRoom.loaded;
        loadMap(de==null? null : de.GetComponent<Data_Map>(), false);
        // The room reference is released once its Data_Map has been read.
        startRoom.ReleaseAfterRead();

        // ----------------------------
        loadMap(null);
        loadMap(null);
      }
      else
      {
        // In infinite mode all three maps are generated, and only the first is loaded without
        // counting.
        loadMap(null, false);
        loadMap(null);
        loadMap(null);
      }

      StartCoroutine(firstEnemyLoad());

      _loadedMap[0].rwIsOpen = true;
      // The first map is opened and its exit door is removed, so the player can leave it freely.
      _loadedMap[0].rwExitBridge.destroyDoor();
      StartCoroutine(coUpdateMap());//代理移动地图

      // 
      CommonCode.Ex.timeCost("init load");


    }


    protected void initPlayer(Game_Role player = null)
    {
      // Uses Unity's object truth test, so a destroyed player is ignored and the current wPlayer
      // is kept.
      if (player)
      {
        wPlayer = player;
      }

      // These flags keep the player alive for the whole trial; the quit confirmation clears them
      // again.
      rPlayer.rMisc._isImmortal = true;
      rPlayer.rMisc._immortalNeedDotBuff = true;
      rPlayer.rMisc._isDeathless = true;

      rPlayer.rTrans.position = getPlayerStartPos();
      
      //
      Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
      Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f);
      Glb<Game_CamMgr>.Inst.battleCamEnd();

      //
      Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;
      changeLightFogWeather(_data, "normal", "normal", "normal");
      lightMgr.rwChaseTrans = _player.rTrans;

      //
      Glb<Game_CamMgr>.Inst.clearTween();

      //
      Game_SaveLoad.btRec_start(_data._id);

      addLevelBuff(_player, true);
    }

    private void initUiAndOthers()
    {
      //
      Ui_Battle ui_bt = Glb<Ui_Battle>.Inst;

      var ui_exit = GameObject.Instantiate(Game_Level_TrialGroundConfig.Inst.exitUIPfb.loaded,
        ui_bt.transform);

      var taskBtn = ui_exit.transform.Find("btn_quit").GetComponent<Button>();
      var buyBtn = ui_exit.transform.Find("btnBuy").GetComponent<Button>();

      buyBtn?.onClick.AddListener(delegate {
            // Time is slowed almost to a stop instead of zero while the purchase UI is shown.
            Game_ExFunc.timeScaleSet(0.00001f);
        if (Glb<Ui_BDRecommendation>.hasInst)
        {
          Vals_BDRecommendation.Inst.ShowBuyUi(Glb<Ui_BDRecommendation>.Inst._bdId);
        };
      });

      if (taskBtn != null)
      {
      taskBtn.onClick.AddListener(delegate ()
      {
        // Quitting is ignored while a level is loading.
        if (Game_Level.isInLoading())
        {
          return;
        }
        Game_ExFunc.timeScaleSet(0);
        Game_ExFunc.popMsgBox("hint", "ui_msgBox_msg_exitTrialConfirm", "ok", false, delegate ()
        {
                    Shimmer.Helper.IsTryPlayEquip = false;
          Game_ExFunc.timeScaleSet(1);
          // A fresh player replaces the trial player before its protection flags are cleared.
          wPlayer = GameRolesManager.reCreatePlayer();
          GameRolesManager.killAllMon();
          rPlayer.rMisc._isImmortal = false;
          rPlayer.rMisc._immortalNeedDotBuff = false;
          rPlayer.rMisc._isDeathless = false;

          Ex_GameObject.safeDestory(ui_exit.gameObject);
          // Re-shows the frames hidden at setup, while the battle UI as a whole stays hidden until
          // the teleport finishes.
          Ex_GameObject.to(Glb<Ui_Battle>.Inst.rTopFrame, true);
          Ex_GameObject.to(Glb<Ui_Battle>.Inst._frameTL.gameObject, true);
          Ex_GameObject.to(Glb<Ui_Battle>.Inst._frameTR.gameObject, true);
          Ex_GameObject.to(Glb<Ui_Battle>.Inst._frameB.gameObject, true);
          Ex_GameObject.to(Glb<Ui_Battle_Skills>.Inst._btn.gameObject, true);
          Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);


          //
          Data_Level toLL = Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel);
          int ii = Game_SaveLoad.rwPlayLevel;
          int cc = Game_SaveLoad.rwClearLevel;
          // The level counts as cleared when the saved play level is at or below the cleared
          // level, e.g. play 5 and clear 7 give true.
          changeToLevel(toLL, ii <= cc, eGame_Level_Change.teleport, null, null,

            delegate() {

              // Runs when the level change completes; it re-enables the AI and touch input and
              // reopens the recommendation panel if one exists.
              if(this.rPlayer.rAi != null)
              {
                                        this.rPlayer.rAi.to(true);
              }
              
                            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                            Glb<Ui_Battle>.Inst.wCanTouch = true;

                            if (Glb<Ui_BDRecommendation>.hasInst) {
                                Game_ExFunc.timeScaleSet(0.00001f);
                                Glb<Ui_BDRecommendation>.Inst.gameObject.SetActive(true);
                            };

            }, false);

        }, onCancel: delegate ()
        {
          // Cancelling only restores normal time.
          Game_ExFunc.timeScaleSet(1);
        });
      });
      }

      // The battle frames stay hidden for the whole trial and are restored only through the quit
      // confirmation.
      Ex_GameObject.to(ui_bt.rTopFrame, false);
      Ex_GameObject.to(Glb<Ui_Battle>.Inst._frameTL.gameObject, false);
      Ex_GameObject.to(Glb<Ui_Battle>.Inst._frameTR.gameObject, false);
      Ex_GameObject.to(Glb<Ui_Battle>.Inst._frameB.gameObject, false);
    }

    protected override Game_TileMap loadMap(Data_Map customMap = null, bool countGen = true)
    {

      // Passes both arguments through to the base loader unchanged.
      Game_TileMap map = base.loadMap(customMap, countGen);

      return map;
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
    }
  }

    [CreateAssetMenu(menuName = ("Data/Game_Level_TrialGroundConfig"))]
    public class Game_Level_TrialGroundConfig : ScriptableObject
    {
        private static Game_Level_TrialGroundConfig _inst;

        public static Game_Level_TrialGroundConfig Inst
        {
          get
          {
            // Loaded on first access, and loaded again whenever the cached asset is null or
            // destroyed.
            if (!_inst)
            {
              _inst = ResLoader.Load<Game_Level_TrialGroundConfig>("Game_Level_TrialGroundConfig");
            }
            return _inst;
          }
      }

        public Data_Level data;
        public RefGameObject exitUIPfb;
    }
}
