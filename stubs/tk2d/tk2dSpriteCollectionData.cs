// Stand-in for 2D Toolkit: a sprite collection holds its sprite definitions (names, uvs, bounds) and materials, looked up by name or id.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
    public string name = "";
    public Vector3[] boundsData = { Vector3.zero, Vector3.zero };
    public Vector3[] untrimmedBoundsData = { Vector3.zero, Vector3.zero };
    public Vector2 texelSize = Vector2.zero;
    public Vector3[] positions = new Vector3[0];
    public Vector2[] uvs = new Vector2[0];
    public int materialId;
    [NonSerialized] public Material material;
    [NonSerialized] public Material materialInst;

    public Bounds GetUntrimmedBounds() => new Bounds(new Vector3(untrimmedBoundsData[0].x, untrimmedBoundsData[0].y, untrimmedBoundsData[0].z), new Vector3(untrimmedBoundsData[1].x, untrimmedBoundsData[1].y, untrimmedBoundsData[1].z));
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public string spriteCollectionName = "";
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
    public Material[] materials = new Material[0];
    [NonSerialized] public Material[] materialInsts;

    Dictionary<string, int> spriteNameLookupDict;

    /// <summary>
    /// Always gives this collection, after setting up material instances on first use; tk2d can
    /// instead give a platform-specific collection loaded in its place.
    /// </summary>
    public tk2dSpriteCollectionData inst
    {
        get
        {
            if (materialInsts == null) InitMaterialInsts();
            return this;
        }
    }

    public bool IsValidSpriteId(int id) => id >= 0 && id < spriteDefinitions.Length && spriteDefinitions[id] != null;

    public int GetSpriteIdByName(string name, int defaultValue)
    {
        if (spriteNameLookupDict == null) InitDictionary();
        return name != null && spriteNameLookupDict.TryGetValue(name, out var id) ? id : defaultValue;
    }

    public tk2dSpriteDefinition GetSpriteDefinition(string name)
    {
        int id = GetSpriteIdByName(name, -1);
        return id == -1 ? null : inst.spriteDefinitions[id];
    }

    void InitDictionary()
    {
        spriteNameLookupDict = new Dictionary<string, int>(spriteDefinitions.Length);
        for (int i = 0; i < spriteDefinitions.Length; i++)
            if (spriteDefinitions[i] != null && !spriteNameLookupDict.ContainsKey(spriteDefinitions[i].name)) spriteNameLookupDict[spriteDefinitions[i].name] = i;
    }

    // Each definition draws with its collection material (materialInst is that material in this stand-in).
    void InitMaterialInsts()
    {
        materialInsts = materials ?? new Material[0];
        foreach (var def in spriteDefinitions)
        {
            if (def == null) continue;
            if (def.materialId >= 0 && def.materialId < materialInsts.Length)
            {
                def.material ??= materialInsts[def.materialId];
                def.materialInst ??= materialInsts[def.materialId];
            }
        }
    }

    // Definitions are added at run time by tk2dSpriteFromTexture.
    internal int AddDefinition(tk2dSpriteDefinition def)
    {
        Array.Resize(ref spriteDefinitions, spriteDefinitions.Length + 1);
        spriteDefinitions[spriteDefinitions.Length - 1] = def;
        spriteNameLookupDict = null;
        return spriteDefinitions.Length - 1;
    }
}
