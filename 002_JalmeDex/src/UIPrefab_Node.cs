/*
 * Holds two component lists filled in the inspector, which UI views read by fixed position. The
 * indices callers pass must follow the list order set in the prefab.
 */
using System;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System.Collections.Generic;
public class UIPrefab_Node : MonoBehaviour
{
    private Canvas _canvas;
    [SerializeField] public List<Component> AutoElements = new List<Component>();

    [SerializeField] public List<Component> CustomElements = new List<Component>();

    void Awake()
    {
    }

    private Component GetAutoComponent(int index)
    {
        // Unity's overloaded == also treats a destroyed component as null, so a stale entry logs
        // and returns null just like an out-of-range index.
        if (AutoElements == null || index < 0 || index >= AutoElements.Count || AutoElements[index] == null)
        {
            Debug.LogError("AutoElements索引越界了, name: " + gameObject.name);
            return null;
        }
        return AutoElements[index];
    }

    public T GetAutoComponent<T>(int index) where T : Component
    {
        // A component of a different type yields null through as, with no log.
        return GetAutoComponent(index) as T;
    }

    private Component GetCustomComponent(int index)
    {
        if (CustomElements == null || index < 0 || index >= CustomElements.Count || CustomElements[index] == null)
        {
            UnityEngine.Debug.LogError($"CustomElements.Count : {CustomElements.Count}");
            Debug.LogError($"CustomElements索引越界了index:{index},  name: {gameObject.name} " );
            return null;
        }
        return CustomElements[index];
    }

    public T GetCustomComponent<T>(int index) where T : Component
    {
        return GetCustomComponent(index) as T;
    }
}
