/*
 * Popup that shows one ore's icon, localized name and description, looked up by ore index. Hide
 * runs the optional callback passed to Show and then destroys the canvas. CloseDirect and the
 * static HideIfNotNull destroy it without running the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Ex = CommonCode.Ex;
using CommonCode;
using JalmeDex;
using Season2;

namespace Season6
{
    [Path("Canvas_S6/S6OreDesShowCanvas", true, true)]
    public class S6OreDesShowCanvas : AComCanvas<S6OreDesShowCanvas>
    {
        public Image iconImg;
        public Vector2 maxSize = new Vector2(80f, 80f);
        public Image[] bgs;
        public Text desTxt;
        public Text nameTxt;
        Action _onClose;
        public static void HideIfNotNull()
        {
            if (_instance != null) 
            {
                _instance.CloseDirect();
                _instance = null;
            }
        }
        public void Show(int oreIndex, Action onClose = null)
        {
            _onClose = onClose;
            gameObject.SetActive(true);
            iconImg.sprite = SingletonConfig<S6ResConfig>.instance.oreIcons[oreIndex];
            // The icon is sized through SetNativeSize with maxSize, which is 80 by 80 by default.
            iconImg.SetNativeSize(maxSize);
            string nameKey = S6LanguageUtil.GetOreNameKey(oreIndex);
            string desKey = S6LanguageUtil.GetOreDesKey(oreIndex);
            nameTxt.text = Ex.local(nameKey);
            desTxt.text = Ex.local(desKey);
        }
        public void CloseDirect()
        {
            Object.Destroy(gameObject);
        }

        public void Hide()
        {
            _onClose?.Invoke();
            // The callback is cleared right after it runs.
            _onClose = null;
            Object.Destroy(gameObject);
        }
    }
}
