/*
 * Holds a drawable region: a frame, draw and click callbacks, and a listener. ListenerItem
 * forwards OnClickUrl to its clickUrl delegate and does nothing when that delegate is null.
 */
using System;
using FENNERA.Kit;
using FENNERA.Kit.render;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Kit.Html.Parse
{
    [Preserve]
    public class DrwaElement
    {
        public SGRect frame = SGRect.Zero;

        public Action<SGGraphicAction, SGRect> OnDraw;

        public Action<SGRect, SGPoint> OnClick;

        public Listener listener;

        public class ListenerItem: Listener
        {
            public Action<string> clickUrl;

            void Listener.OnClickUrl(string url)
            {
                clickUrl?.Invoke(url);
            }
        }

        public interface Listener
        {
            void OnClickUrl(string url);
        }
    }
}
