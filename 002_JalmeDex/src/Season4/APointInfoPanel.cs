/*
 * Shared base for the point info panels. Show reads the point at the owning canvas's global index
 * and shows "???" for name and type while the point's nearFound flag is set; otherwise it shows
 * the configured localized name and type. Both texts are colored by point type.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season4 {
public abstract class APointInfoPanel : MonoBehaviour {
    public Text          nameTxt;
    public Text          typeTxt;
    public PointDesShow  desShow;

    /// <summary>
    /// The owning canvas must assign this before Show, which reads its gpIndex and text colors.
    /// </summary>
    [System.NonSerialized]
    public ComPointInfoCanvas infoCanvas;

    public virtual void Show() {
        gameObject.SetActive(true);
        var gpIndex = infoCanvas.gpIndex;
        var point = Season4Data.Data.global.mapData.GetPos(gpIndex);
        if (point.nearFound) {
            nameTxt.text = "???";
            typeTxt.text = "???";
            desShow.gameObject.SetActive(false);
        }
        else {
            var key   = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, point.type);
            nameTxt.text = key.local();
            typeTxt.text = "(" + S4LanguageUtil.GetPointTypeLocal(point.type) + ")";
            desShow.gameObject.SetActive(true);
        }
        
        desShow.Show(gpIndex);
        var color = infoCanvas.GetTxtColor(point.type);
        nameTxt.color = color;
        typeTxt.color = color;
    }
}
}
