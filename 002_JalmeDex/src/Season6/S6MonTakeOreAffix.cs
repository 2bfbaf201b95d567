/*
 * Data-only affix: a take rate, two ore drop flags, an exist time, an attach flag, and skill and
 * buff prefab references.
 */
using CommonCode;
using UnityEngine;

namespace Season6
{
    /**
     * 怪物携带矿石
     */
    public class S6MonTakeOreAffix : AS6Affix
    {
        public float takeRate;
        public bool onHitDropOre;
        public bool byHitDropOre;
        public float existTime;
        public bool attachToOre;
        public RefGameObject skill;
        public RefGameObject buff;
    }
}
