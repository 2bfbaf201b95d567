/*
 * Keeps a SpriteRenderer tinted with S7FogAndLight's bgColor at full opacity, and repaints it
 * whenever that component raises onUpdateEvent while this object is enabled.
 */
using UnityEngine;

namespace Season7
{
    public class S7Bg:MonoBehaviour
    {
        public SpriteRenderer bg;

        private void Start()
        {
            if (S7FogAndLight.instance != null)
            {
                // Removing before adding keeps the handler from being registered twice when both
                // Start and OnEnable subscribe.
                S7FogAndLight.instance.onUpdateEvent -= UpdateColor;
                S7FogAndLight.instance.onUpdateEvent += UpdateColor;
            }   
        }
        
        
        private void OnDisable()
        {
            if (S7FogAndLight.instance != null)
            {
                S7FogAndLight.instance.onUpdateEvent -= UpdateColor;
            }   
        }

        private void OnEnable()
        {
            if (S7FogAndLight.instance != null)
            {
                S7FogAndLight.instance.onUpdateEvent -= UpdateColor;
                S7FogAndLight.instance.onUpdateEvent += UpdateColor;
            }
            UpdateColor();
        }
        
        
        private void UpdateColor()
        {
            if (bg != null && S7FogAndLight.instance != null)
            {
                var color = S7FogAndLight.instance.bgColor;
                // Alpha is forced to 1 whatever bgColor holds.
                color.a = 1f;
                bg.color = color;
            }
        }
    }
}
