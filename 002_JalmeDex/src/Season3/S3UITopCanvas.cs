/*
 * Keeps a single top canvas parented under the Season 3 canvas; Season3Canvas creates it when it
 * is enabled and destroys it when it is disabled.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Season3
{
    public class S3UITopCanvas : MonoBehaviour
    {
        private static S3UITopCanvas _instance;

        public static S3UITopCanvas instance
        {
            get
            {
                return _instance;
            }
        }

        public static void CreateInstance()
        {
            // Repeated calls do nothing while an instance exists.
            if (_instance == null)
            {
               
                var prefab = ResLoader.Load<S3UITopCanvas>("Canvas_S3/S3UITopCanvas");
               Transform parent=null;
               // Reading Season3Canvas.instance may itself find or instantiate that canvas.
               parent = Season3Canvas.instance.transform;
                _instance = Instantiate(prefab,parent);
            }
        }

        public static void DestroyInstance()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }
    }
}
