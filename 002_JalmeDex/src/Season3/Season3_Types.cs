/*
 * Holds the third season's serializable pair of a position and a rotation for a dragged boss tree.
 * It also holds the enums for box-boss lock state and space battle state.
 */
using System;
using UnityEngine;

namespace Season3
{
    [Serializable]
    public struct BossTreeRtDragState
    {
        public Vector3 pos;
        public Vector3 rotation;
    }

    public enum S3BoxBossState
    {
        Lock,
        UnLock,
        Select,
    }

    public enum SpaceState
    {
        Normal,
        Battle,
        Finished,
        Fail,
    }
}
