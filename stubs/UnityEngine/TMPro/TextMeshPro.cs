// Stand-in for TextMeshPro (namespace TMPro): the text component types, which draw nothing.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
    }

    public class TextMeshProUGUI : TMP_Text { }
}
