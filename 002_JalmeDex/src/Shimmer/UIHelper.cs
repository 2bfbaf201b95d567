/*
 * Binds tip popups to UI objects through TouchHelper. ClickTips opens UITips with a buff's
 * description at the clicked object and then runs the optional action. LongPressTips opens fixed
 * text on pointer down and closes it on pointer up.
 */
using System.Text;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Shimmer.UI;
using JalmeDex;
using Spine.Unity;
using UnityEngine.Events;
using Color = UnityEngine.Color;
using XWeaponTrail = XftWeapon.XWeaponTrail;

namespace Shimmer
{
    public static class UIHelper
    {
        /// <summary>
        /// One flag shared by every object bound with LongPressTips, so pointer up on any of them
        /// closes UITips if any tip was opened by a pointer down.
        /// </summary>
        static bool _isOpenTips = false;
        
        public static void ClickTips(GameObject go, Game_RoleBuff buff, Sprite icon, System.Action action, float xFix, float yFix)
        {
            TouchHelper.OnClick(go, (obj, eventData, userdata) =>
            {
                string str = buff.GetBuffDes(icon);
                Singleton<UIManager>.I.Open<UITips>(str, obj.transform.position, xFix, yFix);
                action?.Invoke();
                return false;
            });
        }
        
        public static void LongPressTips(GameObject go, string content, float xFix = 0f, float yFix = 0f)
        {
            TouchHelper.OnDown(go, (obj, eventData, userData) =>
            {
                _isOpenTips = true;
                Singleton<UIManager>.I.Open<UITips>(content, obj.transform.position, xFix, yFix);
                return false;
            });
            
            TouchHelper.OnUp(go,(obj, eventdata, userdata) =>
            {
                if (_isOpenTips) 
                    Singleton<UIManager>.I.Close<UITips>();
                _isOpenTips = false;
                return false;
            });
        }

        public static StringBuilder StrBuffDes = new StringBuilder();
    }
}
