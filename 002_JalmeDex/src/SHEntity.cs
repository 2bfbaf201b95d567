/*
 * Pooled entity that owns child entities spawned from ClassPoolManager. Entities form a tree
 * through Parent and each node's _lsPoolObjs list. AddComponent spawns a child and links it to
 * this node. RemoveComponent detaches an entity from its parent, then recycles the entity's whole
 * subtree through each child's parent. Initialize detaches this node and recycles its children but
 * keeps the node itself; Destroy recycles the node along with its subtree.
 */
using System;
using System.Collections.Generic;
using Shimmer;
using Shimmer.Interface;
using Shimmer.Manager;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SHEntity : PoolObj,ISHEntity,IDestroy
{
    /// <summary>
    /// Direct children only; grandchildren live in their own node's list.
    /// </summary>
    private List<SHEntity> _lsPoolObjs             = new List<SHEntity>();

    /// <summary>
    /// Scratch list reused by GetAllChilds, so each call overwrites the previous result.
    /// </summary>
    private List<SHEntity> _lsChilds               = new List<SHEntity>();

    public void Initialize()
    {
        RemoveComponent(this,false);
    }

    public virtual void Destroy()
    {
        RemoveComponent(this);
        if (_lsPoolObjs.Count > 0)
        {
            // Any children still listed after self-removal are reported as an error.
            Debug.LogError(" Destroy Count:  " + _lsPoolObjs.Count);
        }
    }

    public List<SHEntity> GetPoolObjs()
    {
        return _lsPoolObjs;
    }

    private SHEntity _parent;

    public SHEntity Parent
    {
        get { return _parent; }
        set { _parent = value; }
    }

    public SHEntity AddComponent(Type type)
    {
        if (IsRecycle())
        {
            Debug.LogError(" 已经被回收了??? " + ToString() + " GuidSH " + GuidSH(true));
        }

        var t = Shimmer.Singleton<ClassPoolManager>.I.Spawn(type) as SHEntity;
        if (t.IsRecycle())
        {
            Debug.LogError(" error AddComponent ");
        }

        // The spawned child is linked both ways: Parent points here, and the child joins
        // _lsPoolObjs.
        t.Parent = this;
        _lsPoolObjs.Add(t);
        return t;
    }

    public T AddComponent<T>() where T : SHEntity, new()
    {
        return AddComponent(typeof(T)) as T;
    }

    /// <summary>
    /// Collects root's descendants depth-first, each parent before its children, then adds root
    /// itself last. For root A with child B, whose child is C, the result is [B, C, A].
    /// </summary>
    private List<SHEntity> GetAllChilds(SHEntity root)
    {
        // 递归当前对象的子对象
        void GetChilds(SHEntity obj)
        {
            _lsChilds.Add(obj);
            foreach (SHEntity t in obj.GetPoolObjs())
            {
                GetChilds(t);
            }
        }
        _lsChilds.Clear();
        foreach (SHEntity t in root.GetPoolObjs())
        {
            GetChilds(t);
        }
        _lsChilds.Add(root);

        return _lsChilds;
    }

    public T GetComponent<T>() where T : SHEntity
    {
        Type type = typeof(T);
        for (int i = 0; i < _lsPoolObjs.Count; i++)
        {
            if (_lsPoolObjs[i].GetType() == type)
            {
                return _lsPoolObjs[i] as T;
            }
        }

        return null;
    }

    public void RemoveComponentByID(long guid)
    {
        // -999 is the ID of an object that is recycled or was never begun, so nothing can match
        // it.
        if(guid == -999) return;
        for (int i = _lsPoolObjs.Count - 1; i >= 0; i--)
        {
            var t = _lsPoolObjs[i];
            if (guid == t.GuidSH())
            {
                _lsPoolObjs.Remove(t);
                Shimmer.Singleton<ClassPoolManager>.I.Recycle(t);
                return;
            }
        }
    }

    /// <summary>
    /// Unlinks a direct child by ID without recycling it.
    /// </summary>
    public void ParentRemove(long guid)
    {
        if(guid == -999) return;
        for (int i = _lsPoolObjs.Count - 1; i >= 0; i--)
        {
            var t = _lsPoolObjs[i];
            if (guid == t.GuidSH())
            {
                _lsPoolObjs.Remove(t);
                return;
            }
        }
    }
    

    public void RemoveComponent<T>(T t, bool isRemoSelf = true) where T : SHEntity
    {
        if (t.IsRecycle()) return;
        
        var childs = GetAllChilds(t);
        // Detaching first means the loop below sees t with no parent, so t is never routed back
        // through the old parent.
        if (t.Parent != null)
        {
            for (int i = childs.Count - 1; i >= 0; i--)
            {
                t.Parent.ParentRemove(childs[i].GuidSH());
            }

            t.Parent.ParentRemove(t.GuidSH());
            t.Parent = null;
        }

        // The reverse walk handles t first, then each descendant before its own parent: [B, C, A]
        // is walked A, C, B. An entry that has a parent is unlinked and recycled by that parent;
        // an entry without one is recycled directly.
        for (int i = childs.Count - 1; i >= 0; i--)
        {
            var child = childs[i];
            if (child.IsRecycle())
            {
                Debug.LogError(" child已经被回收了呀~ " + child);
            }

            //移除自己
            if (child.GuidSH() == GuidSH(true) & isRemoSelf)
            {
                if (IsRecycle())
                {
                    Debug.LogError(" 自己已经被回收了哦! " + ToString());
                }

                Shimmer.Singleton<ClassPoolManager>.I.Recycle(this);
            }
            else if (child.Parent != null)
            {
                child.Parent.RemoveComponentByID(child.GuidSH());
            }
            else if (child != this)
            {
                Shimmer.Singleton<ClassPoolManager>.I.Recycle(child);
            }
        }
    }
}
