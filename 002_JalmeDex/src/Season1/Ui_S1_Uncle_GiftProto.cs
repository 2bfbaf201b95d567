using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    /// <summary>
    /// One gift cell of the uncle's gift window: the frame, the item icon and the count.
    /// </summary>
    public class Ui_S1_Uncle_GiftProto : MonoBehaviour
    {
        public RectTransform _rect;
        public Image _icon;
        public Text _textCount;
    }
}
