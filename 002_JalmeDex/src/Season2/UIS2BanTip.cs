/*
 * Every frame, shows tip when money, truncated to an int, is zero or below, and hides it
 * otherwise.
 */
using UnityEngine;

namespace Season2
{
    /// <summary>
    /// 当金钱为 0 显示禁用提示
    /// </summary>
    public class UIS2BanTip : MonoBehaviour
    {
        public GameObject tip;

        void Update()
        {
            tip.SetActive((int)Season2Data.Data.money <= 0);
        }
    }
}
