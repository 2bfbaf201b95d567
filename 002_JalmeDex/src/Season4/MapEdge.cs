/*
 * Draws the edge between two map points. Init stores the area renderer and two global position
 * indices, places this object at the first point and the to child at the second (terrain height
 * plus offY), then rotates and scales root to span them. Refresh then shows one of five line
 * objects, chosen from the points' status and marks. Refresh and ChangeToOcp keep _nowShowObj
 * equal to the line shown, and the effect methods compare against it.
 */
using System;
using CommonCode;
using UnityEngine;

namespace Season4
{
    [ExecuteInEditMode]
    public class MapEdge : MonoBehaviour
    {
        public Transform to;
        //实质的root 不放bj
        public Transform root;
        public SpriteRenderer arrow;

        /// <summary>
        /// Fraction of the edge left empty, split evenly between both ends; for example, 0.1 on a 5
        /// unit edge draws 4.5 units with 0.25 free at each end.
        /// </summary>
        [Range(0, 1)] public float padding = 0.1f;
        public SpriteRenderer OccupiedLine;
        public GameObject goldLine;
        public GameObject goldMarkedLine; //被标记增幅的
        public GameObject markLine;
        public SpriteRenderer foundLine;

        public Sprite[] foundLineSprites;
        public Sprite[] ocpLineSprites;


        public float offY = 0.3f;
        /// <summary>
        /// Link overwrites this with the arrow sprite's height in world units whenever the arrow
        /// has a sprite, so the serialized value only applies without one.
        /// </summary>
        public float normalLength = 10f;
        public float lengthMul = 1f;
        protected MapAreaRenderer _areaRender;
        /// <summary>
        /// Global position indices passed to mapData.GetPos, not area-local indices.
        /// </summary>
        protected int _p1;
        protected int _p2;
        /// <summary>
        /// Last object passed to ShowLine; null until the first Refresh.
        /// </summary>
        private GameObject _nowShowObj;
        public virtual void Init(MapAreaRenderer areaRender, int p1, int p2)
        {
            _areaRender = areaRender;
            _p1 = p1;
            _p2 = p2;
            // Both sprite arrays are indexed by area index.
            foundLine.sprite = foundLineSprites[areaRender.index];
            OccupiedLine.sprite = ocpLineSprites[areaRender.index];
            // InitPos must come before Link, which reads the to.localPosition that InitPos sets.
            InitPos();
            Link();
            Refresh();
        }

        /// <summary>
        /// Exactly one of the five line objects stays active: the one equal to line.
        /// </summary>
        private void ShowLine(GameObject line)
        {
            _nowShowObj = line;
            goldLine.SetActive(line==goldLine);
            foundLine.gameObject.SetActive(line==foundLine.gameObject);
            markLine.SetActive(line==markLine);
            OccupiedLine.gameObject.SetActive(line==OccupiedLine.gameObject);
            goldMarkedLine.SetActive(line==goldMarkedLine);
        }

        private bool IsBuffTower(MapPointData point)
        {
            // Holds for a Debuff tower with status Found; Refresh gives such an endpoint a gold
            // line toward a Found neighbour.
            return point.towerType == TowerType.Debuff && point.status == MapPointStatus.Found;
        }

        public void Refresh()
        {
            MapPointData p1 = _areaRender.mapRender.mapData.GetPos(_p1);
            MapPointData p2 = _areaRender.mapRender.mapData.GetPos(_p2);

            // Cases are checked in order. Both ends Occupied gives the occupied line. A Found
            // Debuff tower at either end gives gold (gold-marked if the other end is marked)
            // toward a Found end, occupied toward an Occupied end, and found otherwise. Otherwise,
            // both ends marked, or a marked end facing an Occupied end, gives the mark line, and
            // anything else the found line. For example, p1 marked and p2 Occupied, with neither a
            // Debuff tower, gives the mark line.
            if (p1.status == MapPointStatus.Occupied && p2.status == MapPointStatus.Occupied)
            {
                ShowLine(OccupiedLine.gameObject);
            }else if (IsBuffTower(p1))
            {
                if (p2.status == MapPointStatus.Found)
                {
                    if (p2.marked)
                    {
                        ShowLine(goldMarkedLine);
                    }
                    else
                    {
                        ShowLine(goldLine);
                    }
                }else if (p2.status == MapPointStatus.Occupied)
                {
                    ShowLine(OccupiedLine.gameObject);
                }
                else
                {
                    ShowLine(foundLine.gameObject);
                }
            }else if (IsBuffTower(p2))
            {
                if (p1.status == MapPointStatus.Found)
                {
                    if (p1.marked)
                    {
                        ShowLine(goldMarkedLine);
                    }
                    else
                    {
                        ShowLine(goldLine);
                    }
                }else if (p1.status == MapPointStatus.Occupied)
                {
                    ShowLine(OccupiedLine.gameObject);
                }
                else
                {
                    ShowLine(foundLine.gameObject);
                }
            }
            else if(p1.marked && p2.marked || (p1.marked && p2.status==MapPointStatus.Occupied) ||(p2.marked && p1.status==MapPointStatus.Occupied))
            {
                ShowLine(markLine);
            }
            else
            {
                ShowLine(foundLine.gameObject);
            }
        }

        private Vector3 GetCenterPos()
        {
            // Midpoint of the two endpoints in world space, where the line effects spawn.
            Vector3 pFrom = transform.position;
            Vector3 pTo = to.transform.position;
            return (pFrom + pTo) * 0.5f;
        }
        public void PlayFoundEffect()
        {
            // The spawned effect's local rotation is reset so that it takes root's orientation.
            FoundLineEffect.PlayEffectAtPos(GetCenterPos(),root).transform.localRotation = Quaternion.identity;
        }

        public void PlayMarkedEffect()
        {
            // After a delay of 1, plays only if the line shown at that moment is a mark or
            // gold-marked line, so a Refresh in between can suppress it.
            this.delayCall(1, () =>
            {
                if (_nowShowObj == markLine || _nowShowObj==goldMarkedLine)
                {
                    MarkedLineEffect.PlayEffectAtPos(GetCenterPos(),root).transform.localRotation = Quaternion.identity;
                }
            });
        }

        private void PlayOcpEffect()
        {
            OcpLineEffect.PlayEffectAtPos(GetCenterPos(), root).transform.localRotation = Quaternion.identity;
        }
        public void ChangeToOcp(int gpIndex)
        {
            // Effects play only when Refresh actually changed the shown line: switching to the
            // occupied line plays the occupation effect, and switching to the mark line plays the
            // marked effect. Any other change is silent.
            GameObject old = _nowShowObj;
            Refresh();
            if (_nowShowObj != old)
            {
                //显示不一样了 需要处理动画显示
                if (_nowShowObj == OccupiedLine.gameObject)
                {
                    PlayOcpEffect();

                }else if (_nowShowObj == markLine)
                {
                    MarkedLineEffect.PlayEffectAtPos(GetCenterPos(),root).transform.localRotation = Quaternion.identity;
                }
            }
        }

        #region LINK
        private void InitPos()
        {
            MapPointData p1 = _areaRender.mapRender.mapData.GetPos(_p1);
            MapPointData p2 = _areaRender.mapRender.mapData.GetPos(_p2);

            // The point's pos is 2D and maps to x and z; y is the renderer's height offset at that
            // spot plus offY.
            Vector3 p1v3 = new Vector3(p1.pos.x, 0, p1.pos.y);
            Vector3 p2v3 = new Vector3(p2.pos.x, 0, p2.pos.y);

            p1v3.y = _areaRender.mapRender.GetLocalHeightOffSet(p1v3.x, p1v3.z) + offY;
            p2v3.y = _areaRender.mapRender.GetLocalHeightOffSet(p2v3.x, p2v3.z) + offY;
            
            // The edge's origin is p1 and to is expressed relative to it, so Link can use
            // to.localPosition as the direction vector.
            transform.localPosition = p1v3;
            root.localPosition = Vector3.zero;
            to.localPosition = p2v3 - p1v3;
        }
        [ContextMenu("连接")]
        void Link()
        {
            
            // Stretches root along z: it rotates forward onto the edge direction, scales z so the
            // arrow covers (1 - padding) of the length, then shifts root by half the leftover. For
            // example, to at (3,0,4) with lengthMul 1, padding 0.1 and normalLength 1 gives length
            // 5, scale.z 4.5 and an offset of 0.25 along the direction.
            Sprite k = arrow.sprite;
            if (k != null)
            {
                normalLength = k.rect.size.y / k.pixelsPerUnit;
            }
            Vector3 p1 = to.localPosition;
            Vector3 p2 = Vector3.zero;
            Vector3 newDir = p1 - p2;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, newDir);
            Vector3 angle = rotation.eulerAngles;
            // Roll is zeroed so the sprite stays flat after FromToRotation.
            angle.z = 0;
            root.localEulerAngles = angle;
            Vector3 scale = root.localScale;
            float newLength = newDir.magnitude*lengthMul;
            float allScale = newLength * (1 - padding);
            scale.z = allScale / normalLength;
            root.localScale = scale;
            float offLength = (newLength - allScale) * 0.5f;
            Vector3 off = newDir.normalized * offLength;
            
            root.localPosition = off;
        }

        #endregion

    }
}
