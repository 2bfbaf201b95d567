/*
 * Base for panels under the map: Show and Hide just toggle the GameObject active, and subclasses
 * can override either.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season7
{
    /// <summary>
    /// 地图下面几个界面的基类
    /// </summary>
    public abstract class AS7GangPanel : MonoBehaviour
    {
        public bool hasBg = true;

        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
