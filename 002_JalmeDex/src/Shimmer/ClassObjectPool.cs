/*
 * Keeps recycled PoolObj instances in a list so Spawn can reuse one instead of creating a new
 * instance by reflection. Spawn and Recycle bracket each object's use with Begin and End.
 * AutoRelease drops entries that have aged past a limit, and AllRelease ends every entry and
 * discards the list. _count mirrors the list length and is kept in step by hand.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
namespace Shimmer
{
    public class ClassObjectPool
    {
        private int _count = 0;
        public int Count
        {
            get
            {
                return _count;
            }
        }
        protected List<PoolObj> _lsPools = new List<PoolObj>();

        public ClassObjectPool()
        {
            _lsPools.Clear();
            _count = 0;
        }

        /// <summary>
        /// The type is used only when the pool is empty; otherwise the front entry, the oldest
        /// recycled object, is returned whatever its type, and Begin runs in both cases.
        /// </summary>
        public PoolObj Spawn(Type type)
        {
            PoolObj po = null;
            if (_count == 0)
            {
                po = System.Activator.CreateInstance(type) as PoolObj;
            }
            else
            {
                po = _lsPools[0];
                _lsPools.Remove(po);
                _count--;
                if (_count < 0)
                {
                    Debug.LogError(" ???  _count < 0 ");
                }
            }
            po.Begin();
            return po;
        }

        public bool Recycle(PoolObj obj)
        {
            if (obj == null)
            {
                Debug.LogError(" obj is null ");
                return false;
            }
            obj.End();
            _lsPools.Add(obj);
            _count++;
            return true;
        }

        /// <summary>
        /// Walks backward so removing an entry does not skip the one after it; with nowTime 100 and
        /// limitTime 30, every entry with CTime 70 or less is dropped.
        /// </summary>
        public void AutoRelease(float nowTime, float limitTime)
        {
            if (_count == 0)
            {
                return;
            }
            for (int i = _lsPools.Count - 1; i >= 0; i--)
            {
                PoolObj po = _lsPools[i];
                if (nowTime - po.CTime >= limitTime)
                {
                    _lsPools.Remove(po);
                    po.End();
                    po = null;
                    _count--;
                    if (_count < 0)
                    {
                        Debug.LogError(" ???  _count < 0 ");
                    }
                }
            }
        }

        public void AllRelease()
        {
            for (int i = 0; i < _lsPools.Count; i++)
            {
                _lsPools[i].End();
                _lsPools[i] = null;
            }
            _lsPools.Clear();
            _lsPools = null;
            _count = 0;
        }
    }
}
