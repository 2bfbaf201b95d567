/*
 * Declares DataNet.GlobalUserNetDao, a class with no members.
 */
using UnityEngine;

namespace DataNet
{
    public class GlobalUserNetDao
    {
    }
}
