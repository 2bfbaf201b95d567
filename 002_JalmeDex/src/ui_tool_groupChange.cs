/*
 * Switches a UI group between visual variants by a single index: changeToID applies entry id of
 * every pair's arrays, covering image colours, text colours, localized text ids, object active
 * flags and rect size, scale, position and parent. Colour, message and active-flag arrays are
 * indexed directly, so each needs an entry for every id used; the layout arrays skip any that are
 * too short.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;


public class ui_tool_groupChange : MonoBehaviour
{
    [System.Serializable]
    private class ImgPair
    {
        public Image[] _imgs;
        public Color[] _colors;

        public void setColor(int id)
        {
            foreach (var img in _imgs)
            {
                img.color = _colors[id];
            }
        }
    }

    [System.Serializable]
    private class textPair
    {
        public Text[] _texts;
        public Color[] _colors;

        public void setColor(int id)
        {
            foreach (var text in _texts)
            {
                text.color = _colors[id];
            }
        }
    }

    [System.Serializable]
    private class textMsgPairs
    {
        public Text _text;
        public string[] _msgIds;
        public bool _isFontL = true;

        public void setMsg(int id)
        {
            Ex.textSetLocal(_text, _msgIds[id], _isFontL ? CommonCode.LangPack.rFontL : CommonCode.LangPack.rFontS);
        }
    }

    [System.Serializable]
    private class objActivePairs
    {
        public GameObject[] _objs;
        public bool[] _activeTypes;

        public void setActive(int id)
        {
            foreach (var obj in _objs)
            {
                Ex_GameObject.to(obj, _activeTypes[id]);
            }
        }
    }

    [System.Serializable]
    private class uiScalePairs
    {
        public RectTransform[] _uiRects;
        public Vector2[] _sizes;
        public float[] _scales;
        public Vector3[] _anchorPoses;
        public Transform[] _transParents;

        public void setScale(int id)
        {
            foreach (var uiObj in _uiRects)
            {
                // Each layout property is checked on its own: with two sizes and three scales, id
                // 2 leaves the size and applies the scale.
                if (id < _sizes.Length)
                {
                    uiObj.sizeDelta = _sizes[id];
                }

                if (id < _scales.Length)
                {
                    uiObj.transform.localScale = Vector3.one * _scales[id];
                }

                if (id < _anchorPoses.Length)
                {
                    uiObj.anchoredPosition = _anchorPoses[id];
                }

                if (id < _transParents.Length)
                {
                    // Reparenting comes last and uses SetParent's default of keeping world
                    // position, so the anchored position just set is recomputed against the new
                    // parent.
                    uiObj.transform.SetParent(_transParents[id]);
                }
            }
        }
    }

    [Header("图片颜色替换")] [SerializeField] private ImgPair[] _imgPairs;

    [Header("文字颜色替换")] [SerializeField] private textPair[] _textPairs;

    [Header("文字多语言内容替换")] [SerializeField] private textMsgPairs[] _msgPairs;

    [Header("对象开关")] [SerializeField] private objActivePairs[] _objPairs;

    [Header("ui尺寸大小位置设置")] [SerializeField]
    private uiScalePairs[] _rectPairs;


    /// <summary>
    /// The same id indexes every pair: changeToID(1) applies the second colour, message id, active
    /// flag and layout entry of each pair.
    /// </summary>
    public void changeToID(int id)
    {
        foreach (var imgPair in _imgPairs)
        {
            imgPair.setColor(id);
        }

        foreach (var textPair in _textPairs)
        {
            textPair.setColor(id);
        }

        foreach (var textMsgPair in _msgPairs)
        {
            textMsgPair.setMsg(id);
        }

        foreach (var objPair in _objPairs)
        {
            objPair.setActive(id);
        }

        foreach (var uiPair in _rectPairs)
        {
            uiPair.setScale(id);
        }
    }
}
