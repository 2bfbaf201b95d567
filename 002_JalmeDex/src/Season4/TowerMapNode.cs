/*
 * Drives the display of a tower point on the map according to its saved MapPointData. Occupied
 * towers hide their extra visuals. Debuff towers show their own animated root in place of the base
 * node's attack roots, while buff towers show a buff marker and effect. Debuff towers also handle
 * occupation with their own effect sequence and ignore changes caused by a neighbour being
 * occupied.
 */
using UnityEngine;
using JsonFx.Json;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Animation = Spine.Animation;
using Sirenix.OdinInspector;
using System.Collections.Concurrent;
using Debug = UnityEngine.Debug;
using DG.Tweening;
using CommonCode;
using Season2;
using FMODUnity;

namespace Season4
{
    public class TowerMapNode : CommonMapNode
    {
        public ANodeAniShow bdRoot;
        public GameObject buffEffectRoot;
        MapPointStatus _oldStatus;

        /// <summary>
        /// A buff tip shows only for Buff towers not yet occupied.
        /// </summary>
        public override bool HasBuffTip()
        {
            MapPointData pointData = _areaRender.areaData.points[_posIndex];
            return pointData.status != MapPointStatus.Occupied
                && pointData.towerType == TowerType.Buff;
        }

        /// <summary>
        /// Returns before base.DoRefresh when the render or name display is missing. Otherwise the
        /// base refresh runs first, so the changes below override the roots it set.
        /// </summary>
        protected override void DoRefresh()
        {
            if (_areaRender == null || _nameShow == null)
            {
                return;
            }
            base.DoRefresh();

            MapPointData pointData = _areaRender.areaData.points[_posIndex];
            if (pointData.status == MapPointStatus.Occupied)
            {
                bdRoot.gameObject.SetActive(false);
                _nameShow.ShowBuff(false);
                buffEffectRoot.SetActive(false);
            }
            else if (pointData.towerType == TowerType.Debuff)
            {
                bdRoot.gameObject.SetActive(true);
                bdRoot.Idle();
                attRoot.gameObject.SetActive(false);
                notAttRoot.gameObject.SetActive(false);
                ocRoot.gameObject.SetActive(false);
                _nameShow.ShowBuff(false);
                // Battle is played after Idle, so a tower with an active battle tip ends on the
                // battle animation.
                if (battleTip.activeSelf)
                {
                    bdRoot.Battle();
                }
                buffEffectRoot.SetActive(false);
            }
            else if (pointData.towerType == TowerType.Buff)
            {
                bdRoot.gameObject.SetActive(false);
                _nameShow.ShowBuff(true);
                buffEffectRoot.SetActive(true);
            }
            else
            {
                bdRoot.gameObject.SetActive(false);
                _nameShow.ShowBuff(false);
                buffEffectRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Debuff towers play their own capture effect and switch to the occupied root after 0.4
        /// seconds. Other towers use the base behaviour. Both paths hide the buff effect and debuff
        /// root after the same delay.
        /// </summary>
        public override void ChangeToOcp()
        {
            if (_areaRender.areaData.points[_posIndex].towerType == TowerType.Debuff )
            {
                battleTip.SetActive(false);
                OcpNodeEffect.PlayEffectAtPos(transform.position, transform.parent);
                bdRoot.Tc();

                Ex.delayCall(this, 0.4f, () =>
                {
                    attRoot.gameObject.SetActive(false);
                    ocRoot.gameObject.SetActive(true);
                });

                // Moves the selection tip to this node only when the point info display is showing
                // this node's global index.
                if (PointInfoCanvasUtil.IsShowingPos(gpIndex))
                {
                    SelectNodeTip.ShowAt(foundNamePos.position, transform.parent);
                }

                ParticleSystem ps = buffEffectRoot.GetComponentInChildren<ParticleSystem>();
                if (ps != null)
                {
                    ps?.Stop();
                }
            }
            else
            {
                base.ChangeToOcp();
            }

            Ex.delayCall(this, 0.4f, () =>
            {
                buffEffectRoot.SetActive(false);
                bdRoot.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Occupying a neighbour changes nothing on a Debuff tower; every other tower passes the
        /// event to the base node.
        /// </summary>
        public override void ChangeByNeighborOcp(int neighborPosIndex)
        {
            TowerType devPos = _areaRender.areaData.points[_posIndex].towerType;

            if (devPos != TowerType.Debuff)
            {
                base.ChangeByNeighborOcp(neighborPosIndex);
            }
        }
    }
}
