/*
 * Fort node that adds wall and normal effect objects, shown while the point is unoccupied and
 * hidden once it is Occupied.
 */
using CommonCode;
using UnityEngine;

namespace Season4
{
    public class FortMapNode : CommonMapNode
    {
        public GameObject wallEffect;
        public GameObject normalEffect;
        protected override void DoRefresh()
        {
            base.DoRefresh();
            if (_areaRender.areaData.points[_posIndex].status == MapPointStatus.Occupied)
            {
                wallEffect.SetActive(false);
                normalEffect.SetActive(false);
            }
            else
            {
                wallEffect.SetActive(true);
                normalEffect.SetActive(true);
            }
        }

        public override void ChangeToOcp()
        {
            base.ChangeToOcp();
            // Both effects are forced on first. After a delay of 0.4, matching the base occupied
            // swap, they are hidden and the wall burst spawns at the wall effect's position.
            normalEffect.SetActive(true);
            wallEffect.SetActive(true);
            this.delayCall(0.4f, () =>
            {
                normalEffect.SetActive(false);
                wallEffect.SetActive(false);
                WallBoomEffect.PlayEffectAtPos(wallEffect.transform.position, transform.parent);

            });
        }
    }
}
