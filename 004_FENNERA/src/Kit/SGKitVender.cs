/*
 * Public static forwarders that show or hide the kit window by delegating to SGApplication.
 */
using UnityEngine;

namespace FENNERA.Kit
{
    public static class SGKitVender
    {
        /// <summary>
        /// 显示水印
        /// </summary>
        public static  void ShowKitWindow()
        {
            SGApplication.ShowKitWindow();
        }

        /// <summary>
        /// 隐藏水印
        /// </summary>
        public static void HideKitWindow()
        {
            SGApplication.HideKitWindow();
        }
        
       
    }
}
