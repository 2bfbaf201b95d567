/*
 * Drives one chomper's Spine animation and outline. Init hides the outline, reads the ID and
 * starts a self-repeating idle. Enter and Exit fade the outline in and out around a looping tap
 * clip. Release either returns to idle or plays the death sequence; once dead, every public action
 * does nothing and the idle chain stops.
 */
using DG.Tweening;
using System;
using CommonCode;
using JalmeDex;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 杀虫甲虫
/// </summary>
namespace Season1
{
    public class Chomper : MonoBehaviour
    {
        private Transform m_trfSelf;

        private SkeletonGraphic m_skgChomper;
        public SkeletonGraphic ChomperAnim { get { return m_skgChomper; } }
        private Material m_matChomper;
        private AntidoteDrug m_antidoteDrug;
        public AntidoteDrug Antidote { get { return m_antidoteDrug; } }
        private bool m_bDead;
        public bool IsDead {
            get { return m_bDead; }
            set { m_bDead = value; }
        }

        private int m_nID;
        public int ID { get { return m_nID; } }
        
        public void Init()
        {
            m_trfSelf = transform;
            m_skgChomper = m_trfSelf.GetComponent<SkeletonGraphic>();
            m_matChomper = m_skgChomper.material;
            m_antidoteDrug = m_trfSelf.Find("ChopmerCollider").GetComponent<AntidoteDrug>();
            m_skgChomper.AnimationState.Complete += OnIdleComplete;
            // The outline starts invisible so Enter can fade its alpha up to 1.
            Color c = m_matChomper.GetColor("_LineColor");
            c.a = 0;
            m_matChomper.SetColor("_LineColor", c);
            // The ID is the last character of the object name: "Chomper3" gives 3, and a non-digit
            // leaves 0.
            int.TryParse(m_trfSelf.name[m_trfSelf.name.Length - 1].ToString(), out m_nID);
            Idle();
        }

        public void Idle()
        {
            if (m_bDead) return;
            string strAnim = "xh";
            // Range(1, 4) returns 1 to 3. A 1 plays "xh"; a 2 or 3 plays "xh2" or "xh3".
            int nRandom = UnityEngine.Random.Range(1, 4);
            if (nRandom > 1)
            {
                strAnim += nRandom.ToString();
            }
            if (m_skgChomper == null) return;
            m_skgChomper.AnimationState.SetAnimation(0, strAnim, false);

        }

        public void Enter()
        {
            if (m_bDead) return;
            m_skgChomper.AnimationState.SetAnimation(0, "tap_xh", true);
            m_matChomper.DOFade(1, "_LineColor", 0.3f).SetEase(Ease.InQuad).SetUpdate(true);
        }

        public void Exit()
        {
            if (m_bDead) return;
            Idle();
            m_matChomper.DOFade(0, "_LineColor", 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
        }

        public void Release(bool bUseRight)
        {
            if (m_bDead) return;
            m_matChomper.DOFade(0, "_LineColor", 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
            if (bUseRight)
            {
                m_skgChomper.AnimationState.SetAnimation(0, "tap", false);
                // "si" is queued after "tap". The dead flag then stops OnIdleComplete from
                // restarting idle.
                m_skgChomper.AnimationState.AddAnimation(0, "si", false, 0);
                m_bDead = true;
                enabled = false;
            }
            else
            {
                Idle();
            }
        }

        private void OnIdleComplete(Spine.TrackEntry entry)
        {
            if (m_bDead) return;
            // Only idle clips chain into a new random idle; "tap_xh" and "tap" do not start with
            // "xh".
            if (entry.Animation.Name.Substring(0, 2).Equals("xh"))
            {
                Idle();
            }
        }

    }
}
