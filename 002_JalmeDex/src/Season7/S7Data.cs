/*
 * Holds the single Season7 data entity in a persistent, lazily created MonoBehaviour. The first
 * read of Data creates the host object, and AddComponent runs Awake at once. Awake loads the saved
 * self record through S7Dao, or makes a fresh one when none exists, and sets hasInit, so later
 * reads return the static reference.
 */
using UnityEngine;

namespace Season7
{
    public class S7Data : MonoBehaviour
    {
        private static S7Data _instance;

        public static S7Data instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("Season7Data");
                    _instance = go.AddComponent<S7Data>();
                }

                return _instance;
            }
        }

        [SerializeField]
        private S7Entity _data = new S7Entity();
        
        private static S7Entity staticData;
        private static bool hasInit = false;
        public static bool ban;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            ReLoad();
            hasInit = true;
        }

        public void ReLoad()
        {
            var seData = S7Dao.LoadData();
            if (seData == null)
            {
                seData = new S7SelfEntity();
            }

            // Only self is replaced; the rest of _data is kept, and staticData points at that same
            // entity.
            staticData = _data;
            _data.self = seData;
        }

        public static S7Entity Data
        {
            get
            {
                if (hasInit == false)
                {
                    return instance._data;
                }

                if (staticData == null)
                {
                    instance.ReLoad();
                }

                return staticData;
            }
        }

        protected void OnDestroy()
        {
        }
    }
}
