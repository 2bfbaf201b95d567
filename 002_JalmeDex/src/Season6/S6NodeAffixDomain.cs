/*
 * Serializable floor containers: one is a list of affix ids tied to an int position, the other a
 * room with a fixed-length int node array and its affix entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{
    [Serializable]
    public class S6NodeAffixDomain
    {
        public int pos;
        public List<int> affixes = new List<int>();
    }

    [Serializable]
    public class S6GridRoom
    {
        [SerializeField] private int[] _nodes = new int[] { };

        public List<S6NodeAffixDomain> posAffixes = new List<S6NodeAffixDomain>();

        public S6GridRoom()
        {
        }

        public S6GridRoom(int length)
        {
            _nodes = new int[length];
        }

        public int this[int index]
        {
            get => _nodes[index];
            set => _nodes[index] = value;
        }


        /// <summary>
        /// True for a room built by the default constructor or with length 0.
        /// </summary>
        public bool IsNull()
        {
            return _nodes.Length == 0;
        }
    }
}
