/*
 * Map node for event points, whose visuals depend on whether the player has already triggered the
 * event. A triggered event shows the occupied sprite; otherwise an attackable point shows the
 * can-get animation and any other point the can't-get one. It keeps the base tips through
 * DoRefresh and adds delayed swaps when the point turns attackable or is occupied.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Season4
{
    public class EventMapNode : AMapNode
    {
        public NodeAnimatorShow canGetRoot; //可领取动画
        public NodeAnimatorShow cantGetRoot; //不可领取动画
        public SpriteRenderer ocRoot;
        public Sprite[] ocSprites;

        #region API

        public override void Init(MapAreaRenderer areaRender, int posIndex)
        {
            base.Init(areaRender, posIndex);
            ocRoot.sprite = ocSprites[_areaRender.index];
        }
        #endregion

        #region SHOW

        protected override void DoRefresh()
        {
            base.DoRefresh();
            RefreshShow();
        }

        private void RefreshShow()
        {
            // The triggered state comes from the player's own data rather than from point status,
            // and it takes precedence over attackability.
            if (Season4Data.Data.self.HasTriggerEventPoint(gpIndex))
            {
                ocRoot.gameObject.SetActive(true);
                canGetRoot.gameObject.SetActive(false);
                cantGetRoot.gameObject.SetActive(false);
            }
            else
            {
                if (Season4Data.Data.IsAttackable(gpIndex))
                {
                    ocRoot.gameObject.SetActive(false);
                    canGetRoot.gameObject.SetActive(true);
                    cantGetRoot.gameObject.SetActive(false);

                    canGetRoot.Idle();
                }
                else
                {
                    ocRoot.gameObject.SetActive(false);
                    canGetRoot.gameObject.SetActive(false);
                    cantGetRoot.gameObject.SetActive(true);

                    cantGetRoot.Idle();
                }
            }
        }
        #endregion

        protected override void ChangeToAttackable()
        {
            // The base hook is empty. RefreshShow first aligns the roots with current data, then
            // Tc plays on the can't-get root. If the point already counts as attackable, that root
            // is inactive and the Animator wrapper ignores Tc.
            base.ChangeToAttackable();
            RefreshShow();
            cantGetRoot.Tc();
            this.delayCall(0.15f, () =>
            {
                cantGetRoot.gameObject.SetActive(false);
                canGetRoot.gameObject.SetActive(true);
                canGetRoot.Idle();
            });
        }

        //相邻节点被打爆的时候调用
        public override void ChangeToOcp()
        {
            base.ChangeToOcp();
            canGetRoot.Tc();
            // Uses the same 0.15 delay as the attackable transition, shorter than the 0.4 used by
            // CommonMapNode.
            this.delayCall(0.15f, () =>
            {
                canGetRoot.gameObject.SetActive(false);
                ocRoot.gameObject.SetActive(true);
            });
        }

    }
}
