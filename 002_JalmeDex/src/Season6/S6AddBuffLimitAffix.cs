/*
 * Affix data that holds a buff prefab reference and an inclusive count range.
 */
using CommonCode;
using UnityEngine;

namespace Season6
{
    /**
     *作用：在迷雾区域刷新一个buff，每个迷雾区域限制一个
     */
    public class S6AddBuffLimitAffix : AS6Affix
    {
        [Header("-------")]
        public Vector2Int count = new Vector2Int(1, 1);
        public RefGameObject buffPfb;

        public int getMaxCount()
        {
            // The int Random.Range leaves out its max, so y+1 lets count.y be picked; the default
            // (1,1) always gives 1.
            return UnityEngine.Random.Range(count.x, count.y + 1);
        }
    }
}
