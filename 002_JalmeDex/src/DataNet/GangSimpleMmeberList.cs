/*
 * Holds short gang member records in rows, along with a total count.
 */
using UnityEngine;
using System.Collections.Generic;
namespace DataNet
{
    public class GangSimpleMmeberList
    {
        public int total;
        public List<GangSimpleMemberDomain> rows;
    }
}
