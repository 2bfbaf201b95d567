/*
 * Base component for a clickable node on the season-four map. It ties a scene object to one point
 * of an area through the area renderer and a position index, and shows or hides its tip objects
 * from that point's data. On pointer release it plays a sound chosen by the point's type and
 * status, then runs OnClick. Init must run first, because every refresh, click and effect method
 * reads the renderer and index it stores. DoRefresh is the hook subclasses extend, and Refresh
 * fetches the name display again and reruns DoRefresh after data has changed. ChangeByNeighborOcp
 * decides whether a neighbour's capture just made this node attackable and plays the matching
 * transition.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Season4
{
    public abstract class AMapNode : MonoBehaviour, IPointerUpHandler
    {
        #region REFERENCES

        //名字位置
        public Transform onlyNamePos; //名字在节点下方
        public Transform foundNamePos; //名字放大在节点上方
        public Transform OcNamePos; //节点上方
        public Transform bodyRoot;
        public GameObject qTip; //问号提示显示(我视野没扩展到的时候显示)
        public GameObject battleTip;
        public GameObject markedTip;
        public GameObject helpTip;
        public GameObject debuffRing;

        private SelfProxyFlag _selfProxyFlag;

        #endregion

        #region VALUES

        /// <summary>
        /// Index of this node's point inside its area's points list; MapData.GetGlobalPosIndex
        /// combines it with the area index into the global position index.
        /// </summary>
        [SerializeField] protected int _posIndex;

        #endregion

        #region REFERENCES

        /// <summary>
        /// Set by Init; every property and refresh dereferences it, so no member is usable before
        /// Init.
        /// </summary>
        protected MapAreaRenderer _areaRender;

        #endregion

        #region PROPERTIES

        public int posIndex
        {
            get { return _posIndex; }
        }

        public int areaIndex
        {
            get { return _areaRender.index; }
        }

        public MapAreaRenderer areaRender
        {
            get { return _areaRender; }
        }

        public int gpIndex
        {
            // Global index used for the Season4Data lookups (battle, proxy list, attackability)
            // and for the info canvas; it is derived on each access from posIndex and the area
            // index.
            get { return MapData.GetGlobalPosIndex(_posIndex, _areaRender.index); }
        }

        #endregion

        /// <summary>
        /// Each of the two tip fields holds at most one live instance, because its Show method
        /// destroys any existing one before creating the next.
        /// </summary>
        TempMarkTip _tempMarkTip;
        WiilLookTip _willLoopTip;
        /// <summary>
        /// Name display returned by PointWorldNameManager in Init and Refresh; RefreshTips
        /// null-checks it, but PlayProxyAgreeEffect reads it directly, so that method needs Init to
        /// have set it.
        /// </summary>
        protected PointNameShow _nameShow;

        #region API

        //创建时调用
        public virtual void Init(MapAreaRenderer areaRender, int posIndex)
        {
            // Renderer and index are stored before the name display is requested and before
            // DoRefresh, since both read them through gpIndex and the area data.
            _areaRender = areaRender;
            _posIndex = posIndex;
            // Any exception from fetching the name display or initialising its proxy flag is
            // swallowed, so the tips still refresh; on a first failure _nameShow stays null.
            try
            {
                _nameShow = PointWorldNameManager.instance.Show(this);
                if (_nameShow.selfProxFlag != null)
                {
                    _nameShow.selfProxFlag.Init(this);
                }
            }
            catch
            {
                //垃圾报
            }

            // Dispatches to the most derived DoRefresh, so subclass overrides already run during
            // Init.
            DoRefresh();
        }

        //刷新显示(刷新状态不用调Init)
        protected virtual void DoRefresh()
        {
            RefreshTips();
        }

        /// <summary>
        /// A nearFound point shows only the question tip; otherwise the debuff ring, help, marked
        /// and battle tips each follow their own condition.
        /// </summary>
        protected void RefreshTips()
        {
            if (_nameShow!=null&&_nameShow.selfProxFlag!=null)
            {
                _nameShow.selfProxFlag.Refresh();
            }
            // Looks up the point by local index in the renderer's own area data, so _posIndex must
            // lie within that points list.
            MapPointData point = _areaRender.areaData.points[_posIndex];
            // Forts and Buff towers keep their body visible even when nearFound; any other point
            // hides its body while nearFound is true.
            if (point.type == MapPointType.Fort || (point.type == MapPointType.Tower && point.towerType == TowerType.Buff))
            {
                bodyRoot.gameObject.SetActive(true);
            }
            else
            {
                bodyRoot.gameObject.SetActive(!point.nearFound);
            }

            // Computed once, because both the proxy-list check and the battle check below need the
            // global index.
            int gp = gpIndex;
            if (point.nearFound)
            {
                battleTip.SetActive(false);
                markedTip.SetActive(false);
                debuffRing.SetActive(false);
                helpTip.SetActive(false);
                qTip.SetActive(true);
            }
            else
            {
                // The ring needs both conditions: the point is in debuff range, and the source
                // point named by debuffPoint, in the same area, has status Found. A source with
                // any other status leaves the ring hidden.
                if (point.InDebuffRange())
                {
                    MapPointData debuffPoint = _areaRender.areaData.points[point.debuffPoint];
                    if (debuffPoint.status == MapPointStatus.Found)
                    {
                        debuffRing.SetActive(true);
                    }
                    else
                    {
                        debuffRing.SetActive(false);
                    }
                }
                else
                {
                    debuffRing.SetActive(false);
                }

                qTip.SetActive(false);
                // Help and marked tips are suppressed once the point is Occupied, even if its
                // global index is in the player's proxy list or the point is marked.
                if (point.status != MapPointStatus.Occupied && Season4Data.Data.self.proxyPosList.Contains(gp))
                {
                    helpTip.SetActive(true);
                }
                else
                {
                    helpTip.SetActive(false);
                }

                if (point.status != MapPointStatus.Occupied && point.marked)
                {
                    markedTip.SetActive(true);
                }
                else
                {
                    markedTip.SetActive(false);
                }

                //战斗提示
                battleTip.SetActive(Season4Data.Data.PointIsInBattle(gp));
            }
        }
        
        /// <summary>
        /// Destroys any previous temp mark tip first, so repeated calls leave one instance,
        /// parented to this node and placed at its position.
        /// </summary>
        public void ShowTempMarkTip()
        {
            if (_tempMarkTip != null)
            {
                Destroy(_tempMarkTip.gameObject);
            }

            _tempMarkTip = Instantiate(SingletonConfig<S4ResConfig>.instance.tempMarkTip, transform);
            _tempMarkTip.transform.position = transform.position;
            _tempMarkTip.Show();
        }

        public void HideTempMarkTip()
        {
            // Calls Hide and drops the reference, so a second call does nothing and the next Show
            // starts fresh.
            if (_tempMarkTip != null)
            {
                _tempMarkTip.Hide();
                _tempMarkTip = null;
            }
        }
        public void ShowWillLookTip()
        {
            if (_willLoopTip != null)
            {
                Destroy(_willLoopTip.gameObject);
            }

            _willLoopTip = Instantiate(SingletonConfig<S4ResConfig>.instance.willLookTip, transform);
            // Unlike the temp mark tip, this one sits at the below-node name anchor rather than at
            // the node centre.
            _willLoopTip.transform.position = onlyNamePos.position;
            _willLoopTip.Show();
        }

        public void HideWillLookTip()
        {
            if (_willLoopTip != null)
            {
                _willLoopTip.Hide();
                _willLoopTip = null;
            }
        }
        #endregion

        protected virtual void OnClick(PointerEventData eventData)
        {
            // Forwards the click to the mark buttons first, then toggles the info panel. A click
            // on the node whose info is already shown closes the panel and the selection frame;
            // any other click opens both for this node.
            MapCanvas.instance.markBtts.OnPointClick(this);
            if (PointInfoCanvasUtil.IsShowingPos(gpIndex))
            {
                PointInfoCanvasUtil.Hide();
                SelectNodeTip.HideTip();
            }
            else
            {
                RefreshSelectShowPos();
            }
        }

        public void RefreshSelectShowPos()
        {
            PointInfoCanvasUtil.Show(_areaRender, _posIndex);
            // Reads nearFound from the global map data by global index, not from the area data
            // that RefreshTips uses.
            if (Season4Data.Data.global.mapData.GetPos(gpIndex).nearFound)
            {
                //已经发现点的选中框在上方
                Vector3 p = onlyNamePos.position;
                // Places the frame one unit above the below-node anchor; for example, an anchor at
                // y 2.0 puts the frame at y 3.0 in world space.
                p.y = p.y + 1f;
                SelectNodeTip.ShowAt(p, transform.parent);
            }
            else
            {
                SelectNodeTip.ShowAt(foundNamePos.position, transform.parent);
            }
        }
        #region BY DATA CHANGE

        //别的地方没刷新到自己可能需要刷新 这时候会调用这个 在数据已经发生变化以后
        public virtual void Refresh()
        {
            // Unlike Init, DoRefresh is inside the try here, so an exception in any step stops the
            // rest of the refresh without propagating.
            try
            {
                _nameShow = PointWorldNameManager.instance.Show(this);
                if (_nameShow.selfProxFlag != null)
                {
                    _nameShow.selfProxFlag.Init(this);
                }

                DoRefresh();
            }
            catch
            {
            }
        }

        public virtual void PlayHelpEffect()
        {
            // Shows the help tip at once instead of waiting for a refresh, then plays the proxy
            // effect under the node's parent.
            helpTip.SetActive(true);
            ProxyEffect.PlayEffectAtPos(transform.position, transform.parent);
        }

        public virtual void PlayCreateProxyEffect()
        {
            ProxyEffect.PlayEffectAtPos(transform.position, transform.parent);
        }

        public virtual void PlayMarkedEffect()
        {
            MarkedNodeEffect.PlayEffectAtPos(transform.position, transform.parent);
        }

        public void PlayProxyAgreeEffect()
        {
            if (_nameShow.selfProxFlag != null)
            {
                _nameShow.selfProxFlag.PlayAgreeEffect();
            }
        }

        public virtual void PlayLookedEffect()
        {
            // Area index 0 and 1 each have their own effect pool; any other index uses the Area2
            // pool.
            if (areaIndex == 0)
            {
                DeleteArea0TreeEffectPool.PlayEffectAtPos(transform.position, transform.parent);
            }
            else if (areaIndex == 1)
            {
                DeleteArea1TreeEffectPool.PlayEffectAtPos(transform.position, transform.parent);
            }
            else
            {
                DeleteArea2TreeEffectPool.PlayEffectAtPos(transform.position, transform.parent);
            }
        }
        #endregion

        /// <summary>
        /// Plays exactly one click sound and then always runs OnClick, so subclasses change click
        /// behaviour by overriding OnClick rather than this interface method.
        /// </summary>
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            MapPointData p = _areaRender.areaData.points[_posIndex];
            // The normal sound covers Occupied points, and Found points that are nearFound unless
            // they are a Buff tower or a fort. Every other point picks by type: Castle and Village
            // get the low sound, Tower the mid sound, any other type the high one. For example, a
            // Found, nearFound Buff tower falls through to the switch and gets the mid sound.
            if (p.status == MapPointStatus.Occupied || (p.status == MapPointStatus.Found && p.nearFound && p.towerType!=TowerType.Buff && p.type!=MapPointType.Fort))
            {
                JalmeDex.Ex.fmod_play("", "event:/s4/click_place_normal");
            }
            else
            {
                switch (p.type)
                {
                    case MapPointType.Castle:
                    case MapPointType.Village:
                    {
                        //低级
                        JalmeDex.Ex.fmod_play("", "event:/s4/click_place_low");
                        break;
                    }

                    case MapPointType.Tower:
                    {
                        JalmeDex.Ex.fmod_play("", "event:/s4/click_place_mid");
                        break;
                        
                    }
                    default: //其他高级
                    {
                        JalmeDex.Ex.fmod_play("", "event:/s4/click_place_high");
                        break;
                        
                    }
                }
            }

            OnClick(eventData);
        }

        #region 被相邻点被打跑

        //相邻节点被打爆的时候调用
        public virtual void ChangeToOcp()
        {
            // Plays the finish sound and the occupation effect and clears the battle tip, without
            // rerunning DoRefresh, so subclass overrides update their own visuals. If this node's
            // info is open, the selection frame moves to the found-name anchor.
            JalmeDex.Ex.fmod_play("", "event:/s4/place_finished");
            battleTip.SetActive(false);
            OcpNodeEffect.PlayEffectAtPos(transform.position, transform.parent);
            if (PointInfoCanvasUtil.IsShowingPos(gpIndex))
            {
                SelectNodeTip.ShowAt(foundNamePos.position, transform.parent);
            }
        }

        /// <summary>
        /// Empty in the base class; subclasses animate the switch from not-attackable to attackable
        /// visuals here.
        /// </summary>
        protected virtual void ChangeToAttackable()
        {
            
        }

        public virtual void ChangeByNeighborOcp(int neighborPosIndex)
        {
            MapAreaData areaData = Season4Data.Data.global.mapData.areas[areaIndex];
            MapPointData pointData = areaData.points[posIndex];
            // An already occupied node only refreshes, because no attackable transition can apply
            // to it.
            if (pointData.status == MapPointStatus.Occupied)
            {
                Refresh();
                return;
            }

            // Attackability before the capture is rebuilt by setting the neighbour back to Found,
            // querying IsAttackable, then writing Occupied again. This expects the caller to have
            // already stored Occupied for the neighbour, since that is the value written back.
            MapPointData neighborData = areaData.points[neighborPosIndex];
            //先把邻居改变了
            neighborData.status = MapPointStatus.Found;
            bool old = Season4Data.Data.IsAttackable(gpIndex);
            neighborData.status = MapPointStatus.Occupied; //最后改回来

            // A transition plays only when the node is attackable now and was not before. For
            // example, old false and now true on a Debuff tower plays BDToAttEffect, and on any
            // other point the per-area effect; every other combination just refreshes.
            if (Season4Data.Data.IsAttackable(gpIndex) && !old)
            {
                ChangeToAttackable();
                if (pointData.towerType == TowerType.Debuff)
                {
                    BDToAttEffect.PlayEffectAtPos(transform.position, transform.parent);
                }
                else
                {
                    PlayToAttackbleEffect();
                }
            }
            else
            {
                Refresh();
            }
        }

        private void PlayToAttackbleEffect()
        {
            // Uses the same area mapping as PlayLookedEffect: 0 and 1 have their own effect, and
            // any other index uses Area2.
            if (areaIndex == 0)
            {
                Area0ToAttEffect.PlayEffectAtPos(transform.position, transform.parent);
            }
            else if (areaIndex == 1)
            {
                Area1ToAttEffect.PlayEffectAtPos(transform.position, transform.parent);
            }
            else
            {
                Area2ToAttEffect.PlayEffectAtPos(transform.position, transform.parent);
            }
        }

        #endregion

        /// <summary>
        /// 可否被增幅
        /// </summary>
        /// <returns></returns>
        public virtual bool HasBuffTip()
        {
            // Base nodes report no buff tip; the method is virtual so that other node types can
            // report otherwise.
            return false;
        }
    }
}
