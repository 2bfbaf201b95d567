/*
 * Holds the season entity in a lazily created singleton that survives scene loads. Awake loads the
 * player's own data, falling back to a new empty entity, and marks the class as initialised. Data
 * then returns the shared entity and reloads it if the static reference is null.
 */
using UnityEngine;

namespace Season4
{
    public class Season4Data : MonoBehaviour
    {
        private static Season4Data _instance;

        public static Season4Data instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject xgo = new GameObject("Season4Data");
                    _instance = xgo.AddComponent<Season4Data>();
                }

                return _instance;
            }
        }

        public static bool InstanceIsNull()
        {
            return _instance == null;
        }

        [SerializeField]
        private Season4Entity _data = new Season4Entity();

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            ReLoadSelf();
            hasInit = true;
        }

        public void ReLoadSelf()
        {
            var selfData = Season4Dao.LoadSelfData();
            if (selfData == null)
            {
                selfData = new S4SelfDataEntity();
            }

            staticData = _data;
            _data.self = selfData;
        }
        
        private static Season4Entity staticData;
        private static bool hasInit;

        /// <summary>
        /// Before Awake has run, touching instance creates the object. Its Awake runs during
        /// AddComponent and loads the data, so _data is already filled when it is returned.
        /// </summary>
        public static Season4Entity Data
        {
            get
            {
                if (!hasInit)
                {
                    return instance._data;
                }
                
                if (staticData == null)
                {
                    instance.ReLoadSelf();
                }

                return staticData;
            }
        }

        protected void OnDestroy()
        {
        }
        
        /// <summary>
        /// LoadSelfData in S4DataLoadListener reads this flag to skip the server load.
        /// </summary>
        public static bool ban;
    }
}
