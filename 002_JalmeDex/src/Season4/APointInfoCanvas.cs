/*
 * Base for singleton side canvases that describe one map point. Show stores the area renderer and
 * the point's index within that area, derives the global point index from both, activates the
 * object and then runs the base Show. Static helpers query or tear down the shared instance.
 */
using Season2;
using UnityEngine;

namespace Season4 {
public abstract class APointInfoCanvas<T> : ARightFloatCanvas<T> where T : APointInfoCanvas<T> {
    protected MapAreaRenderer _areaRender;
    [SerializeField] protected int             _pIndex;
    int                                        _gpIndex;

    public int areaIndex => _areaRender.index;

    public int posIndex => _pIndex;

    public int gpIndex => _gpIndex;

    /// <summary>
    /// Hides the shared instance, destroys its GameObject and nulls the reference; does nothing
    /// when there is none.
    /// </summary>
    public static void HideIfNotNull() {
        if (_instance != null) {
            _instance.Hide();
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }

    public static bool IsShowing() {
        return _instance != null && _instance.gameObject.activeSelf;
    }

    public static bool IsShowingPos(int gpIndex) {
        if (_instance != null && _instance.gameObject.activeSelf && _instance.gpIndex == gpIndex) {
            return true;
        }

        return false;
    }

    public virtual void Show(MapAreaRenderer areaRender, int pIndex) {
        _areaRender = areaRender;
        _pIndex     = pIndex;
        _gpIndex    = MapData.GetGlobalPosIndex(_pIndex, _areaRender.index);
        gameObject.SetActive(true);
        Show();
    }

    protected override void OnHideCanvas() {
        // Unity's overloaded equality makes a destroyed canvas compare equal to null, so this
        // keeps a destroyed object from being touched.
        if (this == null) {
            return;
        }

        gameObject.SetActive(false);
    }

    public virtual void EnterBattle(int count = 1) {

    }
}
}
