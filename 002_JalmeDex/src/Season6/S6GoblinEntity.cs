/*
 * A serializable pair of an index and a level, with no logic.
 */
using Season2;
using System;
using UnityEngine;

namespace Season6
{
    [Serializable]
    public class S6GoblinEntity
    {
        public int index;
        public int lv;
    }
}
