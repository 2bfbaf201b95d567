/*
 * Paints a mask texture for _targetImg: background colour everywhere except a rectangle around
 * _center, whose alpha blends toward _centerAlpha within _lerpSize of its edges. The texture is
 * made once from _canvas's size at 1/_scaleCut resolution and refilled on each showMask; setMask
 * updates the rectangle and optional values, then repaints.
 */
using CommonCode;
using System;
using UnityEngine;

public class Ui_tool_mask : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.Image _targetImg;
    [SerializeField] private Color _bgColor;
    [SerializeField] private Vector2 _size;
    [SerializeField] private Vector2 _center;
    [Range(0, 1)]
    [SerializeField] private float _centerAlpha = 0;
    [SerializeField] private RectTransform _canvas;
    [SerializeField] private float _lerpSize = 100;

    private Texture2D texture;
    private int width;
    private int height;


    private int _scaleCut = 5;

    [ContextMenu("showMask")]
    void Start()
    {


    }
    /// <summary>
    /// A lerpsize of zero or less, or a centerAlpha below zero, keeps the current value.
    /// </summary>
    public void setMask(Vector2 center, Vector2 size, float lerpsize = 0, float centerAlpha = -1)
    {
        _center = center;
        _size = size;
        if (lerpsize > 0)
        {
            _lerpSize = lerpsize;
        }
        if (centerAlpha >= 0)
            _centerAlpha = centerAlpha;
        showMask();
    }

    public void showMask()
    {

        ///创建纹理
        if (texture == null)
        {
            // width and height stay in canvas units while the texture is a fifth the size: a 1920
            // by 1080 canvas gives 384 by 216 pixels.
            width = (int)_canvas.sizeDelta.x;
            height = (int)_canvas.sizeDelta.y;
            texture = new Texture2D(width / _scaleCut, height / _scaleCut);

        }
        _targetImg.material.mainTexture = texture;
        //赋值给材质

        float left = (width) * 0.5f + _center.x - _size.x * 0.5f;
        float right = left + _size.x;
        float down = (height) * 0.5f + _center.y - _size.y * 0.5f;
        float up = down + _size.y;

        for (int y = 0; y < texture.height; y++)
        {
            int nowY = y * _scaleCut;
            for (int x = 0; x < texture.width; x++)
            {
                int nowX = x * _scaleCut;
                Color fillColor = _bgColor;
                float baseAlpha = _bgColor.a;
                //设置颜色
                if (nowX <= left || nowX >= right || nowY <= down || nowY >= up)
                {
                    fillColor.a = baseAlpha;
                }
                else
                {
                    // Each axis gives 1 at the edge, falling to 0 at _lerpSize inward; with
                    // _lerpSize 100 and a point 50 inside on x only, length 0.25 turns background
                    // alpha 0.8 and center alpha 0 into 0.2.
                    float lerpX = Mathf.Min(nowX - left, right - nowX);
                    float xLimit = lerpX >= _lerpSize ? 0 : (1 - lerpX / _lerpSize);
                    float lerpY = Mathf.Min(nowY - down, up - nowY);
                    float yLimit = lerpY >= _lerpSize ? 0 : (1 - lerpY / _lerpSize);
                    var length = new Vector2(xLimit, yLimit).SqrMagnitude();
                    if (length > 1) length = 1;

                    fillColor.a = (baseAlpha - _centerAlpha) * length + _centerAlpha;
                }

                texture.SetPixel(x,
                    y, fillColor);
            }
        }
        texture.Apply();
    }

    private void OnDisable()
    {
        // Dropping the texture makes the next showMask rebuild it from the current canvas size.
        texture = null;
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
}
