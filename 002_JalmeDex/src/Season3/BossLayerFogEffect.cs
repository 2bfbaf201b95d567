/*
 * Tints a fog sprite for one tree layer and keeps it horizontally aligned with the drag
 * controller. The colour comes from S3UISetting.instance.fogs[layerIndex].colors, indexed by the
 * layer being shown, and is tweened over 0.3 s.
 */
using DG.Tweening;
using Season2;
using UnityEngine;

namespace Season3
{
    public class BossLayerFogEffect : MonoBehaviour
    {
        public int layerIndex = 0;
        public bool followContent = true;

        private SpriteRenderer _fogSr;

        private Vector3 _oldPos;

        private SpriteRenderer fogSr
        {
            get
            {
                if (_fogSr == null)
                {
                    _fogSr = GetComponent<SpriteRenderer>();
                }
                return _fogSr;
            }
        }

        void Awake()
        {
            _oldPos = transform.localPosition;
        }

        public void ShowLayerAt(int index)
        {
            if (fogSr == null)
            {
                return;
            }
            fogSr.DOKill(false);
            // index must lie within this fog's colour array; a missing SpriteRenderer makes the
            // call a no-op.
            var arr = S3UISetting.instance.fogs[layerIndex].colors;
            fogSr.DOColor(arr[index], 0.3f).UseCustomTimeScale();
        }

        void LateUpdate()
        {
            // Only x follows the controller, converted into the parent's space; y and z keep their
            // local values.
            if (followContent)
            {
                var boundPos = BossTreeDragController.instance.transform.position;
                var localPos = transform.parent.InverseTransformPoint(boundPos);
                var pos = transform.localPosition;
                pos.x = localPos.x;
                transform.localPosition = pos;
            }
        }

        private void OnDestroy()
        {
            // Uses the field so that destruction never triggers a component lookup, and only kills
            // tweens if the renderer was ever fetched.
            if (_fogSr != null)
            {
                _fogSr.DOKill(false);
            }
        }
    }
}
