/*
 * Plays a particle effect that can show a left or right variant chosen by camera-relative
 * direction. When it ends, it either returns to the effect pool or lets its particles die out
 * before destroying the object. onInit hides both variants so setDir can enable just one, and
 * reset reruns that hiding before the base reset. end and selfEnd share the pool and detach steps,
 * but selfEnd can first spawn a replacement effect and skips the fade-out wait while forceDestroy
 * is set.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using System.Collections.Generic;
using DG.Tweening;

namespace JalmeDex {
public class Game_Fx_Par : Game_Fx {
    [SerializeField] public ParticleSystem _left;
    [SerializeField] public ParticleSystem _right;
    [SerializeField] bool faceCam;

    [SerializeField] bool forceDestroy = true;
    [SerializeField] RefGameObject _forceEndFx;
    [SerializeField]float _forceEndTime = 3f;

    [Tooltip("是否强制特效淡出,建议只有单粒子特效勾选")]
    [SerializeField] bool _isForceFadeOut = false;
    [SerializeField] ParticleSystem.MinMaxGradient _fadeOutColor;
    
    [Tooltip("勾选后在切场景时销毁")]
    [SerializeField] bool _EndOnLevelChange = false;

    /// <summary>
    /// Seconds counted by coEnd's wait loop. The trail step can preload it so that less time
    /// remains before the timeout.
    /// </summary>
    float _forceTimeCount = 0f;

    protected override void onInit() {
        if (_left != null && _right != null) {
            _left.gameObject.to(false);
            _right.gameObject.to(false);
        }
        if (faceCam && Glb<Game_CamMgr>.hasInst) {
            Glb<Game_CamMgr>.Inst.faceCam(transform);
        }
    }
    public override void reset() {
        onInit();
        base.reset();
    }

    public override void setDir(Vector3 dir) {
        if (_left != null && _right != null) {
            // Casting to Vector4 gives w = 0, so worldToLocalMatrix rotates the direction without
            // adding the camera's translation. A positive local x shows only _right, and zero or
            // negative shows only _left.
            if ((Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * (Vector4)dir).x > 0) {
                _right.gameObject.to(true);
            } else {
                _left.gameObject.to(true);
            }
        } else {
            base.setDir(dir);
        }
    }
    
    public void EndOnLevelChange() {
        if (_EndOnLevelChange) {
            end();
        }
    }

    public override void  end() {
        if(_isPoolFx) {
            if(_tweenLife != null) {
                _tweenLife.Kill();
                _tweenLife = null;
            }
            fx_tool_pool.Instance.addFx(_fxPoolHelper);
            return;
        }
        if(!_destroyWithSubObj) {
             detachChildren();
        }
        // A coroutine cannot be started on an inactive object, so an inactive effect is destroyed
        // without waiting for its particles.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(coEnd());
        } else {
            gameObject.safeDestory();
        }
    }
    
    public override void selfEnd() {
        // 强制销毁的时候,释放fx fx_forceEnd
        if (forceDestroy&&_forceEndFx is not null && _forceEndFx.loaded != null ) {
            var script = GameObject.Instantiate(_forceEndFx.loaded, transform.position, transform.rotation);
            script.transform.localScale = transform.localScale;
            script.transform.parent = transform.parent;
        }
        
        if(_isPoolFx) {
            if(_tweenLife != null) {
                _tweenLife.Kill();
                _tweenLife = null;
            }
            fx_tool_pool.Instance.addFx(_fxPoolHelper);
            return;
        }
        if(!_destroyWithSubObj) {
            detachChildren();
        }
        // With forceDestroy on, which is the default, the object is destroyed at once; coEnd runs
        // only when it is off and the object is active.
        if (!forceDestroy && gameObject.activeInHierarchy) {
            StartCoroutine(coEnd());
        } else {
            gameObject.safeDestory();
        }
    }

    IEnumerator coEnd() {
        if (_left != null && _right != null) {
            // Stop(true) halts emission in each variant and its children while live particles
            // finish. The loop then checks every frame whether any child still has particles.
            _left.Stop(true);
            _right.Stop(true);
            var leftList = _left.GetComponentsInChildren<ParticleSystem>();
            var rightList = _right.GetComponentsInChildren<ParticleSystem>();
            while (gameObject != null) {
                bool isPlaying = false;
                foreach (var fxList in leftList) {
                    if (fxList != null && fxList.particleCount > 0) {
                        isPlaying = true;
                        break;
                    }
                }
                if (!isPlaying) {
                    foreach (var fxList in rightList) {
                        if (fxList != null && fxList.particleCount > 0) {
                            isPlaying = true;
                            break;
                        }
                    }
                }
                if (!isPlaying) {
                    break;
                }
                // Timeout: with _forceEndTime at 3, the object is destroyed after about 3 seconds
                // of smoothed frame time even if particles remain.
                if (_forceTimeCount >= _forceEndTime) {
                    break;
                }
                _forceTimeCount += Time.smoothDeltaTime;
                yield return null;
            }

            if (gameObject != null) {
                gameObject.safeDestory();
            }
        } else {
            if (gameObject == null) {
                yield break;
            }
            var trailList = GetComponentsInChildren<TrailRenderer>();
            foreach (var trail in trailList) {
                // With forced fade-out, the trail length is stretched to _forceEndTime. Otherwise,
                // when the counter is below trail.time, it is moved so that only trail.time
                // remains: for example, an end time of 3 and a trail.time of 0.5 set it to 2.5.
                if (_isForceFadeOut) {
                    trail.time = _forceEndTime;
                }else if (_forceTimeCount < trail.time) {
                    _forceTimeCount = _forceEndTime - trail.time;
                }   
            }
            var fxList = GetComponentsInChildren<ParticleSystem>();
            foreach (var fx in fxList) {
                if (_isForceFadeOut) {
                    var fxMain = fx.main;
                    fxMain.startLifetime = _forceEndTime;

                    var fxCOL = fx.colorOverLifetime;
                    if (fxCOL.enabled) {
                        // Keeps the module's existing color keys but takes its alpha keys from
                        // _fadeOutColor, so only transparency follows the fade. A disabled module
                        // gets _fadeOutColor whole.
                        var colorKeyArr = fxCOL.color.gradient.colorKeys;
                        var newColorGrd = new ParticleSystem.MinMaxGradient(new Gradient());
                        newColorGrd.gradient.SetKeys(colorKeyArr, _fadeOutColor.gradient.alphaKeys);
                        fxCOL.color = newColorGrd;
                    }else {
                        fxCOL.enabled = true;
                        fxCOL.color = _fadeOutColor;
                    }
                }
                fx.Stop(true);
            }
            while (gameObject!=null) {
                bool isPlaying = false;
                foreach (var fx in fxList) {
                    // Any trail renderer counts as still playing, so when trails exist this loop
                    // ends only at the timeout.
                    if(fx != null && fx.particleCount > 0 || trailList.Length > 0) {
                        isPlaying = true;
                        break;
                    }
                }
                if (!isPlaying) {
                    break;
                }
                if (_forceTimeCount >= _forceEndTime) {
                    break;
                }
                _forceTimeCount += Time.smoothDeltaTime;
                yield return null;
            }

            if (gameObject != null) {
                gameObject.safeDestory();
            }
        }
    }

}
}
