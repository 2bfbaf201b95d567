/*
 * Destroys its GameObject _lifeTime seconds after Start through Ex.delayCallAbsLite. The null
 * check skips the call if the object was already destroyed.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class ui_Fx_life : MonoBehaviour
    {
        [SerializeField]
        private float _lifeTime = 1.0f;

        void Start()
        {
            GameObject handle = this.gameObject;
            Ex.delayCallAbsLite(_lifeTime, () => {
                if (handle == null)
                    return;
                Ex_GameObject.safeDestory(handle);
            });
        }
    }
}
