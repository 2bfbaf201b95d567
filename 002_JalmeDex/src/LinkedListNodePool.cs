/*
 * Keeps a per-type stack of detached LinkedListNode objects for reuse. Get hands out a pooled node
 * with its value set, or a new node when no detached one is left. Release accepts only nodes that
 * have been removed from their list, clears their value and stops adding once 1024 nodes are
 * stored.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// LinkedListNode的对象池
/// 
/// 使用:
///     从池中获取LinkedListNode对象时，直接调用LinkedListNodePool.Get
///     释放一个LinkedListNode对象到池中时，调用LinkedListNodePool.Release
/// </summary>
public static class LinkedListNodePool<T>
{
    private static readonly Stack<LinkedListNode<T>> _pool = new Stack<LinkedListNode<T>>(MaxPoolSize);

    private const int MaxPoolSize = 1024;

    /// <summary>
    ///    初始化 LinkedListNode 池
    /// </summary>
    /// <param name="count"></param>
    public static void Init(int count)
    {
        _pool.Clear();
        for (var index = 0; index < count; index++)
        {
            var newObj = new LinkedListNode<T>(default(T));
            _pool.Push(newObj);
        }
    }


    /// <summary>
    /// 获取池中的node用于操作
    /// </summary>
    /// <returns></returns>
    public static LinkedListNode<T> Get(T value)
    {
        try
        {
            while (_pool.Count > 0)
            {
                var node = _pool.Pop();
                // Nodes that are still attached to a list are popped and dropped rather than
                // handed out.
                if (node.Next == null && node.Previous == null && node.List == null)
                {
                    node.Value = value;
                    return node;
                }
            }

            return new LinkedListNode<T>(value);
        }
        catch
        {
            return new LinkedListNode<T>(value);
        }
    }

    /// <summary>
    /// 释放node回到池中
    /// </summary>
    /// <param name="node"></param>
    public static void Release(LinkedListNode<T> node)
    {
        if (node == null)
        {
            return;
        }

        if (node.Next != null || node.Previous != null || node.List != null)
        {
            Debug.LogError($"{node}回池前，没有清理");
            return;
        }

        if (_pool.Count < MaxPoolSize)
        {
            // The value is reset so that a pooled node does not keep the old item reachable. Once
            // the cap is reached, further released nodes are simply left to the garbage collector.
            node.Value = default(T);
            _pool.Push(node);
        }
    }

    public static void Clear()
    {
        _pool.Clear();
    }

    public static int Count
    {
        get
        {
            lock (_pool)
            {
                return _pool.Count;
            }
        }
    }

}
