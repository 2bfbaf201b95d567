/*
 * Wraps a list of stronghold data records for a single payload.
 */
using UnityEngine;
using System.Collections.Generic;
namespace DataNet
{
    public class GangStrongholdDataList
    {
        public List<GangStrongholdData> lists;
    }
}
