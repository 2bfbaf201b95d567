/*
 * Positions, times and ends one visual effect, and is the base class that the other effect types
 * extend. Awake caches the transform and every Game_Fx in the hierarchy, then calls the onInit
 * hook. Start places the effect: it can reparent it, fix its angle, apply a camera-relative
 * offset, and add random offset, rotation and scale. It then runs life, either at once or after a
 * hidden delay. life drives a linear 0-to-1 tween through onUpdate and calls end when it finishes.
 * end hands the object back to fx_tool_pool when an fx_pool_helper is present; otherwise it
 * destroys the object, first detaching child effects unless _destroyWithSubObj is set.
 */
using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex{
public class Game_Fx : MonoBehaviour
{
    /// <summary>
    /// When set and the effect has a parent, Start moves it up one level; if the parent has no
    /// parent of its own, the effect becomes a root object.
    /// </summary>
    [SerializeField] bool _indieOnStart;
    /// <summary>
    /// Length in seconds of the life tween; at zero or below no tween is made, so the effect stays
    /// until something calls end.
    /// </summary>
    [SerializeField] protected float _time = 0f;
    [SerializeField] float _delay = 0f;
    //outher
    [SerializeField] Vector3 _offset;
    /// <summary>
    /// When true, _offset is read along camera right, up and forward; when false, x follows camera
    /// right, y is world up and z follows the camera's flattened direction.
    /// </summary>
    [SerializeField] bool _offsetInCamSpace;
    /// <summary>
    /// Any non-zero value is applied as local euler angles in Start and makes setDirImpl ignore
    /// setDir; an all-zero value means "no fixed angle".
    /// </summary>
    [SerializeField] Vector3 _fixedAngle;
    /// <summary>
    /// Each axis is passed to Ex.rand and the result is added to the local position after the
    /// camera offset.
    /// </summary>
    [SerializeField] Vector3 _randOffset;
    [SerializeField] Vector3 _randRotation;
    /// <summary>
    /// Only read on the non-pooled end path; when false, child effects are reparented out before
    /// this object is destroyed.
    /// </summary>
    [SerializeField] public bool _destroyWithSubObj;

    /// <summary>
    /// Multiplies the existing local scale, so a prefab scale of 2 with a drawn value of 1.5
    /// becomes 3; the default 1..1 leaves the scale unchanged.
    /// </summary>
    [SerializeField] ValMinMax _randScale = new ValMinMax(1f, 1f);

    /// <summary>
    /// Reference size for aoe scaling: with a base of 2 and a radius of 5 the scale is 2.5; at
    /// 0.0001 or below the radius itself becomes the scale.
    /// </summary>
    [SerializeField] float _baseLength;
    [SerializeField] eFxType _fxType = eFxType.other;

    protected Transform _trans;
    /// <summary>
    /// Holds either the delay call or the life tween, whichever was started last; OnDestroy and the
    /// pooled end kill it.
    /// </summary>
    protected DG.Tweening.Tweener _tweenLife;
    /// <summary>
    /// GetComponentsInChildren also returns this component, so setDir reaches this effect as well
    /// as its children.
    /// </summary>
    Game_Fx[] _fxList;
    Vector3 _initScale;

    protected fx_pool_helper _fxPoolHelper;
    /// <summary>
    /// True only after Start has found an fx_pool_helper, so an end call made before Start takes
    /// the destroy path.
    /// </summary>
    public bool _isPoolFx { get { return _fxPoolHelper != null; } }

    //-------------------------------------------------------------------------
    protected void Awake()
    {
        Glb.gcReg(gameObject);

        _trans = transform;
        // Built once, so effects added under this object later are not reached by setDir.
        _fxList = GetComponentsInChildren<Game_Fx>();
        onInit();
    }
    //-------------------------------------------------------------------------
    protected void OnDestroy()
    {
        Glb.gcRemove(gameObject);

        if(_tweenLife != null)
        {
            _tweenLife.Kill();
        }
    }
    //-------------------------------------------------------------------------
    virtual protected void onInit()
    {

    }
    //-------------------------------------------------------------------------
    virtual protected void onUpdate(float tweenRate)
    {

    }
    //-------------------------------------------------------------------------
    public Transform rTrans
    {
        get { return _trans; }
    }
    //-------------------------------------------------------------------------
    void Start()
    {
        _fxPoolHelper = GetComponent<fx_pool_helper>();

        //---indieOnStart
        if(_indieOnStart && _trans.parent != null)
        {
            _trans.parent = _trans.parent.parent;
        }

        //---fixed angle
        if(_fixedAngle != Vector3.zero)
        {
            _trans.localEulerAngles = _fixedAngle;
        }

        //---camera offset
        if(Glb<Game_CamMgr>.hasInst)
        {
            Transform camTrans = Glb<Game_CamMgr>.Inst.rTrans;
            if(_offsetInCamSpace)
            {
                Vector3 camDir = camTrans.forward;
                Vector3 camRight = camTrans.right;
                Vector3 camUp = camTrans.up;

                Vector3 offSetV = camRight * _offset.x + camUp * _offset.y + camDir * _offset.z;

                _trans.position += offSetV;
            }
            else
            {
                Vector3 camDirXZ = Glb<Game_CamMgr>.Inst.rCamDirWithoutY;
                // Example: an offset of (1,2,0) moves 1 unit along camera right and 2 units
                // straight up, whatever the camera's pitch.
                Vector3 offSetV = camTrans.right * _offset.x + new Vector3(0,_offset.y) + camDirXZ * _offset.z; 
                _trans.position += offSetV;
            }    
        }

        _trans.localPosition += new Vector3(Ex.rand(_randOffset.x),Ex.rand(_randOffset.y), Ex.rand(_randOffset.z));
        _trans.localEulerAngles += new Vector3(Ex.rand(_randRotation.x), Ex.rand(_randRotation.y), Ex.rand(_randRotation.z));
        _trans.localScale *= _randScale.RandVal;

        _initScale = _trans.localScale;

        // During the delay the object is switched off with Ex_GameObject.to and switched back on
        // just before life. The delay call is stored in _tweenLife so that OnDestroy can kill it.
        if(_delay > 0)
        {
            Ex_GameObject.to(gameObject, false);
            _tweenLife = Ex.delayCall(_delay, (()=>{
                Ex_GameObject.to(gameObject, true);
                life();
            }));  
        }
        else
        {
            life();
        }   
    }

    //-------------------------------------------------------------------------
    virtual protected void life()
    {
        if(_time > 0)
        {
            // Feeds onUpdate a value that rises linearly from 0 to 1: with _time 2, it is 0.25
            // after 0.5 s. OnComplete then calls end.
            _tweenLife = DOTween.To(()=>{return 0f;}, val=>{onUpdate(val);}, 1f, _time).SetEase(Ease.Linear).OnComplete(()=>{
                end();
            });
        }
    }

    #region 特效树功能
    //-------------------------------------------------------------------------
    protected void detachChildren()
    {
        if(gameObject == null)
        {
            return;
        }

        // Lists every descendant effect, not only direct children, so nested effects are flattened
        // onto this object's parent.
        Game_Fx[] fxChildArray = GetComponentsInChildren<Game_Fx>();

        if(fxChildArray == null)
        {
            return;
        }

        foreach(var i in fxChildArray)
        {
            if(i == this)
            {
                continue;
            }

            if(i.rTrans == null)
            {
                // A null rTrans means that child's Awake never set _trans; the child is logged and
                // left attached, so it is destroyed together with this object.
                Ex.log("特效状态异常，请检查是否有无效的特效配置没有清理： " + i.gameObject.name + " @ " + transform.name, Color.red);
                continue;
            }

            //因为要播放所以会变成父节点子节点关系
            i.rTrans.parent = transform.parent;
        }
    }

    //-------------------------------------------------------------------------
    public virtual void playOrPause(bool value)
    {
        // Only a ParticleSystem on this object itself is paused or played, while Animators are
        // found in all active children.
        ParticleSystem particle = this.GetComponent<ParticleSystem>();
        if (particle != null){
            if(value == false) {
                particle.Pause();                    
            } else {
                particle.Play();
            }
        }

        Animator[] arrAnimator = this.GetComponentsInChildren<Animator>();
        foreach(var animator in arrAnimator){
            if(value == false) {
                // Pausing sets speed to 0 and resuming sets it to 1, so any earlier custom
                // animator speed is lost.
                animator.speed = 0;
            } else {
                animator.speed = 1;
            }
        }
    }

    //-------------------------------------------------------------------------
    virtual public void end()
    {
        // Pooled effects are not destroyed: their tween is killed and their helper is handed to
        // fx_tool_pool.
        if(_isPoolFx)
        {
            if(_tweenLife != null)
            {
                _tweenLife.Kill();
                _tweenLife = null;
            }
            SingletonUnity<fx_tool_pool>.Instance.addFx(_fxPoolHelper);
        }
        else
        {
            if(_destroyWithSubObj == false)
            {
                detachChildren();
            }

            Ex_GameObject.safeDestory(gameObject);
        }
    }

    /// <summary>
    /// Extension point: subclasses override this to clean up their own objects and then call base,
    /// which ends the effect.
    /// </summary>
    virtual public void selfEnd()
    {
        end();
    }
    #endregion 特效树功能

    /// <summary>
    /// Restarts the delay and life sequence without redoing the placement, random offset or scaling
    /// from Start.
    /// </summary>
    virtual public void reset()
    {
        if(_delay > 0)
        {
            Ex_GameObject.to(gameObject, false);
            _tweenLife = Ex.delayCall(_delay, (() =>
           {
               Ex_GameObject.to(gameObject, true);
               life();
           }));
        }
        else
        {
            life();
        }
    }

    /// <summary>
    /// Uses the same offset maths as Start but sets an absolute position from pos, and adds no
    /// random offset.
    /// </summary>
    public void setPosWithOffset(Vector3 pos)
    {
        if (Glb<Game_CamMgr>.hasInst)
        {
            Transform camTrans = Glb<Game_CamMgr>.Inst.rTrans;
            if (_offsetInCamSpace)
            {
                Vector3 camDir = camTrans.forward;
                Vector3 camRight = camTrans.right;
                Vector3 camUp = camTrans.up;

                Vector3 offSetV = camRight * _offset.x + camUp * _offset.y + camDir * _offset.z;

                _trans.position = pos + offSetV;
            }
            else
            {
                Vector3 camDirXZ = Glb<Game_CamMgr>.Inst.rCamDirWithoutY;
                Vector3 offSetV = camTrans.right * _offset.x + new Vector3(0, _offset.y) + camDirXZ * _offset.z;
                _trans.position = pos + offSetV;
            }
        }
        else
        {
            _trans.position = pos;
        }
    }


    //angle 的默认rotation 是 Vector3.right
    virtual public void setDir(Vector3 dir)
    {
        if(_fxList.Length <= 0)
        {
            return;
        }
        else
        {
            foreach(var i in _fxList)
            {
                i.setDirImpl(dir);
            }
        }
    }

    virtual protected void setDirImpl(Vector3 dir)
    {
        if(_fixedAngle != Vector3.zero)
        {
            return;
        }

        // Turns the transform so its local +X axis points along dir.
        _trans.right = dir;
    }

    public void setScale(Game_Role caster = null, Game_Role target = null, float radius = 1)
    {
        switch (_fxType)
        {
            case eFxType.aoe:
                {
                    // For aoe effects a uniform scale is derived from radius and _baseLength.
                    transform.localScale = Vector3.one * (_baseLength > 0.0001f ? radius / _baseLength : radius);
                    break;
                }
            case eFxType.hit:
                if(caster != null)
                {
                    // The scale follows the caster's mass through Game_ExFunc.getFxScale; with no
                    // caster the scale stays as it is.
                    transform.localScale = Vector3.one * Game_ExFunc.getFxScale(caster.rMisc._mass);
                }
                break;
            default:
                break;
        }
    }
}
}
