/*
 * Abstract boss visual, tagged by boss name, that redraws itself for a given box state.
 */
using UnityEngine;

namespace Season3
{
    public abstract class AS3BoxSpecialBoss : MonoBehaviour
    {
        public string bossName;
        public abstract void Refresh(S3BoxBossState state);
    }
}
