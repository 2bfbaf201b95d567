/*
 * Drives a legacy Animation component through four configured clip names, ignoring every call
 * while the object is inactive in the hierarchy.
 */
using UnityEngine;

namespace Season4
{
    public class NodeAnimationShow:ANodeAniShow
    {
        public Animation ani;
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
            // Plays only when the clip differs from the last one started, so repeated Idle calls
            // do not restart it. Once a clip is recorded, calling the same state again does
            // nothing, even after that clip has finished.
            if (_nowClip != clip)
            {
                _nowClip = clip;
                ani.Play(_nowClip);
            }
        }
    }
}
