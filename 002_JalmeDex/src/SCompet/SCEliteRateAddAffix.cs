/*
 * Affix that only carries a rate bonus, 0.2 by default, for other code to read.
 */
using UnityEngine;

namespace SCompet
{
    public class SCEliteRateAddAffix : ASCAffix
    {
        public float rateAdd = 0.2f;
    }
}
