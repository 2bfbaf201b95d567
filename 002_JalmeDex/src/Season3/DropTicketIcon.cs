/*
 * Animates a dropped item icon. It arcs and spins from its spawn point to a drop position, shakes
 * the camera, and one second later flies into the inventory item slot and destroys itself.
 * initDrop and Fly start the same 0.6 second tween, whose completion calls flyToPack. _tween holds
 * the latest tween so StopFly and OnDestroy can kill it. Awake reparents the object under the 3D
 * world UI root, and the final flight reparents it under the item slot.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using DG.Tweening;
using Ex = CommonCode.Ex;

namespace Season3
{
    public class DropTicketIcon: MonoBehaviour
    {
        /// <summary>
        /// Corners of a quad with half-width _size (1.2), ordered bottom-left, top-left, top-right,
        /// bottom-right. All normals face -z, and the indices split the quad into triangles 0-1-3
        /// and 1-2-3.
        /// </summary>
        private static readonly Vector3[] _quadVertices = new Vector3[]
        {
            new Vector3(-1.2f, -1.2f, 0),
            new Vector3(-1.2f, 1.2f, 0),
            new Vector3(1.2f, 1.2f, 0),
            new Vector3(1.2f, -1.2f, 0),
        };
        private static readonly Vector3[] _quadNormals = new Vector3[]
        {
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
        };
        private static readonly int[] _quadIndices = new int[]
        {
            0, 1, 3,
            1, 2, 3
        };

        public SpriteRenderer sr;
        public float pSize = 80.0f;
        [SerializeField]
        private float _dropShakeTime = 0.6f;
        [SerializeField]
        private Vector3 _dropShakePower;
        [SerializeField]
        private int _dropShakeRate = 20;
        [SerializeField]
        private AnimationCurve _dropCurve;
        [SerializeField]
        private GameObject _spFx;
        
        [SerializeField]
        private ValMinMax _flyScale;
        [SerializeField]
        private AnimationCurve _flyScaleCurve;
        [SerializeField]
        private float _flyHeight = 1024;
        
        private Transform _trans;
        private Transform _imgTrans;
        
        private const float _size = 1.2f;
        private Tweener _tween;
        private static Material[] _sharedMats = new Material[2];
        private Vector3 _dropPos;
        
        private void Awake()
        {
            // Paired with gcRemove in OnDestroy.
            Glb.gcReg(gameObject);
            _trans = transform;
            _imgTrans = sr.transform;
            _trans.SetParent(Ui_3dWorld.Inst.rRectTrans);
        }

        private void OnDestroy()
        {
            Glb.gcRemove(gameObject);
            if (_tween != null)
            {
                _tween.Kill();
            }
        }

        public Transform rTrans
        {
            get
            {
                return _trans;
            }
        }

        public void initDrop(Sprite icon, Vector3 dropPos, eItemQuality qua, bool useSpFx=false)
        {
            _dropPos = dropPos;
            sr.sprite = icon;
            _spFx.to(useSpFx);

            Vector3 startPos = _trans.position;
            Vector3 disVec = dropPos - startPos;
            Vector3 iconPos = _imgTrans.localPosition;
            float startHeight = iconPos.y;
            Vals vals = Vals.Inst;
            // Tilts the icon 15 degrees and gives it a random yaw from Ex.rand(30). Its z stays 0
            // here because the tween overwrites it every frame.
            _imgTrans.localEulerAngles = new Vector3(15, CommonCode.Ex.rand(30));
            Vector3 curAngles = _imgTrans.localEulerAngles;
            // Drives val from 0 to 1 over 0.6 s. The root moves along disVec by _dropCurve(val),
            // and the icon's local height gains an arc of _defCurve(yScale) times
            // _dropIconFlyHeight. The z angle turns by -1080 * val, which is three full turns by
            // the end.
            _tween = DOTween.To(() => 0f, (float val)=>
            {
                float yScale = _dropCurve.Evaluate(val);
                _trans.position = startPos + disVec*yScale;
                iconPos.y = startHeight + vals._curves._defCurve.Evaluate(yScale)*vals._dropIconFlyHeight;
                _imgTrans.localPosition = iconPos;
                curAngles.z = -1080*val;
                _imgTrans.localEulerAngles = curAngles;
            }, 1, 0.6f).SetEase(Ease.Linear).OnComplete(()=>
            {
                flyToPack();
            });
        }

        public void StopFly()
        {
            if (_tween != null)
            {
                _tween.Kill();
                _tween = null;
            }
        }

        /// <summary>
        /// Replays the drop arc toward the last stored drop position.
        /// </summary>
        public void Fly()
        {
            Fly(_dropPos);
        }

        public void Fly(Vector3 dropPos)
        {
            // Kills the previous tween first so it no longer drives the transform alongside the
            // new one.
            StopFly();
            _dropPos = dropPos;
            Vector3 startPos = _trans.position;
            Vector3 disVec = _dropPos - startPos;
            Vector3 iconPos = _imgTrans.localPosition;
            float startHeight = iconPos.y;
            Vals vals = Vals.Inst;
            _imgTrans.localEulerAngles = new Vector3(15, CommonCode.Ex.rand(30));
            Vector3 curAngles = _imgTrans.localEulerAngles;
            _tween = DOTween.To(() => 0f, (float val) =>
            {
                float yScale = _dropCurve.Evaluate(val);
                _trans.position = startPos + disVec * yScale;
                iconPos.y = startHeight + vals._curves._defCurve.Evaluate(yScale) * vals._dropIconFlyHeight;
                _imgTrans.localPosition = iconPos;
                curAngles.z = -1080 * val;
                _imgTrans.localEulerAngles = curAngles;
            }, 1, 0.6f).SetEase(Ease.Linear).OnComplete(() =>
            {
                flyToPack();
            });
        }

        private void flyToPack()
        {
            CommonCode.Glb<Game_CamMgr>.Inst.hitShake(_dropShakeTime, _dropShakePower, _dropShakeRate, null, true);

            Ex.delayCall(this, 1.0f, ()=>
            {
                RectTransform target = Ex_FlyPosList.Inst.rItemPos;
                Vals vals = Vals.Inst;
                // Reparenting first puts the flight in the slot's local space, where the slot sits
                // at the origin.
                _trans.parent = target;
                Vector3 startPos = _trans.localPosition;
                Vector3 oriScale = _trans.localScale;
                float totalLen = startPos.magnitude;
                // val runs from 1 to 0 over 0.6 s and scales startPos toward the slot origin. rate
                // is the fraction of the distance still left, so the arc height _defCurve(rate) *
                // _flyHeight and the scale curve are both sampled from 1 down to 0.
                _tween = DOTween.To(() => 1f, (float val) =>
                {
                    Vector3 p = startPos*val;
                    float rate = p.magnitude/totalLen;
                    p.y += vals._curves._defCurve.Evaluate(rate)*_flyHeight;
                    _trans.localPosition = p;

                    // Maps the curve value into the _flyScale range. A curve value of 0 gives
                    // _min, and 1 gives _min plus Dis.
                    Vector3 pScale = oriScale*(_flyScaleCurve.Evaluate(rate)*_flyScale.Dis + _flyScale._min);
                    _trans.localScale = pScale;
                }, 0, 0.6f).SetEase(Ease.InOutSine).OnComplete(()=> 
                {
                    Ex_GameObject.safeDestory(gameObject); 
                });
            });
        }
        
        /// <summary>
        /// After one second, pulls the icon toward the player's centre over 1 s with InCubic
        /// easing. The target is re-read every frame so the icon follows a moving player. With no
        /// player, the target is 10 units above the start.
        /// </summary>
        private void flyToPlayer()
        {
            CommonCode.Ex.delayCall(this, 1.0f, ()=>
            {
                Game_Role player = Game_Level.rwInst.rPlayer;
                Vector3 playerPos = player != null ? player.rCenterPos : _trans.position + Vector3.up*10;
                Vector3 startPos = _trans.position;
                Vals vals = Vals.Inst;
                _tween = DOTween.To(() => 1f, (float val) =>
                {
                    if (player != null)
                    {
                        playerPos = player.rCenterPos;
                    }
                    Vector3 disVec = playerPos - startPos;
                    _trans.position = playerPos - disVec*val;
                }, 0, 1.0f).SetEase(Ease.InCubic).OnComplete(()=> 
                {
                    Ex_GameObject.safeDestory(gameObject); 
                });
            });
        }
    }
}
