/*
 * Builds a three-area map graph from a seed and holds the serializable map state that the rest of
 * the game reads. BuildMap calls BuildArea once per area, passing each new area's seed through the
 * option object. BuildArea works on static fields shared by all builder helpers (_points, _rd,
 * _option, _startP, _endP, _rect), so areas must be built one at a time. Each area grows points,
 * links close pairs, picks a start and a fort, prunes dead ends, then flags towers, a castle,
 * buffs, debuffs and events. Finally the object graph is flattened into MapAreaData, whose points
 * refer to each other by list index.
 */
using System;
using UnityEngine;
using JsonFx.Json;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Spine;
using Animation = Spine.Animation;
using Sirenix.OdinInspector;
using System.Collections.Concurrent;
using Debug = UnityEngine.Debug;
using DG.Tweening;
using Season2;

namespace Season4
{
    /// <summary>
    /// Tuning for one area build; BuildMap overwrites seed and areas on the caller's object while
    /// it runs.
    /// </summary>
    public class MapBuildOption
    {
        /// <summary>
        /// Target number of points before pruning, counting the first point and the initial path.
        /// </summary>
        public int pointCount = 10;
        public int maxTower = 5;
        /// <summary>
        /// Number of chain steps CreateInitPath tries; a step that fails 100 placements adds no
        /// point.
        /// </summary>
        public int initPathCount = 7;
        /// <summary>
        /// Extra event villages placed after the first one, so an area can get up to eventPCount +
        /// 1 events.
        /// </summary>
        public int eventPCount = 2;
        /// <summary>
        /// x is the minimum spacing between points, and the lower bound of each step. y is the
        /// upper bound of each step and the linking distance.
        /// </summary>
        public Vector2 disRange = new Vector2(1, 2);
        public int seed = 0;
        /// <summary>
        /// Areas built so far; CanCreatePoint keeps new points out of their rects, and BuildArea
        /// places the next start above the last one's fort.
        /// </summary>
        public List<MapAreaData> areas = null;
    }

    /// <summary>
    /// Static builder; its working state lives in static fields, so two builds must not run at the
    /// same time.
    /// </summary>
    public class MapBuilder
    {
        /// <summary>
        /// Build-time points of the area in progress; cleared at the start and end of every
        /// BuildArea.
        /// </summary>
        static List<MapPointDomain> _points = new List<MapPointDomain>();
        /// <summary>
        /// Scratch lists for the reachability searches in CanSetTower and CanSetEndP; each search
        /// clears them first.
        /// </summary>
        static List<MapPointDomain> _openPoints = new List<MapPointDomain>();
        static List<MapPointDomain> _closePoints = new List<MapPointDomain>();

        static Rect _rect;
        static MapPointDomain _startP;
        static MapPointDomain _endP;
        static bool _firstArea;
        static Rect _nowRect;
        static MyRandom _rd;
        static MapBuildOption _option;

        /// <summary>
        /// Derives every area seed from one MyRandom built on option.seed, so equal seeds give
        /// equal layouts. The map id and expiry time come from a GUID and the clock, so they differ
        /// on every call.
        /// </summary>
        public static MapData BuildMap(MapBuildOption option)
        {
            MyRandom rd = new MyRandom(option.seed);
            MapData md = new MapData();
            md.id = Guid.NewGuid().ToString("N");
            var timeNow = JalmeDex.Game_SaveLoad.rDateNow;
            DateTime battleEndTime = timeNow.AddHours(SingletonConfig<Season4Config>.instance.data.battleTimeH);
            md.expiredTime = DateUtil.FormateDateTime(battleEndTime);
            md.buildSeed = option.seed;
            md.seed = rd.Rand(-10000f, 10000f);
            option.areas = new List<MapAreaData>();

            // Each area gets a fresh seed drawn here, and BuildArea reads it from option.seed.
            option.seed = rd.Rand(-10000, 10000);
            MapAreaData aData1 = BuildArea(0, option, false, false);
            aData1.areaIndex = 0;
            option.areas.Add(aData1);
            md.areas.Add(aData1);

            option.seed = rd.Rand(-10000, 10000);
            MapAreaData aData2 = BuildArea(1, option, false, true);
            aData2.areaIndex = 1;
            option.areas.Add(aData2);
            md.areas.Add(aData2);

            // The third area is built with a castle and is not added to option.areas, since no
            // later area is built that would check against it.
            option.seed = rd.Rand(-10000, 10000);
            MapAreaData aData3 = BuildArea(2, option, true, true);
            aData3.areaIndex = 2;
            md.areas.Add(aData3);
            return md;
        }

        /// <summary>
        /// Order matters: linking needs all points placed, and FindPath sets _startP, _endP and
        /// _rect before CaveGraph uses _rect. Indexes are set before the castle is appended.
        /// CheckTowerTypes and CreateEventPoint read the tower and village types set by
        /// FlagPointsType.
        /// </summary>
        static MapAreaData BuildArea(int areaIndex, MapBuildOption option, bool hasCastle, bool hasDebuff)
        {
            _option = option;
            _rd = new MyRandom(_option.seed);

            Vector2 pos = Vector2.zero;
            _nowRect = new Rect(-10000, -10000, 20000, 20000);
            // A later area starts above the previous area's fort. _nowRect.yMin keeps its points
            // from going below that start.
            if (_option.areas != null && _option.areas.Count > 0)
            {
                _firstArea = false;
                MapAreaData ma = _option.areas[_option.areas.Count - 1];
                pos = ma.points[ma.endP].pos;
                // With disRange (1,2), a fort at (3,10) puts the new start at y 13 and x somewhere
                // in 2..4.
                pos.y += _option.disRange.y * 1.5f;
                pos.x += Rand(-_option.disRange.x, _option.disRange.x);
                _nowRect.yMin = pos.y;
            }
            else
            {
                _firstArea = true;
            }

            _points.Clear();
            // The first point is always the start for later areas. In the first area it is a plain
            // village, and FindPath picks the start afterwards.
            MapPointDomain p = new MapPointDomain();
            p.pos = pos;
            if (_firstArea)
            {
                p.type = MapPointType.Village;
            }
            else
            {
                p.type = MapPointType.Start;
                _startP = p;
            }
            _points.Add(p);

            CreateInitPath();

            // The initial path already counts toward pointCount. With pointCount 10 and 8 points
            // after the path, two more placements are tried.
            int ni = _option.pointCount - _points.Count;
            for (int i = 0; i < ni; i++)
            {
                CreatePoint();
            }

            // 连接（补子节点
            for (int i = 0; i < _points.Count; ++i)
            {
                MapPointDomain node = _points[i];

                for (int j = 0; j < _points.Count; j++)
                {
                    if (i != j)
                    {
                        MapPointDomain other = _points[j];
                        // Every pair closer than disRange.y becomes mutual neighbours; the
                        // Contains checks keep each link from being added twice.
                        if (Vector2.SqrMagnitude(node.pos - other.pos) < _option.disRange.y * _option.disRange.y)
                        {
                            MapPointDomain pi = _points[i];
                            MapPointDomain pj = _points[j];
                            if (!pi.neighbors.Contains(pj))
                            {
                                pi.neighbors.Add(pj);
                            }
                            if (!pj.neighbors.Contains(pi))
                            {
                                pj.neighbors.Add(pi);
                            }
                        }
                    }
                }
            }

            FindPath();
            CaveGraph();

            // Indexes match list order here; the castle point appended later keeps the default
            // index 0 in the build object.
            for (int i = 0; i < _points.Count; i++)
            {
                _points[i].index = i;
            }
            FlagPointsType();
            if (hasCastle)
            {
                CreatCastlePoint();
            }
            CheckTowerTypes(hasDebuff);
            CreateEventPoint(areaIndex);

            MapAreaData data = new MapAreaData();
            // Only the first area with no castle gets -1; otherwise the loop below sets castleP
            // from the Castle point.
            data.seed = Rand(-10000, 10000);
            if (!hasCastle)
            {
                data.castleP = -1;
            }

            // Pads the bounds by half the minimum spacing on every side. With disRange.x 1, a rect
            // from (0,0) to (4,6) becomes (-0.5,-0.5) with size (5,7).
            float edge = _option.disRange.x * 0.5f;
            Vector2 max = _rect.max;
            Vector2 min = _rect.min;
            max.x += edge;
            max.y += edge;
            min.x -= edge;
            min.y -= edge;
            _rect = new Rect(min, max - min);
            data.rect = _rect;

            for (int i = 0; i < _points.Count; i++)
            {
                MapPointDomain po = _points[i];
                MapPointData d = new MapPointData();
                d.towerType = po.towerType;
                d.index = i;
                d.type = po.type;
                d.pos = po.pos;
                d.debuffPoint = po.debuffPoint;
                d.eventIndex = po.eventIndex;
                // villageCount includes the start point as well as every Village.
                if (po.type == MapPointType.Start)
                {
                    data.startP = i;
                    data.villageCount++;
                }
                else if (po.type == MapPointType.Fort)
                {
                    data.endP = i;
                }
                else if (po.type == MapPointType.Castle)
                {
                    data.castleP = i;
                }
                else if (po.type == MapPointType.Village)
                {
                    data.villageCount++;
                }
                else if (po.type == MapPointType.Tower)
                {
                    data.towerCount++;
                }
                data.points.Add(d);
                // Converts object neighbours to indices in _points, which match the indices given
                // to points in this loop.
                for (int j = 0; j < po.neighbors.Count; j++)
                {
                    MapPointDomain nPoint = po.neighbors[j];
                    int nIndex = _points.IndexOf(nPoint);
                    d.neighbors.Add(nIndex);
                }
            }
            // Drops per-area references so the next BuildArea starts with empty lists.
            _option = null;
            _startP = null;
            _endP = null;
            _points.Clear();
            _openPoints.Clear();
            _closePoints.Clear();
            return data;
        }

        /// <summary>
        /// True when any neighbour is a village that already has an event.
        /// </summary>
        private static bool HasEventNeighbor(MapPointDomain p)
        {
            foreach (var pn in p.neighbors)
            {
                if (pn.type == MapPointType.Village
                    && pn.eventIndex >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Depth 0 checks p's own neighbours, and depth 1 checks the neighbours of those
        /// neighbours. A candidate is therefore rejected if an event village lies within two links
        /// of it. openList stops the search from walking back through visited points.
        /// </summary>
        private static bool CheckLinkToOtherEvent(int depth, MapPointDomain p, HashSet<MapPointDomain> openList)
        {
            if (depth >= 2)
            {
                return false;
            }

            if (HasEventNeighbor(p))
            {
                return true;
            }
            openList.Add(p);

            foreach (var pn in p.neighbors)
            {
                if (!openList.Contains(pn))
                {
                    if (CheckLinkToOtherEvent(depth + 1, pn, openList))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Events go only on points still typed Village after towers were flagged. The first pick
        /// is random with no spacing check, and each later round takes the first village, counting
        /// from a random offset, that has no event village within two links.
        /// </summary>
        private static void CreateEventPoint(int areaIndex)
        {
            List<int> askId = new List<int>();
            List<MapPointDomain> pList = new List<MapPointDomain>();
            foreach (var p in _points)
            {
                if (p.type == MapPointType.Village)
                {
                    pList.Add(p);
                }
            }
            if (pList.Count == 0)
            {
                return;
            }

            // countN is the number of events configured for this area; event ids run from 0 to
            // countN - 1.
            int countN = SingletonConfig<S4EventConfig>.instance.GetAreaEvents(areaIndex).Count;
            int ia = _rd.Rand(0, pList.Count);
            MapPointDomain firstP = pList[ia];
            pList.RemoveAt(ia);

            int id = _rd.Rand(0, countN);
            askId.Add(id);
            // The stored value keeps the event id as its remainder mod countN. With countN 6, id 4
            // and a draw of 123, eventIndex is 4 + 738 = 742, and 742 % 6 = 4.
            firstP.eventIndex = id + countN * _rd.Rand(0, 10000);
            HashSet<MapPointDomain> openList = new HashSet<MapPointDomain>();
            // A round that finds no suitable village places nothing, so fewer than eventPCount
            // events can result.
            for (int round = 0; round < _option.eventPCount; round++)
            {
                if (pList.Count == 0)
                {
                    break;
                }
                int rdI = _rd.Rand(0, pList.Count);
                for (int i = 0; i < pList.Count; i++)
                {
                    int index = (rdI + i) % pList.Count;
                    MapPointDomain po = pList[index];
                    openList.Clear();
                    if (!CheckLinkToOtherEvent(0, po, openList))
                    {
                        int onId = 0;
                        int rdId = _rd.Rand(0, countN);
                        // Scans ids from a random start for one not used yet. If every id is
                        // taken, onId ends on the last id tried and is reused.
                        for (int j = 0; j < countN; j++)
                        {
                            onId = (rdId + j) % countN;
                            if (!askId.Contains(onId))
                            {
                                askId.Add(onId);
                                break;
                            }
                        }

                        po.eventIndex = onId + countN * _rd.Rand(0, 10000);
                        pList.RemoveAt(index);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Candidates for buff or debuff are towers with no Fort neighbour. Each candidate is
        /// removed when chosen, so one tower never gets both kinds.
        /// </summary>
        static void CheckTowerTypes(bool hasDebuff)
        {
            List<MapPointDomain> poList = new List<MapPointDomain>();

            foreach (var po in _points)
            {
                if (po.type == MapPointType.Tower)
                {
                    bool isFile = true;
                    foreach (var pn in po.neighbors)
                    {
                        if (pn.type == MapPointType.Fort)
                        {
                            isFile = false;
                            break;
                        }
                    }
                    if (isFile)
                    {
                        poList.Add(po);
                    }
                }
            }

            Vector2Int bfc = SingletonConfig<Season4Config>.instance.mapBuildSet.buffCount;
            // The + 1 lets the configured upper count bfc.y be drawn.
            int tbCount = Rand(bfc.x, bfc.y + 1);
            Vector2Int debfc = SingletonConfig<Season4Config>.instance.mapBuildSet.debuffCount;

            for (int i = 0; i < tbCount; i++)
            {
                if (poList.Count == 0)
                {
                    break;
                }
                int idx = Rand(0, poList.Count);
                MapPointDomain po = poList[idx];
                poList.RemoveAt(idx);
                po.towerType = TowerType.Buff;
            }

            if (hasDebuff)
            {
                int dbCount = Rand(debfc.x, debfc.y + 1);

                for (int i = 0; i < dbCount; i++)
                {
                    if (poList.Count == 0)
                    {
                        break;
                    }
                    int idx = Rand(0, poList.Count);
                    MapPointDomain po = poList[idx];
                    poList.RemoveAt(idx);
                    po.towerType = TowerType.Debuff;
                    //一定范围内堵塔敌人不能建塔
                    float disR = SingletonConfig<Season4Config>.instance.mapBuildSet.bdRadius;
                    float sqrR = disR * disR;
                    // _points order is the final serialized order, so this index names the debuff
                    // tower in MapPointData.debuffPoint.
                    int Dindex = _points.IndexOf(po);
                    foreach (var p in _points)
                    {
                        // Every village or start within bdRadius of this tower gets debuffPoint
                        // set to it. When two debuff towers overlap, the later one overwrites.
                        if (p.type == MapPointType.Village || p.type == MapPointType.Start)
                        {
                            float sqr = Vector2.SqrMagnitude(p.pos - po.pos);
                            if (sqr < sqrR)
                            {
                                p.debuffPoint = Dindex;
                            }
                        }
                    }
                }
            }
        }

        static float Rand(float min, float max)
        {
            return _rd.Rand(min, max);
        }

        static int Rand(int min, int max)
        {
            return _rd.Rand(min, max);
        }

        /// <summary>
        /// Needs the Fort already set by FindPath. It takes the leftmost and rightmost points,
        /// skipping Start and Fort, and adds the castle one disRange.y beyond one of them.
        /// </summary>
        static void CreatCastlePoint()
        {
            // 在最左和最右，选一个方向，在旁边创建个点作为碉堡
            MapPointDomain pl = null;
            MapPointDomain pr = null;
            float minX = Int32.MaxValue, maxX = Int32.MinValue;
            MapPointDomain forP = null;
            for (int i = 0; i < _points.Count; i++)
            {
                MapPointDomain p = _points[i];
                if (p.type == MapPointType.Start)
                {
                    continue;
                }
                if (p.type == MapPointType.Fort)
                {
                    forP = p;
                    continue;
                }

                if (p.pos.x < minX)
                {
                    minX = p.pos.x;
                    pl = p;
                }

                if (p.pos.x > maxX)
                {
                    maxX = p.pos.x;
                    pr = p;
                }
            }

            MapPointDomain makeP = null;
            Vector2 target = Vector2.zero;
            bool isLeft = true;
            // The left side is tried on a coin flip. It falls back to the right when the new spot
            // would be within disRange.y of the fort.
            if (Rand(0, 2) == 0)
            {
                // 左
                makeP = pl;
                target = makeP.pos;
                target.x -= _option.disRange.y;
                Vector2 pos = forP.pos;
                if (Vector2.SqrMagnitude(target - pos) < _option.disRange.y * _option.disRange.y)
                {
                    isLeft = false;
                }
                else
                {
                    if (_rect.xMin > target.x)
                    {
                        _rect.xMin = target.x;
                    }
                }
            }
            else
            {
                isLeft = false;
            }

            // The right side has no fort check. Here, as on the left, _rect is widened so the
            // castle lies inside the saved area rect.
            if (!isLeft)
            {
                makeP = pr;
                target = makeP.pos;
                target.x += _option.disRange.y;
                if (_rect.xMax < target.x)
                {
                    _rect.xMax = target.x;
                }
            }
            // The castle links only to the point it was placed beside, not to every point in
            // range.
            MapPointDomain castleP = new MapPointDomain();
            castleP.pos = target;
            castleP.type = MapPointType.Castle;
            _points.Add(castleP);
            makeP.neighbors.Add(castleP);
            castleP.neighbors.Add(makeP);
        }

        /// <summary>
        /// Walks the points once from a random offset, wrapping around. Each village becomes a
        /// tower only if it has at least two neighbours and no tower neighbour, and CanSetTower
        /// approves it.
        /// </summary>
        static void FlagPointsType()
        {
            int startIndex = _rd.Rand(0, _points.Count);

            int towerCount = 0;
            for (int i = 0; i < _points.Count; i++)
            {
                int index = (startIndex + i) % _points.Count;
                MapPointDomain po = _points[index];
                if (po.type != MapPointType.Village)
                {
                    continue;
                }

                if (po.neighbors.Count <= 1)
                {
                    continue;
                }

                bool haveTowerNb = false;

                foreach (var nb in po.neighbors)
                {
                    if (nb.type == MapPointType.Tower)
                    {
                        haveTowerNb = true;
                    }
                }

                if (haveTowerNb)
                {
                    continue;
                }

                // towerCount counts towers made so far in this pass, which CanSetTower needs for
                // its reachability count.
                if (!CanSetTower(po, towerCount))
                {
                    continue;
                }

                po.type = MapPointType.Tower;
                towerCount++;
                if (towerCount >= _option.maxTower)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Depth-first search from the start through villages only, treating the candidate as
        /// removed. It counts the start plus every village reached.
        /// </summary>
        static bool CanSetTower(MapPointDomain point, int nowTowerCount)
        {
            _openPoints.Clear();
            _closePoints.Clear();
            _openPoints.Add(_startP);

            while (_openPoints.Count > 0)
            {
                MapPointDomain p = _openPoints[_openPoints.Count - 1];
                _openPoints.RemoveAt(_openPoints.Count - 1);

                if (_closePoints.Contains(p))
                {
                    Debug.LogError("buildMap出错了。。。。。。。。。。。");
                }
                _closePoints.Add(p);

                for (int i = 0; i < p.neighbors.Count; i++)
                {
                    MapPointDomain np = p.neighbors[i];
                    if (np != point
                        && np.type == MapPointType.Village
                        && !_closePoints.Contains(np) && !_openPoints.Contains(np))
                    {
                        _openPoints.Add(np);
                    }
                }
            }
            // points = start + fort + towers + villages, so the most that can be reached is points
            // - towers - 2. With 12 points and 2 towers, all 8 other villages must still be
            // reachable, or the candidate stays a village.
            if (_closePoints.Count >= (_points.Count - nowTowerCount - 2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes at most 100 dead ends, one per round. Each is a village or tower with at most
        /// one link, found in list order. Start, Fort and Castle points are never removed.
        /// </summary>
        static void CaveGraph()
        {
            for (int round = 0; round < 100; round++)
            {
                MapPointDomain deleteP = null;
                foreach (var p in _points)
                {
                    if (p.type == MapPointType.Village || p.type == MapPointType.Tower)
                    {
                        if (p.neighbors.Count <= 1)
                        {
                            deleteP = p;
                            break;
                        }
                    }
                }
                if (deleteP == null)
                {
                    break;
                }

                for (int i = 0; i < deleteP.neighbors.Count; i++)
                {
                    MapPointDomain dp = deleteP.neighbors[i];
                    dp.neighbors.Remove(deleteP);
                }

                // Every removal triggers one attempt to add a point with at least two links.
                _points.Remove(deleteP);
                CreateRingPoint();
            }
        }

        /// <summary>
        /// True when every point except the candidate can still be reached from the start without
        /// passing through it. The candidate then cannot cut the graph when it becomes the fort.
        /// </summary>
        static bool CanSetEndP(MapPointDomain point)
        {
            _openPoints.Clear();
            _closePoints.Clear();
            _openPoints.Add(_startP);

            while (_openPoints.Count > 0)
            {
                MapPointDomain p = _openPoints[_openPoints.Count - 1];
                _openPoints.RemoveAt(_openPoints.Count - 1);

                if (_closePoints.Contains(p))
                {
                    Debug.LogError("buildMap出错了。。。。。。。。。。。");
                }
                _closePoints.Add(p);

                for (int i = 0; i < p.neighbors.Count; i++)
                {
                    MapPointDomain np = p.neighbors[i];
                    if (np != point
                        && !_closePoints.Contains(np)
                        && !_openPoints.Contains(np))
                    {
                        _openPoints.Add(np);
                    }
                }
            }

            if (_closePoints.Count >= _points.Count - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The lowest point becomes the start in the first area, and the highest point becomes the
        /// end. Later areas keep the start from BuildArea. The x range and these y extremes define
        /// _rect, which CreateRingPoint later keeps new points inside.
        /// </summary>
        static void FindPath()
        {
            MapPointDomain leftTop = null;
            MapPointDomain rightBot = null;
            float minX = Int32.MaxValue;
            float maxX = -Int32.MaxValue;
            float maxY = -Int32.MaxValue;
            float minY = Int32.MaxValue;
            for (int i = 0; i < _points.Count; i++)
            {
                MapPointDomain p = _points[i];
                if (p.pos.x < minX)
                {
                    minX = p.pos.x;
                }
                if (p.pos.x > maxX)
                {
                    maxX = p.pos.x;
                }

                if (p.pos.y > maxY)
                {
                    leftTop = _points[i];
                    maxY = p.pos.y;
                }
                if (p.pos.y < minY)
                {
                    rightBot = _points[i];
                    minY = p.pos.y;
                }
            }

            if (_firstArea)
            {
                rightBot.type = MapPointType.Start;
                _startP = rightBot;
                _endP = leftTop;
            }
            else
            {
                _endP = leftTop;
            }

            // If the highest point is needed to connect others, a new point is added directly
            // above it and becomes the fort instead. The rect then grows to include it.
            if (!CanSetEndP(_endP))
            {
                _endP = CreateEnd2Point(_endP);

                maxY = _endP.pos.y;
                if (maxX < _endP.pos.x)
                {
                    maxX = _endP.pos.x;
                }
                if (minX > _endP.pos.x)
                {
                    minX = _endP.pos.x;
                }
            }
            _endP.type = MapPointType.Fort;
            Vector2 max = new Vector2(maxX, maxY);
            Vector2 min = new Vector2(minX, minY);
            _rect = new Rect(min, max - min);
        }

        /// <summary>
        /// Places a village straight up from fromP at a distance drawn from disRange, linked only
        /// to fromP. It skips CanCreatePoint's spacing and rect checks.
        /// </summary>
        static MapPointDomain CreateEnd2Point(MapPointDomain fromP)
        {
            float dis = Rand(_option.disRange.x, _option.disRange.y);
            Vector2 offp = new Vector2(0, 1) * dis;
            Vector2 newPoint = fromP.pos + offp;
            MapPointDomain newP = new MapPointDomain();
            newP.pos = newPoint;
            newP.type = MapPointType.Village;
            _points.Add(newP);
            fromP.neighbors.Add(newP);
            newP.neighbors.Add(fromP);
            return newP;
        }

        /// <summary>
        /// 创建初始连接
        /// </summary>
        static void CreateInitPath()
        {
            // Each step extends the chain from the newest point, in a direction within 45 degrees
            // either side of +x. The chain therefore tends to run rightwards.
            for (int i = 0; i < _option.initPathCount; i++)
            {
                for (int round = 0; round < 100; round++)
                {
                    MapPointDomain rtp = _points[_points.Count - 1];
                    float orDir = Rand(-45, 45) * Mathf.Deg2Rad;
                    float dis = Rand(_option.disRange.x, _option.disRange.y);

                    Vector2 offp = new Vector2(Mathf.Cos(orDir), Mathf.Sin(orDir)) * dis;
                    Vector2 newPoint = rtp.pos + offp;
                    if (CanCreatePoint(newPoint))
                    {
                        MapPointDomain newP = new MapPointDomain();
                        newP.pos = newPoint;
                        newP.type = MapPointType.Village;
                        _points.Add(newP);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Places a point next to a random existing one and links it to every point within
        /// disRange.y. CanCreateRingPoint requires at least two such points, so the new point is
        /// never a dead end for CaveGraph.
        /// </summary>
        static bool CreateRingPoint()
        {
            for (int round = 0; round < 100; round++)
            {
                int index = Rand(0, _points.Count);
                MapPointDomain rtp = _points[index];

                float orDir = Rand(0f, Mathf.PI) * 2;

                float dis = Rand(_option.disRange.x, _option.disRange.y);

                Vector2 offp = new Vector2(Mathf.Cos(orDir), Mathf.Sin(orDir)) * dis;
                Vector2 newPoint = rtp.pos + offp;
                //周围一定范围内必须有两个点
                if (CanCreateRingPoint(newPoint))
                {
                    MapPointDomain newP = new MapPointDomain();
                    newP.pos = newPoint;
                    newP.type = MapPointType.Village;
                    _points.Add(newP);

                    for (int j = 0; j < _points.Count - 1; j++)
                    {
                        MapPointDomain other = _points[j];
                        if (Vector2.SqrMagnitude(newPoint - other.pos) < _option.disRange.y * _option.disRange.y)
                        {
                            newP.neighbors.Add(other);
                            other.neighbors.Add(newP);
                        }
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The new point must be inside _rect, pass CanCreatePoint, and have at least two existing
        /// points within disRange.y.
        /// </summary>
        static bool CanCreateRingPoint(Vector2 newPoint)
        {
            if (_rect.Contains(newPoint) && CanCreatePoint(newPoint))
            {
                int ci = 0;
                foreach (var p in _points)
                {
                    if (Vector2.SqrMagnitude(p.pos - newPoint) < _option.disRange.y * _option.disRange.y)
                    {
                        ci++;
                        if (ci >= 2)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        static bool CreatePoint()
        {
            for (int round = 0; round < 100; round++)
            {
                int index = Rand(0, _points.Count);
                MapPointDomain rtp = _points[index];
                // Doubling a draw from 0 to PI gives a full-circle direction.
                float orDir = Rand(0f, Mathf.PI) * 2;

                float dis = Rand(_option.disRange.x, _option.disRange.y);

                Vector2 offp = new Vector2(Mathf.Cos(orDir), Mathf.Sin(orDir)) * dis;
                Vector2 newPoint = rtp.pos + offp;

                if (CanCreatePoint(newPoint))
                {
                    MapPointDomain newP = new MapPointDomain();
                    newP.pos = newPoint;
                    newP.type = MapPointType.Village;
                    _points.Add(newP);
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// A point is allowed only if it is inside _nowRect and inside none of the earlier areas'
        /// rects. It must also be at least disRange.x from every current point.
        /// </summary>
        static bool CanCreatePoint(Vector2 newPoint)
        {
            bool canCreate = true;
            if (!_nowRect.Contains(newPoint))
            {
                return false;
            }
            foreach (var ar in _option.areas)
            {
                if (ar.rect.Contains(newPoint))
                {
                    canCreate = false;
                    break;
                }
            }
            if (canCreate)
            {
                foreach (var po in _points)
                {
                    if (Vector2.SqrMagnitude(po.pos - newPoint) < _option.disRange.x * _option.disRange.x)
                    {
                        canCreate = false;
                        break;
                    }
                }
            }

            return canCreate;
        }
    }

    /// <summary>
    /// Build-time node that links to its neighbours by reference; BuildArea copies it into a
    /// MapPointData with index links.
    /// </summary>
    public class MapPointDomain
    {
        public int index;
        public Vector2 pos;
        public MapPointType type;
        public TowerType towerType;
        public List<MapPointDomain> neighbors = new List<MapPointDomain>();
        public int eventIndex = -1;
        public int debuffPoint = -1;
    }

    /// <summary>
    /// Saved state of one map point; neighbors, debuffPoint and the area's startP, endP and castleP
    /// are indices into the owning area's points list.
    /// </summary>
    [Serializable]
    public class MapPointData
    {
        public int index;
        public Vector2 pos;
        public MapPointType type;
        public TowerType towerType;
        public List<int> neighbors = new List<int>();//周围点
        public bool marked;//是否被地图标记（旗子显示）
        public bool nearFound;//（相邻完成后显示）
        public int eventIndex = -1;
        public int debuffPoint = -1;
        public int transLink = -1;
        /// <summary>
        /// True when a debuff tower's radius covered this point during the build.
        /// </summary>
        public bool InDebuffRange()
        {
            return debuffPoint >= 0;
        }

        public float progress;
        public int buffIndex;//buff加成，塔的类型，当前塔的，奖励状态
        public MapPointStatus status;

        /// <summary>
        /// Shown once the status is anything but Unknow. Forts, points marked nearFound and Buff
        /// towers are also shown even while unknown.
        /// </summary>
        public bool IsShow()
        {
            if (status != MapPointStatus.Unknow || type == MapPointType.Fort || nearFound ||
                (type == MapPointType.Tower && towerType == TowerType.Buff))//未被发现的城堡总是可见
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Whole saved map; points outside it are addressed by a global index of areaIndex * 1000 +
    /// point index.
    /// </summary>
    [Serializable]
    public class MapData
    {
        public string id;
        public int buildSeed;
        public float seed;
        public int namePosOff;
        public List<MapAreaData> areas = new List<MapAreaData>();
        public bool finished;
        public string expiredTime;
        public int shopSeed;

        /// <summary>
        /// int.Parse throws on text that is not a whole number.
        /// </summary>
        public MapPointData GetPos(string gpIndex)
        {
            int posIndex = int.Parse(gpIndex);
            return GetPos(posIndex);
        }
        public MapPointData GetPos(int gpIndex)
        {
            int areaIndex;
            return GetPos(gpIndex, out areaIndex);
        }
        /// <summary>
        /// Splits a global index: 2017 gives area 2, point 17. The point part is also wrapped by
        /// the area's point count, so with 12 points, 17 becomes 5.
        /// </summary>
        public MapPointData GetPos(int gpIndex, out int areaIndex)
        {
            areaIndex = (gpIndex / 1000);
            int pIndex = gpIndex % 1000;
            pIndex = pIndex % areas[areaIndex].points.Count;
            return areas[areaIndex].points[pIndex];
        }

        /// <summary>
        /// Same split as GetPos but without wrapping, so pIndex may be past the end of the area's
        /// list.
        /// </summary>
        public static void ChangeGlobalToLocal(int gpIndex, out int pIndex, out int areaIndex)
        {
            areaIndex = (gpIndex / 1000);
            pIndex = gpIndex % 1000;
        }

        public static int GetGlobalPosIndex(int pIndex, int areaIndex)
        {
            return areaIndex * 1000 + pIndex;
        }

        /// <summary>
        /// A found village can always be attacked. Any other found point needs every neighbour
        /// occupied, which also holds when it has no neighbours. Points not in Found status return
        /// false.
        /// </summary>
        public bool CanAttack(int areaIndex, int pIndex)
        {
            MapAreaData aData = areas[areaIndex];
            MapPointData mapP = aData.points[pIndex];

            if (mapP.status == MapPointStatus.Found)
            {
                if (mapP.type == MapPointType.Village)
                {
                    return true;
                }
                else
                {
                    foreach (var nps in mapP.neighbors)
                    {
                        if (aData.points[nps].status != MapPointStatus.Occupied)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// JsonUtility writes serializable public fields; edges is excluded by its NonSerialized
        /// attribute.
        /// </summary>
        public string GetSaveData()
        {
            return JsonUtility.ToJson(this);
        }
    }

    [Serializable]
    public class MapAreaData
    {
        public int seed;
        public int areaIndex;
        public int affix;
        public Rect rect;
        public int startP;
        public int endP;
        public int zuzhouP = -1;
        public int castleP;
        public List<MapPointData> points = new List<MapPointData>();
        /// <summary>
        /// Not saved; CreateEdges rebuilds it from the points' neighbour lists.
        /// </summary>
        [NonSerialized, JsonIgnore]
        public List<MapEdgeData> edges = new List<MapEdgeData>();
        public int villageCount;
        public int towerCount;

        /// <summary>
        /// An area without a castle is finished when its fort is occupied; otherwise the castle
        /// must be occupied.
        /// </summary>
        public bool IsFinished()
        {
            if (castleP < 0)
            {
                return points[endP].status == MapPointStatus.Occupied;
            }
            return points[castleP].status == MapPointStatus.Occupied;
        }

        /// <summary>
        /// Each neighbour link appears in both points' lists. The hash set of GetEdgeId values
        /// keeps one edge per pair, taking the direction of the lower index.
        /// </summary>
        public void CreateEdges()
        {
            edges.Clear();
            HashSet<int> edgeHashSet = new HashSet<int>();
            for (int i = 0; i < points.Count; i++)
            {
                MapPointData po = points[i];
                foreach (var pnei in po.neighbors)
                {
                    int edgeId = GetEdgeId(i, pnei);
                    if (!edgeHashSet.Contains(edgeId))
                    {
                        MapEdgeData edge = new MapEdgeData();
                        edge.point1 = i;
                        edge.point2 = pnei;
                        edges.Add(edge);
                        edgeHashSet.Add(edgeId);
                    }
                }
            }
        }

        /// <summary>
        /// Order-independent pair key: (7,3) and (3,7) both give 3007. Indices are assumed below
        /// 1000.
        /// </summary>
        public static int GetEdgeId(int p1, int p2)
        {
            int v1 = Mathf.Min(p1, p2);
            int v2 = Mathf.Max(p1, p2);
            return v1 * 1000 + v2;
        }
    }
}
