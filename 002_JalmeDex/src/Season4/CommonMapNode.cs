/*
 * Map node that switches between three visuals: an occupied sprite, an attackable animation and a
 * not-attackable animation. Each DoRefresh picks one from the point's status and Season4Data
 * attackability. The transition methods play Tc on the outgoing visual and swap objects after a
 * short delay through delayCall, so the swap happens after the call has returned.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Season4
{
    public class CommonMapNode : AMapNode
    {
        //两种动画显示
        public ANodeAniShow attRoot; //已发现
        public ANodeAniShow notAttRoot; //未发现
        public SpriteRenderer ocRoot;
        /// <summary>
        /// Indexed by area index in Init, so it needs one sprite for every area the node can appear
        /// in.
        /// </summary>
        public Sprite[] ocSprites;

        #region API

        public override void Init(MapAreaRenderer areaRender, int posIndex)
        {
            base.Init(areaRender, posIndex);
            // Runs after base.Init, so the sprite is assigned after the first DoRefresh has
            // already chosen which root is active.
            ocRoot.sprite = ocSprites[_areaRender.index];
        }
        #endregion

        #region DO

        protected virtual void ShowAsOcq()
        {
            ocRoot.gameObject.SetActive(true);
            notAttRoot.gameObject.SetActive(false);
            // attRoot is null-checked only here; the other display and transition methods require
            // it to be set.
            if (attRoot != null)
            {
                attRoot.gameObject.SetActive(false);
            }
        }

        protected virtual void ShowAsAttackable()
        {
            ocRoot.gameObject.SetActive(false);
            notAttRoot.gameObject.SetActive(false);
            attRoot.gameObject.SetActive(true);
            if (Season4Data.Data.PointIsInBattle(gpIndex))
            {
                attRoot.Battle();
            }
            else
            {
                attRoot.Idle();
            }
        }

        protected virtual void ShowNoAttackable()
        {
            ocRoot.gameObject.SetActive(false);
            notAttRoot.gameObject.SetActive(true);
            attRoot.gameObject.SetActive(false);
            notAttRoot.Idle();
        }
        #endregion

        protected override void DoRefresh()
        {
            base.DoRefresh();
            // Occupied takes precedence over attackability: an Occupied point shows the occupied
            // sprite even if IsAttackable reports true for it.
            if (_areaRender.areaData.points[_posIndex].status == MapPointStatus.Occupied)
            {
                ShowAsOcq();
            }
            else if (Season4Data.Data.IsAttackable(gpIndex))
            {
                ShowAsAttackable();
            }
            else
            {
                ShowNoAttackable();
            }
            
        }

        protected override void ChangeToAttackable()
        {
            notAttRoot.Tc();
            // The delay of 0.15 lets the not-attackable Tc clip start before the attackable root
            // replaces it and plays Rc.
            this.delayCall(0.15f, () =>
            {
                notAttRoot.gameObject.SetActive(false);
                attRoot.gameObject.SetActive(true);
                attRoot.Rc();
            });
        }

        //相邻节点被打爆的时候调用
        public override void ChangeToOcp()
        {
            base.ChangeToOcp();
            attRoot.Tc();
            // The delay of 0.4 gives the attackable root's Tc clip time to play before the
            // occupied sprite takes over.
            this.delayCall(0.4f, () =>
            {
                ShowAsOcq();
            });
        }
    }
}
