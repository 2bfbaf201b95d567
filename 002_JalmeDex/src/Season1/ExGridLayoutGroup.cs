using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    /// <summary>
    /// Grid layout with a switch for whether the children are sized to cellSize (on) or keep their
    /// own size (off).
    /// </summary>
    public class ExGridLayoutGroup : GridLayoutGroup
    {
        [SerializeField] bool m_isForceCellSize = true;

        public bool IsForceCellSize
        {
            get { return m_isForceCellSize; }
            set { m_isForceCellSize = value; }
        }
    }
}
