/*
 * Runs a turret that fires waves of projectiles along the four horizontal axes. Start clamps the
 * damage and launches coRun. After a random start delay, coRun fires _waveShootTimes volleys
 * spaced _shootInv apart, then waits _waveInv before the next wave. Each projectile is driven by a
 * DOTween tween that serves only as a per-frame timer for flyTime seconds. The projectile is
 * destroyed on its first valid hit or when the tween completes.
 */
using UnityEngine;
using System.Collections;
using Coffee.UIExtensions;
using CommonCode;
using DG.Tweening;

namespace JalmeDex {
    public class Game_ContentObj_Shooter : Game_ContentObj_Base {

        [SerializeField]private Transform _shootPos;
        [SerializeField]private int _waveShootTimes=3;
        [SerializeField]private float _shootInv = 0.2f;
        [SerializeField]private float _waveInv = 3f;
        [SerializeField]private float _flySpd = 9f;
        [SerializeField]private float _checkRadius=0.5f;
        [SerializeField]private float _flyTime=1;
        [SerializeField]private RefGameObject _flyPfb;

        void Awake()
        {
            Glb.gcReg(this.gameObject);
        }
        
        void OnDestroy()
        {
            Glb.gcRemove(this.gameObject);
        }
        void Start(){
            // Negative damage is clamped to zero.
            _damage=CommonCode.Ex.max(_damage,0);
            StartCoroutine(coRun());
        }

        protected override IEnumerator coRun(){
            // The random delay of 0–3 s keeps several shooters from firing in sync.
            yield return new WaitForSeconds(Random.Range(0,3f));
            while (true){
                // With the defaults, one wave fires 12 projectiles over 0.6 s, followed by a 3 s
                // pause, giving about a 3.6 s cycle.
                for (int i = 0;i < _waveShootTimes;i ++){
                    shoot(_shootPos.position,Vector3.right
                        , _flySpd,_checkRadius,_flyTime);
                    shoot(_shootPos.position,Vector3.left
                        , _flySpd,_checkRadius,_flyTime);
                    shoot(_shootPos.position,Vector3.forward
                        , _flySpd,_checkRadius,_flyTime);
                    shoot(_shootPos.position,Vector3.back
                        , _flySpd,_checkRadius,_flyTime);
                    yield return new WaitForSeconds(_shootInv);
                }
                yield return new WaitForSeconds(_waveInv);
            }
        }
        void shoot(Vector3 shootPos,Vector3 flyDir,float flySpd,float radius
            ,float flyTime){
            GameObject flyObj = GameObject.Instantiate(_flyPfb.loaded,shootPos,Quaternion.identity);
            Glb.gcReg(flyObj);
            Transform flyTrans = flyObj.transform;
            // Setting right aligns the projectile's local x axis with its flight direction.
            flyTrans.right=flyDir;
            // The scene layer is always searched, and team layers are added only when the matching
            // flag is set.
            eLayer affectLayer = eLayer.scene;
            if(_affectTeam0){
                affectLayer|=eLayer.team_0;
            }
            if(_affectTeam1){
                affectLayer|=eLayer.team_1;
            }
            DG.Tweening.Tweener lifeTween = null;
            // The getter always returns 0 and the interpolated value is ignored; movement comes
            // from flySpd times the frame delta. The default range is therefore about 9 units/s ×
            // 1 s ≈ 9 units.
            lifeTween = DG.Tweening.DOTween.To(()=>{
                    return 0f;},val=>{
                    // The object may already have been destroyed by a hit while the tween still
                    // ticks.
                    if(flyObj==null){
                        return;
                    }
                    float _dis = flySpd*Time.smoothDeltaTime;
                    Vector3 targetPos = flyTrans.position+flyDir*_dis;
                    //碰撞检测
                    Game_Role[] roles = Game_ExFunc.CheckAreaForward(flyTrans.position
                        ,radius,flyDir
                        ,_dis,affectLayer,true,false);
                    if (roles.Length > 0){
                        // The hit sound plays whenever the sweep finds any role, before the alive
                        // and condition filters are applied.
                        Ex.fmod_play("", _sndHit, Vector3.zero);
                        for (int i = 0;i < roles.Length;i++){
                            Game_Role role = roles[i];
                            if (role==null){
                                continue;
                            }
                            if (!role.rIsAlive){
                                continue;
                            }
                            if (!defCheckCondition(role)){
                                continue;
                            }

                            // Only the first role that passes the filters is hit; the tween is
                            // killed and the break ends the loop, so one projectile never damages
                            // two roles.
                            hitRole(role);
                            if(lifeTween!=null){
                                lifeTween.Kill();    
                            }
                            Ex_GameObject.safeDestory(flyObj);
                            break;
                        }
                    }
                    flyTrans.position=targetPos;
                },1,flyTime).SetEase(Ease.Linear).OnComplete(()=>{
                    Glb.gcRemove(flyObj);
                    Ex_GameObject.safeDestory(flyObj);
                });
        }
    }
}
