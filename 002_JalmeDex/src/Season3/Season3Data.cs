/*
 * Singleton that persists across scenes and holds the live Season3Entity. The instance getter
 * creates a GameObject on first use, and Awake keeps it across scene loads and loads the data
 * through Season3Dao.LoadData. ReLoad replaces the data, falling back to an empty entity, and
 * mirrors it into the static field that Data returns.
 */
using CommonCode;
using UnityEngine;

namespace Season3
{
    public class Season3Data : MonoBehaviour
    {
        private static Season3Data _instance;
        public static Season3Data instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject dataObj = new GameObject("Season3Data");
                    _instance = dataObj.AddComponent<Season3Data>();
                }
                return _instance;
            }
        }

        private static Season3Entity staticData;
        private static bool hasInit = false;

        public static bool ban = false;

        [SerializeField]
        private Season3Entity _data;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            ReLoad();
            hasInit = true;
        }
        public void ReLoad()
        {
            _data = Season3Dao.LoadData();
            if (_data == null)
            {
                _data = new Season3Entity();
            }

            staticData = _data;
        }
        public static Season3Entity Data
        {
            get
            {
                // Before Awake has completed, Data reads the instance's own field; accessing
                // instance creates the object, whose Awake runs during AddComponent and loads the
                // data.
                if (!hasInit)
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

        protected void OnDestroy() { }
    }
}
