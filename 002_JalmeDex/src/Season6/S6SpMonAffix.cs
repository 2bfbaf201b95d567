/*
 * Affix whose GetValue reports rate, 0.1 by default. It also carries a count range and a list of
 * prefab references.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season6
{
    public class S6SpMonAffix : AS6Affix
    {
        public float rate = 0.1f;
        public Vector2Int count = new Vector2Int(1, 1);
        public List<RefGameObject> monList = new List<RefGameObject>();

        public override float GetValue()
        {
            return rate;
        }
    }
}
