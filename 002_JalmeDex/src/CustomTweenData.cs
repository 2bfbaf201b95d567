/*
 * Drives DOTween animations on a GameObject's transform from serialized settings. Play checks for
 * a target, then switches on eType to one Play method. Each Play method reads a candidate end
 * value from goData's matching transform property, using zero when goData is null. GetEndData then
 * chooses between that value and vec3Data according to dataType, a tween runs over time seconds,
 * and SetTweener applies the update mode, the ease and the optional completion callback. DoKill
 * stops tweens on the target's transform, and CustomTweenData groups an id with an array of these
 * settings.
 */
using UnityEngine;

using DG.Tweening;


/// <summary>
/// 自定义补间配置类
/// </summary>
[System.Serializable]
public class CustomTransTweenInfo
{
    /// <summary>
    /// 配置类型
    /// </summary>
    public enum eCustomTransTweenType
    {
        Position,
        LocalPosition,
        AnchoredPosition,
        EulerAngles,
        LocalEulerAngles,
        Scale,
        Size

    }

    /// <summary>
    /// Picks which Play method Play dispatches to; AnchoredPosition and Size need target to carry a
    /// RectTransform.
    /// </summary>
    public eCustomTransTweenType eType;
    /// <summary>
    /// 缓动的对象
    /// </summary>
    public GameObject target;

    public enum eDataType
    {
        vec3Data,
        objData
    }

    /// <summary>
    /// vec3Data makes the tween end at vec3Data, while objData makes it end at goData's value for
    /// the chosen property, read at the moment the tween starts.
    /// </summary>
    [SerializeField]
    private eDataType dataType;
    /// <summary>
    /// 缓动终点的数据
    /// </summary>
    public Vector3 vec3Data;

    public GameObject goData;

    /// <summary>
    /// 持续时间
    /// </summary>
    public float time;

    public Ease ease;
    /// <summary>
    /// 是否在动画结束时调用OnEnd函数
    /// </summary>
    [Header("在动画结束时调用OnEnd函数")]
    public bool isCallEndEvent;

    /// <summary>
    /// 是否不受TimeScale影响(l_Tween.SetUpdate(true);)
    /// </summary>
    public bool isSetUpdate = true;

    /// <summary>
    /// DoKill函数时是否为complete状态（快速完成或者重置）
    /// </summary>
    [Header("DoKill时的Complete参数")]
    public bool isDoKillComplete;
    public void DoKill(bool isDoKillComplete)
    {
        // DOTween's DOKill on the transform stops every tween using it as target; with true those
        // tweens jump to their end values first, with false they stop where they are.
        target.transform.DOKill(isDoKillComplete);
    }
    /// <summary>
    /// 根据配置类型分发操作
    /// </summary>
    public void Play(System.Action onEnd = null)
    {
        // With no target nothing starts, and onEnd is never called.
        if (target == null)
        {
            return;
        }

        switch (eType)
        {
            case eCustomTransTweenType.Position:
                PlayPosition(onEnd);
                break;
            case eCustomTransTweenType.LocalPosition:
                PlayLocalPosition(onEnd);
                break;
            case eCustomTransTweenType.AnchoredPosition:
                PlayAnchoredPosition(onEnd);
                break;
            case eCustomTransTweenType.EulerAngles:
                PlayEulerAngles(onEnd);
                break;
            case eCustomTransTweenType.LocalEulerAngles:
                PlayLocalEulerAngles(onEnd);
                break;
            case eCustomTransTweenType.Scale:
                PlayScale(onEnd);
                break;
            case eCustomTransTweenType.Size:
                PlaySize(onEnd);
                break;
        }
    }  
    /// <summary>
    /// 获取终点数据信息
    /// </summary>
    public Vector3 GetEndData(Vector3 data)
    {
        Vector3 l_endData = Vector3.zero;
        // For objData the caller's value wins: PlayScale with goData scaled (2,2,2) ends at
        // (2,2,2). For vec3Data the caller's value is ignored.
        if (dataType == eDataType.vec3Data)
            l_endData = vec3Data;
        else if (dataType == eDataType.objData)
            l_endData = data;
        return l_endData;
    }
    /// <summary>
    /// 设置过渡的tween属性
    /// </summary>
    public Tweener SetTweener(Tweener tweener ,System.Action onEnd = null)
    {
        // SetUpdate(true) runs the tween on unscaled time, so it still moves when Time.timeScale
        // is 0.
        tweener.SetUpdate(isSetUpdate).SetEase(ease);
        if(onEnd != null)
        {
            // Attached only when onEnd is given; it fires when the tween completes.
            tweener.OnComplete(new TweenCallback(() => 
            {
                onEnd?.Invoke();
            }));

        }
        return tweener;
    }
    /// 以下为具体补间功能
    public void PlayPosition(System.Action onEnd = null)
    {
        // goData is read even in vec3Data mode, where GetEndData then discards its value.
        Vector3 l_targetData = goData == null ? Vector3.zero : goData.transform.position;
        Tweener l_tween =  target.transform.DOMove(GetEndData(l_targetData), time);

        SetTweener(l_tween,onEnd);
    }

    public void PlayLocalPosition(System.Action onEnd = null)
    {
        Vector3 l_targetData = goData == null ? Vector3.zero : goData.transform.localPosition;
        Tweener l_tween = target.transform.DOLocalMove(GetEndData(l_targetData), time);
        SetTweener(l_tween, onEnd);
    }
    public void PlayAnchoredPosition(System.Action onEnd = null)
    {
        // The Vector2 is widened to a Vector3 with z 0 for GetEndData, and DOAnchorPos takes the
        // result back as a Vector2; goData, when set, must also carry a RectTransform.
        Vector2 l_targetData = goData == null ? Vector2.zero : (goData.transform as RectTransform).anchoredPosition;
        Tweener l_tween = (target.transform as RectTransform).DOAnchorPos(GetEndData(l_targetData), time);
        SetTweener(l_tween, onEnd);
    }
    public void PlayEulerAngles(System.Action onEnd = null)
    {
        Vector3 l_targetData = goData == null ? Vector3.zero : goData.transform.eulerAngles;
        // RotateMode.Fast takes the shortest way to the end angles, so going from 0 to 350 degrees
        // turns 10 degrees backwards.
        Tweener l_tween = target.transform.DORotate(GetEndData(l_targetData), time, RotateMode.Fast);
        SetTweener(l_tween, onEnd);
    }
    public void PlayLocalEulerAngles(System.Action onEnd = null)
    {
        Vector3 l_targetData = goData == null ? Vector3.zero : goData.transform.localEulerAngles;
        Tweener l_tween = target.transform.DOLocalRotate(GetEndData(l_targetData), time, RotateMode.Fast);
        SetTweener(l_tween, onEnd);
    }
    public void PlayScale(System.Action onEnd = null)
    {
        Vector3 l_targetData = goData == null ? Vector3.zero : goData.transform.localScale;
        Tweener l_tween = target.transform.DOScale(GetEndData(l_targetData), time);
        SetTweener(l_tween, onEnd);
    }
    public void PlaySize(System.Action onEnd = null)
    {
        Vector2 l_targetData = goData == null ? Vector2.zero : (goData.transform as RectTransform).sizeDelta;
        Tweener l_tween = (target.transform as RectTransform).DOSizeDelta(GetEndData(l_targetData), time);
        SetTweener(l_tween, onEnd);
    }
}


/// <summary>
/// 自定义UI补间配置类
/// </summary>
[System.Serializable]
public class CustomTweenData
{
    public string id;

    /// <summary>
    /// transform动画
    /// </summary>
    [Header("Transform相关动画配置")]
    public CustomTransTweenInfo[] transInfo;
}
