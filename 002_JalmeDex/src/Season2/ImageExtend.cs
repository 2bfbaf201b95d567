using UnityEngine;
using UnityEngine.UI;

namespace Season2 {
    /// <summary>
    /// 扩展
    /// </summary>
    public static class ImageExtend {

        //最大的大小
        public static void SetNativeSize(this Image img,Vector2 maxSize) {
            // SetNativeSize needs a sprite, so without one the size is left as it is.
            if (img.sprite == null) { return;  }
            img.SetNativeSize();
            Vector2 pSize = img.rectTransform.sizeDelta;

            // Shrinks uniformly to fit; native 400x200 with max 200x200 scales by 0.5 to 200x100.
            // Smaller images are never enlarged.
            if (pSize.x > maxSize.x || pSize.y > maxSize.y) {
                float xR = maxSize.x / pSize.x;
                float yR = maxSize.y / pSize.y;

                float r = Mathf.Min(xR, yR);

                pSize *= r;

                img.rectTransform.sizeDelta = pSize;
            }
        }

        //按照图片原始大小设定
        public static void SetPerfectNativeSize(this Image img,Vector2 maxSize) {
            if (img.sprite == null) { return; }
            img.SetNativeSize();
            Vector2 pSize = img.rectTransform.sizeDelta;

            // Multiplies by pixels per unit. A sprite at 100 px per unit and native 2x1 becomes
            // 200x100 before the fit check.
            float r = img.sprite.pixelsPerUnit;
            pSize *= r;

            if (pSize.x > maxSize.x || pSize.y > maxSize.y) {
                float xR = maxSize.x / pSize.x;
                float yR = maxSize.y / pSize.y;

                float r3 = Mathf.Min(xR, yR);

                pSize *= r3;
            }

            img.rectTransform.sizeDelta = pSize;
        }
    }
}
