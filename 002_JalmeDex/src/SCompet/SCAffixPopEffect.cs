/*
 * Spawns a drop effect from a prefab that is loaded once on first use and cached in a static
 * field. Create places an activated copy at a world position. Show activates it and destroys the
 * object after five seconds.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace SCompet {
    public class SCAffixPopEffect : MonoBehaviour {

        private static SCAffixPopEffect _effectPre;
        private static SCAffixPopEffect effectPre {
            get {
                if (_effectPre == null) {
                    _effectPre = ResLoader.Load<SCAffixPopEffect>("Effects_SCompet/affixDropEffect");
                }
                return _effectPre;
            }
        }

        public static SCAffixPopEffect Create(Vector3 pos) {
            SCAffixPopEffect fx = Instantiate(effectPre);
            fx.transform.position = pos;
            fx.gameObject.SetActive(true);
            return fx;
        }

        public void Show() {
            gameObject.SetActive(true);
            StartCoroutine(WaitToHide());
        }

        IEnumerator WaitToHide() {
            // The object is destroyed rather than deactivated, so each instance can be shown only
            // once.
            yield return new WaitForSeconds(5f);
            Destroy(gameObject);
        }
    }
}
