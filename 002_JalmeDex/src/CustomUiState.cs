/*
 * Switches a group of UI objects between named states configured in the inspector. CustomUiState
 * holds an array of CustomUiStateData, and Change finds the entry whose id matches and calls
 * SetData on each CustomUiStateInfo in it. SetData walks its CustomUiStateExInfo list and applies
 * each entry to its target according to eType. The entries cover colours, sprites, materials,
 * RectTransform layout, localized text, particle and Spine playback, and UnityEvents.
 * CustomRectTransData records and restores a RectTransform's layout for the RectTrans type, and
 * curId remembers the last state applied.
 */
using CommonCode;
using Spine.Unity;
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
/// <summary>
/// 自定义UI状态类，可动态切换ui状态（前提需要在第一个状态中配置对应状态）
/// 可配置颜色、材质、图片信息等
/// </summary>
public class CustomUiState : MonoBehaviour
{
    /// <summary>
    /// 自定义UI状态配置表
    /// </summary>
    [SerializeField]
    private CustomUiStateData[] data;

    /// <summary>
    /// Stays null until the first successful Change; an unknown id leaves it as it was.
    /// </summary>
    private string curId;

    public string rCurId { get { return curId; } }

    public void Change(string id)
    {
        CustomUiStateData b = Ex.find(data, val => { return val.id == id; });
        // An unknown id logs an error and leaves every target and curId untouched.
        if (b == null) { Debug.LogError("CustomUiState，未找到对应ID:" + id);  return; }
        // Infos are applied in array order, so when two of them touch the same property of one
        // target the later one wins.
        foreach (var item in b.info)
        {
            item.SetData();
        }
        curId = id;
    }

    public bool hasId(string id)
    {
        // Uses the same id match as Change, so it tells whether Change would find a state.
        return Ex.find(data, val => { return val.id == id; }) != null;
    }
}

/// <summary>
/// Rect坐标数据类，用于存储和传递RectTransform的坐标、旋转、缩放及锚点等信息，方便批量应用。
/// </summary>
[System.Serializable]
public class CustomRectTransData
{
    /// <summary>
    /// RectTransform的锚点坐标
    /// </summary>
    public Vector3 anchoredPosition;

    /// <summary>
    /// RectTransform的大小信息
    /// </summary>
    public Vector2 sizeDelta;

    /// <summary>
    /// 锚点最小值
    /// </summary>
    public Vector2 anchorMin;

    /// <summary>
    /// 锚点最大值
    /// </summary>
    public Vector2 anchorMax;

    /// <summary>
    /// 枢轴点位置
    /// </summary>
    public Vector2 pivot;

    /// <summary>
    /// 本地旋转角度
    /// </summary>
    public Vector3 rotation;

    /// <summary>
    /// 本地缩放比例
    /// </summary>
    public Vector3 scale;

    /// <summary>
    /// 将RectTransform的当前属性保存到本类对象中
    /// </summary>
    public void Save(RectTransform rect)
    {
        // anchoredPosition is kept in a Vector3 with z 0, and rotation as local Euler angles, so
        // only local values are captured.
        anchoredPosition = rect.anchoredPosition;
        rotation = rect.localEulerAngles;
        scale = rect.localScale;
        anchorMin = rect.anchorMin;
        anchorMax = rect.anchorMax;
        sizeDelta = rect.sizeDelta;
        pivot = rect.pivot;
    }

    /// <summary>
    /// 将本类对象中的属性应用到RectTransform上
    /// </summary>
    public void Set(RectTransform rect)
    {
        // Writes back the seven values taken by Save, so Save on one RectTransform followed by Set
        // on another copies the layout; z of anchoredPosition is dropped.
        rect.anchoredPosition = anchoredPosition;
        rect.localEulerAngles = rotation;
        rect.localScale = scale;
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.sizeDelta = sizeDelta;
        rect.pivot = pivot;
    }
}

/// <summary>
/// 扩展类不提供邦定方法，需要扩展请扩展State脚本
/// </summary>
[System.Serializable]
public class CustomUiStateExInfo
{
    /// <summary>
    /// ui配置类型
    /// </summary>
    public eCustomUiStateType eType;

    /// <summary>
    /// ui颜色信息
    /// </summary>
    public Color color;

    /// <summary>
    /// ui图片信息
    /// </summary>
    public Sprite sprite;

    /// <summary>
    /// 是否需要设置原图大小
    /// </summary>
    public bool isSetNativeSize;

    /// <summary>
    /// 控制游戏对象激活状态
    /// </summary>
    public bool active;

    /// <summary>
    /// 文本信息
    /// </summary>
    public string msg;

    /// <summary>
    /// Used only by the RectTrans type, which copies every stored layout value onto the target.
    /// </summary>
    public CustomRectTransData rectTrans;

    /// <summary>
    ///  设置UI的尺寸（大小）属性
    /// </summary>
    public Vector2 rectTransSize;

    /// <summary>
    /// Spine animation name for PlaySpineAni; it is played on a SkeletonGraphic, on a
    /// SkeletonAnimation, or on both when the target has both.
    /// </summary>
    public string aniName;

    /// <summary>
    /// 单播Unity事件
    /// </summary>
    public UnityEvent unityEvent;

    /// <summary>
    /// 材质信息
    /// </summary>
    public Material material;

    /// <summary>
    /// Font size written to a Text by the FontSize type.
    /// </summary>
    public int fontSize;

    /// <summary>
    /// For LangPackText in play mode, true picks LangPack.rFontL and false picks LangPack.rFontS.
    /// </summary>
    public bool isFontL = true;

}

/// <summary>
/// 每个对象的自定义UI状态配置
/// </summary>
[System.Serializable]
public class CustomUiStateInfo
{
    /// <summary>
    /// 目标对象
    /// </summary>
    public GameObject target;



    /// <summary>
    /// 可扩展配置列表
    /// </summary>
    public CustomUiStateExInfo[] exInfo;

    /// <summary>
    /// 实际给目标对象赋值方法
    /// </summary>
    public void SetData()
    { 
        // Every failure path below returns from the whole method, so a null target or a missing
        // component also skips all later entries in exInfo.
        foreach (var item in exInfo)
        {
            if (target == null) { return; }
            switch (item.eType)
            {
                case eCustomUiStateType.Color:
                    Graphic graphic = target.GetComponent<Graphic>();
                    if (graphic == null) { Debug.LogError("未找到对应组件获取Color"); return; }
                    graphic.color = item.color;
                    break;
                // Tries Outline2 first and falls back to OutlineWx; only when neither is present
                // does it log and stop.
                case eCustomUiStateType.outLine2Color:
                    Outline2 outline = target.GetComponent<Outline2>(); ;
                    if (outline != null)
                    {
                        outline.OutlineColor = item.color;
                    }
                    else
                    {
                        var o = target.GetComponent<OutlineWx>();
                        if (o == null) { Debug.LogError("未找到对应组件获取Color"); return; }
                        o.OutlineColor = item.color;
                    }
                    break;
                case eCustomUiStateType.Image:
                    Image image = target.GetComponent<Image>();
                    if (image == null) { Debug.LogError("未找到对应组件获取sprite"); return; }
                    image.sprite = item.sprite;

                    // SetNativeSize runs after the sprite is assigned, so the size comes from the
                    // new sprite.
                    if (item.isSetNativeSize)
                    {
                        image.SetNativeSize();
                    }
                    break;
                case eCustomUiStateType.Active:
                    target.SetActive(item.active);
                    break;
                case eCustomUiStateType.PlayFx:
                    // Play(true) also starts particle systems on child objects.
                    target.GetComponent<ParticleSystem>().Play(true);
                    break;
                case eCustomUiStateType.LangPackText:
                    Text text = target.GetComponent<Text>();
                    // Outside play mode the text is set from msg.local() with no font change; in
                    // play mode textSetLocal also receives the font chosen by isFontL.
                    if (!Application.isPlaying)
                    {
                        text.text = item.msg.local();
                    }
                    else
                    {
                        text.textSetLocal(item.msg, item.isFontL ? LangPack.rFontL : LangPack.rFontS);
                    }
                    
                    break;
                case eCustomUiStateType.RectTrans:
                    RectTransform rect = target.GetComponent<RectTransform>();

                    item.rectTrans.Set(rect);

                    break;
                case eCustomUiStateType.RectTransSize:
                    target.GetComponent<RectTransform>().sizeDelta = item.rectTransSize;

                    break;
                case eCustomUiStateType.PlaySpineAni:
                    var anim = target.GetComponent<SkeletonGraphic>();
                    if (anim != null)
                    {
                        anim.PlayAnimation(item.aniName, true);
                    }
                    var anim2 = target.GetComponent<SkeletonAnimation>();
                    if (anim2 != null)
                    {
                        anim2.PlayAnimation(item.aniName, true);
                    }
                    break;
                case eCustomUiStateType.UnityEvent:
                    // Listeners run only in play mode, so applying a state outside play mode never
                    // triggers them.
                    if (Application.isPlaying)
                    {
                        item.unityEvent.Invoke();
                    }
                    break;
                case eCustomUiStateType.material:
                    Graphic gra = target.GetComponent<Graphic>();
                    if (gra == null) { Debug.LogError("未找到对应组件获取Color"); return; }
                    gra.material = item.material;
                    break;
                case eCustomUiStateType.FontSize:
                    Text restext = target.GetComponent<Text>();
                    if (restext == null) { Debug.LogError("未找到对应组件获取Text"); return; }
                    restext.fontSize = item.fontSize;
                    break;
            }
        }
    }
}

/// <summary>
/// 自定义UI状态数据类
/// </summary>
[System.Serializable]
public class CustomUiStateData
{
    public string id;

    /// <summary>
    /// 配置状态的具体信息列表
    /// </summary>
    public CustomUiStateInfo[] info;
}
