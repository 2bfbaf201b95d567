/*
 * Runs the arena map screen. It builds, restores, saves and shows a graph of map nodes inside a
 * scroll view, moves the player marker along the links between nodes, and hands off to per-node
 * panels and to the arena battle level. On enable, coInitArenaMap chooses where the map comes
 * from: the locally saved map, a copy fetched from the network, a map prepared earlier by
 * preLoadArenaMap for the next day, or a freshly generated map whose battle nodes coQueryBtNodes
 * then fills with matched opponents. Shared state lives in _mapNodes (node name to node), in
 * _links (link id to line sprite) and in Game_SaveLoad fields such as rwArenaMapStay, rwArenaBuff
 * and rwArenaMapGenTicks, and saveArenaMap writes each change of progress back. A click selects a
 * node, refreshPanel shows its panel and buttons, and ui_btnGo moves the marker and then starts a
 * battle, grants a buff or unpacks a gift, while a one-second timer counts down to the map's day
 * boundary and reloads the screen after it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using CommonCode;
using FENNERA;
using Season;
using DataNet;
using CodeStage.AntiCheat.ObscuredTypes;
using Season2;
using DG.Tweening;

namespace JalmeDex
{
    /// <summary>
    /// Arena map screen component; the single live instance is reached through Inst, and node
    /// components call back into it through their _ui field.
    /// </summary>
    public class Ui_Arena : Ui_Generic_ex
    {
        /// <summary>
        /// Resolves through the global registry Glb&lt;Ui_Arena&gt;, so it returns whichever
        /// instance that registry currently holds.
        /// </summary>
        public static Ui_Arena Inst { get { return Glb<Ui_Arena>.Inst; } }
        /// <summary>
        /// Week-end buff ids of the current map. The list is replaced from the save by
        /// loadArenaMap, or by CreateWeekEndBuffs in genNewArenaMap. saveArenaMap writes it only
        /// when _weekEnd is set, and enterArenaBattle passes it to the battle as "weekEndBuffs".
        /// </summary>
        [NonSerialized]
        public List<int> _weekBuffs = new List<int>();

        [NonSerialized]
        public int _pathNodeCount = -1;

        #region 界面成员
        /// <summary>
        /// Hides the player marker at init; it is shown again only when a stay node is known or
        /// when move starts animating it.
        /// </summary>
        protected override void onInit()
        {
            Ex_GameObject.to(_playerRect.gameObject, false);
        }

        /// <summary>
        /// Background objects that SetBg switches between the normal look and the week-end look.
        /// </summary>
        public GameObject normalBg;
        public GameObject weekEndBg;
        public GameObject weekEndBgEffect;

        public GameObject topBarNormalBg;
        public GameObject topBarWeekEndBg;

        public GameObject weekEndRuleBtt;

        /// <summary>
        /// Finds the Image named "headimg" under the player marker and gives it the portrait for
        /// the saved head id. When the lookup returns null, the base portrait is used instead, so
        /// an unknown id still shows an image.
        /// </summary>
        void UpdateHead()
        {
            var headId = Game_SaveLoad.rwHeadIconId;
            var headimgImg = Ui_Shop_SuitSkinPanel_Help.FindScriptInChild<Image>(_playerRect.gameObject, "headimg");
            if (headimgImg != null) {
                var headIcon = Vals_HeadPortrait.Inst.GetData(headId);
                if (headIcon == null) {
                    headIcon = Vals_HeadPortrait.Inst.mBaseProtrait;
                }
                headimgImg.sprite = headIcon._spriteIcon;
            }            
        }

        #region 地图

        [SerializeField]
        public Ui_ScrollRect _scrollRect;
        /// <summary>
        /// Node prefabs keyed by node type; the first space-separated token of a node's _nodeData
        /// picks the prefab when a saved map is rebuilt.
        /// </summary>
        [SerializeField]
        public KeyRefGameObj[] _nodesPfb;
        /// <summary>
        /// Line prefab that refreshNodeLinks instantiates once for each directed edge between
        /// nodes.
        /// </summary>
        [SerializeField]
        RefGameObject _nodeLinkPfb;
        /// <summary>
        /// Curves that genPathNode uses to remap the interpolation rate for the x axis only, so a
        /// path node can sit off the straight line between its two ends.
        /// </summary>
        [SerializeField]
        public AnimationCurve _xOffsetCurve;
        [SerializeField]
        public AnimationCurve _xOffsetCurve_1;

        /// <summary>
        /// Link tints: refreshNodeLinks uses _colorLinkComplete only when both ends of a link are
        /// complete or hold a chosen buff, and _colorLink otherwise.
        /// </summary>
        [SerializeField]
        Color _colorLink;
        [SerializeField]
        Color _colorLinkComplete;

        /// <summary>
        /// Live map nodes keyed by GameObject name. These names are the ids stored in _nextNodeList
        /// and in rwArenaMapStay, so every lookup in this class relies on the names staying
        /// unchanged after load.
        /// </summary>
        Hashtable _mapNodes = Ex.sync(new Hashtable(64));
        /// <summary>
        /// Link sprites keyed by "fromName_toName"; refreshNodeLinks reuses an entry instead of
        /// creating a second line for the same edge.
        /// </summary>
        Hashtable _links = Ex.sync(new Hashtable(64));

        /// <summary>
        /// Makes OnEnable skip the whole map setup on the very first enable and only hide the
        /// buttons.
        /// </summary>
        bool _firstInit = true;
        /// <summary>
        /// Lets refreshMoveNodesHint scroll the view to the stay node only once; it is cleared on
        /// the first call that finds a stay node.
        /// </summary>
        bool _resetPos = true;

        /// <summary>
        /// Hidden nodes of the next day's map while a preload request is pending; the same
        /// request's callbacks destroy them after the map is serialized.
        /// </summary>
        Hashtable _mapNodes_preload = Ex.sync(new Hashtable(64));
        /// <summary>
        /// Week-end buffs chosen for the preloaded map; savePreLoadArenaMap writes them only when
        /// _preloadWeekEnd is set.
        /// </summary>
        List<int> _preLoadweekBuffs = new List<int>();

        /// <summary>
        /// Picks arena data through randArenaId for the saved map level and copies its _maxEqLv
        /// into every match condition, so all opponents requested in one call share the same
        /// equipment-level cap.
        /// </summary>
        private void SetMatchEqLv(List<ArenaMatchCondition> conditions)
        {
            Data_Arena dataArena = Data_Arena.getPfb(Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv));
            foreach (var condition in conditions)
            {
                condition.maxEqLv = dataArena._maxEqLv;
            }
        }

        bool IsWeekEnd(DateTime date)
        {
            return Ui_ArenaUtil.IsWeekEnd(date);
        }

        /// <summary>
        /// Height of the scroll content, which genNewArenaMap sets to the arena's total height plus
        /// 100 and loadArenaMap restores from the save.
        /// </summary>
        public float getContentHeigh()
        {
            return _scrollRect.content.sizeDelta.y;
        }

        //刷新按钮
        [HeaderAttribute("---map---")]
        [SerializeField]
        RectTransform _playerRect;
        [SerializeField]
        tk2dSprite _playerFrame;
        [SerializeField]
        Text _playerName;
        /// <summary>
        /// Go buttons looked up by name in refreshPanel ("btn_" plus node type; npc nodes reuse
        /// "btn_battle").
        /// </summary>
        [SerializeField]
        GameObject[] _btnGo;
        /// <summary>
        /// Refresh buttons by index as refreshPanel uses them: 0 for a paid refresh the player can
        /// afford, 1 for one they cannot, 2 for a free refresh with remaining count, and 3 for npc
        /// nodes.
        /// </summary>
        [SerializeField]
        GameObject[] _btnChanges;
        [HeaderAttribute("———刷新消耗钻石配置———")]
        [SerializeField]
        DInt[] _changeCosts;
        [SerializeField]
        Image _icArenaLv;
        [SerializeField]
        Text _arenaScore;
        [SerializeField]
        Image _arenaScoreBar;
        /// <summary>
        /// Set by ReloadWeekEnd and consumed once by genNewArenaMap, which then builds a week-end
        /// map whatever the date.
        /// </summary>
        bool _forceWeekEnd = false;

        #endregion

        #region 各个小界面

        [HeaderAttribute("---panel---")]
        [SerializeField]
        KeyRefGameObj[] _panelRefList;
        /// <summary>
        /// Panel currently spawned through Glb.glbInst; it has to be released with Glb.glbInstDel
        /// before another panel replaces it and when the screen is disabled.
        /// </summary>
        KeyRefGameObj _curPanelRef = null;
        /// <summary>
        /// Node type tokens; each one is the first word of a node's _nodeData and also a key of
        /// _panelRefList.
        /// </summary>
        const string _typeBuff = "buff";
        const string _typeGift = "gift";
        const string _typeNpc = "npc";
        const string _typeBattle = "battle";

        /// <summary>
        /// Whether the map on screen is a week-end map; saved with the map and passed to the
        /// battle.
        /// </summary>
        bool _weekEnd = false;
        public bool weekEnd => _weekEnd;
        /// <summary>
        /// Week-end flag of the map being preloaded; it is judged for the next day, not for today.
        /// </summary>
        bool _preloadWeekEnd = false;
        [SerializeField]
        Text _timeLeft;

        #endregion

        #region 路径节点特效
        /// <summary>
        /// Effects spawned on a node after a gift is taken, after a buff is taken, and before a
        /// battle or npc jump.
        /// </summary>
        [SerializeField]
        RefGameObject _fxGetGift;
        [SerializeField]
        RefGameObject _fxGetBuff;
        [SerializeField]
        RefGameObject _fxToBattle;
        #endregion
        #endregion

        #region 初始化

        /// <summary>
        /// Chooses the map source in order. If in-memory nodes exist, it only refreshes selection,
        /// hints and the marker. Otherwise it tries the local save, then the network copy, then the
        /// preload, and finally generates a new map with opponents. It ends by releasing the screen
        /// lock and running the tutorial.
        /// </summary>
        IEnumerator coInitArenaMap()
        {
            // Stays true while a previously saved map may still be valid; the network copy is
            // fetched only in that case.
            bool oldMap = true;
            // An expired map is cleared first, which also resets the stay node, the buffs, the
            // saved map data and the in-arena flag.
            if (Check.isArenaMapOutOfDate())
            {
                oldMap = false;
                clearArenaMap();
            }
            bool nowWeekEnd = IsWeekEnd(Game_SaveLoad.rDateNow);
            // The nodes survive a disable and enable (OnDisable does not destroy them), so an
            // empty table means a fresh load is needed.
            if (_mapNodes.Count < 1)
            {
                loadArenaMap(nowWeekEnd);
                if (_mapNodes.Count < 1)
                {
                    if (oldMap)
                    {
                        oldMap = false;
                        // Both the success and the failure callbacks set waitCheck to 0, so the
                        // loop below always ends once the request completes either way.
                        int waitCheck = 1;
                        Ex_DataNetOp.getArenaMapData(Game_SaveLoad.rwNetSaveSlot, (dataStr) =>
                        {
                            waitCheck = 0;
                            ArenaMapSave saveBack = JsonRW.loadStr<ArenaMapSave>(dataStr);
                            //读旧地图
                            if (saveBack != null && saveBack.weekEnd == nowWeekEnd)
                            {
                                Game_SaveLoad.rwArenaMapGenTicks = saveBack._genTimeTicks;
                                if (Check.isArenaMapOutOfDate())
                                {
                                    clearArenaMap();
                                }
                                else
                                {
                                    // Stored as the local map data so that loadArenaMap, which
                                    // reads only rwArenaMapData, can rebuild from it.
                                    Game_SaveLoad.rwArenaMapData = dataStr;
                                    loadArenaMap(nowWeekEnd);
                                    if (_mapNodes.Count > 0)
                                    {
                                        oldMap = true;
                                    }
                                }
                            }

                        }, () =>
                        {
                            waitCheck = 0;
                        });
                        while (waitCheck == 1)
                        {
                            yield return null;
                        }
                    }


                    // No valid old map: try the preloaded map first, and generate one here only
                    // when the preload is missing or rejected.
                    if (!oldMap)
                    {
                        if (!loadArenaMap_preload(nowWeekEnd))
                        {
                            Ex.log("预加载失败", Color.red, "");
                            // Generation clears the old map, builds the nodes and returns battle
                            // nodes grouped by identical data; the extra frame passes before the
                            // network query starts.
                            List<List<Ui_Arena_MapNode>> btNodes = genNewArenaMap();
                            yield return null;
                            // Blocks until every grouped node has an opponent; on failure the
                            // player retries or leaves, and leaving destroys the screen and stops
                            // this coroutine.
                            yield return coQueryBtNodes(btNodes);

                            // The map's day is stamped from server time before saving, and
                            // slowUpdate later counts down from this value.
                            Game_SaveLoad.rwArenaMapGenTicks = Game_SaveLoad.rTimeOnServer;
                            saveArenaMap();
                        }
                        
                    }
                }
                refreshMoveNodesHint();
            }
            else
            {
                // Map already in memory: any half-made selection is dropped, then the hints, the
                // default battle panel and the marker position are restored.
                _selectNode = null;
                refreshMoveNodesHint();
                refreshPanel();
                if (Ex.isNotNull(Game_SaveLoad.rwArenaMapStay))
                {
                    Ui_Arena_MapNode node = _mapNodes[Game_SaveLoad.rwArenaMapStay] as Ui_Arena_MapNode;
                    Ex_GameObject.to(_playerRect.gameObject, true);
                    _playerRect.anchoredPosition3D = node.rRect.anchoredPosition3D;
                }
                else
                {
                    Ex_GameObject.to(_playerRect.gameObject, false);
                }
            }

            // The 0.5 s realtime wait comes before the unlock that releases the lock taken in
            // reLoadArena.
            yield return Ex.waitAbs(0.5f);
            Game_GlbFunc.screenLock("", false);

            yield return guide_arena();
        }

        /// <summary>
        /// Uses a map prepared by preLoadArenaMap. It rejects the map when the string is empty or
        /// unparsable, when its week-end flag differs, when it has fewer than 5 nodes, or when its
        /// level differs from the current arena level. On success it rebuilds like loadArenaMap,
        /// stamps the current server time as the generation time and saves the result as the
        /// current map.
        /// </summary>
        private bool loadArenaMap_preload(bool weekEnd)
        {
            Ex.log("尝试读取预加载竞技场数据", Color.red, "");
            string dataStr = Game_SaveLoad.rwArenaMapData_PreLoad;
            // Cleared before any check, so a preload is consumed once even when it turns out to be
            // rejected.
            Game_SaveLoad.rwArenaMapData_PreLoad = "";
            if (Ex.isNull(dataStr))
            {
                return false;
            }

            ArenaMapSave save = JsonRW.loadStr<ArenaMapSave>(dataStr, true);
            if (save == null)
            {
                return false;
            }

            if (save.weekEnd != weekEnd)
            {
                return false;
            }

            // The threshold of 5 matches the guard in savePreLoadArenaMap and coPreloadBtNodes,
            // which do not save a preload with fewer nodes.
            if(save._saveNodesStr.Length < 5)
            {
                return false;
            }
            if(save._mapLv != Game_SaveLoad.rArenaLv)
            {
                return false;
            }

            SetBg(weekEnd);
            _weekEnd = weekEnd;
            _weekBuffs = save.weekEndBuffs;
            Game_SaveLoad.rwArenaMapStay = save._stayNodeId;
            Game_SaveLoad.rwArenaMapLv = save._mapLv;

            // Each saved node's type is the first token of its _nodeData, for example "battle 0 1
            // 2" gives "battle" and a string with no space is used whole; that type picks the
            // prefab, the clone goes under the scroll content and is keyed by its name after load.
            foreach (string nodeStr in save._saveNodesStr)
            {
                Ui_Arena_MapNodeSave nodeSave = JsonRW.loadStr<Ui_Arena_MapNodeSave>(nodeStr);
                int cutIndex = nodeSave._nodeData.IndexOf(' ');
                string nodeType = cutIndex < 0 ? nodeSave._nodeData : nodeSave._nodeData.Substring(0, cutIndex);
                GameObject cloneNode = Instantiate(Ex.find(_nodesPfb, val => val._key == nodeType).
                    _val.loaded, _scrollRect.content);
                Ui_Arena_MapNode node = cloneNode.GetComponent<Ui_Arena_MapNode>();
                node.load(nodeSave);
                node._ui = this;
                _mapNodes[cloneNode.name] = node;
            }

            _scrollRect.content.sizeDelta = new Vector2(save._totalW, save._totalH);
            Game_SaveLoad.rwArenaBuff = save._saveBuffStr;

            //重建角色位置
            if (Ex.isNotNull(Game_SaveLoad.rwArenaMapStay))
            {
                Ui_Arena_MapNode node = _mapNodes[Game_SaveLoad.rwArenaMapStay] as Ui_Arena_MapNode;
                Ex_GameObject.to(_playerRect.gameObject, true);
                _playerRect.anchoredPosition3D = node.rRect.anchoredPosition3D;
            }

            // The preload was saved with zero generation ticks, so the day of adoption becomes the
            // map's day here.
            Game_SaveLoad.rwArenaMapGenTicks = Game_SaveLoad.rTimeOnServer;

            // Links are drawn only after every node is in _mapNodes, because each edge looks up
            // its target node by name.
            refreshNodeLinks();

            saveArenaMap();
            return true;


        }

        /// <summary>
        /// Builds tomorrow's map hidden and sends one match request; saving happens later in that
        /// request's callback, while rwNeedPreReload is cleared straight away whatever the outcome.
        /// </summary>
        public void preLoadArenaMap()
        {
            List<List<Ui_Arena_MapNode>> btNodes = genPreloadArenaMap();
            coPreloadBtNodes(btNodes);

            Game_SaveLoad.rwNeedPreReload = false;
        }
        /// <summary>
        /// Content size of the preloaded map, kept for savePreLoadArenaMap because the hidden nodes
        /// do not resize the scroll content.
        /// </summary>
        float sizeX, sizeY;

        /// <summary>
        /// Prepares the next day's map in _mapNodes_preload and returns its nodes grouped for
        /// matching, leaving the visible map untouched.
        /// </summary>
        private List<List<Ui_Arena_MapNode>> genPreloadArenaMap()
        {
            string arenaId = Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv);
            Data_Arena dataArena = Data_Arena.getPfb(arenaId);
            if (dataArena == null)
            {
                throw new UnityException("no arena id: " + arenaId);
            }
            List<List<Ui_Arena_MapNode>> btNodes = new List<List<Ui_Arena_MapNode>>();
            List<Ui_Arena_MapNode> mapNodesNew = new List<Ui_Arena_MapNode>(64);

            // Any earlier preload still in memory is destroyed so the two sets of nodes never mix.
            if(_mapNodes_preload.Count > 0)
            {
                foreach (DictionaryEntry tmp in _mapNodes_preload)
                {
                    Ex_GameObject.safeDestory((tmp.Value as Ui_Arena_MapNode).gameObject);
                }

                _mapNodes_preload.Clear();
            }

            // The week-end flag is judged for the date one day ahead, because the preload is meant
            // for the next map day.
            DateTime preloadDate = Game_SaveLoad.rDateNow;
            preloadDate = preloadDate.AddDays(1);
            bool nowWeekEnd = IsWeekEnd(preloadDate);
            _preloadWeekEnd = nowWeekEnd;
            Ui_ArenaUtil.CreateMap(this, dataArena, _mapNodes_preload, mapNodesNew, nowWeekEnd);
            _preLoadweekBuffs.Clear();
            if (nowWeekEnd)
            {
                _preLoadweekBuffs = Ui_ArenaUtil.CreateWeekEndBuffs(dataArena);
            }

            sizeX = dataArena._totalW;
            // The same 100-unit extra height that genNewArenaMap adds, so an adopted preload
            // scrolls like a generated map.
            sizeY = dataArena._totalH + 100f;

            // Nodes with identical _nodeData share one group, and each group becomes one match
            // condition; groups keep the order of first appearance. Example: data A, B, A gives
            // [[A1, A3], [B2]].
            foreach (Ui_Arena_MapNode mapNode in mapNodesNew)
            {
                if (btNodes.Count == 0)
                {
                    List<Ui_Arena_MapNode> btNode = new List<Ui_Arena_MapNode>();
                    btNode.Add(mapNode);
                    btNodes.Add(btNode);
                    continue;
                }

                bool isNew = true;

                foreach (List<Ui_Arena_MapNode> list in btNodes)
                {
                    if (list[0]._nodeData == mapNode._nodeData)
                    {
                        list.Add(mapNode);
                        isNew = false;
                        break;
                    }
                }

                if (isNew)
                {
                    List<Ui_Arena_MapNode> btNode = new List<Ui_Arena_MapNode>();
                    btNode.Add(mapNode);
                    btNodes.Add(btNode);
                }
            }
            // Preload nodes sit under the live scroll content, so they are hidden to keep them off
            // screen.
            foreach (DictionaryEntry tmp in _mapNodes_preload)
            {
                Ex_GameObject.to((tmp.Value as Ui_Arena_MapNode).gameObject, false);
            }
            return btNodes;
        }

        /// <summary>
        /// Destroys every node and link and resets the saved arena progress (stay node, buffs, map
        /// data, in-arena flag). With isNewGen the map level is re-based on the current arena
        /// level.
        /// </summary>
        private void clearArenaMap(bool isNewGen = true)
        {
            // Objects are gathered first and the table is cleared before any destroy, so no
            // destroy happens while the Hashtable is being enumerated.
            LinkedList<GameObject> destroyList = new LinkedList<GameObject>();

            foreach (DictionaryEntry tmp in _mapNodes)
            {
                Ui_Arena_MapNode node = tmp.Value as Ui_Arena_MapNode;
                destroyList.AddLast(node.gameObject);
            }

            _mapNodes.Clear();

            using (LinkedList<GameObject>.Enumerator iter = destroyList.GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    Ex_GameObject.safeDestory(iter.Current);
                }
            }
            destroyList.Clear();

            foreach (DictionaryEntry tmp in _links)
            {
                tk2dTiledSprite node = tmp.Value as tk2dTiledSprite;
                destroyList.AddLast(node.gameObject);
            }

            _links.Clear();

            using (LinkedList<GameObject>.Enumerator iter = destroyList.GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    Ex_GameObject.safeDestory(iter.Current);
                }
            }
            destroyList.Clear();

            Game_SaveLoad.rwArenaMapStay = "";
            Game_SaveLoad.rwArenaBuff = "";
            Game_SaveLoad.rwArenaMapData = "";
            Game_SaveLoad.rwIsInArena = false;
            if (isNewGen)
            {
                Game_SaveLoad.rwArenaMapLv = Game_SaveLoad.rArenaLv;
            }

            // Hiding the marker keeps it from pointing at a destroyed node until a new stay node
            // is set.
            Ex_GameObject.to(_playerRect.gameObject, false);
        }

        /// <summary>
        /// Switches the main and top-bar backgrounds and the rule button between the week-end and
        /// normal looks; on a week-end map it also opens the rule popup once per local day.
        /// </summary>
        void SetBg(bool weekEnd)
        {
            if (weekEnd)
            {
                weekEndBgEffect.SetActive(true);
                weekEndBg.SetActive(true);
                normalBg.SetActive(false);
                topBarNormalBg.SetActive(false);
                topBarWeekEndBg.SetActive(true);

                weekEndRuleBtt.SetActive(true);
                // The last-shown time is compared with the local clock; when it is a different
                // day, or the stored value does not parse, the popup opens and today is recorded.
                var lastTime = DateUtil.ParseDateTimeOrZero(Game_SaveLoad.rwArenaLastShowWeekEndRuleTime);
                var nowTime = DateTime.Now;
                if (!DateUtil.IsSameDay(lastTime, nowTime))
                {
                    onBtnWeekEndRule();
                    Game_SaveLoad.rwArenaLastShowWeekEndRuleTime = DateUtil.FormateDateTime(nowTime);
                }
            }
            else
            {
                weekEndBg.SetActive(false);
                normalBg.SetActive(true);
                topBarNormalBg.SetActive(true);
                topBarWeekEndBg.SetActive(false);

                weekEndRuleBtt.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds the map from rwArenaMapData. It returns without creating nodes when the data is
        /// empty, unparsable or from the other week-end mode, and the caller detects this from an
        /// empty _mapNodes.
        /// </summary>
        private void loadArenaMap(bool weekEnd)
        {
            string dataStr = Game_SaveLoad.rwArenaMapData;
            if (Ex.isNull(dataStr))
            {
                return;
            }

            ArenaMapSave save = JsonRW.loadStr<ArenaMapSave>(dataStr);
            if (save == null)
            {
                return;
            }
            if (save.weekEnd != weekEnd)
            {
                return;
            }

            SetBg(weekEnd);
            _weekEnd = weekEnd;
            _weekBuffs = save.weekEndBuffs;
            Game_SaveLoad.rwArenaMapStay = save._stayNodeId;
            Game_SaveLoad.rwArenaMapLv = save._mapLv;

            foreach (string nodeStr in save._saveNodesStr)
            {
                Ui_Arena_MapNodeSave nodeSave = JsonRW.loadStr<Ui_Arena_MapNodeSave>(nodeStr);
                int cutIndex = nodeSave._nodeData.IndexOf(' ');
                string nodeType = cutIndex < 0 ? nodeSave._nodeData : nodeSave._nodeData.Substring(0, cutIndex);
                GameObject cloneNode = Instantiate(Ex.find(_nodesPfb, val => val._key == nodeType).
                    _val.loaded, _scrollRect.content);
                Ui_Arena_MapNode node = cloneNode.GetComponent<Ui_Arena_MapNode>();
                node.load(nodeSave);
                node._ui = this;
                _mapNodes[cloneNode.name] = node;
            }

            _scrollRect.content.sizeDelta = new Vector2(save._totalW, save._totalH);
            Game_SaveLoad.rwArenaBuff = save._saveBuffStr;

            //重建角色位置
            if (Ex.isNotNull(Game_SaveLoad.rwArenaMapStay) && _mapNodes.Contains(Game_SaveLoad.rwArenaMapStay))
            {
                Ui_Arena_MapNode node = _mapNodes[Game_SaveLoad.rwArenaMapStay] as Ui_Arena_MapNode;
                Ex_GameObject.to(_playerRect.gameObject, true);
                _playerRect.anchoredPosition3D = node.rRect.anchoredPosition3D;
            }

            // The saved generation ticks keep the countdown and the expiry check tied to the day
            // the map was first made.
            Game_SaveLoad.rwArenaMapGenTicks = save._genTimeTicks;

            refreshNodeLinks();

        }

        /// <summary>
        /// Serializes the current nodes, content size, stay node, buff string, map level,
        /// generation ticks and week-end buffs. It stores the JSON locally, sends it to the network
        /// slot with empty result callbacks, then writes the local save.
        /// </summary>
        private void saveArenaMap()
        {
            ArenaMapSave save = new ArenaMapSave();
            save.weekEnd = _weekEnd;
            if (_weekEnd)
            {
                save.weekEndBuffs.AddRange(_weekBuffs);
            }
            List<string> saveNodesStr = new List<string>(_mapNodes.Count);
            foreach (DictionaryEntry tmp in _mapNodes)
            {
                Ui_Arena_MapNode node = tmp.Value as Ui_Arena_MapNode;
                saveNodesStr.Add(node.save());
            }

            Vector2 totalSize = _scrollRect.content.sizeDelta;
            save._totalW = totalSize.x;
            save._totalH = totalSize.y;
            save._stayNodeId = Game_SaveLoad.rwArenaMapStay;
            save._saveBuffStr = Game_SaveLoad.rwArenaBuff;
            save._saveNodesStr = saveNodesStr.ToArray();
            save._mapLv = Game_SaveLoad.rwArenaMapLv;
            save._genTimeTicks = Game_SaveLoad.rwArenaMapGenTicks;

            string saveStr = JsonRW.saveStr(save);
            Game_SaveLoad.rwArenaMapData = saveStr;
            Ex_DataNetOp.setArenaMapData(Game_SaveLoad.rwNetSaveSlot, saveStr, () =>
            {
            }, () =>
            {
            }, false);
            Game_SaveLoad.save();

        }

        /// <summary>
        /// Requests one opponent per grouped battle node in a single call and retries until every
        /// node gets one, or until the player leaves through the error popup.
        /// </summary>
        IEnumerator coQueryBtNodes(List<List<Ui_Arena_MapNode>> btNodes)
        {
            List<ArenaMatchCondition> conditions = new List<ArenaMatchCondition>();
            foreach (List<Ui_Arena_MapNode> btNode in btNodes)
            {
                // Node data fields by position are type, bonus level, minimum level offset,
                // maximum level offset and comma tags; missing fields default to 0, 1, 1 and "".
                // Example: "battle 2 -1 3 a,b" with role level 20 gives min 19 (capped at the
                // player max level), max 23 and tags [a, b].
                string[] nodeData = btNode[0]._nodeData.Split(' ');
                int bonusLv = nodeData.getVal(1, 0);
                int minLv = nodeData.getVal(2, 1) + Game_SaveLoad.rwRoleLv;
                int maxLv = nodeData.getVal(3, 1) + Game_SaveLoad.rwRoleLv;
                string tags = nodeData.getVal(4, "");
                ArenaMatchCondition condition = new ArenaMatchCondition();
                // Arena level -1 is always sent, and count asks for as many opponents as there are
                // nodes in the group.
                condition.lv = -1;
                condition.count = btNode.Count;
                condition.minRoleLv = Ex.min(minLv, Vals.Inst.getPlayerMaxLv());
                condition.maxRoleLv = maxLv;
                if (Ex.isNotNull(tags))
                {
                    condition.tags = new List<string>(tags.Split(','));
                }
                conditions.Add(condition);
            }

            SetMatchEqLv(conditions);

            //获得对局 获取玩家失败时报错重试
            bool matchFailed = false;
            while (true)
            {
                matchFailed = false;
                int bWait = 0;
                // Results arrive as one flat list in condition order, and matchIndex walks groups
                // and then nodes in the same order. With group sizes 2 and 1, results 0 and 1 fill
                // the first group and result 2 fills the second.
                Ex_DataNetOp.getMatchPlayers(Game_SaveLoad.rwNetSaveSlot, conditions, resList =>
                {
                    int matchIndex = 0;
                    int matchCount = resList.Count;
                    for (int i = 0; i < btNodes.Count; i++)
                    {
                        for (int j = 0; j < btNodes[i].Count; j++)
                        {
                            // Too few results, or a null entry, marks the round as failed so the
                            // retry popup appears after the wait.
                            if (matchIndex >= matchCount)
                            {
                                Ex.log("数量不匹配！" + matchIndex + "/" + matchCount, Color.red, "");
                                matchFailed = true;
                                break;
                            }
                            ArenaMatchEntity match = resList[matchIndex];
                            Ui_Arena_MapNode node = btNodes[i][j];
                            if (match == null)
                            {
                                matchFailed = true;
                                break;
                            }
                            ArenaRoleInfo roleInfo = new ArenaRoleInfo();
                            roleInfo._id = match.id;
                            roleInfo._userId = match.userId;
                            roleInfo._roleName = match.userName;
                            roleInfo._arenaLv = match.lv;
                            roleInfo._arenaScore = match.score;
                            roleInfo._arenaTag = match.tag;
                            roleInfo._roleLv = match.roleLv;
                            // Opponent data is decompressed only when it carries a GZIP header,
                            // then passed through Check.CheckArenaData.
                            roleInfo._roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(match.data) 
                                                    ? SG_GZIP.Decompress(match.data) : match.data);
                            node._roleInfo = roleInfo;
                            node.refreshFrame();
                            matchIndex++;
                        }
                    }
                    // Extra results beyond the node count are only logged and do not fail the
                    // round.
                    if (matchIndex < matchCount)
                    {
                        Ex.log("数量不匹配！" + matchIndex + "/" + matchCount, Color.red, "");
                    }
                    bWait = 1;
                }, () =>
                {
                    bWait = -1;
                });

                while (bWait == 0)
                {
                    yield return null;
                }
                // Leaves the loop only when the request succeeded and every node got a valid
                // match; a transport failure (bWait -1) or a bad list shows the popup.
                if (!matchFailed && bWait != -1)
                {
                    break;
                }

                bool bRetry = false;
                // The message key tells a mismatched result apart from a failed request; the
                // second button destroys the screen, which stops this coroutine.
                Game_ExFunc.popMsgBox("error", matchFailed ? "error_msgBox_msg_matchPlayersError"
                                                            : "error_msgBox_msg_matchPlayersFailed", "retry", false,
                    () =>
                    {
                        bRetry = true;
                    }, () =>
                    {
                        ui_destroy();
                    }, 0, TextAnchor.UpperLeft);
                while (!bRetry)
                {
                    yield return null;
                }
                // A short realtime pause after Retry comes before the request is sent again.
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }

        /// <summary>
        /// Runs without yielding: it builds the same grouped conditions as coQueryBtNodes, sends a
        /// single match request, and the callbacks either save the preload or discard it,
        /// destroying the hidden nodes in both cases.
        /// </summary>
        void coPreloadBtNodes(List<List<Ui_Arena_MapNode>> btNodes)
        {
            List<ArenaMatchCondition> conditions = new List<ArenaMatchCondition>();
            foreach (List<Ui_Arena_MapNode> btNode in btNodes)
            {
                string[] nodeData = btNode[0]._nodeData.Split(' ');
                int bonusLv = nodeData.getVal(1, 0);
                int minLv = nodeData.getVal(2, 1) + Game_SaveLoad.rwRoleLv;
                int maxLv = nodeData.getVal(3, 1) + Game_SaveLoad.rwRoleLv;
                string tags = nodeData.getVal(4, "");
                ArenaMatchCondition condition = new ArenaMatchCondition();
                condition.lv = -1;
                condition.count = btNode.Count;
                condition.minRoleLv = Ex.min(minLv, Vals.Inst.getPlayerMaxLv());
                condition.maxRoleLv = maxLv;
                if (Ex.isNotNull(tags))
                {
                    condition.tags = new List<string>(tags.Split(','));
                }
                conditions.Add(condition);
            }

            SetMatchEqLv(conditions);
            string serverName = Ex_DataNetOp.getServerName();
            // Server hour of day from zone-free ticks, for example 49.5 total hours gives 1; it is
            // sent with the server name as an analytics event.
            int serverHour = (int)(TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServerNoZone).TotalHours % 24.0);
            Game_ExFunc.sendGa("Server", "preLoadArenaMap", serverName, serverHour.ToString());
            Ex_DataNetOp.getMatchPlayers(Game_SaveLoad.rwNetSaveSlot, conditions, resList =>
            {
                // With fewer than 5 hidden nodes there is nothing worth saving, so the callback
                // returns and leaves the nodes as they are.
                if(_mapNodes_preload.Count < 5)//若没有节点 则预加载失败
                {
                    return;
                }
                int matchIndex = 0;
                int matchCount = resList.Count;
                for (int i = 0; i < btNodes.Count; i++)
                {
                    for (int j = 0; j < btNodes[i].Count; j++)
                    {
                        // Unlike the foreground query there is no retry: a short list or a null
                        // entry just stops filling the current group.
                        if (matchIndex >= matchCount)
                        {
                            Ex.log("数量不匹配！" + matchIndex + "/" + matchCount, Color.red, "");
                            break;
                        }
                        ArenaMatchEntity match = resList[matchIndex];
                        Ui_Arena_MapNode node = btNodes[i][j];
                        if (match == null)
                        {
                            break ;
                        }
                        ArenaRoleInfo roleInfo = new ArenaRoleInfo();
                        roleInfo._id = match.id;
                        roleInfo._userId = match.userId;
                        roleInfo._roleName = match.userName;
                        roleInfo._arenaLv = match.lv;
                        roleInfo._arenaScore = match.score;
                        roleInfo._arenaTag = match.tag;
                        roleInfo._roleLv = match.roleLv;
                        roleInfo._roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(match.data)
                                                ? SG_GZIP.Decompress(match.data) : match.data);
                        node._roleInfo = roleInfo;
                        node.refreshFrame();
                        matchIndex++;
                    }
                }

                // The preload is saved only when matchIndex reached matchCount, that is when no
                // returned result was left over.
                if (matchIndex < matchCount)
                {
                    Ex.log("数量不匹配！" + matchIndex + "/" + matchCount, Color.red, "");
                }
                else
                {
                    savePreLoadArenaMap();
                }

                // After serialization only the saved string is needed, so the hidden nodes are
                // destroyed.
                foreach (DictionaryEntry tmp in _mapNodes_preload)
                {
                    Ex_GameObject.safeDestory((tmp.Value as Ui_Arena_MapNode).gameObject);
                }

                _mapNodes_preload.Clear();
            }, () =>
            {
                foreach (DictionaryEntry tmp in _mapNodes_preload)
                {
                    Ex_GameObject.safeDestory((tmp.Value as Ui_Arena_MapNode).gameObject);
                }

                _mapNodes_preload.Clear();
            });

        }

        /// <summary>
        /// Writes the hidden map as the preload string. Generation ticks are saved as 0 so that
        /// loadArenaMap_preload stamps the real adoption time, and the preload time is recorded
        /// from server time.
        /// </summary>
        private void savePreLoadArenaMap()
        {
            //防止preload的时候失败了 保存空数据
            if(_mapNodes_preload.Count < 5)
            {
                return;
            }

            List<string> saveNodesStr = new List<string>(_mapNodes_preload.Count);
            foreach (DictionaryEntry tmp in _mapNodes_preload)
            {
                Ui_Arena_MapNode node = tmp.Value as Ui_Arena_MapNode;
                saveNodesStr.Add(node.save());
            }

            ArenaMapSave save = new ArenaMapSave();
            save.weekEnd = _preloadWeekEnd;
            if (_preloadWeekEnd)
            {
                save.weekEndBuffs.AddRange(_preLoadweekBuffs);
            }
            save._totalW = sizeX;
            save._totalH = sizeY;
            save._saveNodesStr = saveNodesStr.ToArray();
            save._mapLv = Game_SaveLoad.rwArenaMapLv;
            save._genTimeTicks = 0L;

            Game_SaveLoad.rwArenaMapData_PreLoad = JsonRW.saveStr(save, true);
            Game_SaveLoad.rwLastPreLoadTime = Game_SaveLoad.rTimeOnServer;
        }

        private void failedMatch()
        {
            throw new UnityException("lack of players to match");
        }

        /// <summary>
        /// Clears the current map, picks arena data for the saved map level, creates the nodes in
        /// _mapNodes and draws their links, then returns the new nodes grouped by identical
        /// _nodeData for matching. It throws when the arena id has no data.
        /// </summary>
        private List<List<Ui_Arena_MapNode>> genNewArenaMap()
        {
            clearArenaMap();
            string arenaId = Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv);
            Data_Arena dataArena = Data_Arena.getPfb(arenaId);
            if (dataArena == null)
            {
                throw new UnityException("no arena id: " + arenaId);
            }
            List<List<Ui_Arena_MapNode>> btNodes = new List<List<Ui_Arena_MapNode>>();
            List<Ui_Arena_MapNode> mapNodesNew = new List<Ui_Arena_MapNode>(64);

            // A forced week-end applies to this generation only and is cleared at once.
            bool nowWeekEnd = IsWeekEnd(Game_SaveLoad.rDateNow);
            if (_forceWeekEnd)
            {
                nowWeekEnd = true;
                _forceWeekEnd = false;
            }
            _weekEnd = nowWeekEnd;
            SetBg(nowWeekEnd);
            // CreateMap adds nodes both to _mapNodes and to mapNodesNew; only the nodes in
            // mapNodesNew are grouped and sent for matching.
            Ui_ArenaUtil.CreateMap(this, dataArena, _mapNodes, mapNodesNew, nowWeekEnd);
            _weekBuffs.Clear();
            if (nowWeekEnd)
            {
                _weekBuffs = Ui_ArenaUtil.CreateWeekEndBuffs(dataArena);
            }

            _scrollRect.content.sizeDelta = new Vector2(dataArena._totalW, dataArena._totalH + 100f);
            refreshNodeLinks();

            foreach (Ui_Arena_MapNode mapNode in mapNodesNew)
            {
                if (btNodes.Count == 0)
                {
                    List<Ui_Arena_MapNode> btNode = new List<Ui_Arena_MapNode>();
                    btNode.Add(mapNode);
                    btNodes.Add(btNode);
                    continue;
                }

                bool isNew = true;

                foreach (List<Ui_Arena_MapNode> list in btNodes)
                {
                    if (list[0]._nodeData == mapNode._nodeData)
                    {
                        list.Add(mapNode);
                        isNew = false;
                        break;
                    }
                }

                if (isNew)
                {
                    List<Ui_Arena_MapNode> btNode = new List<Ui_Arena_MapNode>();
                    btNode.Add(mapNode);
                    btNodes.Add(btNode);
                }
            }
            return btNodes;
        }

        /// <summary>
        /// Ensures one line sprite per directed edge and recolors all of them. A new line starts at
        /// the source node, its length is the distance to the target and it is rotated by atan2;
        /// for an offset of (0, 100) it is 100 long at 90 degrees.
        /// </summary>
        private void refreshNodeLinks()
        {
            foreach (DictionaryEntry tmp in _mapNodes)
            {
                Ui_Arena_MapNode node = tmp.Value as Ui_Arena_MapNode;
                foreach (string next in node._nextNodeList)
                {
                    Ui_Arena_MapNode nextNode = _mapNodes[next] as Ui_Arena_MapNode;
                    string linkId = string.Format("{0}_{1}", node.name, nextNode.name);
                    tk2dTiledSprite link = _links[linkId] as tk2dTiledSprite;
                    if (link == null)
                    {
                        GameObject go = Instantiate(_nodeLinkPfb.loaded, _scrollRect.content);
                        RectTransform rect = go.transform as RectTransform;
                        rect.localScale = Vector3.one;
                        rect.anchoredPosition3D = node.rRect.anchoredPosition3D;
                        Vector3 nodeVec = nextNode.rRect.localPosition - node.rRect.localPosition;
                        float dis = nodeVec.magnitude;
                        link = go.GetComponent<tk2dTiledSprite>();
                        link.dimensions = new Vector2(dis, link.dimensions.y);
                        float deg = Mathf.Atan2(nodeVec.y, nodeVec.x) * Mathf.Rad2Deg;
                        rect.localRotation = Quaternion.Euler(0, 0, deg);
                        _links[linkId] = link;
                    }

                    // An end counts as done when it is complete or holds a chosen buff (_buffId 0
                    // or more); only links with both ends done get the complete color.
                    if (node.rwState == eMapNodeState.complete || node._buffId >= 0)
                    {
                        if (nextNode.rwState == eMapNodeState.complete || nextNode._buffId >= 0)
                        {
                            link.color = _colorLinkComplete;
                            continue;
                        }
                    }
                    link.color = _colorLink;
                }
            }
        }

        /// <summary>
        /// Recomputes which nodes glow as move targets. With no valid stay node the stay id is
        /// cleared and every normal entry node (name containing "L_0") is hinted; otherwise the
        /// normal successors of the stay node are hinted.
        /// </summary>
        private void refreshMoveNodesHint()
        {
            foreach (DictionaryEntry tmp in _mapNodes)
            {
                (tmp.Value as Ui_Arena_MapNode).showHint(false);
            }

            string stayNodeId = Game_SaveLoad.rwArenaMapStay;
            if (Ex.isNull(stayNodeId) || !_mapNodes.ContainsKey(stayNodeId))
            {
                Game_SaveLoad.rwArenaMapStay = null;
                foreach (DictionaryEntry tmp in _mapNodes)
                {
                    Ui_Arena_MapNode node = tmp.Value as Ui_Arena_MapNode;
                    if (node.name.Contains("L_0"))
                    {
                        if (node.rwState == eMapNodeState.normal)
                        {
                            node.showHint(true);
                        }
                    }
                }
            }
            else
            {
                Ui_Arena_MapNode node = _mapNodes[stayNodeId] as Ui_Arena_MapNode;
                foreach (string nextNodeId in node._nextNodeList)
                {
                    Ui_Arena_MapNode nextNode = _mapNodes[nextNodeId] as Ui_Arena_MapNode;
                    if (nextNode.rwState == eMapNodeState.normal)
                    {
                        nextNode.showHint(true);
                    }
                }
                if (_resetPos)
                {
                    // On the first call with a stay node, the content scrolls so that node sits
                    // 256 units below the top; a node at y 1000 gives a content y of -744.
                    _scrollRect.content.anchoredPosition = Vector3.down * (node.rRect.anchoredPosition.y - 256);
                }
                _resetPos = false;
            }
        }

        /// <summary>
        /// Places a new node from the prefab between two nodes: y and z follow the plain
        /// interpolation, while x uses the rate remapped by one of the two curves. Example: rate
        /// 0.5 mapped to 0.8 puts y halfway and x 80% of the way toward the target.
        /// </summary>
        private Ui_Arena_MapNode genPathNode(RefGameObject pfbNode, Ui_Arena_MapNode from
                , Ui_Arena_MapNode to, float lerpRate, bool xOffsetNormal)
        {
            Vector3 fromPos = from.rRect.anchoredPosition3D;
            Vector3 toPos = to.rRect.anchoredPosition3D;
            Vector3 newPos = Vector3.Lerp(fromPos, toPos, lerpRate);
            lerpRate = xOffsetNormal ? _xOffsetCurve.Evaluate(lerpRate) : _xOffsetCurve_1.Evaluate(lerpRate);
            newPos.x = Mathf.Lerp(fromPos.x, toPos.x, lerpRate);
            GameObject go = Instantiate(pfbNode.loaded, _scrollRect.content);
            Ui_Arena_MapNode newNode = go.GetComponent<Ui_Arena_MapNode>();
            newNode._ui = this;
            RectTransform rect = newNode.rRect;
            rect.anchoredPosition3D = newPos;
            rect.localScale = Vector3.one;
            rect.localEulerAngles = Vector3.zero;
            return newNode;
        }
        #endregion

        #region 界面操作

        /// <summary>
        /// Runs the daily reset and hides every action button. After the first enable it also
        /// refreshes the score, opens the default battle panel, starts map loading and the
        /// countdown, and sets the player's name, frame and head.
        /// </summary>
        void OnEnable()
        {
            Game_SaveLoad.checkDailyReset();

            foreach (GameObject go in _btnGo)
            {
                Ex_GameObject.to(go, false);
            }
            foreach (GameObject go in _btnChanges)
            {
                Ex_GameObject.to(go, false);
            }
            if (_firstInit)
            {
                _firstInit = false;
                return;
            }
            refreshScoreLv();
            _curPanelRef = Ex.find(_panelRefList, val => val._key == _typeBattle);
            Glb.glbInst(_curPanelRef._val.loaded).GetComponent<Ui_Generic>().exInit();

            StartCoroutine(coInitArenaMap());
            Ex.textSet(_timeLeft, "");

            Ex.textSet(_playerName, Game_SaveLoad.rwRoleName);

            // The frame index is the arena level clamped to the last frame name, so levels beyond
            // the list reuse the last frame.
            string roleFrame = Vals.Inst._arenaLvFrameName[Ex.min(Game_SaveLoad.rArenaLv, Vals.Inst._arenaLvFrameName.Length - 1)];
            _playerFrame.SetSprite(roleFrame);

            UpdateHead();

            StartCoroutine(coTimeUpdate());
        }

        void OnTopNavBtnClick()
        {
            Ex_GameObject.to(gameObject, false);
        }

        /// <summary>
        /// Releases the spawned panel, turns a pending selection back to normal and stops all
        /// coroutines, including map loading, the countdown and any role reload. The map nodes stay
        /// alive for the next enable.
        /// </summary>
        void OnDisable()
        {
            if (_curPanelRef != null)
            {
                Glb.glbInstDel(_curPanelRef._val.loaded);
                _curPanelRef = null;
            }
            if (_selectNode != null)
            {
                if (_selectNode.rwState == eMapNodeState.select)
                {
                    _selectNode.rwState = eMapNodeState.normal;
                }
                _selectNode = null;
            }
            StopAllCoroutines();
        }

        /// <summary>
        /// Calls slowUpdate about once per second using unscaled time, so the countdown keeps
        /// running even when ui_destroy has set the time scale near zero.
        /// </summary>
        IEnumerator coTimeUpdate()
        {
            float timeStamp = 0.0f;
            while (true)
            {
                if (timeStamp > 0.0f)
                {
                    timeStamp -= Time.unscaledDeltaTime;
                    yield return null;
                    continue;
                }

                timeStamp = 1.0f;
                slowUpdate();

                yield return null;
            }
        }

        /// <summary>
        /// Shows the time left until the end of the map's generation day and reloads the screen
        /// once it has passed. Example: generated at 10.3 days of ticks, the boundary is day 11; at
        /// 10.9 days the label shows 02:24:00.
        /// </summary>
        void slowUpdate()
        {
            // Zero ticks means no map day is known yet, so no countdown is shown.
            if (Game_SaveLoad.rwArenaMapGenTicks == 0)
            {
                return;
            }
            TimeSpan mapTime = TimeSpan.FromTicks(Game_SaveLoad.rwArenaMapGenTicks);
            TimeSpan mapNextTime = TimeSpan.FromDays((int)mapTime.TotalDays + 1);
            TimeSpan now = Game_SaveLoad.rDateOnServer;
            double difSec = mapNextTime.TotalSeconds - now.TotalSeconds;
            TimeSpan difTime = TimeSpan.FromSeconds(difSec);
            Ex.textSet(_timeLeft, string.Format("{0:#00}:{1:#00}:{2:#00}", (int)difTime.TotalHours,
                difTime.Minutes, difTime.Seconds));
            // Once past the boundary, the daily reset runs and the reload is held back while the
            // screen is locked; since this runs every second, the reload happens as soon as the
            // lock is released.
            if (difSec < 0.0)
            {
                Game_SaveLoad.checkDailyReset();
                if (!Game_GlbFunc.isScreenLocked())
                {
                    reLoadArena();
                }
            }
        }

        /// <summary>
        /// Clears the generation ticks and reopens the screen.
        /// </summary>
        void Reload()
        {
            Game_SaveLoad.rwArenaMapGenTicks = 0;
            reLoadArena();
        }

        /// <summary>
        /// Same as Reload, but the next generated map is forced to be a week-end map.
        /// </summary>
        void ReloadWeekEnd()
        {
            Game_SaveLoad.rwArenaMapGenTicks = 0;
            _forceWeekEnd = true;
            reLoadArena();
        }

        /// <summary>
        /// Hides this screen (which runs OnDisable), clears the equipment cache and shows a lock
        /// message keyed by arena level. The lock's callback re-enables the arena instance, whose
        /// OnEnable loads the map and releases the lock.
        /// </summary>
        private void reLoadArena()
        {
            Ex.log("reload arena", Color.red, "");
            Ex_GameObject.to(gameObject, false);
            Game_ItemEquip_Save.clearCache();
            Game_GlbFunc.screenLock(string.Format("ui_arena_msgGenMap{0}", Game_SaveLoad.rArenaLv), true, eScreenLock.msgBlink
                , "uiFx_arenaLoading", () =>
                {
                    Ex_GameObject.to(Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded), true);
                });
        }

        /// <summary>
        /// Stops everything, unlocks the screen and hides the arena. When no game-mode screen
        /// exists yet, it spawns one and drops the time scale, music volume and tween time scale;
        /// otherwise it just reactivates the existing one.
        /// </summary>
        public override void ui_destroy()
        {
            StopAllCoroutines();

            Game_GlbFunc.screenLock("", false);
            Ex_GameObject.to(gameObject, false);
            Game_ItemEquip_Save.clearCache();
            if (!Glb<Ui_GameMode>.hasInst)
            {
                Glb.glbInst(Vals.Inst._ui_refs._uiGameMode.loaded).gameObject.SetActive(true);
                Game_ExFunc.timeScaleSet(0.0001f);
                Ex.fmod_volume("bgm", 0.5f);
                DOTween.timeScale = 0f;
                return;
            }
            Glb<Ui_GameMode>.Inst.gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows the score, the level icon (falling back to icon 0 when the level has none) and the
        /// progress toward the next threshold. Example: thresholds [100, 300] at level 1 with score
        /// 200 fill (200-100)/(300-100) = 0.5; level 0 starts from 0, and the top level shows a
        /// full bar.
        /// </summary>
        void refreshScoreLv()
        {
            int score = Game_SaveLoad.rwArenaScore;
            Ex.textSet(_arenaScore, score.ToString());
            int newLv = Vals.Inst.getArenaLv(score);
            _icArenaLv.sprite = Ex.getVal(Vals.Inst._arenaLvIcon, newLv, Vals.Inst._arenaLvIcon[0]);
            if (newLv == Vals.Inst.getArenaLvMax())
            {
                _arenaScoreBar.fillAmount = 1.0f;
            }
            else
            {
                ObscuredInt leftVal = newLv > 0? Vals.Inst._exVals._arenaLv[newLv - 1] : 0;
                ObscuredInt rightVal = Vals.Inst._exVals._arenaLv[newLv];
                float fillAmount = (score - leftVal) / (float)(rightVal - leftVal);
                _arenaScoreBar.fillAmount = fillAmount;
            }
        }

        /// <summary>
        /// Node picked by the last click; its state is select until the player acts on it or picks
        /// another node.
        /// </summary>
        Ui_Arena_MapNode _selectNode;
        /// <summary>
        /// Non-null while move animates the marker; clicks are ignored until it finishes.
        /// </summary>
        IEnumerator _coMove = null;

        /// <summary>
        /// Selects a clickable node. It ignores clicks during a move, on nodes not in the normal
        /// state and on the node already selected; it returns the old selection to normal, then
        /// refreshes the hints and the panel.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData, Ui_Arena_MapNode sender)
        {
            if (_coMove != null)
            {
                return;
            }

            //非可选节点
            if (sender.rwState != eMapNodeState.normal)
            {
                return;
            }

            //选中相同节点
            if (_selectNode == sender)
            {
                return;
            }

            //重置旧选中节点
            if (_selectNode != null && _selectNode.rwState == eMapNodeState.select)
            {
                _selectNode.rwState = eMapNodeState.normal;
            }

            //选择新节点
            _selectNode = sender;
            _selectNode.rwState = eMapNodeState.select;
            refreshMoveNodesHint();
            refreshPanel();
        }

        /// <summary>
        /// Shows the panel for the selected node, or the default battle panel when nothing is
        /// selected, then shows the go and refresh buttons only when the node can be reached from
        /// the stay node.
        /// </summary>
        void refreshPanel()
        {
            weekEndBgEffect.SetActive(true);

            if (_selectNode == null)
            {
                if (gameObject.activeSelf)
                {
                    _curPanelRef = Ex.find(_panelRefList, val => val._key == _typeBattle);
                    Glb.glbInst(_curPanelRef._val.loaded).GetComponent<Ui_Generic>().exInit();
                }
                return;
            }
            string[] nodeData = _selectNode._nodeData.Split(' ');
            string nodeType = nodeData[0];
            KeyRefGameObj newRef = Ex.find(_panelRefList, val => val._key == nodeType);
            // A different type releases the old panel instance before the new one is spawned; when
            // the type has no panel the reference simply becomes null.
            if (newRef != _curPanelRef)
            {
                if (_curPanelRef != null)
                {
                    Glb.glbInstDel(_curPanelRef._val.loaded);
                }
                _curPanelRef = newRef;
            }
            if (newRef != null)
            {
                GameObject go = Glb.glbInst(_curPanelRef._val.loaded);
                Ui_Generic panel = go.GetComponent<Ui_Generic>();
                switch (nodeType)
                {
                    case _typeNpc:
                        panel = go.GetComponent<Ui_Arena_PanelNpc>();
                        panel.exInit(nodeData[1]);
                        break;
                    case _typeBattle:
                        // A battle node without an opponent starts a role reload and returns;
                        // after a successful reload, doReloadRole calls this method again.
                        if (_selectNode._roleInfo == null)
                        {
                            StartCoroutine(doReloadRole());
                            return;
                        }
                        panel.exInit(_selectNode._roleInfo);
                        break;
                    case _typeBuff:
                        bool newNode = false;
                        if (isNewNode())
                        {
                            newNode = true;
                        }
                        panel.exInit(nodeData);
                        // The buff panel reports the chosen index, and the buff name is
                        // nodeData[index + 1]. Example: "buff a b c" with index 1 gives "b". The
                        // node and stay id are saved before the tip and the marker move.
                        go.GetComponent<Ui_Arena_PanelBuff>().initState(-1, _selectNode._buffId, newBuffId =>
                            {
                                _selectNode._isComplete = true;
                                string fromNode = Game_SaveLoad.rwArenaMapStay;
                                Game_SaveLoad.rwArenaMapStay = _selectNode.name;
                                _selectNode._buffId = newBuffId;
                                saveArenaMap();
                                Game_RoleBuff buff = Game_RoleBuff.getPfb(nodeData[newBuffId + 1]);
                                // A missing buff prefab or component skips the tip and the move,
                                // although the choice has already been saved.
                                if (buff == null)
                                {
                                    return;
                                }
                                Game_RoleBuff buffCmp = buff.GetComponent<Game_RoleBuff>();
                                if (buffCmp == null)
                                {
                                    return;
                                }
                                Ex.showTip(string.Format(Ex.local("tip_get"), Ex.local(buffCmp.rGameName)), Color.yellow);

                                move(fromNode, Game_SaveLoad.rwArenaMapStay, () =>
                                    {
                                        refreshMoveNodesHint();
                                        refreshPanel();
                                        refreshNodeLinks();
                                        GameObject fxGo = Instantiate(_fxGetBuff.loaded, _selectNode.rRect.parent);
                                        fxGo.transform.position = _selectNode.rRect.position;
                                    });
                            }, newNode);

                        break;
                    case _typeGift:
                        panel.exInit(_selectNode._nodeData);
                        break;
                }
            }

            foreach (GameObject go in _btnGo)
            {
                Ex_GameObject.to(go, false);
            }
            foreach (GameObject go in _btnChanges)
            {
                Ex_GameObject.to(go, false);
            }
            // Buttons stay hidden for nodes that cannot be reached from the current stay node.
            if (!isNewNode())
            {
                return;
            }
            string btnName = "btn_" + nodeType;
            if (nodeType == _typeNpc)
            {
                btnName = "btn_battle";
            }
            // Buff nodes get no go button because the choice is made inside the buff panel's
            // callback.
            if (nodeType != _typeBuff)
            {
                Ex_GameObject.to(Ex.find(_btnGo, val => val.name == btnName), true);
            }
            if (nodeType == _typeBattle)
            {
                // Once free refreshes are used up, the paid price is shown, for example costs [10,
                // 20, 50] after 5 changes give 50; button 0 shows when gems cover the price,
                // button 1 when they do not.
                if (Game_SaveLoad.rwArenaFreeRefreshCount >= Vals.Inst._exVals._arenaFreeRefreshCount)
                {
                    DInt cost = _changeCosts[Ex.min(Game_SaveLoad.rwChangeArenaRoleTimes, _changeCosts.Length - 1)];

                    if (cost > Game_SaveLoad.rwGem)
                    {
                        Ex_GameObject.to(_btnChanges[0], false);
                        Ex_GameObject.to(_btnChanges[1], true);
                        Ex.textSet(_btnChanges[1].transform.Find("Text_cost").GetComponent<Text>(),
                            cost.ToString(), LangPack.rFontL);
                    }
                    else
                    {
                        Ex_GameObject.to(_btnChanges[0], true);
                        Ex_GameObject.to(_btnChanges[1], false);
                        Ex.textSet(_btnChanges[0].transform.Find("Text_cost").GetComponent<Text>(),
                            cost.ToString(), LangPack.rFontL);
                    }
                    Ex_GameObject.to(_btnChanges[2], false);
                }
                else
                {
                    Ex_GameObject.to(_btnChanges[0], false);
                    Ex_GameObject.to(_btnChanges[1], false);
                    Ex_GameObject.to(_btnChanges[2], true);
                    // While free refreshes remain, button 2 shows the remaining and total counts.
                    Ex.textSet(_btnChanges[2].transform.Find("Text_cost").GetComponent<Text>(),
                        string.Format(Ex.local("ui_arena_freeRefreshCount"),
                        Vals.Inst._exVals._arenaFreeRefreshCount - Game_SaveLoad.rwArenaFreeRefreshCount,
                        Vals.Inst._exVals._arenaFreeRefreshCount));
                }
            }
            else if (nodeType == _typeNpc)
            {
                _btnChanges[3].SetActive(true);
            }

        }

        /// <summary>
        /// Moves the marker to the selected npc node without a battle, marks it complete, clears
        /// the selection and panel, then stores it as the stay node and saves. The screen stays
        /// locked during the move.
        /// </summary>
        public void JumpNpc()
        {
            PlayerPrefs.Save();
            string targetNodeId = _selectNode.name;
            Ui_Arena_MapNode toNode = _selectNode;
            string fromNodeId = Game_SaveLoad.rwArenaMapStay;
            Game_GlbFunc.screenLock("", true, eScreenLock.none);

            move(fromNodeId, _selectNode.name, () =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.none);
                foreach (GameObject go in _btnGo)
                {
                    Ex_GameObject.to(go, false);
                }
                foreach (GameObject go in _btnChanges)
                {
                    Ex_GameObject.to(go, false);
                }
                GameObject fxGo = Instantiate(_fxToBattle.loaded, toNode.rRect.parent);
                fxGo.transform.position = toNode.rRect.position;

                toNode._isComplete = true;
                toNode.rwState = eMapNodeState.complete;
                _selectNode = null;
                if (_curPanelRef != null)
                {
                    Glb.glbInstDel(_curPanelRef._val.loaded);
                }
                _curPanelRef = null;
                refreshMoveNodesHint();
                refreshPanel();
                refreshNodeLinks();
                Game_SaveLoad.rwArenaMapStay = targetNodeId;
                saveArenaMap();
            });
        }

        /// <summary>
        /// True when the selected node can be reached: it must be an entry node ("L_0" in its name)
        /// when there is no stay node, or a successor of the stay node.
        /// </summary>
        private bool isNewNode()
        {
            //标记新节点
            string nowNodeId = Game_SaveLoad.rwArenaMapStay;
            if (Ex.isNull(nowNodeId))
            {
                if (!_selectNode.name.Contains("L_0"))
                {
                    return false;
                }
            }
            else
            {
                Ui_Arena_MapNode nowNode = _mapNodes[nowNodeId] as Ui_Arena_MapNode;
                if (!nowNode._nextNodeList.Contains(_selectNode.name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Leaves the map for the arena battle level. It restores normal time, music and tween
        /// speed, stops monsters and the player's action and AI, disables battle touch, and passes
        /// the win callback, node data, week-end flag and opponent in a table.
        /// </summary>
        private void enterArenaBattle(Ui_Arena_MapNode toNode, Action onBattleWin)
        {
            Ex_GameObject.to(gameObject, false);
            Game_ItemEquip_Save.clearCache();

            Game_ExFunc.timeScaleSet(1.0f);
            Ex.fmod_volume("bgm", 1.0f);
            DOTween.timeScale = 1f;
            Game_GlbRtData._gStopLootTimeCost = false;
            Game_GlbRtData._gStopCalDamage = true;

            Ui_GameMode.onDestroy();
            GameRolesManager.killAllMon();
            Game_Role role = Game_Level.rwInst.rPlayer;
            role.actionStop();
            role.changeAni("", true, true);
            if (role.rAi != null)
            {
                role.rAi.to(false);
            }
            Glb<Ui_Battle>.Inst.wCanTouch = false;

            Hashtable ht = new Hashtable(32);
            ht["onBattleWin"] = onBattleWin;
            ht["nodeData"] = toNode._nodeData;
            ht["weekEnd"] = _weekEnd;
            string[] nodeData = toNode._nodeData.Split(' ');
            // Npc opponents come from the arena's week-end role list rather than a match; the
            // index wraps, so "npc 7" with 3 roles picks role 1.
            if (nodeData[0] == _typeNpc)
            {
                int npcIndex = int.Parse(nodeData[1]);
                Data_Arena dataArena = Data_Arena.getPfb(Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv));
                npcIndex = npcIndex % dataArena._weekEnd._roles.Count;
                ArenaWeekEndRole weekEndRole = dataArena._weekEnd._roles[npcIndex];
                ArenaRoleInfo roleInfo = new ArenaRoleInfo();
                roleInfo._roleName = Ex.local(weekEndRole._name);
                roleInfo._roleLv = weekEndRole._lv;
                roleInfo._roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(weekEndRole._data)
                                        ? SG_GZIP.Decompress(weekEndRole._data) : weekEndRole._data);
                ht["vsRole"] = roleInfo;
            }
            else
            {
                ht["vsRole"] = toNode._roleInfo;
            }
            if (_weekEnd)
            {
                ht["weekEndBuffs"] = _weekBuffs;
            }
            Game_Level.changeToLevel(Data_Level._null, true, eGame_Level_Change.blackScreenArena, "Game_Level_Arena", ht);
        }

        /// <summary>
        /// Acts on the selected node. Battle and npc nodes move the marker and then start a battle,
        /// while buff and gift nodes are completed, saved and animated on the spot. Buttons,
        /// tutorial and panel are cleared first.
        /// </summary>
        public void ui_btnGo()
        {
            Ui_Arena_MapNode toNode = _selectNode;
            foreach (GameObject go in _btnGo)
            {
                Ex_GameObject.to(go, false);
            }
            foreach (GameObject go in _btnChanges)
            {
                Ex_GameObject.to(go, false);
            }
            string oldStayNodeId = Game_SaveLoad.rwArenaMapStay;
            if (Game_Level.rwInst.rGuideMan)
            {
                Game_Level.rwInst.rGuideMan.del();
            }
            string nodeType = _selectNode._nodeData.Split(' ')[0];
            _selectNode.rwState = eMapNodeState.normal;
            if (_curPanelRef != null)
            {
                Glb.glbInstDel(_curPanelRef._val.loaded);
            }
            weekEndBgEffect.SetActive(false);

            //战斗 神秘npc
            if (nodeType == _typeBattle || nodeType == _typeNpc)
            {
                // The buff string is rebuilt from completed buff nodes so the battle reads the
                // current choices.
                refreshBuffs();
                string targetNodeId = _selectNode.name;
                bool isNpc = false;
                if (nodeType == _typeNpc)
                {
                    isNpc = true;
                }
                // Runs after a won battle. The check against this being null skips the update when
                // the arena object has been destroyed meanwhile. Otherwise it completes the node,
                // saves the stay node, then adds the win score (the npc score for npc nodes) and
                // reports achievements, tasks and any arena level change.
                Action onBattleWin = () =>
                {
                    if (this == null)
                    {
                        return;
                    }
                    toNode._isComplete = true;
                    toNode.rwState = eMapNodeState.complete;
                    refreshMoveNodesHint();
                    refreshPanel();
                    refreshNodeLinks();
                    Game_SaveLoad.rwArenaMapStay = targetNodeId;
                    saveArenaMap();
                    int preArenaLv = Game_SaveLoad.rArenaLv;
                    int addScore = Vals.Inst._exVals._arenaWinScore;
                    if (isNpc)
                        addScore = Data_Arena.getPfb(Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv))._weekEnd._npcWinScore;
                    Game_SaveLoad.rwArenaScore += addScore;
                    Game_GlbFunc.saveArenaData_lvScore();
                    Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.ArenaScoreCnt, addScore);
                    Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.ArenaWinCnt, 1);
                    Vals_Task.Inst.CheckArena();
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.arenaRank, Game_SaveLoad.rArenaLv, -1, 1);
                    if (preArenaLv != Game_SaveLoad.rArenaLv)
                    {
                        Game_ExFunc.sendYbEventStatistics("unlockStage", Game_SaveLoad.rArenaLv.ToString());
                    }
                };
                // The in-arena flag is written and prefs are flushed before leaving for the
                // battle.
                Game_SaveLoad.rwIsInArena = true;
                PlayerPrefs.Save();
                Game_GlbFunc.screenLock("", true, eScreenLock.none);
                move(oldStayNodeId, _selectNode.name, () =>
                {
                    GameObject go = Instantiate(_fxToBattle.loaded, toNode.rRect.parent);
                    go.transform.position = toNode.rRect.position;
                    // The 1 s delay lets the battle effect play before the screen unlocks and the
                    // level changes.
                    Ex.delayCallAbsLite(1.0f, () =>
                    {
                        Game_GlbFunc.screenLock("", false);
                        enterArenaBattle(toNode, onBattleWin);
                    });
                });
            }
            //休整
            else if (nodeType == _typeBuff)
            {
                // Progress is saved before the move animation, so an interrupted animation does
                // not lose the buff node.
                Game_SaveLoad.rwArenaMapStay = _selectNode.name;
                _selectNode._isComplete = true;
                saveArenaMap();
                move(oldStayNodeId, Game_SaveLoad.rwArenaMapStay, () =>
                {
                    _selectNode.rwState = eMapNodeState.complete;
                    refreshMoveNodesHint();
                    refreshPanel();
                    refreshNodeLinks();
                    GameObject go = Instantiate(_fxGetBuff.loaded, toNode.rRect.parent);
                    go.transform.position = toNode.rRect.position;
                });
            }
            //奖励
            else if (nodeType == _typeGift)
            {
                // Gifts are granted only after a login check. Remove(0, 5) drops the leading "gift
                // " from the node data, leaving the reward tokens for unpackGift.
                Ex_DataNetOp.checkIsLogin(() =>
                {
                    string str = _selectNode._nodeData.Remove(0, 5);
                    List<string[]> resList = Game_GlbFunc.unpackGift(str, ' ', false, GA_itemType.arena
                                            , string.Format("arenaLv{0}", Game_SaveLoad.rwArenaMapLv));
                    // A gift node without successors is the final one and counts toward the
                    // final-award task.
                    if (_selectNode._nextNodeList.Count <= 0)
                        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.arenaFinalAward, 0, -1, 1);
                    Game_SaveLoad.rwArenaMapStay = _selectNode.name;
                    _selectNode._isComplete = true;
                    saveArenaMap();
                    move(oldStayNodeId, Game_SaveLoad.rwArenaMapStay, () =>
                    {
                        _selectNode.rwState = eMapNodeState.complete;
                        refreshMoveNodesHint();
                        refreshPanel();
                        refreshNodeLinks();
                        showGiftAni(resList);
                        GameObject go = Instantiate(_fxGetGift.loaded, toNode.rRect.parent);
                        go.transform.position = toNode.rRect.position;
                    });

                }, null);
            }
        }

        /// <summary>
        /// Builds rwArenaBuff as the space-joined buff names chosen on completed nodes; a node is
        /// skipped when its data has no entry at _buffId + 1. Example: "buff a b" with _buffId 1
        /// adds "b".
        /// </summary>
        void refreshBuffs()
        {
            if (_mapNodes == null)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry tmp in _mapNodes)
            {
                Ui_Arena_MapNode node = tmp.Value as Ui_Arena_MapNode;
                if (node == null)
                {
                    continue;
                }
                if (!node._isComplete)
                {
                    continue;
                }
                if (node._buffId < 0)
                {
                    continue;
                }
                string[] nodeData = node._nodeData.Split(' ');
                if (nodeData.Length < node._buffId + 2)
                {
                    continue;
                }
                sb.Append((sb.Length > 0 ? " " : "") + nodeData[node._buffId + 1]);
            }
            Game_SaveLoad.rwArenaBuff = sb.ToString();
        }

        /// <summary>
        /// Paid opponent refresh. When gems are short, a popup leaves the arena for shop tab 1.
        /// Otherwise, after login and confirmation, it deducts the cost, counts the change, saves,
        /// clears the current opponent and requests a new one.
        /// </summary>
        public void ui_btnChangeRole()
        {
            DInt cost = _changeCosts[Ex.min(Game_SaveLoad.rwChangeArenaRoleTimes, _changeCosts.Length - 1)];

            if (cost > Game_SaveLoad.rwGem)
            {
                Game_ExFunc.popMsgBox("ui_msgBox_title_arenaChangeRole", "ui_msgBox_msg_lackGem", "ok", false, () =>
                    {
                        ui_destroy();
                        Glb<Ui_GameMode>.Inst.ui_destroy();

                        Ui_Generic._opOnInterrupt?.Invoke();

                        Glb<Ui_Battle>.Inst.ui_btnShop(1);
                    });
                return;
            }
            Ex_DataNetOp.checkIsLogin(() =>
            {
                string msg = string.Format(Ex.local("ui_msgBox_msg_arenaChangeRoleCfmGem"), cost);
                Game_ExFunc.popMsgBox("ui_msgBox_title_arenaChangeRole", msg, "ok", false, () =>
                {
                    Game_SaveLoad.rwGem -= cost;
                    Game_SaveLoad.rwChangeArenaRoleTimes++;
                    Ui_TopNavBar.Inst.showGemGold();
                    Game_SaveLoad.save();

                    _selectNode._roleInfo = null;
                    StartCoroutine(doReloadRole());
                    Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, (int)cost, GA_itemType.arena, "changeRole_" + cost);
                });

            }, null);
        }

        /// <summary>
        /// Free refresh: it counts the use, clears the opponent and requests a new one without
        /// checking the remaining free count here; refreshPanel decides whether this button is
        /// shown.
        /// </summary>
        public void ui_btnFreeChangeRole()
        {
            _selectNode._roleInfo = null;
            Game_SaveLoad.rwArenaFreeRefreshCount++;
            StartCoroutine(doReloadRole());
            Game_SaveLoad.save();
        }

        /// <summary>
        /// Requests one opponent for the selected node under a screen lock and retries on failure
        /// until the player chooses Retry or gives up. It refreshes the panel only after a success,
        /// then unlocks and saves the map.
        /// </summary>
        IEnumerator doReloadRole()
        {
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
            List<ArenaMatchCondition> conditions = new List<ArenaMatchCondition>();
            string[] nodeData = _selectNode._nodeData.Split(' ');
            int bonusLv = nodeData.getVal(1, 0);
            int minLv = nodeData.getVal(2, 1) + Game_SaveLoad.rwRoleLv;
            int maxLv = nodeData.getVal(3, 1) + Game_SaveLoad.rwRoleLv;
            string tags = nodeData.getVal(4, "");
            // No count is set on this single condition; every returned entry overwrites
            // _selectNode._roleInfo in turn, so the last valid one stays.
            ArenaMatchCondition condition = new ArenaMatchCondition();
            condition.lv = -1;
            condition.minRoleLv = Ex.min(minLv, Vals.Inst.getPlayerMaxLv());
            condition.maxRoleLv = maxLv;
            if (Ex.isNotNull(tags))
            {
                condition.tags = new List<string>(tags.Split(','));
            }
            conditions.Add(condition);

            SetMatchEqLv(conditions);

            //获得对局 获取玩家失败时报错重试
            bool matchFailed = false;
            bool roleLoaded = false;
            while (true)
            {
                matchFailed = false;
                int bWait = 0;
                Ex_DataNetOp.getMatchPlayers(Game_SaveLoad.rwNetSaveSlot, conditions, resList =>
                {
                    for (int i = 0; i < resList.Count; i++)
                    {
                        ArenaMatchEntity match = resList[i];
                        if (match == null)
                        {
                            matchFailed = true;
                            break;
                        }
                        ArenaRoleInfo roleInfo = new ArenaRoleInfo();
                        roleInfo._id = match.id;
                        roleInfo._userId = match.userId;
                        roleInfo._roleName = match.userName;
                        roleInfo._arenaLv = match.lv;
                        roleInfo._arenaScore = match.score;
                        roleInfo._arenaTag = match.tag;
                        roleInfo._roleLv = match.roleLv;
                        roleInfo._roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(match.data)
                                                ? SG_GZIP.Decompress(match.data) : match.data);
                        _selectNode._roleInfo = roleInfo;
                        _selectNode.refreshFrame();
                    }
                    bWait = 1;
                }, () =>
                {
                    bWait = -1;
                });

                while (bWait == 0)
                {
                    yield return null;
                }
                if (!matchFailed && bWait != -1)
                {
                    roleLoaded = true;
                    break;
                }
                bool bRetry = false, bQuit = false;
                Game_ExFunc.popMsgBox("error", "error_msgBox_msg_matchPlayersFailed", "retry", false,
                    () =>
                    {
                        bRetry = true;
                    }, () =>
                    {
                        bQuit = true;
                    }, 0, TextAnchor.UpperLeft);
                while (!bRetry && !bQuit)
                {
                    yield return null;
                }
                if (bRetry)
                {
                    continue;
                }
                // Giving up leaves the node without an opponent, shows a try-later tip and skips
                // the panel refresh.
                if (bQuit)
                {
                    Ex.showTip(Ex.local("tip_loadRoleFail_tryLater"), Color.red);
                    break;
                }
                roleLoaded = true;
                break;
            }

            if (roleLoaded)
            {
                refreshPanel();
            }

            Game_GlbFunc.screenLock("", false);
            saveArenaMap();
        }

        /// <summary>
        /// Shows one tip per reward entry: gold and gem show their amount, and item entries take
        /// the form "name,count". A missing or unparsable count stays 1, and unknown items are
        /// skipped.
        /// </summary>
        private void showGiftAni(List<string[]> resList)
        {
            for (int i = 0; i < resList.Count; i++)
            {
                string[] resStr = resList[i];
                switch (resStr.getVal(0, ""))
                {
                    case "gold":
                        Ex.showTip(string.Format(Ex.local("tip_getGold"), resStr.getVal(1, 0)), Color.yellow);
                        break;
                    case "gem":
                        Ex.showTip(string.Format(Ex.local("tip_getGem"), resStr.getVal(1, 0)), Color.yellow);
                        break;
                    case "item":
                        string[] itemTemp = resStr.getVal(1, "").Split(',');
                        string itemName = "";
                        int itemCount = 1;
                        if (itemTemp.Length > 0)
                        {
                            itemName = itemTemp[0];
                            if (itemTemp.Length > 1)
                            {
                                try
                                {
                                    itemCount = int.Parse(itemTemp[1]);
                                }
                                catch
                                {
                                }
                            }
                        }
                        Game_Item pfb = Game_Item.getPfb(itemName);
                        if (pfb == null)
                        {
                            break;
                        }
                        string giveString = Ex.local("tip_getItem");
                        // When the localized text contains "x1", that text is changed to show the
                        // real count in one tip; otherwise one tip is shown per unit.
                        if (giveString.Contains("x1"))
                        {
                            giveString = giveString.Replace("x1", "x" + itemCount);
                            Ex.showTip(string.Format(giveString, Ex.local(pfb.rGameName)), Color.yellow);
                            break;
                        }
                        for (int j = 0; j < itemCount; j++)
                        {
                            Ex.showTip(string.Format(giveString, Ex.local(pfb.rGameName)), Color.yellow);
                        }
                        break;
                }
            }
        }

        #endregion

        #region 滚动地图动画
        /// <summary>
        /// Animates the marker to the target node over 0.2 s. With no start node it drops in from
        /// 1000 units back on z; otherwise it moves in a straight line. _coMove is cleared before
        /// onEnd, so onEnd may start another move.
        /// </summary>
        private void move(string fromNodeId, string toNodeId, Action onEnd)
        {
            //起始点
            if (Ex.isNull(fromNodeId))
            {
                Vector3 fromPos = (_mapNodes[toNodeId] as Ui_Arena_MapNode).rRect.anchoredPosition3D, disVec = fromPos;
                fromPos.z -= 1000f;
                disVec = disVec - fromPos;

                _coMove = CommonCode.Ex.fromTo(0, 1, rate =>
                {
                    if (_playerRect == null)
                    {
                        return;
                    }
                    Ex_GameObject.to(_playerRect.gameObject, true);
                    _playerRect.anchoredPosition3D = fromPos + disVec * rate;
                }, 0.2f, null, () =>
                {
                    _coMove = null;
                    onEnd();
                });
            }
            else
            {
                Ui_Arena_MapNode fromNode = _mapNodes[fromNodeId] as Ui_Arena_MapNode;
                Vector3 fromPos = fromNode.rRect.anchoredPosition3D;
                Vector3 toPos = (_mapNodes[toNodeId] as Ui_Arena_MapNode).rRect.anchoredPosition3D, disVec = toPos - fromPos;

                _coMove = CommonCode.Ex.fromTo(0, 1, rate =>
                {
                    if (_playerRect == null)
                    {
                        return;
                    }
                    Ex_GameObject.to(_playerRect.gameObject, true);
                    _playerRect.anchoredPosition3D = fromPos + disVec * rate;
                }, 0.2f, null, () =>
                {
                    _coMove = null;
                    onEnd();
                });
            }
        }
        #endregion

        #region 新手引导
        /// <summary>
        /// Three-step tutorial on the first arena visit: click a reachable node, look at the node
        /// info, see the refresh timer. The completion flag is set once the third step is shown,
        /// without waiting for it.
        /// </summary>
        IEnumerator guide_arena()
        {
            if (Game_SaveLoad.isGuideComplete("_guide_arena_map"))
            {
                yield break;
            }
            yield return new WaitForSecondsRealtime(0.25f);
            if (!gameObject.activeInHierarchy)
            {
                yield break;
            }
            string nowNode = Game_SaveLoad.rwArenaMapStay;
            Ui_Arena_MapNode guideNode = null;
            if (Ex.isNull(nowNode))
            {
                // With no stay node, the first normal entry node found is guided; otherwise the
                // first normal successor of the stay node, in table order.
                foreach (DictionaryEntry tmp in _mapNodes)
                {
                    Ui_Arena_MapNode node = tmp.Value as Ui_Arena_MapNode;
                    if (node.name.Contains("L_0") && node.rwState == eMapNodeState.normal)
                    {
                        guideNode = node;
                        break;
                    }
                }
            }
            else
            {
                Ui_Arena_MapNode node = _mapNodes[nowNode] as Ui_Arena_MapNode;
                foreach (DictionaryEntry tmp in _mapNodes)
                {
                    Ui_Arena_MapNode nextNode = tmp.Value as Ui_Arena_MapNode;
                    if (node._nextNodeList.Contains(nextNode.name))
                    {
                        if (nextNode.rwState == eMapNodeState.normal)
                        {
                            guideNode = nextNode;
                            break;
                        }
                    }
                }
            }
            if (guideNode == null)
            {
                yield break;
            }

            Vector3 pos = guideNode.transform.position, offset = new Vector3(100f, 100f, 0f);
            bool isOk = false;
            GuideInfos info = new GuideInfos("ui_guide_msg_arenaNode");
            info.posType = GuidePos.LeftCenter_Up;
            // The operation area is given as a world position plus an extent vector.
            info.opArea = new Vector3[2] { pos, offset };
            info.hintPos = new Vector3[1] { pos };
            info.animDataId = 1;
            // The guided click goes through OnPointerClick, so the node is selected exactly as a
            // real tap would select it.
            info.onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    OnPointerClick(null, guideNode);
                    isOk = true;
                };
            Ui_Guide.showGuide(info);
            while (!isOk)
            {
                yield return null;
            }

            pos = Ui_Guide_PosList.getRect("arenaNodeInfo").position;
            offset = new Vector3(310f, 350f, 0f);
            isOk = false;
            info = new GuideInfos("ui_guide_msg_arenaNodeInfo");
            info.posType = GuidePos.LeftCenter_Down;
            info.opArea = new Vector3[2] { pos, offset };
            info.animDataId = 1;
            info.onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                };
            Ui_Guide.showGuide(info);
            while (!isOk)
            {
                yield return null;
            }

            pos = _timeLeft.transform.position;
            offset = new Vector3(150f, 60f, 0f);
            info = new GuideInfos("ui_guide_msg_arenaRefreshTime");
            info.posType = GuidePos.LeftDown;
            info.opArea = new Vector3[2] { pos, offset };
            info.animDataId = 1;
            Ui_Guide.showGuide(info);
            Game_SaveLoad.setGuideComplete("_guide_arena_map");
        }
        #endregion

        #region vs危险信息

        [SerializeField]
        RefGameObject _ui_vsBuff;
        /// <summary>
        /// Spawns the danger-info popup when its prefab is loaded.
        /// </summary>
        public void onBtnVsBuff()
        {
            if (_ui_vsBuff.loaded != null)
            {
                Instantiate(_ui_vsBuff.loaded);
            }
        }

        /// <summary>
        /// Opens the week-end rule popup; SetBg also calls it once per day on week-end maps.
        /// </summary>
        public void onBtnWeekEndRule()
        {

            Game_ExFunc.popMsgBox("ui_arenaWeekEnd_rule_tile", "ui_arenaWeekEnd_rule_des", null, true, null, null, 0, TextAnchor.UpperLeft);


        }
        #endregion
    }
}
