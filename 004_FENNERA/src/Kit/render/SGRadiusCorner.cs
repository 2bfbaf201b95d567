/*
 * Fills its rect with the graphic's colour, either as a plain quad or, when ClipsToBounds is on
 * and the radius is at least 1, as a rounded rectangle. OnPopulateMesh picks the path on each mesh
 * rebuild, and both setters mark the vertices dirty so Unity rebuilds the mesh. The rounded path
 * lays out three rectangular strips from twelve fixed vertices, then fans a quarter circle from
 * each inner corner vertex. It takes its bounds from GetDrawingDimensions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace FENNERA.Kit.render
{
    [RequireComponent(typeof(CanvasRenderer))]
    public class SGRadiusCorner : MaskableGraphic
    {
        /// <summary>
        /// Segments per quarter circle. Each corner adds TriangleNum + 1 vertices.
        /// </summary>
        private int TriangleNum = 10;
        [SerializeField]
        private float radius = 0;
        private bool _clipsToBounds = false;

        public bool ClipsToBounds
        {
            set
            {
                // Skipping equal values avoids a needless mesh rebuild.
                if (_clipsToBounds == value)
                    return;

                _clipsToBounds = value;
                SetVerticesDirty();
            }
            get { return _clipsToBounds; }
        }
        public float Radius
        {
            set
            {
                // Negative values clamp to 0, which OnPopulateMesh draws as a plain rectangle.
                radius = Mathf.Max(0, value);
                SetVerticesDirty();
            }
            get { return radius; }
        }



        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect rect = GetPixelAdjustedRect();
            // An empty or inverted rect leaves the mesh empty.
            if (rect.width <= 0 || rect.height <= 0)
                return;

            if (radius < 1 || !_clipsToBounds)
            {
                DrawRectangle(vh, rect);
            }
            else
            {
                DrawRoundedRectangle(vh, radius);
            }
        }
        void DrawRectangle(VertexHelper vh, Rect rect)
        {
            Vector3 bottomLeft, bottomRight, topLeft, topRight;
            topLeft = new Vector3(rect.xMin, rect.yMin);
            bottomLeft = new Vector3(rect.xMin, rect.yMax);
            topRight = new Vector3(rect.xMax, rect.yMax);
            bottomRight = new Vector3(rect.xMax, rect.yMin);
            // Triangle indices are offset from the current vertex count, so this works after
            // earlier vertices.
            int temIndex = vh.currentVertCount;
            vh.AddVert(topLeft, color, Vector2.zero);
            vh.AddVert(bottomLeft, color, Vector2.up);
            vh.AddVert(topRight, color, Vector2.one);
            vh.AddVert(bottomRight, color, Vector2.right);

            vh.AddTriangle(temIndex, temIndex + 1, temIndex + 2);
            vh.AddTriangle(temIndex, temIndex + 2, temIndex + 3);
        }
        void DrawRoundedRectangle(VertexHelper vh, float radius)
        {
            //获取绘制矩形区域
            Vector4 dimensions = GetDrawingDimensions(false);
            Vector4 uv = Vector4.zero;
            var color32 = color;
            // Needed because the strip and corner triangles below use absolute vertex indices that
            // assume the helper starts empty.
            vh.Clear();
            //uv坐标和顶点的比值
            var widthBL = (radius / (dimensions.z - dimensions.x));
            // A radius of 20 on a 200-wide rect gives widthBL 0.1. Height works the same way.
            var heightBL = (radius / (dimensions.w - dimensions.y));

            #region 绘制矩形四个部分
            //左边矩形顶点
            vh.AddVert(new Vector3(dimensions.x, dimensions.w - radius), color32, new Vector2(uv.x, uv.w - heightBL));
            vh.AddVert(new Vector3(dimensions.x, dimensions.y + radius), color32, new Vector2(uv.x, uv.y + heightBL));
            vh.AddVert(new Vector3(dimensions.x + radius, dimensions.w), color32, new Vector2(uv.x + widthBL, uv.w));
            vh.AddVert(new Vector3(dimensions.x + radius, dimensions.w - radius), color32, new Vector2(uv.x + widthBL, uv.w - heightBL));
            vh.AddVert(new Vector3(dimensions.x + radius, dimensions.y + radius), color32, new Vector2(uv.x + widthBL, uv.y + heightBL));
            vh.AddVert(new Vector3(dimensions.x + radius, dimensions.y), color32, new Vector2(uv.x + widthBL, uv.y));
            //右边矩形顶点
            vh.AddVert(new Vector3(dimensions.z - radius, dimensions.w), color32, new Vector2(uv.z - widthBL, uv.w));
            vh.AddVert(new Vector3(dimensions.z - radius, dimensions.w - radius), color32, new Vector2(uv.z - widthBL, uv.w - heightBL));
            vh.AddVert(new Vector3(dimensions.z - radius, dimensions.y + radius), color32, new Vector2(uv.z - widthBL, uv.y + heightBL));
            vh.AddVert(new Vector3(dimensions.z - radius, dimensions.y), color32, new Vector2(uv.z - widthBL, uv.y));
            vh.AddVert(new Vector3(dimensions.z, dimensions.w - radius), color32, new Vector2(uv.z, uv.w - heightBL));
            vh.AddVert(new Vector3(dimensions.z, dimensions.y + radius), color32, new Vector2(uv.z, uv.y + heightBL));

            // Vertices 0 to 5 lie on the left edge and on x = left + radius; vertices 6 to 9 lie
            // on x = right - radius, and 10 and 11 on the right edge. These six triangles form the
            // left strip between the arcs, the full-height middle strip, and the right strip.
            vh.AddTriangle(1, 0, 3);
            vh.AddTriangle(1, 3, 4);

            vh.AddTriangle(5, 2, 6);
            vh.AddTriangle(5, 6, 9);

            vh.AddTriangle(8, 7, 10);
            vh.AddTriangle(8, 10, 11);
            #endregion

            #region 绘制四个圆角
            List<Vector2> listCenter = new List<Vector2>();
            List<Vector2> listCenterBl = new List<Vector2>();
            List<int> listIndex = new List<int>();

            // The corner centres are inner vertices 7, 3, 4 and 8, listed top-right, top-left,
            // bottom-left, bottom-right. This order matches the angle sweep, which starts at 0 and
            // turns counter-clockwise.
            listCenter.Add(new Vector2(dimensions.z - radius, dimensions.w - radius));
            listCenterBl.Add(new Vector2(uv.z - widthBL, uv.w - heightBL));
            listIndex.Add(7);

            listCenter.Add(new Vector2(dimensions.x + radius, dimensions.w - radius));
            listCenterBl.Add(new Vector2(uv.x + widthBL, uv.w - heightBL));
            listIndex.Add(3);

            listCenter.Add(new Vector2(dimensions.x + radius, dimensions.y + radius));
            listCenterBl.Add(new Vector2(uv.x + widthBL, uv.y + heightBL));
            listIndex.Add(4);

            listCenter.Add(new Vector2(dimensions.z - radius, dimensions.y + radius));
            listCenterBl.Add(new Vector2(uv.z - widthBL, uv.y + heightBL));
            listIndex.Add(8);

            // With TriangleNum 10, each step is 9 degrees, so each corner spans 90 degrees in 10
            // steps.
            float Uangle = Mathf.PI / 2 / TriangleNum;
            float angle = 0;

            for (int i = 0; i < listIndex.Count; i++)
            {
                var tempIndex = vh.currentVertCount;
                for (int j = 0; j <= TriangleNum; j++)
                {
                    float cos = Mathf.Cos(angle);
                    float sin = Mathf.Sin(angle);

                    Vector3 axis = new Vector3(listCenter[i].x + cos * radius, listCenter[i].y + sin * radius);
                    Vector2 bl = new Vector2(listCenterBl[i].x + cos * widthBL, listCenterBl[i].y + sin * heightBL);
                    vh.AddVert(axis, color32, bl);
                    angle += Uangle;
                }

                // The inner loop overshoots by one step. Stepping back makes the next corner start
                // where this one ended, so the corners cover 0-90, 90-180, 180-270 and 270-360
                // degrees in turn.
                angle -= Uangle;

                for (int j = 0; j <= TriangleNum - 1; j++)
                {
                    // Fans from the corner's inner vertex through consecutive arc vertices. The
                    // arc's end points share positions with strip vertices, such as 10 and 6 for
                    // the top-right corner, which closes the outline.
                    vh.AddTriangle(listIndex[i], tempIndex + j + 1, tempIndex + j);
                }
            }


            #endregion
        }

        Vector4 GetDrawingDimensions(bool shouldPreserveAspect)
        {
            // Padding stays zero, and the only caller passes false, which skips the aspect branch.
            // The result is therefore the rect's xMin, yMin, xMax and yMax as x, y, z and w.
            var padding = Vector4.zero;
            var rect = GetPixelAdjustedRect();
            Vector2 temSize = new Vector2(rect.width, rect.height);
            int spriteW = Mathf.RoundToInt(temSize.x);
            int spriteH = Mathf.RoundToInt(temSize.y);
            // Calculate the drawing dimensions
            if (shouldPreserveAspect && temSize.sqrMagnitude > 0.0f)
            {

                float spriteRatio = temSize.x / temSize.y;
                float rectRatio = rect.width / rect.height;

                if (spriteRatio > rectRatio)
                {
                    var oldHeight = rect.height;
                    rect.height = rect.width * (1.0f / spriteRatio);
                    rect.y += (oldHeight - rect.height) * rectTransform.pivot.y;
                }
                else
                {
                    var oldWidth = rect.width;
                    rect.width = rect.height * spriteRatio;
                    rect.x += (oldWidth - rect.width) * rectTransform.pivot.x;
                }
            }

            // Calculate the actual UV based on the drawing dimension and the padding
            // - Padding - x,y = left,bottom z,w = right,top

            var v = new Vector4(padding.x / spriteW, padding.y / spriteH, (spriteW - padding.z) / spriteW, (spriteH - padding.w) / spriteH);

            v = new Vector4(
                    rect.x + rect.width * v.x,
                    rect.y + rect.height * v.y,
                    rect.x + rect.width * v.z,
                    rect.y + rect.height * v.w
                );

            return v;
        }
    }
}
