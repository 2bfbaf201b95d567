/*
 * Draws the stars of a battle point on an arc. Show colors the first activeCount stars with
 * validColor and the stars up to totalCount with invalidColor, and hides the rest, so visible
 * stars always come first. CalStarAngles then spaces the visible stars angleStep degrees apart,
 * centred on the top of a circle of the given radius.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Season7
{
    /// <summary>
    /// 据点的星级
    /// </summary>
    public class S7UIBPStar : MonoBehaviour
    {
        public float angleStep = 20;
        public float radius = 20;

        public Color validColor = Color.white;
        public Color invalidColor = Color.black;
        public Image[] stars = new Image[5];
        public void Show(int activeCount, int totalCount)
        {

            for (int i = 0; i < stars.Length; i++)
            {
                var star = stars[i];
                if (i < activeCount)
                {
                    star.gameObject.SetActive(true);
                    star.color = validColor;
                }
                else if (i < totalCount)
                {
                    star.gameObject.SetActive(true);
                    star.color = invalidColor;
                }
                else
                {
                    star.gameObject.SetActive(false);
                }
            }

            CalStarAngles();

        }

        private void CalStarAngles()
        {
            // Counts the visible stars from the front; the break relies on Show leaving them in
            // one leading run.
            var count = 0;
            for (int i = 0; i < stars.Length; i++)
            {
                if (stars[i].gameObject.activeSelf == false) { break; }
                count++;
            }

            // Degrees to radians. Example with 3 stars and a step of 20: the start angle is -20,
            // so the angles are -20, 0 and 20, and with radius 20 the middle star sits at (0,20).
            var percS = 3.1415926f * 2 / 360;
            var sAng = -(count - 1) * angleStep * 0.5f;
            for (int i = 0; i < stars.Length; i++)
            {
                if (stars[i].gameObject.activeSelf == false) { break; }

                var angle = sAng + i * angleStep;
                var s = percS * angle;
                // Cos on y and sin on x put angle 0 straight above the centre, with positive
                // angles to the right.
                var y = Mathf.Cos(s) * radius;
                var x = Mathf.Sin(s) * radius; ;
                stars[i].transform.localPosition = new Vector3(x, y, 0);
            }
        }
    }
}
