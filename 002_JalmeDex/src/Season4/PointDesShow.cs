/*
 * Description block that sizes its height to its text: one overload takes a ready string, the
 * other looks up the point's description by global index and node type and localizes it.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;


namespace Season4
{
    public class PointDesShow : MonoBehaviour
    {
        public Text desTxt;
        public float heightAdd;

        public float GetHeight()
        {
            return (transform as RectTransform).sizeDelta.y;
        }

        public void Show(string desStr)
        {
            desTxt.text = desStr;
            CalHeight();
        }

        public void Show(int gpIndex)
        {
            MapPointData node = Season4Data.Data.global.mapData.GetPos(gpIndex);
            string str = SingletonConfig<Season4Config>.instance.nodeNames.GetDes(gpIndex, node.type);
            desTxt.text = CommonCode.Ex.local(str);
            CalHeight();
        }

        [ContextMenu("CalHeight")]
        private void CalHeight()
        {
            RectTransform rt = transform as RectTransform;
            Vector2 ds = rt.sizeDelta;

            // Height is the text's preferredHeight plus heightAdd, read back by GetHeight.
            ds.y = desTxt.preferredHeight + heightAdd;

            rt.sizeDelta = ds;
        }
    }
}
