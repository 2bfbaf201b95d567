/*
 * Keeps one S6Entity for the season that survives scene loads. The first read of instance creates
 * a GameObject holding this component, and its Awake loads the saved data and sets hasInit. Data
 * then serves the static copy and reloads it if it has been cleared.
 */
using UnityEngine;
using Season2;
using CommonCode;
using JalmeDex;

namespace Season6
{
    //赛季的数据保存在这里，
    public class S6Data : MonoBehaviour
    {
        private static S6Data _instance;
        public static S6Data instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("Season6Data");
                    _instance = go.AddComponent<S6Data>();
                }
                return _instance;
            }
        }

        private static S6Entity staticData;
        private static bool hasInit;
        public static bool ban;
        [SerializeField] private S6Entity _data;
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            ReLoad();
            hasInit = true;
        }
        public void ReLoad()
        {
            _data = S6Dao.LoadData();
            // When nothing is saved, a fresh entity starts with the configured initial hole value.
            // staticData refers to this same object, so Data and the serialized field see the same
            // changes.
            if(_data == null)
            {
                _data = new S6Entity();
                _data.rwHole = SingletonConfig<S6Config>.instance.data.initHole;
            }
            staticData = _data;
        }
        public static S6Entity Data
        {
            get
            {
                if (!hasInit)
                {
                    return instance._data;
                }
                if(staticData == null)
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
