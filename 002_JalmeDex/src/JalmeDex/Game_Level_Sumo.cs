/*
 * Runs a wave survival level on a single loaded map. init reads the wave list from the dungeon
 * shard in the extra data, loads the map, player and UI, and then starts WaitWaveTime.
 * WaitWaveTime counts down each wave's delay on the level bar, spawns the wave through
 * DoCreateOneWaveMonsters, and chains itself for the next wave. After the last wave it polls
 * _monsters until none are alive and then runs coVictory. _waveIndex and _monsters are shared by
 * the spawn coroutines, the revive handler and onMsg, which removes killed monsters from the list.
 */
namespace JalmeDex
{
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using CommonCode;
  using UnityEngine;


  // =================================================
  public class Game_Level_Sumo : Game_Level
  {


    //
    private Ui_Battle_LevelInfo _battleUI;
    /// <summary>
    /// Index of the next wave to spawn. It is advanced before that wave's monsters are created, so
    /// it also serves as the "waves already started" count.
    /// </summary>
    private int _waveIndex;
    private DunSumoData _dunData;

    /// <summary>
    /// Monsters spawned by this level that may still be alive; the victory check needs it to become
    /// empty.
    /// </summary>
    private List<Game_Role> _monsters = new List<Game_Role>();

    private Game_Level_SumoRes _res;

    /// <summary>
    /// Hides the base member. It is set from the map's centre grid and used as the anchor for the
    /// birth light effect.
    /// </summary>
    private new Vector3 _mapCenterPos;
    /// <summary>
    /// Grid positions excluded by RandGetGridPos; GetCenterGridPos clears it before its fallback
    /// draw.
    /// </summary>
    private List<Vector2Int> _posList = new List<Vector2Int>();

    // =====================================================
    private static IProduct create(params object[] msg)
    {
      // The factory expects the host GameObject as the first argument and returns null without
      // adding anything if it is absent.
      GameObject go_script = msg.getVal(0, (GameObject)null);
      if (go_script == null) { return null; }

      Game_Level_Sumo _ins = go_script.AddComponent<Game_Level_Sumo>();
      return _ins;
    }

    // =====================================================
    public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
    {
      _data = data;
      _isInfinite = isInfinite;
      _mode = mode;
      _exData = exData;


      //
      Data_DungeonShard shardData = _exData.getVal(_exData_dungeon, (Data_DungeonShard)null);
      // The shard must exist in _exData, since its _data string is read directly and deserialized
      // into the wave configuration.
      _dunData = JsonRW.loadStr<DunSumoData>(shardData._data, false);
      _waveIndex = 0;

      //
      Game_Level_SumoRes res = ResLoader.Load<Game_Level_SumoRes>("Game_Level_SumoRes");
      _res = Instantiate(res, base.transform);
      _res.transform.localPosition = Vector3.zero;



      // These steps run in order so that the base setup and the map exist before the buffs, the
      // player and the UI that depend on them.
      exInit();
      loadPresetAndRandom();
      initLoadMap();

      // -----------------------
      List<KeyValStr> buff_fb = new List<KeyValStr>();
      // Existing dungeon buffs are kept first, and the five sumo entries for boss, elite, enemy,
      // player and ally are appended after them.
      if (_levelBuff_dungeon != null)
      { buff_fb.AddRange(_levelBuff_dungeon); }

      buff_fb.Add(CreateKV("buff_fb_sumo", "boss"));
      buff_fb.Add(CreateKV("buff_fb_sumo", "elite"));
      buff_fb.Add(CreateKV("buff_fb_sumo", "enemy"));
      buff_fb.Add(CreateKV("buff_fb_sumo", "player"));
      buff_fb.Add(CreateKV("buff_fb_sumo", "ally"));

      _levelBuff_dungeon = buff_fb;

      // -------------------------
      initPlayer(player);
      initTouchPlane();
      initUiAndOthers();


      //
      base.StartCoroutine(this.WaitWaveTime(this._dunData.startDelay));
    }

    private KeyValStr CreateKV(string key, string value)
    {
      return new KeyValStr() { _key = key, _val = value };
    }

    private void initLoadMap()
    {
      // Only one map is loaded, and it is used for the whole fight, both as the spawn area and as
      // _endMap.
      loadMap(null, true);
      _loadedMap[0].rwIsOpen = true;

      //
      _lastGenMap.delayLoadOrGen(null, rwStaticContentData, false);
      _endMap = _lastGenMap;

      //
      Vector2I wh = _endMap.rData._startGridPos;
      Game_TileMap_Grid grid = _endMap.getGrid(wh.x, wh.y);
      // The player spawn falls back to a random ground grid when the configured start grid is
      // missing or blocked.
      if (grid == null || grid.isBlocked())
      {
        grid = _endMap.randGetGroundGrid();
      }

      _gogogoPos = grid.rCenterPos;

      // 
      Game_TileMap_Grid center = GetCenterGridPos(_endMap);
      this._mapCenterPos = center.rCenterPos.fitOnTerrain();
    }

    /// <summary>
    /// Draws up to 100 random ground grids and stops at the first one that holds no Game_Role and
    /// whose position is not in _posList. If every draw fails, the last grid drawn is returned
    /// anyway, so the result is never null.
    /// </summary>
    private Game_TileMap_Grid RandGetGridPos(Game_TileMap map)
    {

      Game_TileMap_Grid grid = map.randGetGroundGrid();

      for (int i = 0; i < 100; i++)
      {
        grid = map.randGetGroundGrid();
        if(grid.rwObj != null && grid.rwObj is Game_Role )
        {
          continue;
        }

        Vector2I iwh = grid.getGlbPos();
        Vector2Int wh = new Vector2Int(iwh.x, iwh.y);

        if(_posList.Contains(wh) == false)
        {
          break;
        }
      }


      return grid;
    }

    private Game_TileMap_Grid GetCenterGridPos(Game_TileMap map)
    {
      Vector2I iWH = map.rData._wh;
      // Integer halving of the map size, e.g. a 25x18 map gives the grid (12, 9).
      Vector2Int wHalf = new Vector2Int(iWH.x/2, iWH.y / 2);
       
      Game_TileMap_Grid grid= map.getGrid(wHalf.x, wHalf.y);


      // A centre that is missing, blocked or occupied by a role is replaced by a random free grid.
      if (grid == null || grid.isBlocked() || (grid.rwObj != null && grid.rwObj is Game_Role))
      {
        _posList.Clear();
        grid = RandGetGridPos(map);
      }


      return grid;
    }

    private void initPlayer(Game_Role player = null)
    {
      // A living player passed in is reused. Otherwise a fresh player is built from the prefab
      // with saved skins, equips and perks.
      if (player != null && player.rIsAlive)
      {
        wPlayer = player;
      }
      else
      {
        //
        GameObject go_player = GameObject.Instantiate(Vals.Inst._pfbPlayer.loaded);
        wPlayer = go_player.GetComponent<Game_Role>();
        _player.initSkills(false);
        _player.initPlayerSkillsSlot();
        _player.setSkins(Game_SaveLoad.rSkins, false);
        _player.setEquips(Game_SaveLoad.rEquips, true);
        _player.instCdAllSkills();

        //
        _player.setPerks(Game_SaveLoad.getPerks(), true);
        Game_ExFunc.refreshEquipNeedExp();
      }

      // The subscription lets a revive restart the wave chain, which stops when the player dies.
      Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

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
      Ui_Battle ui_bt = Glb<Ui_Battle>.Inst;
      ui_bt.setLevelName(_data._id);
      ui_bt.showBtnBoss(false);
      ui_bt.showBtnNextLevel(false);
      ui_bt.showBtRec(false);


      // 
      ui_bt.showLevelInfo("sumo");
      ui_bt.setLevelBar(0);
      _battleUI = ui_bt.getLevelInfo("sumo");

      // Shows the upcoming wave as one-based, e.g. "1/3" before any wave starts.
      _battleUI._wave.text = (_waveIndex+1).ToString() + "/" + this._dunData.waves.Count.ToString();
    }

    /// <summary>
    /// Drains the level bar from 1 to 0 over the delay, e.g. with time 4 and t at 1 the bar shows
    /// 0.75. The chain ends silently if the player dies, and OnPlayerReviveCallBack restarts it.
    /// With three waves the sequence runs as startDelay, wave 0, waves[1].time, wave 1,
    /// waves[2].time, wave 2, and then the victory watch.
    /// </summary>
    IEnumerator WaitWaveTime(float time)
    {
      float t = 0f;

      Ui_Battle ui_bt = Glb<Ui_Battle>.Inst;
      
      //
      ui_bt.setLevelBar(0);
      if(time > 0)
      {
        while (t < time )
        {
          t += Time.deltaTime;

          ui_bt.setLevelBar(1-( t / time));

          if (_player == null || _player.rIsAlive == false)
          {
            yield break;
          }

          yield return null;
        }
      }

      if (_waveIndex < _dunData.waves.Count)
      {
        // The index is advanced before the spawn coroutine yields, so a revive during spawning
        // already sees this wave as started.
        int curWave = _waveIndex;
        _waveIndex++;

        yield return DoCreateOneWaveMonsters(curWave);
      }

      // Each wave entry's time is the wait before that wave, so the next entry's time is read
      // here.
      if (_waveIndex < _dunData.waves.Count)
      {

        DunSumoMonWave wave = _dunData.waves[_waveIndex];
        base.StartCoroutine(this.WaitWaveTime(wave.time));
      }
      else
      {
        // The monster list is cleared of dead or destroyed entries every frame, and victory starts
        // once it is empty.
        while (true)
        {
          if (_player == null || _player.rIsAlive == false)
          {
            yield break;
          }

          //
          for (int i = _monsters.Count - 1; i >= 0; i--)
          {
            Game_Role mon = _monsters[i];
            if (mon == null || mon.rIsAlive == false)
            {
              _monsters.RemoveAt(i);
            }
          }

          //
          if (_monsters.Count == 0)
          {
            // Stopping all coroutines first keeps any other WaitWaveTime chain from triggering a
            // second victory.
            base.StopAllCoroutines();

            base.StartCoroutine(this.coVictory());

            yield break;
          }

          yield return null;
        }
      }
    }

    private void PlayBirthLight()
    {
      // The effect template is cloned under its own parent and then enabled, because SumoRes
      // deactivates the template on Start.
      GameObject fx= GameObject.Instantiate(_res.monBirthLightEffect, _res.monBirthLightEffect.transform.parent);
      fx.transform.position = this._mapCenterPos + _res.birthLightOffSet;
      fx.SetActive(true);
    }

    IEnumerator DoCreateOneWaveMonsters(int waveIndex)
    {
      // Updates the wave label to this wave's one-based number.
      this._battleUI._wave.text = (waveIndex + 1).ToString() + "/" + this._dunData.waves.Count.ToString();

      yield return null;

      //
      Ex.fmod_play("s2_battleLight", "event:/ghost/sum_enemy_hint_loop");
      _res.battleLight.gameObject.SetActive(true);
      yield return new WaitForSeconds(_res.flashTime);

      //
      Ex.fmod_play("", "event:/ghost/sum_enemy_hint_start");
      PlayBirthLight();
      yield return new WaitForSeconds(0.5f);

      //
      _res.battleLight.gameObject.SetActive(false);
      Ex.fmod_stop("s2_battleLight");

      //
      DunSumoMonWave wave = _dunData.waves[waveIndex];
      int monCount = wave.count;

      // A replacement monster pack takes priority. Otherwise one pack is drawn at random from the
      // level and used for the whole wave.
      Data_Level_MonPack randMonList = (_repMonList == null ? _data._rLevelMonList.randGet((Data_Level_MonPack)null) : _repMonList);

      if(_player == null || _player.rIsAlive == false)
      {
        yield break;
      }

      // One monster is created per frame; a failed placement yields null and is skipped, so a wave
      // can end up smaller than count.
      for (int i=0;i< monCount;i++)
      {
        Game_Role mon = CreateOneMonster(this._endMap, randMonList);
        if (mon != null)
        {
          _monsters.Add(mon);
        }

        yield return null;
      }
    }

    private Game_Role CreateOneMonster(Game_TileMap map, Data_Level_MonPack randMonList)
    {
      Data_Level_MonCfg monCfg;
      
      MonType montype = MonType.Normal;
      {
        monCfg = randMonList.randChoose(null);
        // The strengthen roll only happens when the elite roll fails, e.g. elite 0.1 and
        // strengthen 0.2 give a strengthen chance of 0.9 * 0.2 = 0.18.
        if(UnityEngine.Random.Range(0f,1f)< _rEliteMonRate)
        {
          montype = MonType.Elite;
        }
        else if(UnityEngine.Random.Range(0f, 1f) < _rStrengthenRate)
        {
          montype = MonType.Strengthen;
        }
      }

      GameObject monRef = monCfg._monRef.loaded;

      Game_TileMap_Grid grid = map.randGetGroundGrid();

      // Keeps drawing while the grid holds an object that is not a Game_Role; grids that are empty
      // or hold a role are accepted.
      for (; grid.rwObj != null && (grid.rwObj is Game_Role) == false; grid = map.randGetGroundGrid())
      {
      }


      //
      int tries = 0;
      // Allows 100 attempts to find a grid without a map_block marker; on the 101st pass it gives
      // up and returns null.
      while (true)
      {
        tries++;
        if (tries > 100)
        {
          return null;
        }

        Data_Misc point = grid.rwMisc;
        if (point == null || point.tag != eTag.map_block.ToString())
        {
          break;
        }
        grid = map.randGetGroundGrid();
      }


      // The object is spawned at the shared initial position and only moved to the chosen grid
      // after its level and skills are set.
      GameObject monObj = GameObject.Instantiate(monRef, Const._objInitPos, Quaternion.identity);
      monObj.name = monRef.name;
      Game_Role comMon = monObj.GetComponent<Game_Role>();

      // Only elites get the elite drop type; strengthened monsters drop as normal ones.
      comMon.rwDropTpye = (montype == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal);
      comMon.rwMonType = montype;
      comMon.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);

      comMon.initSkills(true);

      comMon.rTrans.position = grid.rCenterPos.fitOnTerrain();
      comMon.changeAni();

      addLevelBuff(comMon, true);
      addLevelSkill(comMon, true);
      Game_ExFunc.instFxMonEnter(comMon.rTrans.position);

      return comMon;
    }

    protected override void OnPlayerReviveCallBack(bool isRevive)
    {
      // A destroyed level still receives the static event, so it unsubscribes itself here.
      if(this == null)
      {
        Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
        return;
      }

      //
      if(isRevive)
      {

        // The revived player is snapped to the nearest standable grid of the arena map.
        Vector3 pos = _player.transform.position;
        Game_TileMap_Grid grid = _endMap.getClosetStandGrid(pos);

        _player.transform.position = grid.rCenterPos.fitOnTerrain();
        
        
        //
        if (_waveIndex < _dunData.waves.Count)
        {
          // WaitWaveTime ends when the player dies, so a revive restarts it with a five second
          // countdown before the next pending wave.
          base.StartCoroutine(this.WaitWaveTime(5f));
        }
        else
        {
          // No waves remain, so only the victory check is restarted.
          base.StartCoroutine(this.WaitWaveTime(0f));
        }
      }
    }

    #region Victory结算

    IEnumerator coVictory()
    {
      // Damage and mana cost are switched off globally before the remaining monsters are killed.
      Game_GlbRtData._gStopCalDamage = true;
      Game_GlbRtData._gStopManaCost = true;

      if (_coGenMapMon != null)
      {
        StopCoroutine(_coGenMapMon);
      }

      // One frame passes before the kill sweep.
      yield return null;

      GameRolesManager.killAllMon();
      //killBoss
      Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);

      Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
      Game_ExFunc.timeCtrl(0f, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);

      Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);


      // ------------------------
      dropLevelAward();

      yield return new WaitForSeconds(1.5f);

      //drop enentTreasue
      dropBossTreasue(_player.rTrans.position);

      Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"]);

      yield return coOnLevelClear();
    }

    public override object onMsg(params object[] rawData)
    {
      string msg = rawData.getVal(0, "");

      switch (msg)
      {
        case "msg_on_kill":
          {
            // For a kill message the killed role is the third argument; removing it keeps
            // _monsters current between victory checks.
            Game_Role role = (Game_Role)rawData[2];
            _monsters.Remove(role);

            break;
          };
      }

      return null;
    }


    #endregion



  }
}
