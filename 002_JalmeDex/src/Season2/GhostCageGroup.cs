/*
 * Manages a group of cages, each holding a randomly generated cavalier entity, and drives the flow
 * from opening the cages to a confirmed save attempt, plus the totems spawned around the group on
 * the tile map. Init builds up to four cages from the level's battle setting and a scout dept
 * bonus, then lays them out; CreateTotems places one to three totems on a circle around the group.
 * Update calls OnClick once the player stands on the map; OnClick shows the info canvas, whose
 * callbacks select or reroll cages and end in either OnOpenSure or RestorePanel. While the flow is
 * active, BlockChangeLevel keeps handlers on the level-change, quit-endless and level-over-check
 * events, and Game_Level.SpecialEventProxy points at this group until FinishBattle, a level change
 * or quitting endless clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CommonCode;
using JalmeDex;
using DG.Tweening;

namespace Season2
{
    /// <summary>
    /// Serializable pair of colors, so it can be edited in the Inspector wherever it is used as a
    /// field.
    /// </summary>
    [Serializable]
    public class GhostCageRoleColorSet
    {
        public Color vert = Color.white;
        public Color mat = Color.white;
    }


    /// <summary>
    /// Needs a CageBattleListener on the same object, which Start fetches and OnOpenSure uses. A
    /// CageMonsterCreator is added on demand by the monsterCreator property if none exists.
    /// </summary>
    public class GhostCageGroup : MonoBehaviour
    {
        /// <summary>
        /// Radius, in world units, of the circle around this object's position on which
        /// CreateTotems places totems.
        /// </summary>
        public float totemBirthRadius = 12f;
        public float enterSavingCamReadyTime = 1f;
        public CameraLookState openCageCamState;
        public string sureSaveCameStateTag;
        public Animation toemLight;
        public Animation globalLight;
        public Animation globalFog;
        public GlobalSkyColorAni battleLight;
        /// <summary>
        /// Min and max of the random extra spacing added to xDis between side-by-side cages;
        /// offSetYRange likewise gives a random height for some cages.
        /// </summary>
        public Vector2 offSetXRange;
        public Vector2 offSetYRange;
        public GhostCage cagePre;
        public GameObject sureSaveEffect;
        public GameObject sureSaveGroundEffect;
        /// <summary>
        /// Runtime only. Filled by CreateTotems, scanned by IsTotemsAlive and destroyed in
        /// OnDestroy.
        /// </summary>
        [NonSerialized] public List<GhostTotem> totems = new List<GhostTotem>();
        public float xDis = 2f;
        public float secondXOff = 1f;
        public float offZ = 1.5f;
        public Transform failCageExitPos;
        public float battleReadyTime = 3f;
        public float monBirthEffectDelay;
        public GameObject monBirthEffect;
        public GameObject monBirthLightEffect;
        public float monBirthLightEffectDelay = 2f;
        public GameObject savedFinishScreenEffect;

        /// <summary>
        /// Index order matters: the index passed back by the canvas select and refresh callbacks
        /// maps straight into this list.
        /// </summary>
        private List<GhostCage> _nowCages = new List<GhostCage>();
        public GhostCage nowSelectCage => _nowSelectCage;
        public List<GhostCage> nowCages => _nowCages;
        private GhostCage _nowSelectCage;
        /// <summary>
        /// Set in OnOpenSure and never reset here, so once a save is confirmed every later OnClick
        /// returns at once.
        /// </summary>
        private bool _hasActive;
        private CageMonsterCreator _monsterCreator;
        private CavalierEntity _wantSaveEntity;
        [NonSerialized] public Game_TileMap map;
        /// <summary>
        /// Dead totems, in the order IsTotemsAlive first finds them, so GetLastDieTotem returns the
        /// most recently recorded one.
        /// </summary>
        private List<GhostTotem> _totemDieList = new List<GhostTotem>();
        /// <summary>
        /// Camera state captured in Start, before any cage flow changes it; RestoreCamState
        /// switches back to it.
        /// </summary>
        private string _cameraOldStateTag;

        private CageBattleListener _battleListener;
        private Season2BattleConfig.S2BattleLvSetting _battleLvSetting;
        /// <summary>
        /// Set by the first reroll, after which later openings no longer offer a free refresh.
        /// </summary>
        private bool _hasRefreshGhost;
        /// <summary>
        /// Set in OnClick so Update opens the panel only once.
        /// </summary>
        private bool _hasOpened;

        public Season2BattleConfig.S2BattleLvSetting battleLvSetting => _battleLvSetting;

        /// <summary>
        /// Lazily reuses an existing CageMonsterCreator or adds one. killAllMon reads the backing
        /// field instead, so it does nothing until this getter has been used.
        /// </summary>
        public CageMonsterCreator monsterCreator
        {
            get
            {
                if (_monsterCreator == null)
                {
                    _monsterCreator = GetComponent<CageMonsterCreator>();
                    if (_monsterCreator == null)
                    {
                        _monsterCreator = gameObject.AddComponent<CageMonsterCreator>();
                    }
                }
                return _monsterCreator;
            }
        }

        /// <summary>
        /// Hides the cage template and all effects. cagePre stays inactive because Init clones it
        /// and activates only the clones.
        /// </summary>
        private void Start()
        {
            savedFinishScreenEffect.SetActive(false);
            monBirthLightEffect.SetActive(false);
            monBirthEffect.SetActive(false);
            cagePre.gameObject.SetActive(false);
            sureSaveEffect.SetActive(false);
            sureSaveGroundEffect.SetActive(false);
            toemLight.gameObject.SetActive(false);
            globalLight.gameObject.SetActive(false);
            battleLight.gameObject.SetActive(false);
            globalFog.gameObject.SetActive(false);
            _cameraOldStateTag = Glb<Game_CamMgr>.Inst.rCurStateTag;
            _battleListener = GetComponent<CageBattleListener>();
        }

        /// <summary>
        /// Kills the creator's monsters and every living totem role, then flags the totems for
        /// clearing; null totems or totems without a role are skipped.
        /// </summary>
        public void killAllMon()
        {
            if (_monsterCreator != null)
            {
                _monsterCreator.killAllMon();
                foreach (var totem in totems)
                {
                    if (totem == null)
                    {
                        continue;
                    }
                    if (totem.role == null)
                    {
                        continue;
                    }
                    if (totem.role.rIsAlive)
                    {
                        totem.role.kill(Vector3.up, eKillType.normal);
                    }
                }
                _waitClearTotems = true;
            }
        }

        /// <summary>
        /// DOKill stops DOTween tweens that target this component. Totems are parented to the map,
        /// not to this object, so they must be destroyed here explicitly.
        /// </summary>
        private void OnDestroy()
        {
            this.DOKill();
            if (Game_Level.SpecialEventProxy == this)
            {
                Game_Level.SpecialEventProxy = null;
            }
            Game_Level.onLevelOverCheckEvent -= BlockOver;
            foreach (GhostTotem totem in totems)
            {
                if (totem != null)
                {
                    GameObject.Destroy(totem.gameObject);
                }
            }

            totems.Clear();
        }

        /// <summary>
        /// Lays cages out by count. Example with xDis 2 and a random X offset of 0.4: disOffX is
        /// 2.4, so with two cages the left sits at x -1.2, z offZ and the right at x 1.2, z 0 with
        /// a random height. After placing, each cage's Init runs.
        /// </summary>
        [ContextMenu("RefreshCagePos")]
        private void RefreshCagesPos()
        {
            int count = _nowCages.Count;
            if (count == 1)
            {
                _nowCages[0].transform.localPosition = Vector3.zero;
            }
            else if (count == 2)
            {
                var cageLeft = _nowCages[0];
                var cageRight = _nowCages[1];

                float disOffX = xDis + UnityEngine.Random.Range(offSetXRange.x, offSetXRange.y);
                Vector3 posLeft = new Vector3(-disOffX * 0.5f, 0, offZ);
                Vector3 posRight = new Vector3(disOffX * 0.5f, 0, 0);
                float offY = UnityEngine.Random.Range(offSetYRange.x, offSetYRange.y);
                posRight.y = offY;
                cageLeft.transform.localPosition = posLeft;
                cageRight.transform.localPosition = posRight;
            }
            else if (count == 3)
            {
                var cageLeft = _nowCages[0];
                var cageCenter = _nowCages[1];
                var cageRight = _nowCages[2];
                cageLeft.transform.localPosition = new Vector3(0, 0, -offZ);

                float disOffX = xDis + UnityEngine.Random.Range(offSetXRange.x, offSetXRange.y);
                Vector3 posLeft = new Vector3(-disOffX * 0.5f, 0, 0);
                Vector3 posRight = new Vector3(disOffX * 0.5f, 0, offZ);
                float offY = UnityEngine.Random.Range(offSetYRange.x, offSetYRange.y);
                posRight.y = offY;
                cageCenter.transform.localPosition = posLeft;
                cageRight.transform.localPosition = posRight;
            }
            else
            {
                var cageLeft = _nowCages[0];
                var cageMiddle = _nowCages[1];
                var cageRight = _nowCages[2];
                var cageFourth = _nowCages[3];


                float disOffX = xDis + UnityEngine.Random.Range(offSetXRange.x, offSetXRange.y);
                Vector3 posLeft = new Vector3(-disOffX * 0.5f, 0, -offZ);
                Vector3 posRight = new Vector3(disOffX * 0.5f, 0, 0);
                float offY = UnityEngine.Random.Range(offSetYRange.x, offSetYRange.y);
                posRight.y = offY;

                Vector3 posLeftOut = new Vector3(-disOffX * 0.5f + secondXOff, 0, offZ);
                Vector3 posRightOut = new Vector3(disOffX * 0.5f + secondXOff, 0, 2f * offZ);
                float offYOut = UnityEngine.Random.Range(offSetYRange.x, offSetYRange.y);
                float offYOut2 = UnityEngine.Random.Range(offSetYRange.x, offSetYRange.y);
                posLeftOut.y = offYOut;
                posRightOut.y = offYOut2;

                cageLeft.transform.localPosition = posLeftOut;
                cageMiddle.transform.localPosition = posRightOut;
                cageRight.transform.localPosition = posLeft;
                cageFourth.transform.localPosition = posRight;
            }

            foreach (GhostCage cage in _nowCages)
            {
                cage.Init();
            }
        }

        /// <summary>
        /// Hides the battle bar and drops the level-change and quit-endless handlers so static
        /// events stop reaching a disabled group.
        /// </summary>
        private void OnDisable()
        {
            S2BattleBar.HideInstance();
            Game_Level.onChangeLevelEvent -= OnChangeLevelEvent;
            Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
        }

        /// <summary>
        /// Picks the battle setting for the next level index (play level + 1), works out the cage
        /// count, rebuilds all cages and lays them out. Must run before CreateTotems or OnClick,
        /// which read the setting and cages.
        /// </summary>
        public void Init()
        {
            int nowIndex = Game_SaveLoad.rwPlayLevel + 1;
            _battleLvSetting = SingletonConfig<Season2BattleConfig>.instance.GetBattleLvSet(nowIndex);
            int cavalierCount = 1;
            var scoutDeptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<ScoutDeptDesign>();
            foreach (var group in Season2Data.Data.groups)
            {
                foreach (var dept in group.depts)
                {
                    // The break leaves only the inner loop, so a matching dept in each group adds
                    // its value. Example: value 2 gives 3 cages; value 5 gives 6, clamped to 4.
                    if (dept.deptName == scoutDeptDesign.name)
                    {
                        float lv = scoutDeptDesign.CalExpLv(dept);
                        float value = scoutDeptDesign.GetValueByLv((int)lv);
                        cavalierCount += (int)value;
                        if (cavalierCount <= 4)
                        {
                            break;
                        }
                        cavalierCount = 4;
                        break;
                    }
                }
            }


            // Destroys cages from an earlier Init so repeated calls don't stack cages.
            foreach (GhostCage cage in _nowCages)
            {
                if (cage != null)
                {
                    GameObject.Destroy(cage.gameObject);
                }
            }


            _nowCages.Clear();
            for (int i = 0; i < cavalierCount; i++)
            {
                var ghostCage = GameObject.Instantiate(cagePre, cagePre.transform.parent);
                ghostCage.SetCageGroup(this);
                ghostCage.gameObject.SetActive(true);
                bool isSpecail = false;
                // RandomGhostLv reports through isSpecail whether to make a special entity, in
                // which case the rolled level is not used.
                int lv = _battleLvSetting.RandomGhostLv(out isSpecail);
                CavalierEntity entity;
                if (isSpecail)
                {
                    entity = CavalierUtil.CreateSpecail(true);
                }
                else
                {
                    entity = CavalierUtil.CreateCommon(lv, true);
                }

                ghostCage.SetGhostEntity(entity);
                _nowCages.Add(ghostCage);
            }

            RefreshCagesPos();
        }

        /// <summary>
        /// Samples random ground grids up to 100 times, skipping grids held by a Game_Role and
        /// positions already in posList. After 100 tries it returns the last sampled grid as is.
        /// </summary>
        private Game_TileMap_Grid RandGetGridPos(List<Vector2Int> posList, Game_TileMap map)
        {
            var seat = map.randGetGroundGrid();
            int i = 0;
            while (true)
            {
                i++;
                if (i > 100)
                {
                    break;
                }
                seat = map.randGetGroundGrid();
                if (seat.rwObj != null)
                {
                    if (seat.rwObj is Game_Role)
                    {
                        continue;
                    }
                }
                var v2 = seat.getGlbPos();
                var glbPos = new Vector2Int(v2.x, v2.y);
                if (posList.Contains(glbPos) == false)
                {
                    break;
                }
            }
            return seat;
        }

        bool _waitClearTotems;

        /// <summary>
        /// Needs map assigned and Init run first. The totem count comes from the battle setting,
        /// clamped to 1–3, and every totem in one call uses the same randomly chosen prefab.
        /// </summary>
        public void CreateTotems()
        {
            _waitClearTotems = false;
            int amount = 3;
            amount = _battleLvSetting.totemCount;

            amount = amount < 1 ? 1 : amount;
            amount = amount > 3 ? 3 : amount;

            _totemDieList.Clear();
            var cagePos = this.transform.position;
            var tempSeat = map.getClosetStandGrid(cagePos);
            // Seeded with the grid nearest the group so random fallback positions avoid the
            // group's own spot.
            List<Vector2Int> usePos = new List<Vector2Int>();
            var v2 = tempSeat.getGlbPos();
            usePos.Add(new Vector2Int(v2.x, v2.y));
            // Totems sit 120° apart from a random start angle. Example: offSet 30 gives angles
            // 30°, 150° and 270°.
            float offSet = UnityEngine.Random.Range(0f, 120f);
            float degreeRotation = Mathf.Deg2Rad;
            float r = totemBirthRadius;
            int createIndex = 0;
            var totemPre = _battleLvSetting.RandomOneTotemPre();
            for (int k = 0; k < amount; k++)
            {
                float theta = (k * 120 + offSet) * degreeRotation; // 第i个副本的角度偏移量
                var targetPos = new Vector3(Mathf.Cos(theta), 0, Mathf.Sin(theta)) * r + cagePos;
                var seat = map.getGridByWordPos(targetPos);
                bool immerGrid = true;
                if (seat == null)
                {
                    seat = map.getClosetStandGrid(targetPos);
                    immerGrid = false;
                }
                else
                {
                    var glbPos = seat.getGlbPos();
                    // A grid on the outer border or beyond the map size is treated like a missing
                    // grid and replaced by the nearest standable grid.
                    if (glbPos.x <= 0 || glbPos.y <= 0 || glbPos.x > map.rData._wh.x - 1 || glbPos.y > map.rData._wh.y - 1)
                    {
                        seat = map.getClosetStandGrid(targetPos);
                        immerGrid = false;
                    }
                }
                // Blocked grids, or grids holding any object that isn't a Game_Role, fall back to
                // a random free ground grid.
                if (seat == null || seat.isBlocked() || (seat.rwObj != null && (seat.rwObj is Game_Role == false)))
                {
                    seat = RandGetGridPos(usePos, map);
                }
                if (seat != null)
                {
                    var glbPos = seat.getGlbPos();
                    usePos.Add(new Vector2Int(glbPos.x, glbPos.y));
                    var pre = totemPre;
                    var totem = GameObject.Instantiate(pre, map.transform);
                    totems.Add(totem);
                    // Snapped positions use the terrain-fitted grid centre. Otherwise the exact
                    // circle point is kept, with only its z taken from the fitted centre.
                    if (immerGrid == false)
                    {
                        var temp = seat.rCenterPos.fitOnTerrain();
                        totem.transform.position = temp;
                    }
                    else
                    {
                        targetPos.z = seat.rCenterPos.fitOnTerrain().z;
                        totem.transform.position = targetPos;
                    }
                    totem.name = pre.name + k.ToString();
                    var key = totem.GetComponentInChildren<Game_Role>();
                    createIndex++;
                }
            }
        }
        /// <summary>
        /// Only reflects deaths recorded by an earlier IsTotemsAlive call; returns null if none
        /// were recorded.
        /// </summary>
        public GhostTotem GetLastDieTotem()
        {
            if (_totemDieList.Count > 0)
            {
                return _totemDieList[_totemDieList.Count - 1];
            }
            return null;
        }


        /// <summary>
        /// Returns true on the first living totem. The loop stops there, so dead totems after it
        /// are not recorded in that call. Each dead totem is added to _totemDieList at most once.
        /// </summary>
        public bool IsTotemsAlive()
        {

            bool anyTotemAlive = false;

            foreach (var ghostTotem in totems)
            {

                if (ghostTotem != null && ghostTotem.role != null && ghostTotem.role.rIsAlive)
                {
                    anyTotemAlive = true;
                    break;
                }

                if (ghostTotem != null)
                {
                    if (_totemDieList.Contains(ghostTotem) == false)
                    {
                        _totemDieList.Add(ghostTotem);
                    }
                }

            }

            return anyTotemAlive;
        }

        /// <summary>
        /// Points the camera manager's look target at the state's lookPoint, then switches to the
        /// state's tag; a time of -1 is passed through unchanged.
        /// </summary>
        public void SetCameraState(CameraLookState camState, float time = -1)
        {
            Glb<Game_CamMgr>.Inst.SetLookTrans(transform, camState.lookPoint);
            Glb<Game_CamMgr>.Inst.changeCamState(camState.stateTag, time);
        }

        /// <summary>
        /// Does nothing when there is no player, leaving the camera in its current state.
        /// </summary>
        public void RestoreCamState(float time = -1)
        {
            var player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                Glb<Game_CamMgr>.Inst.SetLookTrans(transform, player.transform);
                Glb<Game_CamMgr>.Inst.changeCamState(_cameraOldStateTag, time);
            }
        }


        /// <summary>
        /// Entry point for opening the cages. Each guard returns silently: already active, another
        /// special event running, level-over check in progress, boss fight, level cleared with no
        /// team-1 roles left, dead or missing player, battle UI absent or hidden, or bosses
        /// present.
        /// </summary>
        public void OnClick()
        {
            if (_hasActive)
            {
                return;
            }
            if (Game_Level.SpecialEventProxy != null)
            {
                return;
            }
            if (Game_Level.isCheckingLvOver)
            {
                return;
            }
            if (Game_Level.rwInst.rIsInBossFight)
            {
                return;
            }
            if (Game_Level.rwInst.killCount >= Game_Level.rwInst.rData._monNum && Game_Role.rTeam_1.Count <= 0)
            {
                return;
            }
            if (Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }

            Ui_Battle instance = Glb<Ui_Battle>.Inst;
            if (instance == null)
            {
                return;
            }
            if (!instance.gameObject.activeSelf)
            {
                return;
            }

            if(Game_Level.rwInst.getBossDicCount() > 0)
            {
                return;
            }
            // Marked opened before the panel shows, so Update won't call OnClick again even if the
            // player backs out.
            _hasOpened = true;

            // Registered early so a level change or endless quit while the panel is open runs the
            // cleanup handlers.
            BlockChangeLevel(true);
            Debug.Log("点击:GhostCage........");
            //镜头开始移动
            SetCameraState(openCageCamState);
            toemLight.gameObject.SetActive(true);
            Glb<Game_CamMgr>.Inst.LockState(this.transform);


            var entityList = new List<CavalierEntity>();
            for (int i = 0; i < _nowCages.Count; i++)
            {
                entityList.Add(_nowCages[i].cavalierEntity);
                _nowCages[i].OnOpenPanel();
            }

            // A free refresh is only offered while no reroll has been made yet.
            bool hasFreeRefreshTimes = false;
            if (!_hasRefreshGhost)
            {
                hasFreeRefreshTimes = Season7.S7BuffDao.CanFreeRefreshGhost();
            }
            AComCanvas<CageGhostInfoCanvas>.instance.onSelectEvent = OnSelectCageIndex;
            AComCanvas<CageGhostInfoCanvas>.instance.onRefreshEvent = OnRefreshGhost;
            AComCanvas<CageGhostInfoCanvas>.instance.ShowCageGhostInfo(transform.position, entityList, hasFreeRefreshTimes, onFinishShowCanvas);
            // Preselects the first cage, which requires at least one cage from Init.
            OnSelectCageIndex(0);
        }

        /// <summary>
        /// Rerolls the entity in the cage at index with the same rules as Init and updates the
        /// canvas. It highlights that cage without changing _nowSelectCage.
        /// </summary>
        private void OnRefreshGhost(int index)
        {
            _hasRefreshGhost = true;
            var ghostCage = _nowCages[index];
            bool isSpecail = false;
            int lv = _battleLvSetting.RandomGhostLv(out isSpecail);
            CavalierEntity entity;
            if (isSpecail)
            {
                entity = CavalierUtil.CreateSpecail(true);
            }
            else
            {
                entity = CavalierUtil.CreateCommon(lv, true);
            }
            ghostCage.SetGhostEntity(entity);
            AComCanvas<CageGhostInfoCanvas>.instance.RefreshGhost(entity);
            ghostCage.Select();
        }

        /// <summary>
        /// Keeps a single highlighted cage by unselecting the previous one before selecting the new
        /// one.
        /// </summary>
        private void OnSelectCageIndex(int index)
        {
            if (_nowSelectCage != null)
            {
                _nowSelectCage.UnSelect();
            }
            _nowSelectCage = _nowCages[index];
            _nowSelectCage.Select();
        }

        /// <summary>
        /// value true means the player confirmed. A full free-member bag cancels even a confirm. On
        /// a confirm, the OnClick conditions are checked again, since state may have changed while
        /// the canvas was open; any failure reverts through RestorePanel.
        /// </summary>
        private void onFinishShowCanvas(bool value)
        {
            Glb<Game_CamMgr>.Inst.UnLockState();
            toemLight.gameObject.SetActive(false);
            int freeGhostCount = FreeListDao.GetFreeMemberBagSize();
            if (Season2Data.Data.freeMembers.Count >= freeGhostCount)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_free_member_full"));
                RestorePanel();
                return;
            }
            if (value)
            {
                if (Game_Level.SpecialEventProxy != null)
                {
                    RestorePanel();
                    return;

                }
                if (Game_Level.isCheckingLvOver)
                {
                    RestorePanel();
                    return;
                }
                if (Game_Level.rwInst.rIsInBossFight)
                {
                    RestorePanel();
                    return;
                }
                if (Game_Level.rwInst.levelMonLeft <= 0 && Game_Role.rTeam_1.Count <= 0)
                {
                    RestorePanel();
                    return;
                }
                if (Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
                {
                    RestorePanel();
                    return;
                }

                Ui_Battle instance = Glb<Ui_Battle>.Inst;
                if (instance == null)
                {
                    RestorePanel();
                    return;
                }
                if (!instance.gameObject.activeSelf)
                {
                    RestorePanel();
                    return;
                }

                if (Game_Level.rwInst.getBossDicCount() > 0)
                {
                    RestorePanel();
                    return;
                }
            }


            if (value)
            {
                OnOpenSure();
            }
            else
            {
                RestorePanel();
            }
        }

        /// <summary>
        /// Undoes an open: drops event handlers, restores the camera, and closes every cage's
        /// panel. Relies on _nowSelectCage having been set by OnClick.
        /// </summary>
        private void RestorePanel()
        {
            BlockChangeLevel(false);
            RestoreCamState();
            _nowSelectCage.UnSelect();
            foreach (var item in _nowCages)
            {
                item.OnClosedPanel();
            }
        }

        /// <summary>
        /// Called when the save battle ends, whatever the result. Drops the handlers, flags totems
        /// for clearing and releases the special-event slot if this group holds it.
        /// </summary>
        public void FinishBattle(bool success)
        {
            BlockChangeLevel(false);
            _waitClearTotems = true;
            if (Game_Level.SpecialEventProxy == this)
            {
                Game_Level.SpecialEventProxy = null;
            }
        }

        /// <summary>
        /// A boss fight at confirm time only drops the handlers; the camera and cage panels are
        /// left as they are. Otherwise it claims the special-event slot, remembers the selected
        /// entity and starts battle listening.
        /// </summary>
        private void OnOpenSure()
        {
            if (Game_Level.rwInst.rIsInBossFight)
            {
                BlockChangeLevel(false);
                return;
            }
            Game_Level.SpecialEventProxy = this;

            JalmeDex.Ex.fmod_play("", "event:/ghost/save_ghost_start");

            sureSaveEffect.SetActive(true);
            _wantSaveEntity = _nowSelectCage.cavalierEntity;

            _hasActive = true;

            _battleListener.StartBattleListen();
            BlockChangeLevel(true);
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription per handler, however many times
        /// this is called with true.
        /// </summary>
        void BlockChangeLevel(bool value)
        {
            if (value)
            {
                Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
                Ui_Battle.onQuitEndlessEvent += OnQuitEndless;
                Game_Level.onChangeLevelEvent -= OnChangeLevelEvent;
                Game_Level.onChangeLevelEvent += OnChangeLevelEvent;
                Game_Level.onLevelOverCheckEvent -= BlockOver;
                Game_Level.onLevelOverCheckEvent += BlockOver;
            }
            else
            {
                Game_Level.onChangeLevelEvent -= OnChangeLevelEvent;
                Ui_Battle.onQuitEndlessEvent -= OnQuitEndless;
                Game_Level.onLevelOverCheckEvent -= BlockOver;
            }
        }

        /// <summary>
        /// Registered on the level-over check event while the flow is active; always returns false.
        /// </summary>
        private bool BlockOver()
        {
            return false;
        }

        /// <summary>
        /// Unsubscribes first. The Unity null check then stops further work if this component has
        /// already been destroyed.
        /// </summary>
        private void OnQuitEndless()
        {
            BlockChangeLevel(false);
            if (this == null)
            {
                return;
            }
            if (_monsterCreator != null)
            {
                _monsterCreator.Stop();
            }
            if (_battleListener != null)
            {
                _battleListener.Stop();
            }
            if (Game_Level.SpecialEventProxy == this)
            {
                Game_Level.SpecialEventProxy = null;
            }
        }

        /// <summary>
        /// On level change: unsubscribe, stop coroutines, the battle listener and the monster
        /// creator, release the special-event slot, hide the CG mask and restore the camera.
        /// </summary>
        void OnChangeLevelEvent()
        {
            BlockChangeLevel(false);
            if (this == null)
            {
                return;
            }
            StopAllCoroutines();
            if (_battleListener != null)
            {
                _battleListener.Stop();
            }

            if (_monsterCreator)
            {
                _monsterCreator.Stop();
            }

            if (Game_Level.SpecialEventProxy == this)
            {
                Game_Level.SpecialEventProxy = null;
            }
            Ui_CgMode.showCgMask(false, 0.4f, null);
            RestoreCamState();
        }

        /// <summary>
        /// Starts true; EnableBattle acts only when the value actually changes, then sets the
        /// global mana and damage stop flags and battle UI touch to match.
        /// </summary>
        bool _battleEnable = true;
        public void EnableBattle(bool value)
        {
            if (_battleEnable == value)
            {
                return;
            }

            _battleEnable = value;

            if (value)
            {
                Game_GlbRtData._gStopManaCost = false;
                Game_GlbRtData._gStopCalDamage = false;
                Glb<Ui_Battle>.Inst.wCanTouch = true;

            }
            else
            {
                Game_GlbRtData._gStopManaCost = true;
                Game_GlbRtData._gStopCalDamage = true;
                Glb<Ui_Battle>.Inst.wCanTouch = false;
            }
        }

        /// <summary>
        /// Sets the global mana and damage stop flags, then, for the player and every role in both
        /// teams and their temp lists, passes false to the AI, frees its position lock and resets
        /// its animation. Duplicate roles across lists are simply processed twice.
        /// </summary>
        public void FreeRoles()
        {
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            var player = Game_Level.rwInst.rPlayer;
            player.rAi.to(false);
            player.rAi.freePosLock();
            player.changeAni("", true, true);
            var list = new List<Game_Role>();
            list.AddRange(GameRolesManager.rTeam_0);
            list.AddRange(GameRolesManager.rTeam_1);
            list.AddRange(GameRolesManager.rTeam_0_temp);
            list.AddRange(GameRolesManager.rTeam_1_temp);
            foreach (var role in list)
            {
                if (role == null)
                {
                    continue;
                }
                role.rAi.to(false);
                role.rAi.freePosLock();
                role.changeAni("", true, true);
            }
        }

        /// <summary>
        /// Clears the stop flags and passes true to the AI of the player and all team roles;
        /// position locks and animations are not touched here.
        /// </summary>
        public void UnFreeRoles()
        {
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null)
            {
                Game_Level.rwInst.rPlayer.rAi.to(true);
            }

            var list = new List<Game_Role>();
            list.AddRange(GameRolesManager.rTeam_0);
            list.AddRange(GameRolesManager.rTeam_1);
            list.AddRange(GameRolesManager.rTeam_0_temp);
            list.AddRange(GameRolesManager.rTeam_1_temp);
            foreach (var role in list)
            {
                if (role == null)
                {
                    continue;
                }
                role.rAi.to(true);

            }
        }

        /// <summary>
        /// Auto-opens the cages once, while input is enabled, the ghost tip setting is on and the
        /// map is set, as soon as the living player's position maps to a grid of this map.
        /// </summary>
        void Update()
        {
            if (_hasOpened == false && UIEventSystem.EnableInput && Game_SaveLoad.showGhostTip && map != null)
            {
                if (Game_Level.rwInst.rPlayer != null && Game_Level.rwInst.rPlayer.rIsAlive)
                {
                    var pos = Game_Level.rwInst.rPlayer.transform.position;
                    var grid = map.getGridByWordPos(pos);
                    if (grid != null)
                    {
                        OnClick();
                    }
                    if (_waitClearTotems && map == null)
                    {
                        _waitClearTotems = false;
                        foreach (var totem in totems)
                        {
                            if (totem != null)
                            {
                                Destroy(totem.gameObject);
                            }
                        }
                        totems.Clear();
                    }
                }
            }
        }
    }
}
