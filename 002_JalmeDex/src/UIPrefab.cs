/*
 * Holds two inspector-filled lists of component references that UI code reads by index. Each typed
 * getter first validates the entry: a null list, a negative or too-large index, or an empty slot
 * logs an error and returns null. The entry is then cast with as, which also gives null when it
 * isn't a T.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPrefab : MonoBehaviour
{
    [SerializeField]
    public List<Component> AutoElements = new List<Component>();

    [SerializeField]
    public List<Component> CustomElements = new List<Component>();

    private Canvas _canvas;

    private void Awake()
    {
    }

    private Component GetAutoComponent(int index)
    {
        if (AutoElements == null || index < 0 || index >= AutoElements.Count || AutoElements[index] == null)
        {
            Debug.LogError("AutoElements索引越界了, name: " + gameObject.name);
            return null;
        }

        return AutoElements[index];
    }

    /// <summary>
    /// Example: index 3 in a list of 3 logs an error and returns null; an Image stored where a Text
    /// is requested returns null without logging.
    /// </summary>
    public T GetAutoComponent<T>(int index) where T : Component
    {
        return GetAutoComponent(index) as T;
    }

    private Component GetCustomComponent(int index)
    {
        if (CustomElements == null || index < 0 || index >= CustomElements.Count || CustomElements[index] == null)
        {
            Debug.LogError($"CustomElements.Count : {CustomElements.Count}");
            Debug.LogError($"CustomElements索引越界了index:{index},  name: {name} ");
            return null;
        }

        return CustomElements[index];
    }

    public T GetCustomComponent<T>(int index) where T : Component
    {
        return GetCustomComponent(index) as T;
    }
}
