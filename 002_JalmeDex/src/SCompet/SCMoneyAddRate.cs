/*
 * Affix holding a money rate bonus, 0.2 by default, that other code reads.
 */
using UnityEngine;

namespace SCompet
{
    public class SCMoneyAddRate : ASCAffix
    {
        public float rateAdd = 0.2f;
    }
}
