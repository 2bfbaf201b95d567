/*
 * Animator-based counterpart of the node animation wrapper: each of the four triggers plays a
 * configured state by name, is skipped while the object is inactive, and ignores an empty or null
 * state name.
 */
using UnityEngine;

namespace Season4
{
    public class NodeAnimatorShow:ANodeAniShow
    {
        public Animator ani;

        public string idelClip;
        public string battleClicp;
        public string rcClip;
        public string tcClip;
        private string _nowClip;
        
        public override void Idle()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            Play(idelClip);
        }

        public override void Battle()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            Play(battleClicp);
        }

        public override void Rc()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            Play(rcClip);
        }

        /// <summary>
        /// Because inactive objects are skipped, Tc called on a hidden root has no effect.
        /// </summary>
        public override void Tc()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            Play(tcClip);
        }
        
     
        private void Play(string clip)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            // _nowClip is recorded before the empty-name check, so an empty state still becomes
            // the current clip and a repeat of it is skipped.
            if (_nowClip != clip)
            {
                _nowClip = clip;
                Play(ani,_nowClip);
            }
        }

        private static void Play(Animator ani ,string stateName)
        {
            if (string.IsNullOrEmpty(stateName))
            {
                return;
            }
            
            ani.Play(stateName);
        }
    }
}
