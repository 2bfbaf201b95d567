/*
 * Lets a MonoBehaviour act as a pooled object. Release first fires and clears onBeforeRelease,
 * then hands the object to the release callback a pool has set, or destroys its GameObject when no
 * callback is set.
 */
using System;
using UnityEngine;


//使用Unity组件当做对象池的情况，可以用它。
namespace Season2
{
    public abstract class AComponentPoolObj<T>  : MonoBehaviour , IPoolObj where T : AComponentPoolObj<T>
    {
        private Action<IPoolObj> _releaseFun;


        public event Action<MonoBehaviour> onBeforeRelease;
        public virtual void Release()
        {
            if (onBeforeRelease != null)
            {
                onBeforeRelease(this);
                onBeforeRelease = null;
            }
            if (_releaseFun != null)
            {
                _releaseFun(this);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        public virtual void SetReleaseFun(Action<IPoolObj> releaseFun)
        {
            this._releaseFun = releaseFun;
        }
        
        
    }
}
