/*
 * Holds gang tip records in rows, along with a total count.
 */
using UnityEngine;
using System.Collections.Generic;
namespace DataNet
{
    [System.Serializable]
    public class GangTipsEntityList
    {
        public int total;
        public List<GangTipsEntity> rows;
    }
}
