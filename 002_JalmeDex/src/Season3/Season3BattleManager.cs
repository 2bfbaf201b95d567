/*
 * Provides the Season 3 battle pieces and their settings. SpaceDebuff is an aura that follows a
 * player role and, on a timer from Season3BattleConfig.data, drains shield or HP from every
 * checked team-0 role. TransferDoor runs A* over the map's open ground grids, from its own node to
 * the enter bridge's destination, and lays a trail of footprints along the path. The player steps
 * on the footprints one at a time in reverse list order, either by hand or by automatic moves.
 * After the last one, the door opens through S3SpaceManager. The callers must set map, node and
 * direction before calling Init; the remaining classes are ScriptableObject and serializable
 * config containers.
 */
using System.Collections.Generic;
using System.Linq;
using Season2;
using UnityEngine;
using CommonCode;
using JalmeDex;
using DG.Tweening;
using Rewired;
using Sirenix.OdinInspector;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Season3
{
    /// <summary>
    /// Nothing happens until Init supplies the player and Active(true) turns the ticking on. If the
    /// player becomes null, the aura destroys itself in Update.
    /// </summary>
    public class SpaceDebuff : MonoBehaviour
    {
        public GameObject finishBattleEffect;
        public GameObject buffLight;
        public Transform root;

        /// <summary>
        /// Controls both whether root is visible and whether the periodic damage check runs.
        /// </summary>
        private bool _active;
        private Game_Role _player;
        /// <summary>
        /// Starts at 0, so the first tick fires once Time.time passes debuffInterval.
        /// </summary>
        private float _lastCheckTime;
        /// <summary>
        /// The loop iterates this copy, not rTeam_0 itself, so it is unaffected if the team list
        /// changes while damage and deaths are processed.
        /// </summary>
        List<Game_Role> _list = new List<Game_Role>();

        /// <summary>
        /// Only places the aura and hides the finish effect; the aura stays inactive until
        /// Active(true) is called.
        /// </summary>
        public void Init(Game_Role player)
        {
            finishBattleEffect.SetActive(false);
            _player = player;
            this.transform.position = player.transform.position;
        }

        public void ShowFinishBattleEffect()
        {
            this.finishBattleEffect.SetActive(true);
            // Each call schedules its own hide after 5 seconds, so overlapping calls can hide the
            // effect early.
            CommonCode.Ex.delayCall(this, 5f, () => { this.finishBattleEffect.SetActive(false); });
        }

        public void Active(bool value)
        {
            buffLight.SetActive(value);
            _active = value;
            root.gameObject.SetActive(value);
        }

        public void HideAndDestroy()
        {
            _active = false;
            buffLight.SetActive(false);
            Destroy(this.gameObject);
        }

        /// <summary>
        /// Each frame, the aura follows the player and, once per debuffInterval, damages team 0.
        /// </summary>
        void Update()
        {
            // While time is effectively paused (for example, the 1e-6 scale TransferDoor sets
            // during its prompt), the visuals are hidden and nothing ticks.
            if (Time.timeScale < 0.01f)
            {
                root.gameObject.SetActive(false);
                return;
            }

            root.gameObject.SetActive(_active);
            // Any exception raised while following the player is ignored, and the damage check
            // below still runs.
            try
            {
                if (this._player == null)
                {
                    Destroy(this.gameObject);
                }
                else
                {
                    this.transform.position = _player.transform.position;
                }
            }
            catch
            {
            }

            // Example: with debuffInterval 1 and the last check at 10.0, the next tick fires on
            // the first frame after Time.time exceeds 11.0.
            if (_active && _lastCheckTime + SingletonConfig<Season3BattleConfig>.instance.data.debuffInterval <
                Time.time)
            {
                // This returns before the timestamp is updated, so the tick fires as soon as
                // damage calculation resumes.
                if (Game_GlbRtData._gStopCalDamage) return;
                _lastCheckTime = Time.time;
                // A missing or dead player still consumes this tick, but no one is damaged.
                if (_player == null || !_player.rIsAlive)
                {
                    buffLight.SetActive(false);
                    return;
                }

                buffLight.SetActive(true);
                _list.Clear();
                _list.AddRange(GameRolesManager.rTeam_0);
                foreach (var role in _list)
                {
                    rtMod(role);
                }
            }
        }

        /// <summary>
        /// Skips null roles, dead roles and roles without _isCheckRole. The shield absorbs the
        /// whole tick when it can; otherwise HP takes the tick. In both cases the shield-restore
        /// lock is reset. A role killed by this tick is passed to processDead as both victim and
        /// source, with the poison kill type.
        /// </summary>
        void rtMod(Game_Role role)
        {
            if (role == null) return;
            if (!role.rIsAlive) return;
            if (!role.rMisc._isCheckRole)
            {
                return;
            }

            if (!this.MinusShield(role))
            {
                this.MinusHp(role);
            }

            role.resetShieldRestoreLock();
            //造成伤害后角色可能会死亡
            if (!role.rIsAlive)
            {
                Game_Event.processDead(role, role, null, eKillType.poison);
            }
        }

        /// <summary>
        /// Returns false, leaving the shield untouched, when rtShield cannot cover the full hit.
        /// Example in fixed mode: debuffMinusHP 100 with resistDark 0.3 gives 70; with rtShield 50,
        /// MinusHp then takes the hit instead. In percent mode the base is the role's shield
        /// property, not its current rtShield.
        /// </summary>
        private bool MinusShield(Game_Role role)
        {
            var val = SingletonConfig<Season3BattleConfig>.instance.data.debuffMinusHP;
            float damage = 0;
            if (SingletonConfig<Season3BattleConfig>.instance.data.debuffIsPercent)
            {
                damage = JalmeDex.Ex.getProp(role.rRunData, eRolePropType.shield, role) * val / 100f;
            }
            else
            {
                damage = val;
            }

            var resistPoison = JalmeDex.Ex.getProp(role.rRunData, eRolePropType.resistDark, role);
            damage = (damage * (1 - resistPoison));
            // The hit is never below 1, even when resistDark is 1 or higher and would make it zero
            // or negative.
            if (damage < 1)
            {
                damage = 1;
            }

            var minusVal = -damage;
            //获取护盾值
            var nsval = JalmeDex.Ex.getProp(role.getFData()!, eRolePropType.rtShield, role);
            if (nsval < damage)
            {
                return false;
            }

            // The new value is capped at the shield property, so rtShield never ends above it.
            nsval = Mathf.Min(JalmeDex.Ex.getProp(role.getFData()!, eRolePropType.shield, role), nsval + minusVal);
            JalmeDex.Ex.setProp(role.getFData()!, eRolePropType.rtShield, nsval);


            //弹出数值变化
            Game_ExFunc.popHitMsgBuff(
                minusVal.ToString("+#0;-#0"), role.rHitPos,
                CommonCode.Ex.getVal(Vals.Inst._damageColor, 0, Color.white), -role.rwDir, role
            );
            return true;
        }

        /// <summary>
        /// Uses the same formula as MinusShield, but the percent base is the hp property. Example:
        /// hp 2000, debuffMinusHP 5, resistDark 0.2 gives 2000 * 5 / 100 * 0.8 = 80. Unlike the
        /// shield path, there is no sufficiency check, and rtHp has no lower bound here. rtMod
        /// checks rIsAlive afterwards.
        /// </summary>
        private void MinusHp(Game_Role role)
        {
            var val = SingletonConfig<Season3BattleConfig>.instance.data.debuffMinusHP;
            float damage = 0;
            if (SingletonConfig<Season3BattleConfig>.instance.data.debuffIsPercent)
            {
                damage = JalmeDex.Ex.getProp(role.rRunData, eRolePropType.hp, role) * val / 100f;
            }
            else
            {
                damage = val;
            }

            var resistPoison = JalmeDex.Ex.getProp(role.rRunData, eRolePropType.resistDark, role);
            damage = (damage * (1 - resistPoison));
            if (damage < 1)
            {
                damage = 1;
            }

            var minusVal = -damage;
            //获取生命值
            var nsval = JalmeDex.Ex.getProp(role.getFData()!, eRolePropType.rtHp, role);


            // Only an upper cap at hp is applied; the result may be zero or negative.
            nsval = Mathf.Min(JalmeDex.Ex.getProp(role.getFData()!, eRolePropType.hp, role), nsval + minusVal);
            JalmeDex.Ex.setProp(role.getFData()!, eRolePropType.rtHp, nsval);


            //弹出数值变化
            Game_ExFunc.popHitMsgBuff(
                minusVal.ToString("+#0;-#0"), role.rHitPos,
                CommonCode.Ex.getVal(Vals.Inst._damageColor, 0, Color.white), -role.rwDir, role
            );
        }
    }

    //虚空之门上的封印入口
    public class TransferDoor : MonoBehaviour
    {
        /// <summary>
        /// The caller sets these three fields before Init; FindFootPath, RenderFootPath and
        /// CalBridgeDir all read them.
        /// </summary>
        [System.NonSerialized] public Game_TileMap map;
        [System.NonSerialized] public Game_TileMap_Grid node;
        [System.NonSerialized] public Vector2Int direction;
        public ParticleSystem enterEffect;
        public S3Bridge bridge;
        public GameObject doorRoot;
        public Spine.Unity.SkeletonAnimation doorAni;

        public FootPrint footPrintPre;
        List<FootPrint> _footPrints = new List<FootPrint>();

        /// <summary>
        /// Maps global grid position to ground grid. It is rebuilt in Init so that RenderFootPath
        /// can resolve path positions.
        /// </summary>
        Dictionary<Vector2I, Game_TileMap_Grid> _nodeMap = new Dictionary<Vector2I, Game_TileMap_Grid>();
        /// <summary>
        /// Grid positions in the order AStar.path returned them, from the search between the door
        /// node and the bridge destination.
        /// </summary>
        List<Vector2I> _footPosList = new List<Vector2I>();

        // 按脚印顺序存储的地图节点
        List<Game_TileMap_Grid> _footGridNodeList = new List<Game_TileMap_Grid>();
        /// <summary>
        /// Index of the footprint the player must step on next. It starts at the last entry and
        /// counts down; -1 means every footprint has been stepped on.
        /// </summary>
        private int _nowFootIndex;
        private int _footCount;
        /// <summary>
        /// Update does nothing while this is false. Init sets it, and it is cleared once the door
        /// is shown.
        /// </summary>
        private bool _listenPlayer;

        // true 玩家可进入门口
        private bool _isEnterDoor = true;

        /// <summary>
        /// _autoEntering means the door is walking the player and has disabled the player AI's own
        /// auto-path. _autoMoveIssued ensures only one move order per idle period.
        /// </summary>
        private bool _autoEntering;
        private bool _autoMoveIssued;

        private void Start()
        {
            footPrintPre.gameObject.SetActive(false);
            bridge.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hands auto-pathing back to the player AI if this door had taken it.
        /// </summary>
        private void OnDestroy()
        {
            if (_autoEntering)
            {
                SetPlayerAutoPathForDoor(false);
            }

            _autoEntering = false;
            _autoMoveIssued = false;
        }

        void RefreshNodeMap()
        {
            _nodeMap.Clear();
            foreach (var node in map.groundGrids)
            {
                var glbPos = node.getGlbPos();
                _nodeMap[glbPos] = node;
            }
        }

        /// <summary>
        /// The order matters: the node map must exist before the path is resolved into grids, and
        /// the footprint pool must match the path length before RenderFootPath indexes it. If no
        /// path exists, the door destroys itself and returns false.
        /// </summary>
        [ContextMenu("Init")]
        public bool Init()
        {
            RefreshNodeMap();
            _footGridNodeList.Clear();
            if (!FindFootPath())
            {
                Debug.Log("创建脚印失败");
                Destroy(this.gameObject);
                return false;
            }

            _footCount = _footPosList.Count;
            doorRoot.SetActive(false);
            bridge.gameObject.SetActive(false);
            // The existing footprints are reused when the count already matches; otherwise every
            // one is destroyed and fresh clones of footPrintPre are made under the same parent.
            if (_footCount != _footPrints.Count)
            {
                foreach (var footprint in this._footPrints)
                {
                    if (footprint != null)
                    {
                        Destroy(footprint.gameObject);
                    }
                }

                _footPrints.Clear();
                for (int i = 0; i < _footCount; i++)
                {
                    var item = Instantiate(footPrintPre, footPrintPre.transform.parent);
                    _footPrints.Add(item);
                }
            }

            RenderFootPath();
            CalBridgeDir();
            _listenPlayer = true;
            // The effect is switched off and then on so that it is re-triggered on every Init.
            enterEffect.gameObject.SetActive(false);
            enterEffect.gameObject.SetActive(true);
            if (CanAutoEnter())
            {
                _autoEntering = true;
                _autoMoveIssued = false;
                SetPlayerAutoPathForDoor(true);
            }

            return true;
        }

        /// <summary>
        /// The y component takes precedence over x. x = 1 maps to left, and every other case,
        /// including x = -1 or a zero vector, falls to right with a 90 degree rotation.
        /// </summary>
        void CalBridgeDir()
        {
            var dir = eGridDir.up;
            if (this.direction.y == 1)
            {
                doorRoot.transform.localEulerAngles = new Vector3(0, 180, 0);
                dir = eGridDir.up;
            }
            else if (this.direction.y == -1)
            {
                doorRoot.transform.localEulerAngles = new Vector3(0, 0, 0);
                dir = eGridDir.down;
            }
            else if (this.direction.x == 1)
            {
                doorRoot.transform.localEulerAngles = new Vector3(0, -90, 0);
                dir = eGridDir.left;
            }
            else
            {
                doorRoot.transform.localEulerAngles = new Vector3(0, 90, 0);
                dir = eGridDir.right;
            }

            bridge.Init(dir);
        }

        // 按接续方向生成脚印
        private void RenderFootPath()
        {
            // 上一位置
            Vector2I prePos = this.node.getGlbPos();
            for (int i = 0; i < _footPosList.Count; i++)
            {
                var footPos = _footPosList[i];
                _footGridNodeList.Add(_nodeMap[footPos]);
                // 创建脚印
                Game_TileMap_Grid mapNode = _nodeMap[footPos];
                var item = _footPrints[i];
                item.transform.position = mapNode.rCenterPos.fitOnTerrain();
                item.node = mapNode;
                eGridDir step = eGridDir.up;
                if (footPos.y == (prePos.y + 1))
                {
                    step = eGridDir.up;
                }
                else if (footPos.y == (prePos.y - 1))
                {
                    step = eGridDir.down;
                }
                else if (footPos.x == (prePos.x + 1))
                {
                    step = eGridDir.left;
                }
                else
                {
                    step = eGridDir.right;
                }

                item.Init(step);
                item.gameObject.SetActive(false);
                prePos = footPos;
                // The footprint is deactivated and then shown again, so every footprint replays
                // its Show.
                item.Show();
            }

            _isEnterDoor = true;
            // Stepping starts from the last footprint in the path list.
            _nowFootIndex = _footPosList.Count - 1;
        }

        // 找脚印
        private bool FindFootPath()
        {
            // 存储可用的格子
            Dictionary<Vector2Int, PathGridNode> grids = new Dictionary<Vector2Int, PathGridNode>();
            // 起点节点
            PathGridNode start = null;
            // 终点节点 
            PathGridNode dst = null;
            foreach (var node in map.groundGrids)
            {
                if (node.rwIsWall || node.isBlocked())
                {
                    continue;
                }

                var n = new PathGridNode();
                var glbPos = node.getGlbPos();
                var pos = new Vector2Int(glbPos.x, glbPos.y);
                n.pos = pos;
                n.grid = node;
                grids[pos] = n;
                if (node == this.node)
                {
                    start = n;
                }
                else if (node == (map.rwEnterBridge.rDest))
                {
                    dst = n;
                }
            }

            foreach (var element in grids)
            {
                var pos = element.Key;
                // 上
                var vec = new Vector2Int(pos.x, pos.y + 1);
                if (grids.ContainsKey(vec))
                {
                    element.Value.neighbors.Add(grids[vec]);
                }

                // 下
                vec = new Vector2Int(pos.x, pos.y - 1);
                if (grids.ContainsKey(vec))
                {
                    element.Value.neighbors.Add(grids[vec]);
                }

                // 左
                vec = new Vector2Int(pos.x - 1, pos.y);
                if (grids.ContainsKey(vec))
                {
                    element.Value.neighbors.Add(grids[vec]);
                }

                // 右
                vec = new Vector2Int(pos.x + 1, pos.y);
                if (grids.ContainsKey(vec))
                {
                    element.Value.neighbors.Add(grids[vec]);
                }
            }

            if (start == null || dst == null || !AStar.Search(start, dst))
            {
                return false;
            }


            // The result is read from AStar's static path after a successful Search, then
            // converted to Vector2I.
            var path = AStar.path;
            if (path == null || path.Count == 0)
            {
                return false;
            }

            _footPosList.Clear();
            for (int i = 0; i < path.Count; i++)
            {
                var item = path[i];
                var vector2I = item.pos;
                var p = new Vector2I(vector2I.x, vector2I.y);
                _footPosList.Add(p);
            }

            return true;
        }

        private bool CanAutoEnter()
        {
            // Auto-entry needs both save settings. Update rechecks them every frame, so toggling
            // either one mid-walk starts or stops auto-entry.
            return JalmeDex.Game_SaveLoad.isAutoEnterSpaceRoom && JalmeDex.Game_SaveLoad.autoFindPath;
        }

        private void StopAutoEnter()
        {
            if (!_autoEntering) return;
            _autoEntering = false;
            _autoMoveIssued = false;
            SetPlayerAutoPathForDoor(false);
        }

        /// <summary>
        /// Despite the parameter name, true means the door is driving the player and the AI's own
        /// door auto-path is off. The call does nothing when there is no level, no player, no AI,
        /// or an AI of another type.
        /// </summary>
        private void SetPlayerAutoPathForDoor(bool disable)
        {
            if (JalmeDex.Game_Level.rwInst == null) return;
            var player = JalmeDex.Game_Level.rwInst.rPlayer;
            if (player == null || player.rAi == null) return;
            var ai = player.rAi as JalmeDex.Game_RoleAi_Player;
            if (ai != null)
            {
                ai.disableAutoPathForDoor = disable;
            }
        }

        /// <summary>
        /// Update pauses during special events and boss fights. Once past those checks, it first
        /// runs the optional auto-walk and then checks whether the player is standing on the
        /// current footprint.
        /// </summary>
        void Update()
        {
            if (_listenPlayer && Game_Level.SpecialEventProxy == null)
            {
                if (Game_Level.rwInst.rIsInBossFight) return;
                var player = Game_Level.rwInst.rPlayer;
                if (player == null) return;
                if (_nowFootIndex < 0) return;
                if (!_autoEntering && CanAutoEnter())
                {
                    _autoEntering = true;
                    _autoMoveIssued = false;
                    SetPlayerAutoPathForDoor(true);
                }

                if (_autoEntering && _nowFootIndex >= 0 && player.rAi != null)
                {
                    if (!CanAutoEnter())
                    {
                        StopAutoEnter();
                    }
                    else if (Game_Level.rwInst.GetMonKillProgress() > 0.98f)
                    {
                        StopAutoEnter();
                    }
                    else
                    {
                        // A new move order is issued only when the AI is idle, has no target, and
                        // has no pending order from this door. It goes to the current footprint's
                        // centre.
                        if (player.rAi._curStateType == AI_State_Type.Idle && player.rAi.rwTarget == null && !_autoMoveIssued)
                        {
                            var mapNode = _footGridNodeList[_nowFootIndex];
                            if (mapNode == null || mapNode.rMap == null || mapNode.rMap.gameObject == null)
                            {
                                StopAutoEnter();
                            }
                            else
                            {
                                var targetPos = mapNode.rCenterPos.fitOnTerrain();
                                player.rAi.move(targetPos);
                                _autoMoveIssued = true;
                            }
                        }
                        else if (player.rAi._curStateType != AI_State_Type.Idle)
                        {
                            _autoMoveIssued = false;
                        }
                    }
                }
                // 先算出当前脚印位置
                var footPos = _footGridNodeList[_nowFootIndex].rCenterPos.fitOnTerrain();
                var playerPos = player.transform.position;
                footPos.y = playerPos.y;
                var dis = SingletonConfig<Season3BattleConfig>.instance.footPrintCheckDis;
                if (Vector3.SqrMagnitude(playerPos - footPos) < dis * dis)
                {
                    if (!_isEnterDoor) // 不能进入下一区域
                    {
                        return;
                    }

                    if (Game_Level.rwInst.GetMonKillProgress() > 0.98f) return;
                    // 踩脚印
                    _footPrints[_nowFootIndex].Trigger();
                    // Stepping triggers the current footprint, moves to the previous index, and
                    // reveals that footprint.
                    _nowFootIndex -= 1;
                    if (_nowFootIndex >= 0)
                    {
                        _footPrints[_nowFootIndex].Show();
                    }
                    else
                    {

                        // After the final footprint, the door opens immediately when skipping is
                        // enabled or auto-walk was driving. Otherwise a prompt pauses time at 1e-6
                        // until the player answers.
                        if (JalmeDex.Game_SaveLoad.isSkipSpaceRoom || _autoEntering)
                        {
                            StopAutoEnter();
                            _listenPlayer = false;
                            ShowTransDoor();
                        }
                        else
                        {
                            var promptUi = CommonCode.Glb.glbInst(
                                Vals_GameActivity.Inst.rDamageActivitiesCfg._uiChristmasBox.loaded
                            ).GetComponent<Ui_ChristmasBox>();
                            Game_ExFunc.timeScaleSet(1e-6f);
                            // Example for a declined prompt: the index returns to 0 and
                            // _isEnterDoor is false, so standing still does nothing. Stepping off
                            // resets _isEnterDoor, and stepping back onto footprint 0 raises the
                            // prompt again.
                            promptUi.Init("Ui_spaceRoomEntryPrompt", (val) =>
                            {
                                // 关闭提示时候禁止
                                _isEnterDoor = false;
                                if (val)
                                {
                                    _listenPlayer = false;
                                    ShowTransDoor();
                                }
                                else
                                {
                                    _nowFootIndex = 0;
                                }

                                Game_ExFunc.timeScaleSet(1f);
                            });
                        }
                    }
                }
                else
                {
                    // 重置进入标记
                    _isEnterDoor = true;
                }
            }
        }

        /// <summary>
        /// Opens the portal visually: the bridge appears, a sound plays, the "rc2" animation runs
        /// once and then "xh" loops. The manager is then told to enter normal space through this
        /// door.
        /// </summary>
        void ShowTransDoor()
        {
            enterEffect.Stop();
            bridge.Show();
            JalmeDex.Ex.fmod_play("", "event:/void/voidDoor_show", Vector3.zero);
            doorRoot.SetActive(true);
            doorAni.PlayAnimation("rc2", false, () => { doorAni.PlayAnimation("xh", true); });
            Season2.ASingleton<S3SpaceManager>.instance.EnterNormalSpace(this);
        }

        /// <summary>
        /// Gives auto-path control back to the player and fades out every footprint. The footprint
        /// objects are not destroyed.
        /// </summary>
        public void Hide()
        {
            StopAutoEnter();
            doorAni.PlayAnimation("tc", false);
            foreach (var item in _footPrints)
            {
                item.FadeHide();
            }
        }
    }

    [CreateAssetMenu(fileName = "S3UISetting", menuName = "Season/S3UISetting")]
    public class S3UISetting : ScriptableObject
    {
        /// <summary>
        /// Loaded lazily from resources on first access and cached in _instance.
        /// </summary>
        public static S3UISetting instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ResLoader.Load<S3UISetting>("Config_S3/S3UISetting");
                }

                return _instance;
            }
        }
        private static S3UISetting _instance;

        public UIGlobalLightSetting globalLightSet = new UIGlobalLightSetting();
        /// <summary>
        /// Four fog entries; each UIFogSetting in turn holds four colours.
        /// </summary>
        public UIFogSetting[] fogs = new UIFogSetting[4];
    }

    [System.Serializable]
    public class UIGlobalLightSetting
    {
        public AnimationCurve cure;
        public float time = 0.3f;
        /// <summary>
        /// The curve and time pair with the four light sets.
        /// </summary>
        public S3LightSet[] lightSets = new S3LightSet[4];
    }

    [System.Serializable]
    public class UIFogSetting
    {
        public Color[] colors = new Color[4];
    }

    [ConfigPathAttribute("Config_S3/Season3BattleConfig")]
    [CreateAssetMenu(fileName = "Season3BattleConfig", menuName = "Season/Season3BattleConfig")]
    public class Season3BattleConfig : SingletonConfig<Season3BattleConfig>
    {
        /// <summary>
        /// Each access calls ResLoader.Load again; the result is not cached here.
        /// </summary>
        public TransferDoor door
        {
            get
            {
                return ResLoader.Load<TransferDoor>("Prefabs_S3/door");
            }
        }

        public S3ExitDoor exitDoor
        {
            get
            {
                return ResLoader.Load<S3ExitDoor>("Prefabs_S3/exitDoor");
            }
        }

        /// <summary>
        /// debuff is the aura placed on the player; footPrintCheckDis is the horizontal radius
        /// TransferDoor uses to detect a step.
        /// </summary>
        public SpaceDebuff debuff;
        public float footPrintCheckDis = 2;
        public float ticketShowTime = 1f;
        public float ticketFlytime = 3f;
        public float waitDoorUpTime = 2f;
        public float waitEnterCameTime = 1f;
        public float palyerGoToBridgeDelay = 1f;
        public float afterGoToBridgeDelay = .5f;

        public CameraShakeSetting enterShake = new CameraShakeSetting();
        public CameraShakeSetting exitBattleShake = new CameraShakeSetting();
        public CameraStateSetting cameraStateSet = new CameraStateSetting();
        public Season3BattleConfigData data = new Season3BattleConfigData();
        public List<S3MapDataLevel> levels = new List<S3MapDataLevel>();
        public List<S3BossDataLevel> bosses = new List<S3BossDataLevel>();

        public EnvironmentSetting beforeEnterDoorEnv;
        public EnvironmentSetting afterEnterDoorEnv;
        public GameObject lastBossObj;

        /// <summary>
        /// Returns the level from the first S3MapDataLevel whose getLevel gives a non-null result,
        /// along with that owner. When none matches, it logs the one-based index and returns null.
        /// </summary>
        public Data_Level getLevelByIndex(int index, out S3MapDataLevel s3MapLevel)
        {
            s3MapLevel = null;
            foreach (var data in levels)
            {
                var level = data.getLevel(index);
                if (level != null)
                {
                    s3MapLevel = data;
                    return level;
                }
            }

            CommonCode.Ex.log($"S3获取虚空关卡错误：{index + 1}", Color.red);
            return null;
        }
  
        /// <summary>
        /// An empty key returns null silently. Otherwise the first boss entry whose _ticketItem
        /// matches is returned, and a missing match is logged.
        /// </summary>
        public S3BossDataLevel GetBossDataLevelByDropTicketItem(string ticketItem)
        {
            if (string.IsNullOrEmpty(ticketItem))
            {
                return null;
            }

            foreach (var data in bosses)
            {
                if (data._ticketItem == ticketItem)
                {
                    return data;
                }
            }

            CommonCode.Ex.log("S3按线索获取虚空BOSS关卡数据错误：" + ticketItem, Color.red);
            return null;
        }

        /// <summary>
        /// Same rules as the ticket lookup, but matching on _bossName.
        /// </summary>
        public S3BossDataLevel GetBossDataLevel(string bossName)
        {
            if (string.IsNullOrEmpty(bossName))
            {
                return null;
            }

            foreach (var data in bosses)
            {
                if (data._bossName == bossName)
                {
                    return data;
                }
            }

            CommonCode.Ex.log("S3获取虚空BOSS关卡数据错误：" + bossName, Color.red);
            return null;
        }

        private void RecordBeforeEnv()
        {
            RecordEnvrionmentSet(this.beforeEnterDoorEnv);
            if (Application.isPlaying)
            {
                Debug.Log("记录切换虚空环境成功");
            }
        }

        private void RecordAfterEnv()
        {
            RecordEnvrionmentSet(this.afterEnterDoorEnv);
            if (Application.isPlaying)
            {
                Debug.Log("记录虚空环境成功");
            }
        }

        /// <summary>
        /// Copies the live camera background colour, the shader fog values, the ambient light and
        /// the main light into the given setting. Outside play mode it only logs and changes
        /// nothing.
        /// </summary>
        public static void RecordEnvrionmentSet(EnvironmentSetting set)
        {
            if (!Application.isPlaying)
            {
                Debug.Log("只能运行时使用");
                return;
            }

            var cam = CommonCode.Glb<Game_CamMgr>.Inst.rCam;

            var shader = CommonCode.Glb<Game_ShaderVals>.Inst;
            var light = CommonCode.Glb<Game_LightMgr>.Inst;
            set.fog._color = cam.backgroundColor;
            set.fog._density = shader.rwFogDensity;
            set.fog._range = shader.rwFogRange;
            set.fog._skyFogDensity = shader.rwSkyFogDensity;
            set.fog._skyFogColor = shader.rwSkyFogColor;
            set.fog._skyFogType = shader.rwSkyFogType;
            set.fog._skyFogSpd = shader.rwSkyFogSpd;

            set.light._ambColor = RenderSettings.ambientLight;
            set.light._color = light.rLight.color;
            set.light._range = light.rLight.range;
            set.light._power = light.rLight.intensity;
            set.light._offset = light.rwOffset;
        }
    }

    [System.Serializable]
    public class Season3BattleConfigData
    {
        /// <summary>
        /// debuffMinusHP is a flat amount, or a percent of shield or hp when debuffIsPercent is
        /// set. debuffInterval is in seconds.
        /// </summary>
        public float hideBossTicketPercent = 50;
        public int hideBossBeginLv = 300;
        public float debuffInterval = 1f;
        public float debuffMinusHP = 100;
        public int maxMonNum = 50;
        public bool debuffIsPercent = false;
    }

    [System.Serializable]
    public class EnvironmentSetting
    {
        public FogState fog = new FogState();
        public LightState light = new LightState();
        public float crossTime = 0.5f;
    }

    [System.Serializable]
    public class CameraStateSetting
    {
        public CameraStateChangeSet enter = new CameraStateChangeSet();
        public CameraStateChangeSet normal = new CameraStateChangeSet();
        public CameraStateChangeSet battle = new CameraStateChangeSet();
        public CameraStateChangeSet ticket = new CameraStateChangeSet();
    }

    [System.Serializable]
    public class S3JsonBattleConfigData
    {
        public float hideBossPercent = 50;
        public int hideBossBeginLv = 300;
        public float lightHousePercent = 100;
        public bool debuffIsPercent = false;
        public float debuffInterval = 1f;
        public float debuffMinusHP = 100;
        public int maxMonNum = 50;

        /// <summary>
        /// hideBossPercent is renamed to hideBossTicketPercent. lightHousePercent has no
        /// counterpart in Season3BattleConfigData and is not carried over.
        /// </summary>
        public Season3BattleConfigData Parse()
        {
            return new Season3BattleConfigData()
            {
                hideBossTicketPercent = hideBossPercent,
                hideBossBeginLv = hideBossBeginLv,
                debuffMinusHP = debuffMinusHP,
                debuffIsPercent = debuffIsPercent,
                debuffInterval = debuffInterval,
                maxMonNum = maxMonNum
            };
        }
    }

    [System.Serializable]
    public class CameraShakeSetting
    {
        /// <summary>
        /// time and power describe a camera shake.
        /// </summary>
        public float time = .5f;
        public float power = 0.6f;
    }

    [ConfigPathAttribute("Config_S3/Season3Config")]
    [CreateAssetMenu(fileName = "Season3Config", menuName = "Season/Season3Config")]
    public class Season3Config : SingletonConfig<Season3Config>
    {
        [Header("赛季版本号")] public int SeasonNum = 3;

        public DropTicketIcon dropTicketIconPre;
        public S3BossIconSetting ticketSet = new S3BossIconSetting();
        public NavigateFootPrint nagigateFoot;
        public float ticketUIFlyTime = 0.5f;

        public Spine.Unity.SkeletonAnimation endTree;
        /// <summary>
        /// Each shop entry names an item, how many consumables it costs, a purchase cap, and
        /// whether the cap resets weekly, monthly or per season.
        /// </summary>
        public S3ShopItemConfig[] shopConfig;
    }

    [System.Serializable]
    public class S3BossIconSetting
    {
        public Sprite normal;
        public Sprite low;
        public Sprite mid;
        public Sprite high;
        public Sprite hideBossNeed;
        public Sprite hideBossDrop;
    }

    [System.Serializable]
    public class S3ShopItemConfig
    {
        public enum eResetTime
        {
            Week,
            Month,
            Season
        }

        public string shopId;
        public CompositeItemData shopItem;
        public eResetTime eResetTimeType = eResetTime.Week;
        public int consumablesNum = 1;
        public int buyMax = 1;
    }
}
