/*
 * Attribute allowed once per field. It carries an optional asset type and a showGuid flag, and the
 * type-less constructor leaves the type null.
 */
using UnityEngine;

//添加新属性 ,用于标记资源的
[System.AttributeUsage (
    System.AttributeTargets.Field,
    AllowMultiple = false 
    )  ] 
public class ReAssetAttribute : PropertyAttribute
{
    public System.Type type;
    public bool showGuid;

    public ReAssetAttribute(bool showGuid = false)
    {
        this.type = null;
        this.showGuid = showGuid;
    }
    public ReAssetAttribute(System.Type type,  bool showGuid = false)
    {
        this.type = type;
        this.showGuid = showGuid;
    }
}
