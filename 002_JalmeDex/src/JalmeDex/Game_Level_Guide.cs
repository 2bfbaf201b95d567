/*
 * Runs the opening tutorial level. init loads a fixed guide map, builds the player, points the
 * camera and light at it, sets up the battle UI, and then hands everything else to one coroutine,
 * coGuide. coGuide plays an optional intro animation and shows a chain of messages while time is
 * almost frozen. It then spawns practice monsters, drops two items, walks the player through
 * equipping, loads a second map with a bigger wave, may prompt a skill, marks the guide complete
 * and leaves through coComplete. SkipGuide can stop coGuide at any step and reaches the same exit
 * through coSkipGuide.
 */
namespace JalmeDex {
  /// <summary>开局指引关, 同时包含开始动画</summary>
  public class Game_Level_Guide : Game_Level {
    /// <summary>
    /// Becomes true once the two guide items have been dropped, either by coGuide after the first
    /// wave or by coSkipGuide, so a skip never drops them twice. init resets it.
    /// </summary>
    bool isDropGuideItem;

    //-------- 对象管理
    /// <summary>根据某下GameObject实例化一个管理类, 并进行必要的初始化</summary>
    static CommonCode.IProduct create(object[] msg) {
      var obj = CommonCode.Ex.getVal<UnityEngine.GameObject>(msg, 0);
      if (obj == null) {
        return null;
      }
      return obj.AddComponent<Game_Level_Guide>();
    }

    /// <summary>
    /// The isInfinite argument is ignored and _isInfinite is forced to true. The passed Data_Level
    /// has its _id overwritten with "-1", and initUiAndOthers later shows that value as the level
    /// name.
    /// </summary>
    public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, System.Collections.Hashtable exData = null) {
      _data = data;
      _data._id = "-1";
      _isInfinite = true;
      _mode = mode;
      _exData = exData;

      initLoadMap();
      initPlayer(player);
      initTouchPlane();
      initUiAndOthers();
      isDropGuideItem = false;
      
      // All later steps run inside this coroutine. SkipGuide ends it with StopAllCoroutines.
      StartCoroutine(coGuide());
    }

    void initLoadMap()  {
      var map0 = CommonCode.ResLoader.Load<Data_Map>("pfb/map/map_guide");
      loadMap(map0, true);
      // Only the first loaded map is opened and generated here. The second map is added by coGuide
      // later.
      _loadedMap[0].rwIsOpen = true;
      _lastGenMap.delayLoadOrGen();
      _endMap = _lastGenMap;
      var pos = _endMap.rData._startGridPos;
      // _gogogoPos is the centre of the map's start grid. If that grid is missing or blocked, a
      // random ground grid is used instead.
      var endGrid = _endMap.getGrid(pos.x, pos.y);
      if (endGrid == null || Ex.isBlocked(endGrid)) {
        endGrid = _endMap.randGetGroundGrid();
      }
      _gogogoPos = endGrid.rCenterPos;
    }

    void initPlayer(Game_Role player = null) {
      // A new player is always built from the prefab. Skills are set up before their slots, then
      // saved equips are applied, then cooldowns and perks, and finally the camera and light are
      // set to follow the player transform.
      var m = UnityEngine.Object.Instantiate(Vals.Inst._pfbPlayer.loaded);
      wPlayer = m.GetComponent<Game_Role>();
      _player.initSkills(false);
      _player.initPlayerSkillsSlot();
      _player.setEquips(Game_SaveLoad.rEquips, true);
      _player.instCdAllSkills();
      _player.setPerks(Game_SaveLoad.getPerks(false), true);
      Game_ExFunc.refreshEquipNeedExp();
      _player.rTrans.position = getPlayerStartPos();
      CommonCode.Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
      CommonCode.Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f);
      CommonCode.Glb<Game_CamMgr>.Inst.battleCamEnd();
      CommonCode.Glb<Game_LightMgr>.Inst.rwChaseTrans = _player.rTrans;
      CommonCode.Glb<Game_CamMgr>.Inst.clearTween();
    }

    void initUiAndOthers() {
      var ui = CommonCode.Glb<Ui_Battle>.Inst;
      ui.setLevelName(_data._id);
      ui.showBtnBoss(false);
      ui.showBtnNextLevel(false);
      ui.showBtRec(false);
      ui.showLevelInfo("");
      ui.hideDungeonBtn();
    }

    //-------- 流程控制
    System.Collections.IEnumerator coGuide() {
      bool bOk = false;
      // The guide starts only after the loading UI instance has gone away.
      while (CommonCode.Glb<Ui_Loading>.hasInst) {
        yield return null;
      }
      var aniPfb = CommonCode.ResLoader.Load<UnityEngine.GameObject>("2DAnimations/title_animation1");
      // The intro is optional. If the prefab or its Anim2D_Title component is missing, the flow
      // goes straight to the step after the animation.
      if (aniPfb != null) {
        var ani = UnityEngine.Object.Instantiate(aniPfb).GetComponent<Anim2D_Title>();
        if (ani != null) {
          bool isAnimEnd = false;
          Game_ExFunc.sendGa("Process", new string[] { "guideLevel", "loadingCG" });
          // Fog density is set to zero and the light object is hidden while the animation plays.
          // Both are restored once the InitAnim callback sets isAnimEnd. The earlier light state
          // is reapplied only when its tag was not empty.
          var sVal = CommonCode.Glb<Game_CamMgr>.Inst.GetComponent<Game_ShaderVals>();
          float oldDensity = sVal.rwFogDensity;
          sVal.rwFogDensity = 0f;

          var lgt = CommonCode.Glb<Game_LightMgr>.Inst;
          string oldLevel = lgt.rCurStateTag;
          lgt.changeLightState("none", true, 0.1f);
          CommonCode.Ex_GameObject.to(lgt.gameObject, false);

          ani.InitAnim(() => {
            isAnimEnd = true;
          });
          while (!isAnimEnd) {
            yield return null;
          }
          sVal.rwFogDensity = oldDensity;
          CommonCode.Ex_GameObject.to(lgt.gameObject, true);
          if (CommonCode.Ex.isNotNull(oldLevel)) {
            lgt.changeLightState(oldLevel, true, 0.5f);
          }
          yield return new UnityEngine.WaitForSecondsRealtime(0.1f);
        }
      }
      Game_ExFunc.sendGa("Process", new string[] { "guideLevel", "CGOver" });
      // The season number is written only while the saved value is still -1, so it is recorded
      // once for a new role.
      if (Game_SaveLoad.rwCreateRoleSeasonNumber == -1) {
        Game_SaveLoad.rwCreateRoleSeasonNumber = (int)Vals.Inst._exVals._seasonNumber;
      }
      // Grid (3,3) of the first loaded map is the centre for the first wave.
      var gd = Game_Level.rwInst.rLoadedMap[0].getGrid(3, 3);
      var pos = gd.rCenterPos;

      CommonCode.Glb<Ui_Battle>.Inst.guideUI(true);
      bOk = false;
      yield return new UnityEngine.WaitForSeconds(0.2f);
      Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_normal"], default(UnityEngine.Vector3), null);
      // A scale of 0.0001 stalls gameplay while the messages are shown. The loop below counts
      // unscaledDeltaTime, so its timer still advances.
      Game_ExFunc.timeScaleSet(0.0001f);
      int key = 0;
      bool bNeedShakeGuide = true;
      // key runs from 1 to 5, giving five messages, each waiting for its NoOp tap. The position
      // uses key/2%2: key 1 gives 0 (LeftDown), keys 2 and 3 give 1 (LeftUp), and keys 4 and 5
      // give 2%2=0 (LeftDown).
      do {
        ++key;
        bOk = false;
        float dt1 = 0f;
        Game_ExFunc.sendGa("Process", new string[] { "guide", "fireshGuide" });
        var guideMsg = new GuideInfos(string.Format("ui_guide_msg_firstPlay_{0}", key)) {
          posType = key / 2 % 2 == 0 ? GuidePos.LeftDown : GuidePos.LeftUp,
          opType = GuideOpType.NoOp,
          onOpSucc = (UnityEngine.EventSystems.PointerEventData e) => {
            bOk = true;
          }
        };
        Ui_Guide.showGuide(guideMsg, EInputAction.None);
        while (!bOk) {
          dt1 += UnityEngine.Time.unscaledDeltaTime;
          // The guide figure is shaken at most once, only on the third message, and only after
          // more than 2 real seconds without a tap.
          if ((key == 3) && bNeedShakeGuide && (dt1 > 2f)) {
            Ui_Guide.shakeGuideMan();
            bNeedShakeGuide = false;
          }
          yield return null;
        }
      } while (key < 5);
      Game_ExFunc.timeScaleSet(1f);

      yield return new UnityEngine.WaitForSeconds(0.5f);
      //! 练手的怪
      var monPfb = CommonCode.ResLoader.Load<UnityEngine.GameObject>("pfb/role/mon_blueBall");
      // Four practice monsters are placed 6 units along each axis around the grid centre.
      var firstOffsets = new UnityEngine.Vector3[] {
        new UnityEngine.Vector3(0f, 0f, 6f), new UnityEngine.Vector3(0f, 0f, -6f),
        new UnityEngine.Vector3(6f, 0f, 0f), new UnityEngine.Vector3(-6f, 0f, 0f)
      };
      foreach (var offset in firstOffsets) {
        Game_ExFunc.instMon(monPfb, pos + offset, 0, 0, 0f, eRoleDropType.none);
      }
      yield return new UnityEngine.WaitForSeconds(0.5f);

      //! 操作方式与自动战斗提示
      CheckSkipGuideBtn();
      var hintKey = "ui_guide_msg_hintAutoFight";
      // On other version types the player must first pick an operation mode, and the coroutine
      // waits until the save reports a choice. Joystick mode switches to its own hint key.
      if (Vals.Inst._versionType._curVersion != versionType.Steam) {
        UI_OperationSelectPanel.Check();
        while (!Game_SaveLoad.hasSelectOperationMode) {
          yield return null;
        }
        if (Game_SaveLoad.isJoystick) {
          hintKey = "ui_guide_msg_hintAutoFight_joystick";
        }
        Game_ExFunc.sendGa("Process", new string[] { "guide", "selectModeOperation" });
      }
      Ui_Guide.showGuide(new GuideInfos(hintKey) { opType = GuideOpType.NoOp }, EInputAction.None);
      yield return null;
      var dropPos = UnityEngine.Vector3.zero;
      // Each frame this records the position of the first remaining team-1 role, so the items drop
      // where the last monster was last seen. If the team is already empty, dropPos stays at the
      // zero vector.
      while (GameRolesManager.rTeam_1_Count > 0) {
        foreach (var mon in GameRolesManager.rTeam_1) {
          dropPos = mon.rTrans.position;
          break;
        }
        yield return null;
      }
      Ui_Guide.hideGuide();
      Game_ExFunc.dropItemAtPos(dropPos, "equip_wp_bowWind");
      Game_ExFunc.dropItemAtPos(dropPos, "equip_armor_parry");
      isDropGuideItem = true;
      yield return new UnityEngine.WaitForSeconds(3f);

      //! 打开背包穿戴装备
      bOk = false;
      Game_ExFunc.timeScaleSet(0.0001f);
      var packPos = CommonCode.Glb<Ui_Battle>.Inst.rBackPackRect.position;
      var guideSize = new UnityEngine.Vector3(50f, 50f);
      var equips = Game_SaveLoad.rEquips;
      // If slot 0 already holds an item, the whole equip walkthrough is skipped and time is
      // restored at once.
      if (equips[0] != null) {
        bOk = true;
        Game_ExFunc.timeScaleSet(1f);
      } else {
        Game_ExFunc.sendGa("Process", new string[] { "guide", "openPack" });
        var guideOpenPack = new GuideInfos("ui_guide_msg_hintOpenPack") {
          posType = GuidePos.RightDown,
          opArea = new UnityEngine.Vector3[] { packPos, guideSize },
          hintPos = new UnityEngine.Vector3[] { packPos },
          onOpSucc = (UnityEngine.EventSystems.PointerEventData e) => {
            Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"], default(UnityEngine.Vector3), null);
            CommonCode.Glb<Ui_Battle>.Inst.ui_btnOpenSubUi();
            bOk = true;
          }
        };
        Ui_Guide.showGuide(guideOpenPack, EInputAction.Pack);
        while (!bOk) {
          yield return null;
        }
        // The pack and role rects are read one frame after the pack is opened.
        yield return null;
        var packItemRect = Ui_Guide_PosList.getRect("packItem");
        var uiRoleRect = Ui_Guide_PosList.getRect("uiRole");
        // The drag hint repeats until slot 0 is filled. Each round first closes any open item
        // descriptions.
        do {
          Game_ExFunc.closeAllDesc();
          bOk = false;
          var guideDrag = new GuideInfos("ui_guide_msg_hintDragEquip") {
            posType = GuidePos.RightDown,
            opArea = new UnityEngine.Vector3[] { packItemRect.position, guideSize },
            hintPos = new UnityEngine.Vector3[] { packItemRect.position, uiRoleRect.position },
            onOpSucc = (UnityEngine.EventSystems.PointerEventData e) => {
              bOk = true;
            }
          };
          Ui_Guide.showGuide(guideDrag, EInputAction.None);
          // The loop needs both the success callback and a finished drag, so a tap alone does not
          // end it while the pointer is still dragging.
          while (!bOk || Game_ExFunc.rwLastEvtData.dragging) {
            yield return null;
          }
          // This wait uses real time because the time scale is near zero. A scaled 0.3 s wait
          // would take 0.3/0.0001 = 3000 real seconds.
          yield return new UnityEngine.WaitForSecondsRealtime(0.3f);
        } while (equips[0] == null);
        var closePos = Ui_Guide_PosList.getRect("closeBtn").position;
        var guideClose = new GuideInfos("ui_guide_msg_hintClosePack") {
          posType = GuidePos.RightDown,
          opArea = new UnityEngine.Vector3[] { closePos, guideSize },
          hintPos = new UnityEngine.Vector3[] { closePos },
          onOpSucc = (UnityEngine.EventSystems.PointerEventData e) => {
            Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"], default(UnityEngine.Vector3), null);
            if (CommonCode.Glb<Ui_EquipChange>.hasInst) {
              CommonCode.Glb<Ui_EquipChange>.Inst.ui_destroy();
            }
          }
        };
        Ui_Guide.showGuide(guideClose, EInputAction.None);
        // The close callback never sets bOk. This step ends only when the backpack object is no
        // longer active.
        while (CommonCode.Glb<Ui_Backpack>.Inst.gameObject.activeSelf) {
          yield return null;
        }
      }

      //! 第二张地图
      var mapT = UnityEngine.Random.Range(0, 2);
      var map = CommonCode.ResLoader.Load<Data_Map>((mapT > 0) ? "pfb/map/map_guide2": "pfb/map/map_guide3");
      loadMap(map, true);
      _loadedMap[1].rwIsOpen = true;
      // The second map is index 1. Its entry door is removed so the player can walk over, and
      // _gogogoPos moves to the bridge destination.
      _loadedMap[1].delayLoadOrGen(null, null, true);
      _endMap = _lastGenMap;
      _endMap.rwEnterBridge.destroyDoor();
      _gogogoPos = _endMap.rwEnterBridge.rDest.rCenterPos;
      // The next wave waits until the grid the player stands on belongs to the new end map.
      while (!(_player.rwStandGrid != null && _player.rwStandGrid.rMap == _endMap)) {
        yield return null;
      }
      yield return new UnityEngine.WaitForSeconds(1f);
      gd = _endMap.getGrid(4, 4);
      pos = gd.rCenterPos;
      // Nine monsters are placed around grid (4,4): one at the centre, four on the diagonals and
      // four on the axes, each 6 units out.
      var secondOffsets = new UnityEngine.Vector3[] {
        new UnityEngine.Vector3(0f, 0f, 0f),
        new UnityEngine.Vector3(6f, 0f, 6f), new UnityEngine.Vector3(6f, 0f, -6f),
        new UnityEngine.Vector3(-6f, 0f, 6f), new UnityEngine.Vector3(-6f, 0f, -6f),
        new UnityEngine.Vector3(0f, 0f, 6f), new UnityEngine.Vector3(0f, 0f, -6f),
        new UnityEngine.Vector3(6f, 0f, 0f), new UnityEngine.Vector3(-6f, 0f, 0f)
      };
      foreach (var offset in secondOffsets) {
        Game_ExFunc.instMon(monPfb, pos + offset, 0, 0, 0f, eRoleDropType.none);
      }
      yield return new UnityEngine.WaitForSeconds(1f);

      //! 技能提示
      if (CommonCode.Glb<Ui_Battle_Skills>.Inst.hasSkill()) {
        while (!CommonCode.Glb<Ui_Battle_Skills>.Inst.isSkillReady()) {
          yield return null;
        }
        Game_ExFunc.cancelTimeCtrl(false);
        bOk = false;
        Game_ExFunc.timeScaleSet(0.0001f);
        // The hint point is the first skill button, nudged slightly upward.
        var guidPos5 = CommonCode.Glb<Ui_Battle_Skills>.Inst._skillBtn0.position + UnityEngine.Vector3.up * 0.01f;
        var guideP5_Size = new UnityEngine.Vector3(110f, 110f);
        var guideSkill = new GuideInfos("ui_guide_msg_hintUseSkill") {
          posType = GuidePos.LeftUp,
          opArea = new UnityEngine.Vector3[] { guidPos5, guideP5_Size },
          hintPos = new UnityEngine.Vector3[] { guidPos5 },
          onOpSucc = (UnityEngine.EventSystems.PointerEventData e) => {
            Game_ExFunc.timeScaleSet(1f);
            // The tap restores normal time and triggers the skill button with index 1.
            CommonCode.Glb<Ui_Battle_Skills>.Inst.ui_btnSkill_Down(1, null);
            bOk = true;
          }
        };
        Ui_Guide.showGuide(guideSkill, EInputAction.Skill_1);
        while (!bOk) {
          yield return null;
        }
      }
      // The guide ends once the whole second wave is cleared.
      while (GameRolesManager.rTeam_1_Count > 0) {
        yield return null;
      }

      // Completion is saved before coComplete runs, so a later interruption does not replay the
      // guide.
      Game_SaveLoad.setGuideComplete("_guide_firstPlay");
      Game_ExFunc.sendYbEventStatistics("custom", "guide_1");
      checkGemAndGold();
      Game_SaveLoad.save();
      yield return coComplete();
    }

    /// <summary>
    /// At the end of the guide, any gems above 0 or gold above 1000 are reported, the account is
    /// banned with a reason string, and a log entry is sent. Gems are reset to zero, and gold keeps
    /// only its remainder modulo 100, so 1234 becomes 34.
    /// </summary>
    void checkGemAndGold() {
      if (Game_SaveLoad.rwGem > 0) {
        Game_ExFunc.sendGa("cheat", new string[] { "gems", "game_start",
          string.Format("{0}_{1}_{2}", Game_SaveLoad.rwRoleId, Game_SaveLoad.rwGem, Ex_DataNetOp.getServerName()) });
        Ex_DataNetOp.banAccount(string.Format("初始钻石{0}", Game_SaveLoad.rwGem));
        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Data, "钻石", string.Format("初始钻石{0}", Game_SaveLoad.rwGem), DataNet.LogScene.cheatCheck, DataNet.LogSourceType.Gems);
        Game_SaveLoad.rwGem = 0;
      }
      if (Game_SaveLoad.rwGold > 1000) {
        Game_ExFunc.sendGa("cheat", new string[] { "golds", "game_start",
          string.Format("{0}_{1}_{2}", Game_SaveLoad.rwRoleId, Game_SaveLoad.rwGold, Ex_DataNetOp.getServerName()) });
        Ex_DataNetOp.banAccount(string.Format("初始金币{0}", Game_SaveLoad.rwGold));
        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Data, "金币", string.Format("初始金币{0}", Game_SaveLoad.rwGold), DataNet.LogScene.cheatCheck, DataNet.LogSourceType.Golds);
        Game_SaveLoad.rwGold = Game_SaveLoad.rwGold % 100;
      }
    }

    System.Collections.IEnumerator coComplete() {
      //通知buff完成; 进入下一关
      if (_player.rAi != null) {
        _player.rAi.to(false);
      }
      CommonCode.Glb<Ui_Battle>.Inst.guideUI(false);
      CommonCode.Ex_GameObject.to(CommonCode.Glb<Ui_Battle>.Inst.gameObject, false);
      yield return new UnityEngine.WaitForSeconds(0.4f);
      _player.endFreezeBuffs();
      yield return null;
      _player.actionStop(null);
      CommonCode.Ex.fromTo(0f, 1f, (float val) => {
        _player.changeAni("", true, true);
      }, 0.5f);
      // The next level is read by index rwPlayLevel. The flag passed to changeToLevel is true when
      // the play level is not beyond the clear level.
      var curLevel = Game_SaveLoad.rwPlayLevel;
      var clearLevel = Game_SaveLoad.rwClearLevel;
      var nextLevelData = Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel);
      if (CommonCode.Glb<Ui_Battle>.hasInst) {
        CommonCode.Glb<Ui_Battle>.Inst.CloseAuxiliaryBtn();
      }
      // The role creation time is taken from server time and saved. AutoEquip runs after that save
      // and before the 0.6 s wait and the level change.
      Game_SaveLoad.rwCreatRoleTime = Game_SaveLoad.rTimeOnServer;
      Game_SaveLoad.save();
      AutoEquip();
      yield return new UnityEngine.WaitForSeconds(0.6f);
      changeToLevel(nextLevelData, curLevel <= clearLevel, eGame_Level_Change.jumpFall);
    }

    /// <summary>
    /// Fills empty equip slots from the pack's equip group. Null entries, items without data, and
    /// items whose prefab is not a Game_ItemEquip are skipped. Items are taken in pack order, so
    /// once a slot is filled, later items for it are passed over. Each placed item is passed to
    /// addItem with -1.
    /// </summary>
    public void AutoEquip() {

      var packItem = Game_SaveLoad.getGroupItems(ItemGroup.Equip);
      var equips = Game_SaveLoad.rEquips;
      bool bHasRefresh = false;
      foreach (var it in packItem) {
        if (CommonCode.Ex.isNull(it)) {
          continue;
        }
        var data = Ex.toItemData(it);
        if (data == null || data.Length == 0) {
          continue;
        }

        var pfb = Game_Item.getPfb(data[0]);
        if (pfb == null) {
          continue;
        }
        var equip = pfb as Game_ItemEquip;
        if (equip == null) {
          continue;
        }

        if (equip.rEquipType == eItemEquipType.hand_two || equip.rEquipType == eItemEquipType.hand_one) {
          // Slots are checked as strings, so a slot holding a non-string object counts as empty. A
          // two-handed weapon fills both slot 0 and slot 1, while a one-handed weapon fills only
          // slot 0.
          if (!CommonCode.Ex.isNotNull(equips[0] as string)) {
            if (equip.rEquipType == eItemEquipType.hand_two) {
              equips[0] = it;
              equips[1] = it;
            } else {
              equips[0] = it;
            }
            Game_SaveLoad.addItem(it, -1, true);
            bHasRefresh = true;
          }
        } else {
          // Every other equip type uses its enum value as the slot index.
          if (!CommonCode.Ex.isNotNull(equips[(int)equip.rEquipType] as string)) {
            equips[(int)equip.rEquipType] = it;
            Game_SaveLoad.addItem(it, -1, true);
            bHasRefresh = true;
          }
        }
        
      }
      
      
      // The player's equips are reapplied only when at least one slot changed.
      if (bHasRefresh) {
        CommonCode.Glb<Game_Level>.Inst.rPlayer.setEquips(equips, true);
      }
      
    }




    public void CheckSkipGuideBtn() {
      // The skip button is registered only when the battle UI instance exists.
      if (CommonCode.Glb<Ui_Battle>.hasInst) {
          CommonCode.Glb<Ui_Battle>.Inst.InitAuxiliaryBtn("ui_btnSkipGuide", SkipGuide);
      }
    }

    public void SkipGuide() {
      // Stopping every coroutine halts coGuide at whatever step it reached. Because of that,
      // normal time and the hidden guide have to be restored here. Saving is left to coComplete.
      StopAllCoroutines();
      Game_ExFunc.timeScaleSet(1f);
      Ui_Guide.hideGuide();
      Game_SaveLoad.setGuideComplete("_guide_firstPlay");
      checkGemAndGold();
      Game_ExFunc.sendGa("Process", new string[] { "guideLevel", "SkipGuide" });
      StartCoroutine(coSkipGuide());
    }

    public System.Collections.IEnumerator coSkipGuide() {
      // All monsters are killed. The two guide items are dropped at the player only if coGuide had
      // not dropped them yet. After one second, coComplete starts as a separate coroutine.
      GameRolesManager.killAllMon();
      if (!isDropGuideItem) {
        Game_ExFunc.dropItemAtPos(rPlayer.rTrans.position, "equip_wp_bowWind");
        Game_ExFunc.dropItemAtPos(rPlayer.rTrans.position, "equip_armor_parry");
        isDropGuideItem = true;
      }
      yield return new UnityEngine.WaitForSeconds(1f);
      StartCoroutine(coComplete());
    }
  }
}
