/*
 * Holds serialized lists of materials, shaders and other assets so that they stay referenced, and
 * finds materials or shaders by name. Instance loads the asset named PackageAssetReference through
 * ResLoader on first use and caches it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Packages 下需要强引用的材质、Shader 及其他资源的配置，并支持按名称查找。
/// </summary>
[CreateAssetMenu(fileName = "PackageAssetReference", menuName = "Config/PackageAssetReference")]
public class PackageAssetReference : ScriptableObject
{
    static PackageAssetReference _instance;
    public static PackageAssetReference Instance {
        get {
            if (_instance == null)
                _instance = CommonCode.ResLoader.Load<PackageAssetReference>("PackageAssetReference");
            return _instance;
        }
    }

    [Header("Packages 下需要强引用的材质")]
    public List<Material> materials = new List<Material>();

    [Header("Packages 下需要强引用的 Shader")]
    public List<Shader> shaders = new List<Shader>();

    /// <summary>
    /// Object here is UnityEngine.Object, since System is not imported. These entries have no
    /// lookup method.
    /// </summary>
    [Header("Packages 下需要强引用的其他资源")]
    public List<Object> otherAssets = new List<Object>();

    /// <summary>
    /// 通过名称查找材质
    /// </summary>
    public Material FindMaterial(string name)
    {
        if (materials == null) return null;
        // Returns the first non-null material whose name matches exactly. It returns null when the
        // list is null or nothing matches. A duplicate name after the first match is never
        // returned.
        for (int i = 0; i < materials.Count; i++)
        {
            if (materials[i] != null && materials[i].name == name)
                return materials[i];
        }
        return null;
    }

    /// <summary>
    /// 通过名称查找 Shader
    /// </summary>
    public Shader FindShader(string name)
    {
        if (shaders == null) return null;
        for (int i = 0; i < shaders.Count; i++)
        {
            if (shaders[i] != null && shaders[i].name == name)
                return shaders[i];
        }
        return null;
    }
}
