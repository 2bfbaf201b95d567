/*
 * Each frame, widens the SpriteRenderer to match a content RectTransform plus padding, never below
 * minWidth. The width is scaled by the sprite's depth from the camera relative to the canvas plane
 * distance, then divided by its own x scale. For example, a width of 800 at half the plane
 * distance with an x scale of 2 gives a sprite width of 200.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Season2
{
    public class Season2UIBg : MonoBehaviour
    {
        public float minWidth = 600;
        public float lefPadding;
        public float rightPadding;
        public RectTransform contentRt;
        private SpriteRenderer _sr;
        private Camera _cam;

        private Canvas _canvas;

        // Start is called before the first frame update
        void Start()
        {
            _sr = GetComponent<SpriteRenderer>();
            _cam = Camera.main;
            _canvas = transform.root.GetComponent<Canvas>();
        }

        // Update is called once per frame
        void Update()
        {
            var sizeDelta = contentRt.sizeDelta;
            float width = lefPadding + rightPadding + sizeDelta.x;
            width = Mathf.Max(width, minWidth);

            Vector3 camPos = _cam.transform.position;
            Vector3 selfPos = this.transform.position;
            float planeDis = _canvas.planeDistance;
            float ratio = (selfPos.z-camPos.z) / planeDis;
            float scaleX = this.transform.localScale.x;
            Vector2 size = _sr.size;
            size.x = width * ratio / scaleX;
            _sr.size = size;
        }
    }
    
}
