/*
 * Runs the reveal of a hidden third-layer boss. Init keeps a dark mask over the box until its
 * ticket has been seen, and marks a fresh ticket as Season3Data.Data.newBossTicket, which the
 * canvas's CheckNewTicket reads after all layers have initialised. When that ticket arrives, a
 * coroutine disables input and walks the view from the first layer-3 box to this one. It then
 * flies a ticket onto the box, fades the mask, shakes the tree, and finally reveals the fourth
 * layer and scrolls to it.
 */
using System;
using System.Collections;
using DG.Tweening;
using Season2;
using UnityEngine.Rendering;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Season3
{
    public class BossLayer3HideBox : BossLayer3Box
    {
        public Animation boxAni;
        public SpriteRenderer mask;
        /// <summary>
        /// ticketToPos is in this box's local space; ticketStartPos is local to the fly ticket's
        /// parent.
        /// </summary>
        public Vector3 ticketToPos;
        public Vector3 ticketStartPos = new Vector3(-200, -100, -500);
        public float scale = 1;
        public float box1StayTime = 0.5f;
        public float scrollTime = 0.6f;
        public float maskFadeTime = 1f;
        public AnimationCurve maskFadeCure;
        public float moveToLastDelay = 0.5f;
        public float moveToLastTime = 2f;
        public float shakeStopDelay = 0.5f;
        public GameObject maskUnlockEffect;
        
        public override void Init(ABossLayer layer, string bossName)
        {
            base.Init(layer, bossName);
            var ticket = Season3Data.Data.GetHideBossBattleTicket(bossName);
            // Records this boss as the pending new ticket only if it has an unseen ticket with a
            // positive count and is not already recorded.
            if (ticket != null && ticket.isNew && ticket.count > 0 && Season3Data.Data.newBossTicket != bossName)
            {
                Season3Data.Data.newBossTicket = bossName;
            }

            // If there is no ticket yet, or the ticket has not been seen, the mask stays fully
            // opaque; only a seen ticket removes it.
            if (ticket == null || ticket.isNew)
            {
                mask.gameObject.SetActive(true);
                var color = mask.color;
                color.a = 1;
                mask.color = color;
            }
            else
            {
                mask.gameObject.SetActive(false);                
            }

            if (maskUnlockEffect != null)
            {
                maskUnlockEffect.SetActive(false);
            }
        }

        public override void OnGetHideBossTicket()
        {
            // Guarded by the new flag, which the coroutine clears at once, so a second call does
            // not replay the sequence.
            if (Season3Dao.IsNewHideBoss(bossName))
            {
                StartCoroutine(DoOnGetHideBossTicket());
            }
        }

        /// <summary>
        /// With the default timings the sequence lasts about 0.5 + 0.6 + flyTime + 0.5 + 2 + 0.5 =
        /// 4.1 s plus the ticket's flight and one frame. All waits use real time, so Time.timeScale
        /// does not stretch them.
        /// </summary>
        private IEnumerator DoOnGetHideBossTicket()
        {
            Season3Dao.ShowLastBoss(true);
            Season3Dao.SetHideBossNewFlag(bossName, false);
            mask.gameObject.SetActive(true);
            var color = mask.color;
            color.a = 1;
            mask.color = color;
            boss.ShowAs(true);
            if (maskUnlockEffect != null)
            {
                maskUnlockEffect.SetActive(false);
            }
            boss.ShowAs(false);
            
            //give time to init
            yield return null;
            
            //prevent force drag block FlyFrom animation
            UIEventSystem.EnableInput = false;

            // Assumes layer 3 has at least one box. The view starts on the first box, waits
            // box1StayTime, then scrolls to this box over scrollTime.
            var layer3Box = BossTreeDragController.instance.layer3.nowBoxList[0];
            BossTreeDragController.instance.InitToBox(layer3Box, 2);
            yield return new WaitForSecondsRealtime(box1StayTime);
            
            var time = scrollTime;
            BossTreeDragController.instance.ScrollMoveToBox(this, 2, true, time);
            yield return new WaitForSecondsRealtime(time);
            
            var flyTicket = CreateHideFlyTicket();
            yield return new WaitForSecondsRealtime(flyTicket.flyTime);

            if (maskUnlockEffect != null)
            {
                maskUnlockEffect.SetActive(true);
            }
            mask.DOFade(0, maskFadeTime).SetEase(maskFadeCure).UseCustomTimeScale();
            BossTreeDragController.instance.Shake();
            yield return new WaitForSecondsRealtime(moveToLastDelay);
            // The arrows and layer 4 can appear now because ShowLastBoss(true) was set at the
            // start and both read showLastBoss.
            BossTreeDragController.instance.layer3.RefreshArrowsShow();

            BossTreeDragController.instance.layer4.Init();
            var layer4Box = BossTreeDragController.instance.layer4.nowBoxList[0];
            BossTreeDragController.instance.ScrollMoveToBox(layer4Box, 3, true, moveToLastTime);
            // Input stays off until the shake stops, so the final scroll and the shake finish
            // undisturbed.
            yield return new WaitForSecondsRealtime(moveToLastTime + shakeStopDelay);

            BossTreeDragController.instance.StopShake();
            UIEventSystem.EnableInput = true;
        }

        /// <summary>
        /// Spawns a hidden-boss ticket under the drag controller and draws it through a
        /// SortingGroup at order 500. It then sets the ticket's start to ticketStartPos and its
        /// scale, and flies it to ticketToPos converted to world space; the caller waits for
        /// flyTime on the returned ticket.
        /// </summary>
        private BossFlyTicket CreateHideFlyTicket()
        {
            var start = transform.position;
            start = BossTreeDragController.instance.root.InverseTransformPoint(start);
            var flyTicket = HideBossFlyTicketPool.instance.CreateEffectAtPos(start, BossTreeDragController.instance.transform);
            flyTicket.ShowAs(bossName);

            var group = flyTicket.gameObject.GetComponent<SortingGroup>();
            if (group == null)
            {
                group = flyTicket.gameObject.AddComponent<SortingGroup>();
            }
            group.sortingOrder = 500;
            flyTicket.transform.localPosition = ticketStartPos;
            flyTicket.transform.localScale = Vector3.one * scale;

            var to = transform.TransformPoint(ticketToPos);
            flyTicket.Fly(to, null);
            return flyTicket;
        }
    }
}
