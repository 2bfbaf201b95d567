/*
 * Serializable bundle of drag states: one BossTreeRtDragState for the root and one for each of the
 * four tree layers.
 */
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using Season2;
using UnityEngine;

namespace Season3
{
    [System.Serializable]
    public class BossTreeDragState
    {
        public BossTreeRtDragState root;
        public BossTreeRtDragState layer1;
        public BossTreeRtDragState layer2;
        public BossTreeRtDragState layer3;
        public BossTreeRtDragState layer4;
    }
}
