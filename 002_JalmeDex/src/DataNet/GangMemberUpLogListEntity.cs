/*
 * Holds gang member log entries in rows, along with a total count.
 */
using UnityEngine;
using System.Collections.Generic;
namespace DataNet
{
    internal class GangMemberUpLogListEntity
    {
        public int total;
        public List<GangMemberUpLogEntity> rows;
    }
}
