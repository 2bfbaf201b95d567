using UnityEngine;

namespace SCompet
{
    /// <summary>
    /// Affix holding a shop money rate bonus, 0.2 by default, that other code reads.
    /// </summary>
    public class SCShopMoneyAddRate : ASCAffix
    {
        public float rateAdd = 0.2f;
    }
}
