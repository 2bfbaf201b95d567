using DataNet;
using UnityEngine;

namespace IdVerify
{
    /// <summary>
    /// Tells the verification server when a verified or visitor player goes off line (pause,
    /// quit) and back on line (resume), so it can count play time.
    /// </summary>
    [AddComponentMenu("")]
    public class IdVerifyListener : MonoBehaviour
    {
        static bool _inited = false;

        /// <summary>
        /// Runs only once; the object is hidden and survives scene loads.
        /// </summary>
        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            GameObject go = new GameObject("IdVerifyListener");
            go.AddComponent<IdVerifyListener>();
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
        }

        static bool rIsOnLine
        {
            get { return IdVerifySDK.data.id > 0 && (IdVerifySDK.isVerified || IdVerifySDK.isVisitor); }
        }

        void OnApplicationPause(bool pause)
        {
            if (!rIsOnLine)
            {
                return;
            }
            if (pause)
            {
                IdVerifyNetDao.Logout(IdVerifySDK.account, IdVerifySDK.isVisitor, null);
            }
            else
            {
                IdVerifyNetDao.Login(IdVerifySDK.account, IdVerifySDK.isVisitor, null);
            }
        }

        void OnApplicationQuit()
        {
            if (rIsOnLine)
            {
                IdVerifyNetDao.Logout(IdVerifySDK.account, IdVerifySDK.isVisitor, null);
            }
        }
    }
}
