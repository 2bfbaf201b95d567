/*
 * Warms up Spine skeleton data and tk2d atlases once per run, reporting progress to a loading UI.
 * init instantiates the Preload prefab from resources, keeps it across scene loads and runs
 * coLoad. Later calls only report the end value. coLoad splits the range from from to to evenly
 * over every array entry and yields a frame per non-null entry.
 */
using UnityEngine;
using System;
using CommonCode;
using System.Collections;
using Spine.Unity;

namespace JalmeDex
{
/// <summary>
/// 在正式进入 mainmenu 界面的过程中加载资源
/// </summary>
public class Preload : MonoBehaviour
{
    /// <summary>
    /// 如果已执行init，写成true就无需重复执行了
    /// </summary>
    static bool _isLoaded = false;

    [SerializeField] private UnityEngine.Object[] _baseResArray = new UnityEngine.Object[0];
    [SerializeField] private SkeletonDataAsset[] _skdArray;
    [SerializeField] private tk2dSpriteCollectionData[] _tk2dAtalsArray;

    public static IEnumerator init(Ui_Generic uiLoading, float from = 0f, float to = 1f)
    {
        if (!_isLoaded)
        {
            uiLoading.onMsg("msgProgress", 0f);

            Preload pfb = ResLoader.Load<Preload>("Preload");
            yield return null;
            Preload obj = GameObject.Instantiate(pfb);
            obj.name = "Preload";
            DontDestroyOnLoad(obj.gameObject);

            // Set before loading finishes, so a second init during loading reports the end value
            // and returns at once.
            _isLoaded = true;
            yield return obj.coLoad(uiLoading, from, to);
        }
        else
        {
            uiLoading.onMsg("msgProgress", to);
            yield return null;
        }
    }
    public IEnumerator coLoad(Ui_Generic uiLoading, float from, float to)
    {
        int total = _skdArray.Length + _tk2dAtalsArray.Length;
        int loaded = 0;
        float dis = to - from;

        for (int i = 0; i < _skdArray.Length; i++)
        {
            if (_skdArray[i] != null)
            {
                // Builds the skeleton data now, one asset per frame.
                _skdArray[i].GetSkeletonData(false);
                yield return null;
            }

            loaded++;
            // Null entries still count toward progress. For example, with 3 skeletons, 1 atlas and
            // a range of 0.2 to 1.0, each step adds 0.2 and the last reaches 1.0.
            uiLoading.onMsg("msgProgress", from + loaded / (float)total * dis);
        }

        for (int i = 0; i < _tk2dAtalsArray.Length; i++)
        {
            if (_tk2dAtalsArray[i] != null)
            {
                // Only reading inst matters here; the local is not used afterward.
                var inst = _tk2dAtalsArray[i].inst;
                yield return null;
            }

            loaded++;
            uiLoading.onMsg("msgProgress", from + loaded / (float)total * dis);
        }
    }
}

}
