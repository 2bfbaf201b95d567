/*
 * Shows a scrollable, zoomable mining grid and turns clicks on its cells into digs with a hoe, a
 * drill bit or a bomb. Refresh reads the role cell from S6Data.Data.floorData, keeps pooled node
 * views for a window of cells around it, and centres gridRoot within the limits set by
 * LimitGridPos. OnClickNode routes each click by the cell's stored state: an undug cell needs a
 * first click to preview and a second click on the same node to run the current tool. The tool
 * methods write results through S6Dao and then call Refresh again. The _path buffer is shared by
 * every path search and is read later by the dig animation. Input is switched off during digs,
 * tool sequences and sweeps, and delayed callbacks switch it back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Season2;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using JalmeDex;



namespace Season6
{
    /// <summary>
    /// The scene's single component is published through the static instance property in Awake;
    /// other code reaches the grid through it, and ScaleMap and coSweepBattle also call back
    /// through it.
    /// </summary>
    public class S6MapGridCanvas : MonoBehaviour, IDragHandler
    {
        private static S6MapGridCanvas _instance;

        /// <summary>
        /// Seconds a hole dig animation lasts; it is also the shake duration given to every shaken
        /// node, and input returns 0.1 s before it ends.
        /// </summary>
        public float digTime = 1f;
        /// <summary>
        /// Feeds the lowest vertical pan in LimitGridPos: on a canvas 1080 units tall, minY starts
        /// at 540 - (540 - gridRootMinY), which is exactly this value.
        /// </summary>
        public float gridRootMinY = 300f;
        /// <summary>
        /// Range, in degrees, of the random Z tilt given to a node when it enters the view or on a
        /// forced Refresh, so the grid does not look perfectly regular.
        /// </summary>
        public Vector2 zRange = new Vector2(-5, 5);
        /// <summary>
        /// Spacing of one grid cell in local units; it is used both to place nodes and to turn the
        /// pan height back into a floor index.
        /// </summary>
        public Vector2 nodeSize = new Vector2(10, 10);
        /// <summary>
        /// Reference width; half of it shrinks the horizontal pan range on each side in
        /// LimitGridPos.
        /// </summary>
        public float screenWidth = 1920f;
        /// <summary>
        /// Multiplier on pointer delta per unscaled second for free dragging when followDrag is
        /// off; mobileDragSpeed replaces it on mobile platforms.
        /// </summary>
        public float dragSpeed = 100f;
        public float mobileDragSpeed = 10f;
        /// <summary>
        /// Live node views keyed by grid cell, with x as column and y as depth. Refresh keeps
        /// exactly the current view window here, so tool, shake and sweep lookups only reach cells
        /// in view.
        /// </summary>
        Dictionary<Vector2Int, S6GridNodeUI> _nodes = new Dictionary<Vector2Int, S6GridNodeUI>();
        /// <summary>
        /// Inactive nodes waiting for reuse; ReleaseNodeToPool keeps its entries unique.
        /// </summary>
        List<S6GridNodeUI> _pool = new List<S6GridNodeUI>();
        /// <summary>
        /// Every S6PathUtil.FindPath call here fills this buffer by ref. DoPlayDigAni reads
        /// whatever the latest search left, so a search from the target must run just before a hole
        /// dig animation.
        /// </summary>
        List<Vector2Int> _path = new List<Vector2Int>();

        /// <summary>
        /// Panned and scaled container for the whole map. Its local position is kept inside the
        /// LimitGridPos bounds, and its Y value drives the depth light colour.
        /// </summary>
        public RectTransform gridRoot;
        /// <summary>
        /// Recoloured from the floor colour set each time RefreshLightColor runs.
        /// </summary>
        public S6DepthWallUI[] walls;

        //控制层
        public RectTransform controlRoot;
        //节点层
        public RectTransform nodeRoot;
        /// <summary>
        /// Template for pooled nodes; Start hides it, and clones are made under its own parent.
        /// </summary>
        public S6GridNodeUI nodePre;
        //挖掘角色层
        public S6DigRole digRole;
        /// <summary>
        /// Drill and bomb templates are cloned for each use, while the originals stay hidden from
        /// Start on.
        /// </summary>
        public Game_Fx_Par effDrillBit;
        public Game_Fx_Par effBomb;
        /// <summary>
        /// Both parts are used: x narrows the horizontal pan range on each side, and y raises the
        /// vertical maximum in LimitGridPos.
        /// </summary>
        public Vector2 viewXOffSet;
        public Animator gridAni;
        /// <summary>
        /// Indexed by the S6OreType value of the swept ore to pick the sweep effect prefab.
        /// </summary>
        public RefGameObject[] _effSweep;

        public static S6MapGridCanvas instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Stays true until some Awake has run, so callers can check it before using instance.
        /// </summary>
        public static bool IsNullIntance()
        {
            return _instance == null;
        }

        /// <summary>
        /// Flips on every ore that ToolDig finds, so only every other find plays the effect and
        /// sound. Drill and bomb reset it to true, so their first find always plays.
        /// </summary>
        private bool isToolDigPlayEff = true;

        private S6NodeDigTipManager _digTipManager;

        /// <summary>
        /// Fetched from the same GameObject on first use and cached after that.
        /// </summary>
        public S6NodeDigTipManager digTipManager
        {
            get
            {
                if (_digTipManager == null)
                {
                    _digTipManager = GetComponent<S6NodeDigTipManager>();
                }

                return _digTipManager;
            }
        }

        /// <summary>
        /// Sets the static instance; nothing in this class clears it again.
        /// </summary>
        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Hides the templates so that only their clones ever show.
        /// </summary>
        void Start()
        {
            nodePre.gameObject.SetActive(false);
            effDrillBit.gameObject.SetActive(false);
            effBomb.gameObject.SetActive(false);
        }


        #region 工具 按钮相关

        /// <summary>
        /// Chooses which branch OnClickNode and ShowTip take; it holds the enum's default value
        /// until SetToolsType is called.
        /// </summary>
        private eS6MiningToolsType toolsType;

        /// <summary>
        /// Switching tools stops any running tip coroutine, closes the info panel and tips, and
        /// forgets the last clicked node, so the next click on a cell only previews it. Every tool
        /// except the hole zooms the map out to the scroll controller's minimum scale.
        /// </summary>
        public void SetToolsType(eS6MiningToolsType type)
        {
            toolsType = type;
            if (coShowHint != null)
                StopCoroutine(coShowHint);
            AComCanvas<S6ComNodeInfoCanvas>.instance.Hide();
            digTipManager.HidAllTips();
            _lastClickNode = null;
            if (type != eS6MiningToolsType.hole)
            {
                var scrollController = GetComponent<S6UIGridScrollController>();
                ScaleMap(scrollController.minScale);
            }
        }

        #endregion

        /// <summary>
        /// Reuses the first pooled node or else clones nodePre. The caller must Init, position and
        /// activate the node. gridCanvas is set every time, so a reused node points back at this
        /// canvas.
        /// </summary>
        S6GridNodeUI GetNodeFromPool()
        {
            S6GridNodeUI node;
            if (_pool.Count > 0)
            {
                node = _pool[0];
                _pool.RemoveAt(0);
            }
            else
            {
                node = Instantiate(nodePre, nodePre.transform.parent);
            }
            node.gridCanvas = this;
            return node;
        }

        /// <summary>
        /// The Contains check stops a node from being queued twice, which would hand one view out
        /// for two cells.
        /// </summary>
        void ReleaseNodeToPool(S6GridNodeUI node)
        {
            if(!_pool.Contains(node))
            {
                _pool.Add(node);
                node.gameObject.SetActive(false);
            }
        }

        public Vector2 GetNodeLocalPos(Vector2Int pos)
        {
            return GetNodeLocalPos(pos.x, pos.y);
        }

        /// <summary>
        /// Grid x grows to the right and depth y grows downward on screen, so y is negated: cell
        /// (3,4) with nodeSize (10,10) sits at (30,-40).
        /// </summary>
        public Vector2 GetNodeLocalPos(int x, int y)
        {
            return new Vector2(x * nodeSize.x, -y * nodeSize.y);
        }

        /// <summary>
        /// Returns every non-null live node to the pool and then empties the map.
        /// </summary>
        void ClearAll()
        {
            foreach (var kv in _nodes)
            {
                if (kv.Value != null)
                {
                    ReleaseNodeToPool(kv.Value);
                }
            }
            _nodes.Clear();
        }

        
        /// <summary>
        /// Runs when the info panel closes. Forgetting the last node means the next click on the
        /// same cell previews again instead of digging.
        /// </summary>
        void OnNodeInfoClose()
        {
            _lastClickNode = null;
            digTipManager.HidAllTips();
        }

        /// <summary>
        /// A second click on this same node while its state is 0 starts a dig. Refresh, MoveTo,
        /// SetToolsType and closing the panel reset it.
        /// </summary>
        S6GridNodeUI _lastClickNode;

        /// <summary>
        /// Ore index used by the CameraShake overload that takes no argument.
        /// </summary>
        public int testOre = 0;

        void CameraShake()
        {
            CameraShake(testOre);
        }

        /// <summary>
        /// Plays the shake clip and cross-fades back to idle after 0.5 s. It also swaps the global
        /// light to the set configured for this ore; after the configured light time the light is
        /// unlocked and the depth colour is reapplied. oreIndex must be a valid index into
        /// getOreLights.
        /// </summary>
        void CameraShake(int oreIndex)
        {
            gridAni.Play("shake");
            CommonCode.Ex.fixedDelayCall(this, .5f, () =>
            {
                gridAni.CrossFade("idle", .1f);
            });

            S6LightSet lightSet = SingletonConfig<S6ResConfig>.instance.getOreLights[oreIndex];
            S6UIGlobalLight.instance.ChangeLight(
                lightSet,
                transform,
                SingletonConfig<S6ResConfig>.instance.getOreCure,
                SingletonConfig<S6ResConfig>.instance.getOreLightTime);
            CommonCode.Ex.fixedDelayCall(this, SingletonConfig<S6ResConfig>.instance.getOreLightTime, () =>
            {
                S6UIGlobalLight.instance.UnLock();
                RefreshLightColor(false);
            });
        }

        /// <summary>
        /// Decides the result of a hole dig on a plain cell once the animation ends. It checks
        /// state 0 and the path again, because the data may have changed during the animation. With
        /// _spaceOreRate 0.3, a roll of 0.25 finds an ore picked by _spaceOreWeights, stored with
        /// pit index 0; a roll of 0.7 writes state 1. Either way one hoe is spent, data is saved,
        /// and Refresh moves the role.
        /// </summary>
        void DigSpace(S6GridNodeUI nodeUI)
        {
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[nodeUI.pos], out int noteLvl, out int state);
            if (state != 0)
            {
                return;
            }

            //以空地为起点 能否找到相连的pit
            var foundPath = S6PathUtil.FindPath(S6Data.Data.floorData, nodeUI.pos, ref _path);
            if (foundPath)
            {
                //判断 是否获得Ore
                S6MapDataLevel level = SingletonConfig<S6Config>.instance.GetDateLevel(nodeUI.pos.y);
                var randVal = UnityEngine.Random.Range(0f, 1f);
                if (randVal < level._spaceOreRate)
                {
                    int oreIndex = S6MapUtil.SelectByWeight(level._spaceOreWeights);
                    //正常dig
                    int code = S6NodeCode.GetOreStatus(oreIndex);
                    S6Dao.SetFloorNode(nodeUI.pos, 0, code);
                    AComCanvas<S6ComNodeInfoCanvas>.instance.Show(nodeUI.pos, true, () =>
                    {
                        OnNodeInfoClose();
                    });
                    CameraShake(oreIndex);
                    JalmeDex.Ex.fmod_play("", "event:/s6/dig_result_mine");
                    Season2.AMonoPool<S6DigGetEffectPool, Season2.CommonObjEffect>.instance
                        .PlayEffectAtPos(nodeUI.transform.position, nodeUI.transform.parent);
                    digTipManager.ShowOreTip(nodeUI.pos,oreIndex);
                }
                else
                {
                    S6Dao.SetFloorNode(nodeUI.pos, 0, 1);
                    gridAni.CrossFade("idle", .1f);
                }
                S6Dao.AddHoe(-1);
                S6Dao.Save(false);

                //埋点统计
                string k = "MineDig";
                Dictionary<string, object> param = new Dictionary<string, object>();
                // The level here is one-based: row 0 is reported as level 1.
                param.Add("MineLevel", nodeUI.pos.y + 1);
                param.Add("ItemID", "hoe");
                Game_ExFunc.SendBI(k, param);
                Refresh();
            }
            else
            {
                // With no path nothing is spent; only the no-road tip shows and the grid returns
                // to idle.
                digTipManager.ShowTip(nodeUI.pos, false, eS6MiningToolsType.hole);
                gridAni.CrossFade("idle", .1f);
            }
        }

        /// <summary>
        /// Pit version of DigSpace. The pitIndex argument is overwritten by the value parsed from
        /// the stored code, so the current data decides. The ore chance is the global
        /// pitFindOreRate, and the ore is fixed by the pit area asset at pitIndex - 1, so pit 1
        /// uses area 0. A found ore keeps the pit index in the code, while a miss stores pit 0 with
        /// state 1.
        /// </summary>
        void DigPit(S6GridNodeUI nodeUI, int pitIndex)
        {
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[nodeUI.pos], out pitIndex, out int state);
            if (state != 0)
            {
                return;
            }

            //以坑为起点 能否找到相连的pit
            var foundPath = S6PathUtil.FindPath(S6Data.Data.floorData, nodeUI.pos, ref _path);
            if (foundPath)
            {
                //判断 是否获得Ore
                var randVal = UnityEngine.Random.Range(0f, 1f);
                if (randVal < SingletonConfig<S6Config>.instance.data.pitFindOreRate)
                {
                    var index = pitIndex - 1;
                    var asset = SingletonConfig<S6ResConfig>.instance.GetPitArea(index);
                    var oreIndex = (int)asset.ore;
                    var code = S6NodeCode.GetOreStatus(oreIndex);
                    S6Dao.SetFloorNode(nodeUI.pos, pitIndex, code);


                    AComCanvas<S6ComNodeInfoCanvas>.instance.Show(nodeUI.pos, true, () =>
                    {
                        OnNodeInfoClose();
                    });
                    CameraShake(oreIndex);
                    JalmeDex.Ex.fmod_play("", "event:/s6/dig_result_mine");
                    Season2.AMonoPool<S6DigGetEffectPool, Season2.CommonObjEffect>.instance
                        .PlayEffectAtPos(nodeUI.transform.position, nodeUI.transform.parent);
                    digTipManager.ShowOreTip(nodeUI.pos,oreIndex);
                }
                else
                {
                    S6Dao.SetFloorNode(nodeUI.pos, 0, 1);
                    gridAni.CrossFade("idle", .1f);
                }
                S6Dao.AddHoe(-1);
                S6Dao.Save(false);

                //埋点统计
                string k = "MineDig";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("MineLevel", nodeUI.pos.y + 1);
                param.Add("ItemID", "hoe");
                Game_ExFunc.SendBI(k, param);
                Refresh();
            }
            else
            {
                digTipManager.ShowTip(nodeUI.pos, false, eS6MiningToolsType.hole);
                gridAni.CrossFade("idle", .1f);
            }
        }

        /// <summary>
        /// 工具挖掘
        /// </summary>
        /// <param name="isPit"></param>
        void ToolDig(S6GridNodeUI nodeUI, bool isPit)
        {
            // Resolves one cell hit by a drill or bomb. It does no path check and spends no hoe,
            // and it rolls ore by the same pit or depth-level rules as DigPit and DigSpace. A cell
            // whose state is not 0 is left alone. The final Refresh does not move the role, so the
            // tool's own callbacks decide where the role stands.
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[nodeUI.pos], out int pitIndex, out int state);
            if (state != 0)
            {
                return;
            }
            //判断 是否获得Ore
            var randVal = UnityEngine.Random.Range(0f, 1f);
            bool hasOre;
            int code = 1;
            if (isPit)
            {
                hasOre = randVal < SingletonConfig<S6Config>.instance.data.pitFindOreRate;
                if (hasOre)
                {
                    var index = pitIndex - 1;
                    var asset = SingletonConfig<S6ResConfig>.instance.GetPitArea(index);
                    var oreIndex = (int)asset.ore;
                    code = S6NodeCode.GetOreStatus(oreIndex);
                }
            }
            else
            {
                S6MapDataLevel level = SingletonConfig<S6Config>.instance.GetDateLevel(nodeUI.pos.y);
                hasOre = randVal < level._spaceOreRate;
                if (hasOre)
                {
                    int oreIndex = S6MapUtil.SelectByWeight(level._spaceOreWeights);
                    code = S6NodeCode.GetOreStatus(oreIndex);
                }
            }
            if (hasOre)
            {
                S6Dao.SetFloorNode(nodeUI.pos, pitIndex, code);
                if (isToolDigPlayEff)
                {
                    Season2.AMonoPool<S6DigGetEffectPool, Season2.CommonObjEffect>.instance
                        .PlayEffectAtPos(nodeUI.transform.position, nodeUI.transform.parent);
                    JalmeDex.Ex.fmod_play("", "event:/s6/dig_result_mine");
                }

                // Flips after each find: if a bomb finds ore in four cells, the first and third
                // play the effect.
                isToolDigPlayEff = !isToolDigPlayEff;
            }
            else
            {
                // A miss also clears the pit index, storing pit 0 with state 1.
                S6Dao.SetFloorNode(nodeUI.pos, 0, 1);
            }

            Refresh(true,false,false);
        }

        /// <summary>
        /// Puts the role on the cell before the last entry of _path, or on the target if the path
        /// has fewer than two entries. It then faces and aims the role, centres the view on it,
        /// shakes the area around the target, and blocks input until shortly before digTime ends,
        /// when onFinish runs.
        /// </summary>
        void DoPlayDigAni(S6GridNodeUI nodeUI, Action onFinish)
        {
            var roleNodePos = nodeUI.pos;
            if (_path.Count >= 2)
                roleNodePos = _path[_path.Count - 2];

            var nodePosOfScreen = nodeUI.pos;
            JalmeDex.Ex.fmod_play("", "event:/s6/dig_start");
            // Only a horizontal offset changes the facing; a target straight above or below keeps
            // the current facing.
            if (nodePosOfScreen.x < roleNodePos.x)
            {
                digRole.Face(false);
            }
            else if (nodePosOfScreen.x > roleNodePos.x)
            {
                digRole.Face(true);
            }

            // The role position is stored before the dig result, so it holds whether or not the
            // dig finds anything.
            S6Dao.SetFloorPlayerPos(roleNodePos, false);
            //挖掘角色在的位置
            var localPos = GetNodeLocalPos(roleNodePos.x, roleNodePos.y);
            digRole.transform.localPosition = localPos;
            //挖掘角色挖掘方向
            var digDir = S6DigRoleDirection.Top;
            if (roleNodePos.x < nodePosOfScreen.x)
            {
                digDir = S6DigRoleDirection.Left;
            }
            else if (roleNodePos.x > nodePosOfScreen.x)
            {
                digDir = S6DigRoleDirection.Right;
            }
            else if (roleNodePos.y > nodePosOfScreen.y)
            {
                digDir = S6DigRoleDirection.Bottom;
            }

            //开始挖掘
            digRole.digModeUI = nodeUI;
            digRole.Dig(digTime, digDir);
            digRole.DOKill();

            // Same centring steps as Refresh: gridRoot moves to minus the role's local position
            // times the scale, clamped by LimitGridPos.
            controlRoot.transform.localPosition = localPos;
            nodeRoot.transform.localPosition = -localPos;
            var scale = gridRoot.transform.localScale.x;
            var newPos = -localPos * scale;
            newPos = LimitGridPos(newPos);
            gridRoot.DOKill();
            gridRoot.DOLocalMove(newPos, .3f).UseCustomTimeScale();
            RefreshLightColor();
            //本节点抖动
            nodeUI.Shake(false, digTime);
            //周边抖动
            for (int i = -1; i <= 1; i++)
            {
                // Together with the loops below, this shakes the 5x5 block around the target apart
                // from its centre. The inner ring of 8 shakes weakly, the top and bottom rows at
                // distance 2 shake strongly, and the side columns at distance 2 shake weakly
                // except their corners, which the strong rows already cover. Cells not in view are
                // skipped.
                ShakeAtPos(nodePosOfScreen.x + i, nodePosOfScreen.y - 1, false);
                ShakeAtPos(nodePosOfScreen.x + i, nodePosOfScreen.y + 1, false);
            }

            ShakeAtPos(nodePosOfScreen.x - 1, nodePosOfScreen.y, false);
            ShakeAtPos(nodePosOfScreen.x + 1, nodePosOfScreen.y, false);

            for (int i = -2; i <= 2; i++)
            {
                ShakeAtPos(nodePosOfScreen.x + i, nodePosOfScreen.y - 2, true);
                ShakeAtPos(nodePosOfScreen.x + i, nodePosOfScreen.y + 2, true);
            }

            for (int i = -1; i <= 1; i++)
            {
                ShakeAtPos(nodePosOfScreen.x - 2, nodePosOfScreen.y + i, false);
                ShakeAtPos(nodePosOfScreen.x + 2, nodePosOfScreen.y + i, false);
            }
            // Input stays off during the animation; with digTime 1 it comes back at 0.9 s, which
            // is also when onFinish runs the dig result.
            UIEventSystem.EnableInput = false;
            CommonCode.Ex.fixedDelayCall(this, digTime - 0.1f, () =>
            {
                UIEventSystem.EnableInput = true;
                onFinish?.Invoke();
            });

            gridAni.Play("dig");
        }

        /// <summary>
        /// Nodes whose dig animation is still running. Repeat clicks on them are ignored until
        /// their finish callback runs, and OnDisable empties the list.
        /// </summary>
        List<S6GridNodeUI> _playAniNodes = new List<S6GridNodeUI>();


        /// <summary>
        /// 播放角色挖掘动画
        /// </summary>
        /// <param name="nodeUI"></param>
        void PlayDigAni(S6GridNodeUI nodeUI, Action onFinish)
        {
            // Stops the same node from starting a second dig while its first one plays; the node
            // is removed before onFinish runs.
            if (_playAniNodes.Contains(nodeUI))
            {
                return;
            }

            _playAniNodes.Add(nodeUI);
            DoPlayDigAni(nodeUI, () =>
            {
                _playAniNodes.Remove(nodeUI);
                onFinish?.Invoke();
            });
        }

        /// <summary>
        /// Shakes the node at a cell only if that cell is in the current view.
        /// </summary>
        void ShakeAtPos(int x, int y, bool strong)
        {
            var pos = new Vector2Int(x, y);
            if (_nodes.ContainsKey(pos))
            {
                _nodes[pos].Shake(strong, digTime);
            }
        }

        /// <summary>
        /// 点击节点后
        /// </summary>
        /// <param name="nodeUI"></param>
        public void OnClickNode(S6GridNodeUI nodeUI)
        {
            // Routes a click by the cell's stored state. Rows past maxDepth are ignored: with
            // maxDepth 100, row 99 (level 100) is clickable and row 100 is not. State 1 moves the
            // role to the cell if a path exists. State 0 previews on a first click and runs the
            // current tool on a second click of the same node. Any other state is an ore and shows
            // its info and ore tip.
            S6ComNodeInfoCanvas.HideIfNotNull();
            digTipManager.HidAllTips();
            if (nodeUI.pos.y+1 > SingletonConfig<S6Config>.instance.data.maxDepth)
            {
                return;
            }

            var nodePos = nodeUI.pos;
            //获取角色在目标节点处的状态
            int code = S6Data.Data.floorData[nodePos];
            S6NodeCode.ParseNodeCode(code, out int pitIndex, out int state);
            // No animation runs here: the role just jumps to this cell, data is saved, and Refresh
            // recentres the view.
            if (state == 1)
            {
                //当前位置就是玩家的位置 不需要任何动画 只重新寻路，并刷新地图
                var pathF = S6PathUtil.FindPath(S6Data.Data.floorData, nodePos, ref _path);
                if (pathF)
                {
                    S6Dao.SetFloorPlayerPos(nodePos, false);
                    S6Dao.Save(false);
                    Refresh();
                }
            }
            else if (state == 0)
            {
                //当前节点是空地或坑，且玩家是第二次点击相同的挖取节点，需要进入挖掘
                if (_lastClickNode == nodeUI)
                {
                    //挖洞
                    if (toolsType == eS6MiningToolsType.hole)
                    {
                        ExcavateHole(nodePos, pitIndex, code, nodeUI);
                    }
                    else if (toolsType == eS6MiningToolsType.drillBit)
                    {
                        ExcavateDrillBit(nodePos);
                    }
                    else if (toolsType == eS6MiningToolsType.bomb)
                    {
                        ExcavatBomb(nodePos);
                    }
                }
                else
                {
                    ShowTip(nodePos);
                }
            }
            else
            {
                //矿物，显示信息
                JalmeDex.Ex.fmod_play("", "event:/s6/click_mine");
                var findPath = S6PathUtil.FindPath(S6Data.Data.floorData, nodePos, ref _path);
                AComCanvas<S6ComNodeInfoCanvas>.instance.Show(nodePos, findPath, () =>
                {
                    OnNodeInfoClose();
                });
                int oreIndex = S6NodeCode.GetOreIndex(state);
                digTipManager.ShowOreTip(nodePos,oreIndex);
            }

            // Recorded after the branches above, so the state 0 test compares against the previous
            // click.
            _lastClickNode = nodeUI;
        }

        /// <summary>
        /// Hole tool. A cell counts as a pit only if its pit index is not zero and IsPit holds for
        /// its code. A path is required before the hoe count is checked. With a path and at least
        /// one hoe, the animation plays; the dig result, and so the hoe cost, is decided only when
        /// the animation finishes.
        /// </summary>
        private void ExcavateHole(Vector2Int toPos, int pitIndex, int code, S6GridNodeUI nodeUI)
        {
            bool isPit = pitIndex != 0 && S6NodeCode.IsPit(code);
            //以当前点开始寻路 可否找到一条通往地表或火山口的
            var foundPath = S6PathUtil.FindPath(S6Data.Data.floorData, toPos, ref _path);
            if (foundPath)
            {
                //挖掘坑
                if (S6Data.Data.rwHole <= 0)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s6_noHoe"), Color.red);
                    return;
                }

                PlayDigAni(nodeUI, () =>
                {
                    if (isPit)
                    {
                        DigPit(nodeUI, pitIndex);
                    }
                    else
                    {
                        DigSpace(nodeUI);
                    }
                    
                    //埋点统计
                    List<FireBaseEventData> evParam = new List<FireBaseEventData>();
                    // MineLevel here is the row divided by 100 in integer arithmetic, so row 250
                    // reports 2. ItemNum is read inside the callback, after the dig has spent its
                    // hoe.
                    evParam.Add(new FireBaseEventData()
                    {
                        name = "MineLevel",
                        value = toPos.y / 100,
                    });
                    evParam.Add(new FireBaseEventData()
                    {
                        name = "ItemID",
                        value = "hole",
                    });
                    evParam.Add(new FireBaseEventData()
                    {
                        name = "ItemNum",
                        value = (int)S6Data.Data.rwHole,
                    });
                    SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.MineDig, evParam.ToArray());
                    Game_ExFunc.sendGa("s6", "MineDig", "hole", (toPos.y / 100).ToString());
                });
            }
            else
            {
                ShowTip(toPos);
            }
        }

        /// <summary>
        /// Drill tool. The target must be reachable and in the same row or column as the role, and
        /// every cell strictly between them must already be dug (state not 0). The offset is
        /// reduced to a unit step: a target at (5,3) with the role at (2,3) gives step (1,0), and
        /// cells (3,3) and (4,3) are checked. On failure the panel, tip and hint show and no drill
        /// bit is spent.
        /// </summary>
        private void ExcavateDrillBit(Vector2Int toPos)
        {
            bool foundPath = S6PathUtil.FindPath(S6Data.Data.floorData, toPos, ref _path);

            //判断是否在一条线上
            Vector2Int distanceV2 = toPos - S6Data.Data.floorData.roleNodePos;
            if (foundPath)
            {
                if (distanceV2.x == 0)
                {
                    distanceV2.y = distanceV2.y / distanceV2.y.abs();
                }
                else if (distanceV2.y == 0)
                {
                    distanceV2.x = distanceV2.x / distanceV2.x.abs();
                }
                else
                {
                    foundPath = false;
                }

                if (foundPath)
                {
                    var startPos = S6Data.Data.floorData.roleNodePos + distanceV2;
                    while (startPos != toPos)
                    {
                        S6NodeCode.ParseNodeCode(S6Data.Data.floorData[startPos], out int pitIndex, out int state);
                        if (state == 0)
                        {
                            foundPath = false;
                            break;
                        }

                        startPos += distanceV2;
                    }
                }
            }

            if (!foundPath)
            {
                AComCanvas<S6ComNodeInfoCanvas>.instance.Show(toPos, foundPath, () =>
                {
                    OnNodeInfoClose();
                });

                digTipManager.ShowToolTip(toPos, foundPath, eS6MiningToolsType.drillBit,default);
                S6Canvas.instance.ShowHint("s6_tip_drillbit_notClosetarget");
                return;
            }

            if (S6Data.Data.rwDrillBit <= 0)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s6_noDrillbit"), Color.red);
                return;
            }

            // From here on the drill is committed, and input stays off until the delayed call
            // below.
            var waitTime = .05f;
            UIEventSystem.EnableInput = false;
            if (coShowHint != null)
                StopCoroutine(coShowHint);
            isToolDigPlayEff = true;
            // Each drill clones its own effect, which the delayed call stops with end().
            var eff = Instantiate(effDrillBit, effDrillBit.transform.parent).GetComponent<Game_Fx_Par>();
            eff.gameObject.SetActive(true);
            eff.transform.localPosition = GetNodeLocalPos(toPos);
            // A step up in grid terms goes deeper, which is lower on screen because y is negated,
            // so it gets -90 degrees and down gets 90.
            if (distanceV2 == Vector2Int.left)
            {
                eff.transform.localEulerAngles = new Vector3(0, 0, 180);
            }
            else if (distanceV2 == Vector2Int.up)
            {
                eff.transform.localEulerAngles = new Vector3(0, 0, -90);
            }
            else if (distanceV2 == Vector2Int.right)
            {
                eff.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
            else if (distanceV2 == Vector2Int.down)
            {
                eff.transform.localEulerAngles = new Vector3(0, 0, 90);
            }
            // The effect slides from the target to the last drilled cell over drillBitLength *
            // waitTime; with length 5 it covers 4 cells in 0.25 s.
            eff.transform.DOLocalMove(GetNodeLocalPos(toPos + distanceV2 *
                                                           (SingletonConfig<S6Config>.instance.drillBitLength - 1)),
                SingletonConfig<S6Config>.instance.drillBitLength * waitTime).SetUpdate(true).SetEase(Ease.Linear);
            // Cell i is handled at i * waitTime, so with length 5 the cells are handled at 0,
            // 0.05, up to 0.2 s. Cells out of view or past maxDepth are skipped without ending the
            // line. Each handled cell also moves the role there and refreshes, so the role ends on
            // the last handled cell.
            for (int i = 0; i < SingletonConfig<S6Config>.instance.drillBitLength; i++)
            {
                var nodePos = toPos + distanceV2 * i;
                if (_nodes.ContainsKey(nodePos))
                {
                    if (nodePos.y+1 <= SingletonConfig<S6Config>.instance.data.maxDepth)
                    {
                        var code = S6Data.Data.floorData[nodePos];
                        S6NodeCode.ParseNodeCode(code, out int pitIndex, out int state);
                        var time = i * waitTime;
                        if (state == 0)
                        {
                            bool isPit = pitIndex != 0 && S6NodeCode.IsPit(code);
                            S6GridNodeUI nodeUi = _nodes[nodePos];
                            gridAni.Play("shake");
                            CommonCode.Ex.delayCallAbs(time, () =>
                            {
                                ToolDig(nodeUi, isPit);
                                JalmeDex.Ex.fmod_play("", "event:/other/gongyitai_drill");
                                S6Dao.SetFloorPlayerPos(nodePos, false);
                                Refresh();
                            });
                        }
                        else
                        {
                            CommonCode.Ex.delayCallAbs(time, () =>
                            {
                                S6Dao.SetFloorPlayerPos(nodePos, false);
                                Refresh();
                            });
                        }
                    }
                }
            }
            //防止动画卡住
            CommonCode.Ex.fixedDelayCall(this, 0.2f + SingletonConfig<S6Config>.instance.drillBitLength * waitTime, () =>
            {
                // Runs 0.2 s after the last scheduled cell, which is 0.45 s for length 5. It stops
                // the effect, returns the grid to idle and restores input.
                eff.end();
                gridAni.CrossFade("idle", .1f);
                UIEventSystem.EnableInput = true;
            });
            // The count is spent and saved at once, before the delayed digs run; ToolDig itself
            // does not call Save.
            S6Dao.AddDrillBit(-1);
            S6Dao.Save(false);
            
            //埋点统计
            string evId = "MineDig";
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("MineLevel", toPos.y + 1);
            param.Add("ItemID", "drill");
            Game_ExFunc.SendBI(evId, param);
            
            List<FireBaseEventData> evParam = new List<FireBaseEventData>();
            evParam.Add(new FireBaseEventData()
            {
                name = "MineLevel",
                value = toPos.y / 100,
            });
            evParam.Add(new FireBaseEventData()
            {
                name = "ItemID",
                value = "drill",
            });
            // Read after AddDrillBit, so it reports the count left after this drill.
            evParam.Add(new FireBaseEventData()
            {
                name = "ItemNum",
                value = (int)S6Data.Data.rwDrillBit,
            });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.MineDig, evParam.ToArray());
            Game_ExFunc.sendGa("s6", "MineDig", "drill", (toPos.y / 100).ToString());
        }

        /// <summary>
        /// Bomb tool. It checks only the bomb count, with no path or line test. It clears square
        /// rings around the target, ring i lying at distance i in both axes for i from 1 to
        /// bombRadius - 1, and ring 1 also includes the target. With bombRadius 3 that is 1 + 8 +
        /// 16 = 25 cells, a 5x5 block: the distance filter in CheckBombNodeExist uses bombRadius
        /// itself, so corners at about 2.83 still pass.
        /// </summary>
        private void ExcavatBomb(Vector2Int toPos)
        {
            if (S6Data.Data.rwBomb <= 0)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s6_noBomb"), Color.red);
                return;
            }
            int radius = SingletonConfig<S6Config>.instance.bombRadius - 1;
            
            var waitTime = .05f;
            isToolDigPlayEff = true;
            UIEventSystem.EnableInput = false;
            if (coShowHint != null)
                StopCoroutine(coShowHint);
            gridAni.Play("shake");
            
            var eff = Instantiate(effBomb, effBomb.transform.parent).GetComponent<Game_Fx_Par>();
            eff.transform.localPosition = GetNodeLocalPos(toPos);
            eff.gameObject.SetActive(true);
            JalmeDex.Ex.fmod_play("", "event:/other/gongyitai_drill");
            // Ring i takes j from -i to i on its top and bottom rows, and j from -i+1 to i-1 on
            // its side columns, so no corner is added twice.
            for (int i = 1; i  <= radius; i++)
            {
                var iDown = -i;
                var iUp = i;

                List<Vector2Int> nodePosList = new List<Vector2Int>();
                if (i == 1)
                {
                    nodePosList.Add(toPos);
                }

                for (int j = -i; j <= i; j++)
                {
                    var offsetV2 = new Vector2Int(j,iDown);
                    var nodePos = offsetV2 + toPos;
                    CheckBombNodeExist(nodePos, offsetV2.magnitude, ref nodePosList);
                    offsetV2 = new Vector2Int(j,iUp);
                    nodePos = offsetV2 + toPos;
                    CheckBombNodeExist(nodePos, offsetV2.magnitude, ref nodePosList);
                }
                
                for (int j = -i + 1; j < i; j++)
                {
                    var offsetV2 = new Vector2Int(iDown,j);
                    var nodePos = offsetV2 + toPos;
                    CheckBombNodeExist(nodePos, offsetV2.magnitude, ref nodePosList);
                    offsetV2 = new Vector2Int(iUp,j);
                    nodePos = offsetV2 + toPos;
                    CheckBombNodeExist(nodePos, offsetV2.magnitude, ref nodePosList);
                }

                // A ring with no cell in view schedules nothing.
                if (nodePosList.Count <= 0)
                    continue;
                var nodePosArray = nodePosList.ToArray();
                
                var time = waitTime * i;
                CommonCode.Ex.delayCallAbs(time, () =>
                {
                    foreach (var pos in nodePosArray)
                    {
                        // State is read when the ring's call fires, so cells already dug by then
                        // are skipped.
                        var code = S6Data.Data.floorData[pos];
                        S6NodeCode.ParseNodeCode(code, out int pitIndex, out int state);
                        if (state == 0)
                        {
                            bool isPit = pitIndex != 0 && S6NodeCode.IsPit(code);
                            // Indexed without a check, relying on the cell having been in view
                            // when the ring was collected.
                            S6GridNodeUI nodeUi = _nodes[pos];
                            CommonCode.Ex.delayCallAbs(time, () =>
                            {
                                ToolDig(nodeUi, isPit);
                                
                            });
                        }
                    }
                });
                
            }
            //防止动画卡住
            CommonCode.Ex.fixedDelayCall(this, 0.2f + radius * waitTime, () =>
            {
                // Runs 0.2 + radius * waitTime after the bomb, which is 0.3 s for bombRadius 3. It
                // stops the effect, idles the grid and restores input.
                eff.end();
                gridAni.CrossFade("idle", .1f);
                UIEventSystem.EnableInput = true;
            });
            // Spent and saved at once, before any ring has been dug.
            S6Dao.AddBomb(-1);
            S6Dao.Save(false);

            //埋点统计
            string evId = "MineDig";
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("MineLevel", toPos.y + 1);
            param.Add("ItemID", "bomb");
            Game_ExFunc.SendBI(evId, param);
            
            List<FireBaseEventData> evParam = new List<FireBaseEventData>();
            evParam.Add(new FireBaseEventData()
            {
                name = "MineLevel",
                value = toPos.y / 100,
            });
            evParam.Add(new FireBaseEventData()
            {
                name = "ItemID",
                value = "bomb",
            });
            evParam.Add(new FireBaseEventData()
            {
                name = "ItemNum",
                value = (int)S6Data.Data.rwBomb,
            });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.MineDig, evParam.ToArray());
            Game_ExFunc.sendGa("s6", "MineDig", "bomb", (toPos.y / 100).ToString());
        }

        /// <summary>
        /// First-click preview for the current tool; the click sound plays whichever tool is set.
        /// </summary>
        private void ShowTip(Vector2Int toPos)
        {
            if (toolsType == eS6MiningToolsType.hole)
            {
                ShowHoleTip(toPos);
            }
            else if (toolsType == eS6MiningToolsType.drillBit)
            {
                ShowDrillBitTip(toPos);
            }
            else if (toolsType == eS6MiningToolsType.bomb)
            {
                ShowBombTip(toPos);
            }

            JalmeDex.Ex.fmod_play("", "event:/s6/click_place");
        }

        /// <summary>
        /// Shows the cell info and hole tip with the path result, and adds the no-road hint when
        /// the cell cannot be reached.
        /// </summary>
        private void ShowHoleTip(Vector2Int toPos)
        {
            var foundPath = S6PathUtil.FindPath(S6Data.Data.floorData, toPos, ref _path);
            AComCanvas<S6ComNodeInfoCanvas>.instance.Show(toPos, foundPath, () =>
            {
                OnNodeInfoClose();
            });
            digTipManager.ShowTip(toPos, foundPath, eS6MiningToolsType.hole);
            if (!foundPath)
            {
                S6Canvas.instance.ShowHint("s6_tip_noRoad");
            }
        }

        /// <summary>
        /// The drill or bomb preview coroutine that is running, or null. It is stopped before a new
        /// preview, on a tool change and when a drill or bomb fires, and it sets itself back to
        /// null when it finishes.
        /// </summary>
        IEnumerator coShowHint;
        
        
        
        /// <summary>
        /// Restarts the drill preview, so quick clicks never run two reveals at once.
        /// </summary>
        private void ShowDrillBitTip(Vector2Int toPos)
        {
            if (coShowHint != null)
                StopCoroutine(coShowHint);
            coShowHint = coDrillBitTipHint(toPos);
            StartCoroutine(coShowHint);
            
        }

        /// <summary>
        /// Runs the same reach and line test as ExcavateDrillBit. No path picks the no-road hint,
        /// and a target off the role's row and column picks the not-in-line hint. On success it
        /// zooms to minimum scale centred on the target, shows the target tip, then reveals cells 1
        /// to length - 1 along the step, stopping at the first cell not in view.
        /// </summary>
        IEnumerator coDrillBitTipHint(Vector2Int toPos)
        {
            var foundPath = S6PathUtil.FindPath(S6Data.Data.floorData, toPos, ref _path);

            //判断是否在一条线上
            Vector2Int distanceV2 = toPos - S6Data.Data.floorData.roleNodePos;
            string hint = "";
            if (foundPath)
            {
                if (distanceV2.x == 0)
                {
                    distanceV2.y = distanceV2.y / distanceV2.y.abs();
                }
                else if (distanceV2.y == 0)
                {
                    distanceV2.x = distanceV2.x / distanceV2.x.abs();
                }
                else
                {
                    foundPath = false;
                    hint = "s6_tip_drillbit_notClosetarget";
                }

                if (foundPath)
                {
                    var startPos = S6Data.Data.floorData.roleNodePos + distanceV2;
                    while (startPos != toPos)
                    {
                        S6NodeCode.ParseNodeCode(S6Data.Data.floorData[startPos], out int pitIndex, out int state);
                        if (state == 0)
                        {
                            foundPath = false;
                            break;
                        }

                        startPos += distanceV2;
                    }
                }
            }
            else
            {
                hint = "s6_tip_noRoad";
            }
            
            
            if (!foundPath)
            {
                AComCanvas<S6ComNodeInfoCanvas>.instance.Show(toPos, foundPath, () =>
                {
                    OnNodeInfoClose();
                });
                digTipManager.ShowToolTip(toPos, foundPath, eS6MiningToolsType.drillBit);
                S6Canvas.instance.ShowHint(hint);
            }
            else
            {
                var scrollController = GetComponent<S6UIGridScrollController>();
                MoveMap(toPos, scrollController.minScale);
                digTipManager.ShowToolTip(toPos, foundPath, eS6MiningToolsType.drillBit);
                AComCanvas<S6ComNodeInfoCanvas>.instance.Show(toPos, foundPath, () =>
                {
                    OnNodeInfoClose();
                });
                for (int i = 1; i < SingletonConfig<S6Config>.instance.drillBitLength; i++)
                {
                    var nodePos = toPos + distanceV2 * i;
                    if(!_nodes.ContainsKey(nodePos))
                        break;
                    digTipManager.ShowToolTip(foundPath, new Vector2Int[] { nodePos });
                    // A real-time wait keeps the reveal going even when the time scale is zero.
                    yield return new WaitForSecondsRealtime(0.02f);
                }
            }

            coShowHint = null;
        }

        private void ShowBombTip(Vector2Int toPos)
        {
            if (coShowHint != null)
                StopCoroutine(coShowHint);
            coShowHint = coShowBombTip(toPos);
            StartCoroutine(coShowHint);
        }

        /// <summary>
        /// Builds the same rings as ExcavatBomb, without the centre. full ends up true when any
        /// ring cell is not in view, and that triggers the no-full-coverage hint. It then moves the
        /// map to the target at minimum scale and reveals one ring every 0.05 s of real time.
        /// </summary>
        IEnumerator coShowBombTip(Vector2Int toPos)
        {
            int radius = SingletonConfig<S6Config>.instance.bombRadius - 1;
            bool full = false;
            AComCanvas<S6ComNodeInfoCanvas>.instance.Hide();
            digTipManager.ShowToolTip(toPos, true, eS6MiningToolsType.bomb);
            Dictionary<int, List<Vector2Int>> tips = new Dictionary<int, List<Vector2Int>>();
            for (int i = 1; i  <= radius; i++)
            {
                var iDown = -i;
                var iUp = i;

                List<Vector2Int> nodePosList = new List<Vector2Int>();
                for (int j = -i; j <= i; j++)
                {
                    var offsetV2 = new Vector2Int(j,iDown);
                    var nodePos = offsetV2 + toPos;
                    if(!CheckBombNodeExist(nodePos, offsetV2.magnitude, ref nodePosList))
                        full = true;

                    offsetV2 = new Vector2Int(j,iUp);
                    nodePos = offsetV2 + toPos;
                    if(!CheckBombNodeExist(nodePos, offsetV2.magnitude, ref nodePosList))
                        full = true;
                }
                
                for (int j = -i + 1; j < i; j++)
                {
                    var offsetV2 = new Vector2Int(iDown,j);
                    var nodePos = offsetV2 + toPos;
                    if(!CheckBombNodeExist(nodePos, offsetV2.magnitude, ref nodePosList))
                        full = true;
                    offsetV2 = new Vector2Int(iUp,j);
                    nodePos = offsetV2 + toPos;
                    if(!CheckBombNodeExist(nodePos, offsetV2.magnitude, ref nodePosList))
                        full = true;
                }

                if (nodePosList.Count > 0)
                {
                    tips.Add(i, nodePosList);
                }
            }
            
            if(full)
                S6Canvas.instance.ShowHint("s6_tip_bomb_noFullCoverage");
            else
                S6Canvas.instance.HideHint();
            
            var scrollController = GetComponent<S6UIGridScrollController>();
            MoveMap(toPos, scrollController.minScale);
            foreach (var kv in tips)
            {
                var nodePosArray = kv.Value.ToArray();
                digTipManager.ShowToolTip(true, nodePosArray);
                yield return new WaitForSecondsRealtime(0.05f);
            }

            coShowHint = null;
        }

        Tweener moveTween;
        /// <summary>
        /// Tweens val from 0 to 1 over 0.3 s. Each step sets the scale to oldScale + (Scale -
        /// oldScale) * val, rescales the current position to that scale, and moves it a fraction
        /// val of the remaining way toward -pPos * scale, the position that centres the target. At
        /// val 1 it lands on the target at Scale. Each step is clamped, and a new move or zoom
        /// kills the running tween.
        /// </summary>
        private void MoveMap(Vector2Int toPos,float Scale)
        {
            if (moveTween != null)
                moveTween.Kill();

            var pPos = GetNodeLocalPos(toPos.x, toPos.y) ;
            {
                var oldScale = gridRoot.transform.localScale.x;
                moveTween = DOTween.To(() => 0,
                        (val) =>
                        {
                            var scale = (Scale-oldScale) * val + oldScale;
                            var pos2 = -pPos * scale;
                            var oldPos =  (Vector2)gridRoot.transform.localPosition *scale/(gridRoot.transform.localScale.x);
                            var pos3 = oldPos + (pos2 - oldPos) * val;
                            gridRoot.transform.localPosition = pos3;
                            gridRoot.transform.localScale = Vector3.one * scale;
                            LimitViewRect();
                        }, 1, .3f)
                    .UseCustomTimeScale();
            }
        }
        
        /// <summary>
        /// Zooms about the gridRoot origin without recentring. Each step moves the scale a fraction
        /// val of the way from the current scale to Scale and multiplies the position by the scale
        /// ratio, so content keeps its place relative to the origin. Because each step starts from
        /// the current scale, the last step at val 1 still lands on Scale.
        /// </summary>
        private void ScaleMap(float Scale)
        {
            if (moveTween != null)
                moveTween.Kill();

            moveTween = DOTween.To(() => 0,
                    (val) =>
                    {
                        var scale1 = gridRoot.transform.localScale.x;
                        var scale = (Scale-scale1) * val + scale1;
                        gridRoot.transform.localScale = new Vector3(scale, scale,scale);
                        var pos3 = gridRoot.transform.localPosition;
                        pos3 = pos3 *scale/scale1;
                        gridRoot.transform.localPosition = pos3;
                        instance.LimitViewRect();
                    }, 1, .3f)
                .UseCustomTimeScale();
        }

        /// <summary>
        /// Returns whether the cell is in view, whatever its distance; only cells within bombRadius
        /// by Euclidean distance are added. ExcavatBomb ignores the result, while coShowBombTip
        /// uses false to spot partial coverage. A repeated cell is logged as an error instead of
        /// being added.
        /// </summary>
        private bool CheckBombNodeExist(Vector2Int nodePos, float magnitude, ref List<Vector2Int> nodePosList)
        {
            if (_nodes.ContainsKey(nodePos))
            {
                if (magnitude <= SingletonConfig<S6Config>.instance.bombRadius)
                {
                    if (!nodePosList.Contains(nodePos))
                    {
                        nodePosList.Add(nodePos);
                    }
                    else
                    {
                        Debug.LogError("重复计算");
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clamps a candidate gridRoot position so the view stays over the cells around the role.
        /// The window is the role cell ± viewRadius. Near the bottom it is pinned to end at row
        /// maxDepth + 4 and stretched upward to keep its height, with its top raised to mapStart.y
        /// if it lies above that row. The corner cells become gridRoot positions at the current
        /// scale, and the bounds come from those.
        /// </summary>
        Vector2 LimitGridPos(Vector2 pos)
        {
            var roleNodePos = S6Data.Data.floorData.roleNodePos;
            int viewRadius = SingletonConfig<S6Config>.instance.viewRadius;
            var startPos = roleNodePos - new Vector2Int(viewRadius, viewRadius);
            var endPos = roleNodePos + new Vector2Int(viewRadius, viewRadius);
            int maxH = SingletonConfig<S6Config>.instance.data.maxDepth + 5;
            if (endPos.y > maxH - 1)
            {
                endPos.y = maxH - 1;
                startPos.y = endPos.y - viewRadius*2;
                if (startPos.y > 0)
                {
                    var mapStart = S6Data.Data.floorData.mapStart;
                    if (startPos.y < mapStart.y)
                    {
                        startPos.y = mapStart.y;
                    }
                }
            }
            var scale = gridRoot.transform.localScale.x;
            var startP = -GetNodeLocalPos(startPos) * scale;
            var endP = -GetNodeLocalPos(endPos) * scale;
            
            var minX = Mathf.Min(startP.x, endP.x);
            var maxX = Mathf.Max(startP.x, endP.x);

            // Canvas height for a reference width of 1920: both 1920x1080 and 2560x1440 give 1080.
            // minY then starts at gridRootMinY and grows by half of any height above 1080.
            var newScreenH = (Screen.height+0f)/ Screen.width;
            var newScreenWidth = 1920 * newScreenH;
            var minY = newScreenWidth * 0.5f  -  (540 - gridRootMinY);
            var newScreenWidth2 = 1920 * newScreenH;
            var OffsetX = screenWidth * 0.5f;
            var h = newScreenWidth2 * 0.5f;
            // The horizontal range shrinks on each side by half the reference width, less
            // viewXOffSet.x.
            minX += OffsetX - viewXOffSet.x;
            maxX -= OffsetX - viewXOffSet.x;
            // The vertical range is also bounded by the window's first and last rows. maxY is
            // never below minY, so the clamp range is always valid.
            minY = Mathf.Max(minY, startP.y + h);
            var maxY = Mathf.Max(minY, endP.y  - h + viewXOffSet.y);
            Vector2 screenP = pos;
            screenP.x = Mathf.Clamp(screenP.x, minX, maxX);
            screenP.y = Mathf.Clamp(screenP.y, minY, maxY);
            return screenP;
        }

        /// <summary>
        /// Reapplies the bounds to gridRoot's current position; it runs after each tween step and
        /// each drag.
        /// </summary>
        public void LimitViewRect()
        {
            var localPosition = gridRoot.transform.localPosition;
            var pos =  LimitGridPos(localPosition);
            gridRoot.transform.localPosition = pos;
        }

        private void TestEnterBattleAni()
        {
            // Test hook that runs the enter-battle pan on testPos.
            EnterBattleAni(testPos);
        }

        public Vector2Int testPos;        

        public float enterBMoveTime = 0.5f;
        /// <summary>
        /// Plays the enter-battle clip while panning to centre the given cell over enterBMoveTime;
        /// the role and the stored data are left as they are.
        /// </summary>
        public void EnterBattleAni(Vector2Int pos)
        {
            
            gridAni.Play("enterBattle");
            MoveTo(pos, enterBMoveTime);
        }

        /// <summary>
        /// Rebuilds the view on every enable and snaps gridRoot into place without tweening, since
        /// smoth is false.
        /// </summary>
        private void OnEnable()
        {
            gridAni.Play("idle");
            Refresh(false, false);
        }

        /// <summary>
        /// Clears the stored rooms before the map is regenerated, then forces every node in view to
        /// redraw and take a new tilt.
        /// </summary>
        void NewMapData()
        {
            S6Data.Data.floorData.rooms = null;
            S6Data.Data.floorData.RefreshMap();
            TestRefresh();
        }

        void TestRefresh()
        {
            Refresh(true, true);
        }

        /// <summary>
        /// Inclusive on all four edges.
        /// </summary>
        bool InView(Vector2Int pos, Vector2Int minPos, Vector2Int maxPos)
        {
            return pos.x >= minPos.x && pos.x <= maxPos.x && pos.y >= minPos.y && pos.y <= maxPos.y;
        }

        /// <summary>
        /// 刷新地图
        /// 如果要强制刷新,请force设置为true，否则会保持之前的地图状态
        /// </summary>
        /// <param name="force"></param>
        public void Refresh(bool smoth = true, bool force = false, bool isMoveRole=true)
        {
            
            // Rebuilds the view window from stored data. The window is the role cell ± viewRadius,
            // pulled up so it never goes past row maxDepth + 2, and cut at row 0. With viewRadius
            // 6 and maxDepth 100, a role on row 100 shows rows 90 to 102, and a role on row 2
            // shows rows 0 to 8. Nodes leaving the window go back to the pool, missing cells take
            // pooled nodes and Init them, and kept nodes refresh with force.
            S6Dao.CheckMapRefresh();
            //获取当前视图范围左下标和右上标
            Vector2Int roleNodePos = S6Data.Data.floorData.roleNodePos;
            int viewRadius = SingletonConfig<S6Config>.instance.viewRadius;
            int minX = roleNodePos.x - viewRadius;
            int maxX = roleNodePos.x + viewRadius;
            int minZ = roleNodePos.y - viewRadius;//minZ是depth
            int maxZ = roleNodePos.y + viewRadius;
            int maxH = SingletonConfig<S6Config>.instance.data.maxDepth + 3;
            if (maxZ > maxH - 1)
            {
                maxZ = maxH - 1;
                minZ = maxZ - viewRadius * 2;
            }
            if (minZ < 0) minZ = 0;
            Vector2Int minPos = new Vector2Int(minX, minZ);
            Vector2Int maxPos = new Vector2Int(maxX, maxZ);
            //根据存储的状态 实例化视图中的节点，并映射到localPos上
            List<Vector2Int> outViewNodes = new List<Vector2Int>();
            //清除视域外的节点
            foreach (var kv in _nodes)
            {
                if (!InView(kv.Key, minPos, maxPos))
                {
                    outViewNodes.Add(kv.Key);
                    ReleaseNodeToPool(kv.Value);
                }
            }
            // Keys are removed only after the loop, because a Dictionary cannot be changed while
            // it is being enumerated.
            foreach (Vector2Int v2 in outViewNodes)
            {
                _nodes.Remove(v2);
            }

            //添加之前没有添加的
            for (int xx = minX; xx <= maxX; xx++)
            {
                for (int zz = minZ; zz <= maxZ; zz++)
                {
                    bool isNewAdd = false;
                    var key = new Vector2Int(xx, zz);
                    S6GridNodeUI node;
                    if (!_nodes.ContainsKey(key))
                    {
                        //获取新的
                        node = GetNodeFromPool();
                        //初始化具体数据
                        node.Init(key);
                        /*** 从内存中的池取出来的，需要根据情况重新刷新显示 ***/
                        //localPos
                        var localPos = GetNodeLocalPos(xx, zz);
                        node.transform.localPosition = localPos;
                        node.gameObject.SetActive(true);
                        _nodes[key] = node;
                        isNewAdd = true;
                    }
                    else
                    {
                        //刷新节点状态
                        node = _nodes[key];
                        //从池中取出的 刷新显示
                        node.Refresh(force: force);
                        //localPos
                        var localPos = GetNodeLocalPos(xx, zz);
                        node.transform.localPosition = localPos;
                        node.gameObject.SetActive(true);
                        // A kept node gets a new tilt only on a forced refresh.
                        isNewAdd = force;
                    }

                    //新的节点，每次刷新都需要更新旋转，来做位置上的抖动
                    if (isNewAdd)
                    {
                        var z = UnityEngine.Random.Range(zRange.x, zRange.y);
                        node.transform.localEulerAngles = new Vector3(0, 0, z);
                    }

                    // Size is applied on every pass, so a change to nodeSize shows on the next
                    // refresh.
                    node.SetSize(nodeSize);
                }
            }
            //刷新角色并 DoMove到角色为中心
            digRole.DOKill();
            // With isMoveRole false, as ToolDig passes, the role, the control and node roots and
            // gridRoot all stay where they are; only the role's tweens are killed.
            if (isMoveRole)
            {
                var localPos = GetNodeLocalPos(roleNodePos.x, roleNodePos.y);
                //挖掘角色在的位置
                digRole.transform.localPosition = localPos;
                controlRoot.transform.localPosition = localPos;
                nodeRoot.transform.localPosition = -localPos;
                var scale = gridRoot.transform.localScale.x;
                var newPos = -localPos * scale;
                newPos = LimitGridPos(newPos);
                gridRoot.DOKill();
                if (smoth)
                {
                    
                    gridRoot.DOLocalMove(newPos, .3f).UseCustomTimeScale();
                }
                else
                {
                    gridRoot.transform.localPosition = newPos;
                }
            }

            // Any refresh cancels a pending second click, so the next click on a cell previews it
            // again.
            _lastClickNode = null;
            RefreshLightColor(force);
        }

        /// <summary>
        /// The centring steps of Refresh without moving the role; it also cancels a pending second
        /// click.
        /// </summary>
        private void MoveTo(Vector2Int pos, float moveTime)
        {
            var localPos = GetNodeLocalPos(pos.x, pos.y);
            controlRoot.transform.localPosition = localPos;
            nodeRoot.transform.localPosition = -localPos;
            var scale = gridRoot.transform.localScale.x;
            var newPos = -localPos * scale;
            newPos = LimitGridPos(newPos);
            gridRoot.DOKill();
            gridRoot.DOLocalMove(newPos, moveTime).UseCustomTimeScale();
            _lastClickNode = null;
        }

        /// <summary>
        /// 根据角色所在高度变化颜色
        /// </summary>
        void RefreshLightColor(bool force = false)
        {
            // The floor index comes from how far gridRoot is panned, not from the role's row:
            // local Y 900 at scale 1.5 with nodeSize.y 10 gives 900 / 1.5 / 10 = 60. Negative
            // results are clamped to 0, and the wall colours follow the same index.
            var scale = gridRoot.transform.localScale.x;
            int floorIndex = (int)((gridRoot.transform.localPosition / scale).y /
                             nodeSize.y);
            floorIndex = Mathf.Max(0, floorIndex);
            S6UIGlobalLight.instance.ShowFloorAt(floorIndex, force);
            S6FloorColor wallColor = SingletonConfig<S6ResConfig>.instance.GetFloorColorSet(floorIndex);
            foreach (var wallUi in walls)
            {
                wallUi.ChangeWall( wallColor.wall);
            }
        }


        /// <summary>
        /// Also lets nodes whose finish callback never ran start a dig again after the canvas comes
        /// back.
        /// </summary>
        private void OnDisable()
        {
            //清除 抖动
            gridRoot.DOKill();
            //清除播放挖掘动画的缓存
            _playAniNodes.Clear();
        }

        /// <summary>
        /// With no sweeps left, it shows a message box whose confirm action releases the S6 canvas,
        /// runs the camera exit and opens the shop, then it returns. Otherwise the sweep runs as a
        /// coroutine.
        /// </summary>
        public void SweepBattle(Vector2Int pos)
        {
            if (S6Data.Data.rwSweepCount <= 0)
            {
                Game_ExFunc.popMsgBox("s6_msgbox_buySweepCountTitle","s6_msgbox_buySweepCountMsg","ui_goToBuy",false,
                    () =>
                    {
                        S6Canvas.Release();
                        S6Canvas.instance.camPosSet.OnExitMenu();
                        Glb<Ui_Battle>.Inst.ui_btnShop(4);
                    });
                return;
            }
            StartCoroutine(coSweepBattle(pos));
        }



        /// <summary>
        /// 扫荡 没有战斗 更加干净
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        IEnumerator coSweepBattle(Vector2Int pos)
        {
            // Resolves a battle cell without a fight. The battle manager returns the ore type and
            // amount, an effect picked by ore type plays at the cell, one sweep is spent, the
            // battle is cleared and the ore added, then the view refreshes and data is saved to
            // the server. pos must be in _nodes, because it is indexed without a check. Input
            // stays off through the 1 s real-time wait until the effect is destroyed.
            UIEventSystem.EnableInput = false;
            AComCanvas<S6ComNodeInfoCanvas>.instance.Hide();
            instance.digTipManager.HidAllTips();
            int num = 0;
            ASingleton<S6BattleManager>.instance.SweepBattle(_nodes[pos].pos,out S6OreType ore,out num);
            //依次显示特效 放大镜 + 矿石
            GameObject effgo = Instantiate(_effSweep[(int)(ore)].loaded,_nodes[pos].transform.parent);
            effgo.transform.position = _nodes[pos].transform.position;
            Season2.AMonoPool<S6DigGetEffectPool, Season2.CommonObjEffect>.instance
                .PlayEffectAtPos(_nodes[pos].transform.position, _nodes[pos].transform.parent);
            digTipManager.ShowOreCountTip(_nodes[pos].pos,num);
            JalmeDex.Ex.fmod_play("", "event:/other/gongyitai_mining");
            //减少一次扫荡次数
            S6Data.Data.rwSweepCount -= 1;
            //清理战斗数据
            S6Dao.FinishOneBattle(_nodes[pos].pos);
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.ChallengeS6Mining, 0, -1, 1);
            //刷新视图
            S6Dao.AddOre(ore, num);
            instance.Refresh();
            S6Dao.SaveToServer();

            //埋点统计
            string evId = "MineEnd";
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("Mine_type", "Sweep");
            param.Add("Ore_Num", $"{ore.ToString()}:{num}");
            // Read after AddOre, so the balance includes this sweep.
            param.Add("Ore_balance", S6Data.Data.GetOreCount(ore));
            param.Add("MineLevel", pos.y + 1);
            Game_ExFunc.SendBI(evId, param);

            //Fire Base 统计
            List<FireBaseEventData> evParam = new List<FireBaseEventData>();
            evParam.Add(new FireBaseEventData()
            {
                name = "MineLevel",
                value = pos.y / 100,
            });
            evParam.Add(new FireBaseEventData()
            {
                name = "ItemNum",
                value = (int)S6Data.Data.rwSweepCount,
            });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.MineSweep, evParam.ToArray());
            Game_ExFunc.sendGa("s6", "MineSweep", (pos.y / 100).ToString());
            
            yield return new WaitForSecondsRealtime(1);
            //销毁特效
            Ex_GameObject.safeDestory(effgo.gameObject);
            
            UIEventSystem.EnableInput = true;
        }
        
        #region UI拖拽

        public bool followDrag = false;
        /// <summary>
        /// Two modes. With followDrag off, the pointer delta is scaled by speed and unscaled frame
        /// time: a delta of 20 at dragSpeed 100 and 0.016 s moves 32 units. With followDrag on,
        /// multi-touch on mobile and pointers outside this rect are ignored. The delta is turned
        /// into this rect's local space by mapping both screen zero and the delta as points and
        /// taking their difference. Both modes clamp the result and update the light colour.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (!followDrag)
            {
                float tempDragSpeed = dragSpeed;
                if(Application.isMobilePlatform)
                    tempDragSpeed = mobileDragSpeed;
                var tempPos = eventData.delta * tempDragSpeed * Time.unscaledDeltaTime;
                var pos = gridRoot.localPosition;
                var deltePos = new Vector3(tempPos.x, tempPos.y, 0) ;
                pos = pos + deltePos;
                // Clamped here, and again by LimitViewRect just below.
                Vector2 screenP = LimitGridPos(pos);
                
                gridRoot.localPosition =new Vector3(screenP.x, screenP.y, 0) ;
                
                LimitViewRect();
                RefreshLightColor(false);
                return;
            }

            if (Application.isMobilePlatform && Input.touchCount > 1)
            {
                return;
            }

            if (!UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform,
                eventData.position, eventData.enterEventCamera))
            {
                return;
            }
            
            UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform,
                Vector2.zero, eventData.enterEventCamera, out Vector2 pressP);
            
            UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform,
                eventData.delta, eventData.enterEventCamera, out Vector2 prevP);
            
            //计算多会要移动的坐标
            var nowPos = gridRoot.transform.localPosition + (Vector3)(prevP-pressP);
            nowPos = LimitGridPos(nowPos);
            gridRoot.localPosition = nowPos;
            LimitViewRect();
            RefreshLightColor(false);
        }
        #endregion

    }
}
