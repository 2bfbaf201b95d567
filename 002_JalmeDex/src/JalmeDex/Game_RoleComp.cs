/*
 * Serializable data that a role's inspector fills in: audio event settings; body, UI, death and
 * invulnerability options; replacement move animations per skill; and Spine rendering setup.
 * Game_RoleComp_Spine forwards flip, alpha, visibility, shader, animation and jump calls to an
 * optional ExSpine_RtSkinChange and its suit avatar. RefreshSkinChange finds that component on the
 * Spine component's object. Until Init or RefreshSkinChange runs it stays null, so those calls act
 * only on the base Spine component or do nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using FMODUnity;


namespace JalmeDex
{

/// <summary>
/// Role的所有气死人的东西
/// </summary>
[Serializable]
public class Game_RoleAudio
{
    /// <summary>
    /// Static, so it is shared by all instances and not serialized by Unity.
    /// </summary>
    static IEnumerable _keyList = Const._audioCfgRole;
    /// <summary>
    /// EventRef marks _audio as an FMOD event path picked in the inspector.
    /// </summary>
    [EventRef]
    public string _audio;
    public string _baseKey = "";
}

[Serializable]
public class Game_RoleComp_Misc
{
    public float _colSize = 1f;
    public Collider _col;
    public Rigidbody _rig;

    public eRoleBodyMass _mass = eRoleBodyMass.M;

    public float _hintCircleSize = 1.25f;
    public GameObject _uiStatus;
    public bool _uiStatusAlways;
    public GameObject _uiReadyStatus;
    public Transform _uiHintDir;
    public Vector3 _deadSize = new Vector3(1f, 1f, 1f);
    public Vector3 _deadColor;

    public bool _canNotMove;
    public bool _isRevive;
    public Vector2 _flyHeight;
    public Transform _arrowStack;
    public int _arrowStackMax = 3;
    public float _eliteMonScale = 2f;

    public float _stateHeight = 3f;
    public CommonCode.RefGameObject _deadFx;
    public CommonCode.RefGameObject _specialDeadFx;
    public Game_RoleSkill_PlayFx[] _properDeadFxs;
    public CommonCode.RefGameObject _dieSoulPfb;
    [HideInInspector]
    public Spine.Unity.SkeletonAnimation _dieSoulAni;
    public bool _endOnLevelChange;
    // 可折射
    public bool _canFlip = true;
    public eRoleType _roleType;

    /// <summary>
    /// 是否为角色，角色是可幻魔也是可并魔的
    /// </summary>
    public bool _isCheckRole = true;

    //隐身相关
    [Header("角色类无敌配置")]
    public bool _isStealth;
    // 不会受到伤害和效果
    public bool _isImmortal;

    // 不会受到伤害，但可以受到Buff和debuff效果
    public bool _immortalNeedDotBuff;
    public bool _resistBlackhole;

    /// <summary>
    /// 是否抵抗瞬间死亡
    /// </summary>
    public bool _cantInstantDeathSkill;
    public bool _hideDmgUI;
    /// <summary>
    /// 是否是死亡无效
    /// </summary>
    [Tooltip("金币怪/钻石怪专用")]
    public bool _isDeathless;
    /// <summary>
    /// 角色唯一标识符
    /// </summary>
    [HideInInspector]
    public long Guid;
    /// <summary>
    /// 是否为替身角色 <br/>
    /// 是替身则会在使用favor技能时，忽略复活的技能反击<br/>
    /// 有些时候会导致反击过多
    /// </summary>
    [HideInInspector]
    public bool IsSubstitute = false;
}

/// <summary>
/// Replacement move animations tied to the skill named _skName, with their own default move scale.
/// </summary>
[Serializable]
public class Game_RoleComp_RepAniCfg
{
    /// <summary>
    /// 表现替换技能名 必须有的
    /// </summary>
    public string _skName;
    /// <summary>
    /// 移动替换动画名称
    /// </summary>
    public string[] _move;

    /// <summary>
    /// 默认播放缩放大小
    /// </summary>
    public float _defScaleMove = 3;
}

[Serializable]
public class Game_RoleComp_Spine
{
    public Spine.Unity.SkeletonAnimation _comp;
    public Color _baseColor = new Color(1f, 1f, 1f, 1f);
    public float _defScaleMove = 3f;

    [HideInInspector]
    public MeshRenderer _render;
    [HideInInspector]
    public MaterialPropertyBlock _mpb;
    [HideInInspector]
    public CommonCode.Ex_Dir2View _bodyDir;
    [HideInInspector]
    public Transform _skTrans;
    [HideInInspector]
    public Vector3 _oriSkPos;

    [Spine.Unity.SpineAnimation()]
    public string[] _stand;

    [Spine.Unity.SpineAnimation()]
    public string[] _move;
    /// <summary>
    /// 死亡
    /// </summary>
    [Spine.Unity.SpineAnimation()]
    public string[] _dead;

    [Spine.Unity.SpineAnimation()]
    public string[] _attack;

    /// <summary>
    /// 击飞
    /// </summary>
    [Spine.Unity.SpineAnimation()]
    public string _hitFly;

    /// <summary>
    /// 击飞起身
    /// </summary>
    [Spine.Unity.SpineAnimation()]
    public string _rise;

    /// <summary>
    /// 击飞撞击
    /// </summary>
    [Spine.Unity.SpineAnimation()]
    public string _hitPush;

    [Spine.Unity.SpineAnimation()]
    public string[] _onHit;

    public Game_RoleComp_RepAniCfg[] _repAniCfg;

    /// <summary>
    /// 中心点骨骼
    /// </summary>
    [Spine.Unity.SpineBone()]
    public string _ptCenter;

    /// <summary>
    /// 攻击点骨骼
    /// </summary>
    [Spine.Unity.SpineBone()]
    public string _ptAtk;

    /// <summary>
    /// 被击中飘字点
    /// </summary>
    [Spine.Unity.SpineBone()]
    public string _ptHit;

    /// <summary>
    /// 有头顶条的角色 发声lookup的点
    /// </summary>
    [Spine.Unity.SpineBone()]
    public string _ptYell = "zui";

    public float _moveShakeTime = 0;

    public float _moveShakePower = 0.2f;

    public int _moveShakeRate = 18;

    /// <summary>
    /// Private, so Unity does not serialize it; only RefreshSkinChange fills it.
    /// </summary>
    [HideInInspector]
    private ExSpine_RtSkinChange _skinchange;


    public ExSpine_RtSkinChange skinChange
    {
        get
        {
            return _skinchange;
        }
    }

    /// <summary>
    /// Looks up the component on the Spine object. With no _comp, the previous value is kept.
    /// </summary>
    public void RefreshSkinChange()
    {
        if (_comp != null)
        {
            _skinchange = _comp.GetComponent<ExSpine_RtSkinChange>();
        }
    }

    public void Init()
    {
        RefreshSkinChange();
    }

    /// <summary>
    /// Written only by SetCompOriFlip and read through comOriFlip; nothing in this class applies it
    /// to the skeleton.
    /// </summary>
    [HideInInspector]
    bool _compOriFlip;
    
    public bool comOriFlip {
        get
        {
            return _compOriFlip;
        }
    }

    /// <summary>
    /// Returns the suit's replacement for the audio key when a skin change exists, otherwise the
    /// key unchanged.
    /// </summary>
    public string GetAudioReplace(string _audio)
    {
        if (_skinchange != null)
        {
           return _skinchange.GetSuitReplaceAudio(_audio);
        }
        return _audio;
    }
    public void SetCompOriFlip(bool _flip)
    {
        _compOriFlip = _flip;
    }
    public void SetAnimationFlip(bool _flip)
    {
        // Flips the suit avatar when present and also the base skeleton, so both are mirrored
        // together.
        if (_skinchange != null && _skinchange._suitAvatar != null)
        {
            _skinchange._suitAvatar.SetFilp(_flip);
        }

        if (_comp != null)
        {
            _comp.Skeleton.FlipX = _flip;
        }
    }

    public void PlayAnimation(string clipName = "", bool isLoop = true)
    {
        // Only the suit avatar plays. The base Spine component is left alone, and without a suit
        // avatar nothing happens.
        if (_skinchange !=null && _skinchange._suitAvatar != null)
        {
            _skinchange._suitAvatar.PlayAnimation(clipName, isLoop);
        }
    }

    public void doJumpToLevel(int _state)
    {
        if (_skinchange != null && _skinchange._suitAvatar != null)
        {
            _skinchange._suitAvatar.doJumpToLevel(_state);
        }
    }

    public void setShader(string shaderName, bool _isUI = false)
    {
        // Needs only the skin change, not a suit avatar.
        if (_skinchange != null)
        {
            _skinchange.setShader(shaderName, _isUI);
        }
    }
    /// <summary>
    /// 设置spine透明度
    /// </summary>
    /// <param name="_a"></param>
    public void SetSpineAlpha(float _a)
    {
        // Alpha goes to both the suit avatar and the base skeleton. For example, 0.5 makes both
        // half transparent.
        if (_skinchange != null && _skinchange._suitAvatar != null)
        {
            _skinchange._suitAvatar.SetSpineAlpha(_a);
        }
        
        if (_comp != null)
        {
            _comp.Skeleton.A = _a;
        }
       
    }
    public void SetSpinevisible(bool _isvisible)
    {
        // Shows or hides whole GameObjects rather than changing alpha.
        if (_comp != null)
        {
            _comp.gameObject.SetActive(_isvisible);
        }
        
        if (_skinchange != null && _skinchange._suitAvatar != null)
        {
            _skinchange._suitAvatar.gameObject.SetActive(_isvisible);
        }
    }

    public void UpdateAnimation()
    {
        if (_skinchange != null && _skinchange._suitAvatar != null)
        {
            // Update(0) applies the suit avatar's current animation state without advancing time.
            _skinchange._suitAvatar._ani.Update(0);
        }
    }
}
}
