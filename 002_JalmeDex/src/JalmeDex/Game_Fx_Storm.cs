/*
 * Runs an endless storm in which, at random intervals, a projectile falls from _height onto a
 * random terrain point within _radius. On landing it spawns hit effects and shakes the camera.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using DG.Tweening;

namespace JalmeDex {
public class Game_Fx_Storm : Game_Fx {
    [SerializeField] RefGameObject _pfbFly;
    [SerializeField] RefGameObject _pfbHit;
    [SerializeField] RefGameObject _pfbHitGround;
    [SerializeField] ValMinMax _flyInv;
    [SerializeField] float _height;
    [SerializeField] float _flyTime;
    [SerializeField] float _radius;
    [SerializeField] float _shakeTime = 1f;
    [SerializeField] float _shakePower = 1f;
    [SerializeField] int _shakeRate = 18;
    protected override void onInit() {
        StartCoroutine(coStorm());
    }

    IEnumerator coStorm() {
        while (true) {
            genFly();
            // The random interval is floored so that at least 0.05 seconds pass between spawns.
            yield return new WaitForSeconds(_flyInv.RandVal.max(0.05f));
        }
    }

    void genFly() {
        var selfPos = _trans.position;

        var relativePos = Vector3.right.rotateY(Random.Range(0f, 360f));
        // The distance is random between 0 and _radius along a random horizontal angle, and the
        // point is then snapped to the terrain.
        relativePos *= Random.Range(0, _radius);
        var hitPos = (selfPos + relativePos).fitOnTerrain();
        var creatPos = hitPos;
        creatPos.y += _height;
        
        var flyObj = GameObject.Instantiate(_pfbFly.loaded,creatPos,Quaternion.identity);
        flyObj.gcReg();
        var flyTrans = flyObj.transform;
        flyTrans.right = (hitPos - creatPos).normalized;
        flyTrans.DOMove(hitPos, _flyTime).SetEase(Ease.Linear).OnComplete(()=> {
            flyObj.safeDestory();
            GameObject.Instantiate(_pfbHit.loaded, hitPos, Quaternion.identity).gcReg();
            var groundRelativePos = Vector3.right.rotateY(Random.Range(0f, 360f));
            groundRelativePos.y = 1;
            // The ground effect spawns around selfPos as captured when the flight began, offset up
            // to one unit sideways and one unit up.
            groundRelativePos *= Random.Range(0, 1f);
            var groudBoom = GameObject.Instantiate(_pfbHitGround.loaded, selfPos+groundRelativePos, Quaternion.identity).GetComponent<Game_Fx>();

            Glb<Game_CamMgr>.Inst.hitShake(_shakeTime, _shakePower,_shakeRate);
        });

    }




}
}
