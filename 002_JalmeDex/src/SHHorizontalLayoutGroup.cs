/*
 * Runs horizontal layout only when the running version, captured in Awake, equals VersionType. For
 * other versions every layout pass returns early and the children keep their current positions.
 */
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

public class SHHorizontalLayoutGroup : HorizontalLayoutGroup
{
    public versionType VersionType = versionType.Null;
    private versionType _currVersion;
    public bool IsUpdate;
    
    public override void CalculateLayoutInputHorizontal()
    {
        if (_currVersion != VersionType)
        {
            return;
        }
        
        base.CalculateLayoutInputHorizontal();
    }

    public override void CalculateLayoutInputVertical()
    {
        if (_currVersion != VersionType)
        {
            return;
        }
        
        base.CalculateLayoutInputVertical();
    }

    public override void SetLayoutHorizontal()
    {
        if (_currVersion != VersionType)
        {
            return;
        }
        
        base.SetLayoutHorizontal();
    }

    public override void SetLayoutVertical()
    {
        if (_currVersion != VersionType)
        {
            return;
        }
        
        base.SetLayoutVertical();
    }

    /// <summary>
    /// With IsUpdate set, re-applies placement every frame. It uses the last computed layout
    /// inputs, and the version check in both Set methods still applies.
    /// </summary>
    public void Update()
    {
        if (!IsUpdate)
        {
            return;
        }

        SetLayoutHorizontal();
        SetLayoutVertical();
    }

    private void Awake()
    {
        _currVersion = Vals_Version.Inst._versionType._curVersion;
        if (_currVersion == VersionType)
        {
            return;
        }
    }

    private void Start()
    {
        if (_currVersion == VersionType)
        {
            return;
        }
    }

    private void OnDestroy()
    {
        if (_currVersion == VersionType)
        {
            return;
        }
    }
}
