/*
 * Sets an Image's color to the entry of a serialized color list chosen by index.
 */
using UnityEngine;
using UnityEngine.UI;


namespace CommonCode
{
    public class Ex_ColorChange : MonoBehaviour
    {
        [SerializeField]
        Image _img;
        [SerializeField]
        Color[] _colorList;
        public void changeColor(int index)
        {
            // An index past the end, such as 3 with three colors, leaves the color unchanged.
            if (index > _colorList.Length - 1)
            {
                return;
            }
            _img.color = _colorList[index];
        }
    }
}
