/*
 * Extends LinkedList so that value-based adds take their nodes from LinkedListNodePool, and
 * removals, including Clear, return the removed nodes to it. These members hide the base ones
 * rather than override them. Pooling therefore applies only when calls go through a
 * RecycleLinkedList reference.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

public sealed class RecycleLinkedList<T> : LinkedList<T>
{
    ~RecycleLinkedList()
    {
        Clear();
    }

    public void AddFirst(T value)
    {
        var node = LinkedListNodePool<T>.Get(value);
        AddFirst(node);
    }

    public void AddAfter(LinkedListNode<T> node, T value)
    {
        var n = LinkedListNodePool<T>.Get(value);
        AddAfter(node, n);
    }

    public void AddLast(T value)
    {
        var node = LinkedListNodePool<T>.Get(value);
        AddLast(node);
    }

    public void RemoveFirst()
    {
        // First is read before removal because the base call detaches the node. On an empty list
        // the base call throws.
        var node = First;
        base.RemoveFirst();
        LinkedListNodePool<T>.Release(node);
    }

    public bool Remove(T value)
    {
        var node = Find(value);
        if (node == null)
        {
            return false;
        }

        base.Remove(node);
        LinkedListNodePool<T>.Release(node);
        return true;
    }

    public new void Remove(LinkedListNode<T> node)
    {
        base.Remove(node);
        LinkedListNodePool<T>.Release(node);
    }

    public new void Clear()
    {
        ClearAndRecycle();
    }


    // ------------------------------------------------
    private void ClearAndRecycle()
    {
        var cur = First;
        while (cur != null)
        {
            // Next is saved first because Remove detaches cur and clears its links.
            var next = cur.Next;
            Remove(cur);

            cur = next;
        }
    }


}
