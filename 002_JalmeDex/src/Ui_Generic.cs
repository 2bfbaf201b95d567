/*
 * Base class for UI panels built on Game_Cell. In Awake it adapts scroll views for one version
 * type, binds any Canvas to the main camera, and disables its in and out tweens so they only run
 * when tweenInOut replays them. It then calls the onInit and onAwake_Ex hooks in that order.
 * Timers created through the AddCreate methods and the messenger group made by InitView belong to
 * the panel; ui_close releases them, and OnDestroy releases them again. ui_destroy closes the
 * panel and then destroys its GameObject.
 */
using CommonCode;
using Shimmer;
using Shimmer.Manager;
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Serialization;
using UnityEngine.UI;


/// <summary>
/// ui基类
/// </summary>
public class Ui_Generic : Game_Cell
{
    #region var

    /// <summary>
    /// These arrays are played by tweenInOut(true) and tweenInOut(false). Both must be assigned,
    /// though they may be empty, because Awake and the tween properties read their Length directly.
    /// </summary>
    [SerializeField] Tween[] _tweenIn;
    [SerializeField] Tween[] _tweenOut;
    RectTransform _rectTrans;
    [System.NonSerialized]
    public UIPrefab UIPrefab;
    /// <summary>
    /// Ids of timers created through this panel, kept so RemoveAllTimer can remove them. The
    /// AddCreate methods create the list if InitView has not run.
    /// </summary>
    List<long> _lsTimerId;
    MessengerGroup _msgGroup;
    public static Action _opOnInterrupt;

    #endregion
    #region property
    /// <summary>
    /// The Canvas plane distance applied in Awake. Only positive values are applied, so an override
    /// returning 0 or less leaves the Canvas setting unchanged.
    /// </summary>
    virtual protected float planeDistance
    {
        get
        {
            return 1;
        }
    }
    public MessengerGroup MsgGroup
    {
        get
        {
            return _msgGroup;
        }
    }
    #endregion

    #region method

    /// <summary>
    /// Until this runs, MsgGroup is null, which is why both close paths use ?. on it.
    /// </summary>
    public virtual void InitView()
    {
        _msgGroup = new MessengerGroup();
        _lsTimerId = new List<long>();
    }

    #region timer cur_ui 所用的timer扩展到ui类删除时删除对应的timer
    /// <summary>
    /// Creates a timer through TimeManager and records its id, so the timer is removed when this
    /// panel closes or is destroyed.
    /// </summary>
    public long AddCreateTimer(System.Action callBack, float interval, bool isRealTime = false)
    {
        if (_lsTimerId == null)
        {
            _lsTimerId = new List<long>();
        }

        long id = TimeManager.I.CreateTimer(callBack, interval, isRealTime);

        _lsTimerId.Add(id);

        return id;
    }
    /// <summary>
    /// Same as above for a callback that takes a long; arg01 is passed to TimeManager together with
    /// it.
    /// </summary>
    public long AddCreateTimer(System.Action<long> callBack, float interval, long arg01, bool isRealTime = false)
    {
        if (_lsTimerId == null)
        {
            _lsTimerId = new List<long>();
        }

        long id = TimeManager.I.CreateTimer(callBack, interval, arg01, isRealTime);

        _lsTimerId.Add(id);

        return id;
    }
    public long AddCreateLoopTimer(System.Action callBack, int interval, int loop = -1, bool isRealTime = false)
    {
        if (_lsTimerId == null)
        {
            _lsTimerId = new List<long>();
        }

        long id = TimeManager.I.CreateLoopTimer(callBack, interval, loop, isRealTime);

        _lsTimerId.Add(id);

        return id;
    }
    /// <summary>
    /// Clearing the list makes a second call a no-op, for example when ui_close is followed by
    /// OnDestroy.
    /// </summary>
    void RemoveAllTimer()
    {
        if (_lsTimerId != null)
        {
            foreach (long id in _lsTimerId)
            {
                TimeManager.I.RemoveTimer(id);
            }
            _lsTimerId.Clear();
        }
    }
    /// <summary>
    /// Removes the timer but leaves its id in _lsTimerId, so RemoveAllTimer will pass that id to
    /// TimeManager again later.
    /// </summary>
    public void RemoveTimer(long timeId) => TimeManager.I.RemoveTimer(timeId);
    [NonSerialized]
    protected bool _isSetCamera = true;

    #endregion

    #region unity
    protected void Awake()
    {
        // Only for the FireID version: every ScrollRect under this panel, including inactive ones,
        // gets a PCScrollRectModify unless it already has one.
        if ((int)Vals_Version.Inst._versionType._curVersion == (int)versionType.FireID)
        {
            ScrollRect[] sclRects = transform.GetComponentsInChildren<ScrollRect>(true);
            foreach (var scr in sclRects)
            {
                if (!scr.GetComponent<PCScrollRectModify>())
                {
                    scr.gameObject.AddComponent<PCScrollRectModify>();
                }
            }
        }


        Canvas can = GetComponent<Canvas>();
        if (can != null && _isSetCamera)
        {
            can.worldCamera = Camera.main;

            float d = planeDistance;
            if (0 < d)
            {
                can.planeDistance = d;
            }
        }

        // Keeps the tweens idle until tweenInOut calls replay on them; the isTween*End properties
        // treat any enabled tween as still running.
        for (int a = 0; a < _tweenIn.Length; a++)
        {
            _tweenIn[a].enabled = false;
        }
        for (int a = 0; a < _tweenOut.Length; a++)
        {
            _tweenOut[a].enabled = false;
        }
        _rectTrans = transform as RectTransform;

        // The hooks run after the camera, tween and RectTransform setup, so overrides can rely on
        // rRectTrans.
        onInit();

        onAwake_Ex();
    }
    public void Start()
    {
        // When any panel other than the one named UITips starts, it closes an open UITips.
        if (name != "UITips" && UIManager.IsExist<UITips>())
        {
            UIManager.I.Close<UITips>();
        }
    }
    virtual protected void onInit()
    {
    }
    public virtual void exInit(params System.Object[] data)
    {
    }
    public virtual void onAwake_Ex()
    {

    }
    #endregion
    public RectTransform rRectTrans
    {
        get
        {
            return _rectTrans;
        }
    }
    public bool isTweenInEnd
    {
        get
        {
            // An empty array counts as finished; otherwise any tween that is still enabled means
            // the animation is running.
            if (_tweenIn.Length == 0)
            {
                return true;
            }
            for (int a = 0; a < _tweenIn.Length; a++)
            {
                if (_tweenIn[a].enabled)
                {
                    return false;
                }
            }
            return true;
        }
    }
    public bool isTweenOutEnd
    {
        get
        {
            if (_tweenOut.Length == 0)
            {
                return true;
            }
            for (int a = 0; a < _tweenOut.Length; a++)
            {
                if (_tweenOut[a].enabled)
                {
                    return false;
                }
            }
            return true;
        }
    }
    public void tweenInOut(bool isIn = true)
    {
        if (isIn)
        {
            if (_tweenIn.Length == 0)
            {
                return;
            }
            for (int a = 0; a < _tweenIn.Length; a++)
            {
                _tweenIn[a].replay();
            }
        }
        else
        {
            if (_tweenOut.Length == 0)
            {
                return;
            }
            for (int a = 0; a < _tweenOut.Length; a++)
            {
                _tweenOut[a].replay();
            }
        }
    }
    /// <summary>
    /// ui_close is virtual, so a subclass override runs here in place of the timer cleanup.
    /// OnDestroy still does that cleanup when the object is destroyed.
    /// </summary>
    public virtual void ui_destroy()
    {
        ui_close();
        GameObject.Destroy(gameObject);
    }
    public virtual void ui_close()
    {
        RemoveAllTimer();
        _msgGroup?.Destroy();
    }

    /// <summary>
    /// Repeats Ui_Generic.ui_close's cleanup, so panels destroyed without ui_close still release
    /// their timers and messenger group.
    /// </summary>
    public void OnDestroy()
    {
        RemoveAllTimer();
        _msgGroup?.Destroy();
    }
    /// <summary>
    /// 打开子ui,避免关闭的时候把其他ui给关闭了:SubUI的创建统一为此，便于ui实例管理
    /// </summary>
    public void ui_openSubUi(GameObject pfb)
    {
        Glb.glbInst(pfb);
    }
    #endregion
}
