/*
 * Holds gang request messages in rows, along with a total count.
 */
using UnityEngine;
using System.Collections.Generic;
namespace DataNet
{
    public class GangOptMsgListEntity
    {
        public int total;
        public List<GangOptMsgEntity> rows;
    }
}
