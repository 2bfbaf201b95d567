/*
 * Drives legacy Unity Animation components from game roles. ConnectRoleAnimation plays a start
 * clip and waits for its length. It then follows the name of a Game_Role's current animation, maps
 * substrings of it to Unity clips, and destroys itself once the role is gone.
 * UnityAnimation_Octopus collects the Octopus_hand children under a "Hands" node and calls each
 * hand's init before anything else. It spaces the hands evenly around the body and plays an
 * opening clip followed by a queued idle. Each frame it keeps the hands on the terrain and starts
 * their delayed destruction once the role shows its first death animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine;
using Spine.Unity;
using DG.Tweening;
using CommonCode;


namespace JalmeDex
{
/// <summary>
/// 兼容旧有动画表现
/// </summary>
public class ConnectRoleAnimation : MonoBehaviour
{
    /// <summary>
    /// Each entry pairs a substring of the role's animation name with a Unity clip and a loop flag,
    /// and entries are tested in array order.
    /// </summary>
    [SerializeField] private stAniMap[] _aniMap;
    [SerializeField] private string _aniStrStart;

    private UnityEngine.Animation _ani;
    /// <summary>
    /// Role whose animation name is followed, set by init. If it is null after the start clip, this
    /// object destroys itself.
    /// </summary>
    private Game_Role _fakeRole;
    private float _startWaitTime;
    /// <summary>
    /// Last role animation name acted on, so a clip is only restarted when the role's animation
    /// name changes.
    /// </summary>
    private string _currentAni;

    public void init(Game_Role role)
    {
        _fakeRole = role;
    }
    void Start()
    {
        // Expects the Animation on the first child and a clip named by _aniStrStart. The start
        // clip's length becomes the wait before mapping begins.
        _ani = transform.GetChild(0).GetComponent<UnityEngine.Animation>();
        _ani.Play(_aniStrStart);
        _startWaitTime = _ani[_aniStrStart].length;
    }

    void Update()
    {
        // Counts down the start clip in game time (Glb.rGameDTime), so role animations cannot cut
        // the start clip short.
        if (_startWaitTime > 0f)
        {
            _startWaitTime -= Glb.rGameDTime;
            return;
        }

        if (_fakeRole == null)
        {
            CommonCode.Ex_GameObject.safeDestory(gameObject);
            return;
        }
        if (_fakeRole.rAniComp == null) { return; }
        if (CommonCode.Ex.isNull(_fakeRole.rCurAniName)) { return; }
        // Same name as last handled, so nothing restarts every frame.
        if (_currentAni == _fakeRole.rCurAniName) { return; }

        // Every matching entry plays in turn, so the last matching entry in the array decides the
        // clip left playing. For example, role animation "attack_1" with entries "attack" then
        // "_1" ends on the "_1" clip.
        foreach(var map in _aniMap)
        {
            if (_fakeRole.rCurAniName.Contains(map._roleAniName))
            {
                _ani.wrapMode = map._isLoop ? WrapMode.Loop : WrapMode.Once;
                _ani.Play(map._unityAniName);
                _currentAni = _fakeRole.rCurAniName;
            }
        }
    }
 
}
/// <summary>
/// Controls one hand model: plays its clips, hands callbacks to its event component, stores where
/// it was placed, and can destroy itself after a delay and a final clip.
/// </summary>
public class Octopus_hand : MonoBehaviour
{
    [SerializeField] private string _clipIdle = "huxi"; //默认展示的动画

    //蜘蛛 动画播放相关
    private UnityEngine.Animation _ani;
    private UnityAnimationEvt _aniEvt;

    //蜘蛛 方向相关
    private Vector3 _oriDir;
    /// <summary>
    /// Together with _oriDir, this holds the outward direction and body distance given by cfgData,
    /// so setOriDir can turn the hand back later.
    /// </summary>
    private float _oriDis;

    //光束:手模型增加的小骨骼
    private Transform _beamShootBone;
    const string _boneName = "bone_8";

    void Start()//用于寻找手部模型特定骨骼
    {
        // The search includes this transform itself, and the first transform named bone_8 wins. If
        // none matches, _beamShootBone stays null.
        Transform[] allBones = GetComponentsInChildren<Transform>();//获取模型本身及子物体
        foreach (var tNode in allBones)
        {
            //通过骨骼名字，找到特定的 _beamShootBone 骨骼
            if (tNode.name.Equals(_boneName))
            {
                _beamShootBone = tNode;
                break;
            }
        }
    }

    //创建出来时候的初始化，必须先调用
    public void init()
    {
        // Animation and event component are both read from the first child, and every play method
        // below uses them.
        Transform modelTrans = transform.GetChild(0);
        _ani = modelTrans.GetComponent<UnityEngine.Animation>();
        _aniEvt = modelTrans.GetComponent<UnityAnimationEvt>();
    }
    //保存下，放进去的时候的方向
    public void cfgData(Vector3 dir,float dis)
    {
        _oriDir = dir;
        _oriDis = dis;
    }
    public Vector3 getOriDir()
    {
        return _oriDir;
    }
    public float getOriDis()
    {
        return _oriDis;
    }
    public void setOriDir()                    
    {
        // Points the hand's local X axis back along the stored outward direction.
        transform.right = _oriDir;
    }
    //光束射击 起点
    public Vector3 getBeamShootPos()
    {
        return _beamShootBone.position;
    }


    //Hand 播放动画
    /// <summary>
    ///     播放某个动画
    /// </summary>
    /// <param name="aniName">动画名字</param>
    /// <param name="isLoop">动画是否循环 可不传 默认不循环</param>
    /// <param name="evt">这个动画自己的事件监听</param>
    /// <param name="speed">播放速度</param>
    public void playAni(string aniName, bool isLoop = false, Action<string> evt = null, float speed = 1f)
    {
        _ani.Play(aniName);
        // Wrap mode and speed are written to the clip's AnimationState right after Play, so they
        // apply to this playback.
        _ani[aniName].wrapMode = isLoop ? WrapMode.Loop : WrapMode.Once;
        _aniEvt.addEvt(evt);
        _ani[aniName].speed = speed;
    }

    public void addAni(string aniName)
    {
        // CompleteOthers starts the clip once the clips already playing finish, and it then loops.
        _ani.PlayQueued(aniName, QueueMode.CompleteOthers);//排队播放
        _ani[aniName].wrapMode =WrapMode.Loop;
    }
    //播放循环动画
    public void endIdle()
    {
        _ani[_clipIdle].wrapMode = WrapMode.Loop;
        // Each hand gets its own random idle speed between 0.5 and 1.5 (for example 0.7 and 1.3),
        // so the loops run out of step. PlayQueued's default mode waits for the current clip to
        // finish.
        _ani[_clipIdle].speed = UnityEngine.Random.Range(0.5f, 1.5f);
        _ani.PlayQueued(_clipIdle);
    }

    //死亡动画播放完毕 标签
    public bool rwIsClipEnd { get; set; } = false;
    public void setHandDestory(string clipName,float time) //卸载这个手
    {
        // Set before the coroutine starts, so the death check in UnityAnimation_Octopus.Update
        // does not start it again on later frames.
        rwIsClipEnd = true;//命令播完 动画不播了
        StartCoroutine(coHandDestory(clipName,time));
    }
    private IEnumerator coHandDestory(string clipName, float time)
    {
        // Waits out the delay in game time, plays the clip once, and waits its length with
        // WaitForSeconds (scaled time) before destroying the hand.
        while (time > 0)
        {
            time -= Glb.rGameDTime;
            yield return null;
        }
        playAni(clipName);
        yield return new WaitForSeconds(getAniTime(clipName));
        Ex_GameObject.safeDestory(this.gameObject);//开启销毁
    }

    public void playClipIdle()
    {
        _ani.Play(_clipIdle);//播放 idle 动画
        _ani[_clipIdle].wrapMode = WrapMode.Loop;//循环播放,直到挂载手被销毁，或者主体怪物销毁
        _ani[_clipIdle].speed = UnityEngine.Random.Range(0.5f, 1.5f);
        _aniEvt.addEvt(null);
    }


    public bool isPlayingIdle() //返回 是否正在播放idle
    {
        return _ani.IsPlaying(_clipIdle);
    }
    public float getAniTime(string aniName) //返回动画播放时长
    {
        return _ani[aniName].length;
    }
}

/// <summary>
/// 分身动画播放
/// </summary>
public class UnityAnimation_Octopus : MonoBehaviour
{
    /// <summary>
    /// Distance from the role's position at which every hand is placed.
    /// </summary>
    [SerializeField] private float _disFromBody = 6f; //这里采用 6

    [SerializeField] private string _clipStart = "rc";
    /// <summary>
    /// When left empty, the death check in Update never destroys the hands.
    /// </summary>
    [SerializeField] private string _clipEnd; //可不填 默认没有死亡展示动画

    private Game_Role _role;                //所属角色
    private Octopus_hand[] _handsList;      //八个手 播放动画列表

    public Octopus_hand[] getHandsList()
    {
        return _handsList;
    }

    void Start()
    {
        // Expects a Game_Role on this object and a child named Hands under its rTrans, whose every
        // child carries Octopus_hand.
        _role = gameObject.GetComponent<Game_Role>();
        
        Transform parent = _role.rTrans.Find("Hands");//父物体

        //初始化手列表
        _handsList = new Octopus_hand[parent.childCount];
        int i = 0;
        foreach (Transform child in parent)
        {
            //存入列表
            _handsList[i] = child.GetComponent<Octopus_hand>();
            // init runs here so that initHands and playAni can use the hand.
            _handsList[i].init();
            i++;
        }

        initHands(); //初始化手位置
        playAni();   //播放展示动画
    }

    private void initHands() //初始化手位置
    {
        int handsNum = _handsList.Length;
        // With 8 hands the step is 45 degrees.
        float avgAngle = 360f / handsNum; //截取各个方向夹角
        Vector3 start = _role.rTrans.position;
        for (var i = 0; i < handsNum; i++)
        {
            //设置方向
            //先将该角色向右的朝向旋转一定的角度
            //设置手部的朝向即是从角色向外，所以不能直接是角色的rwDir，要加1操作
            Vector3 dir = CommonCode.Ex.rotateY(_role.rwDir, (i + 1) * avgAngle).normalized;
            //设置位置
            Vector3 pos = start + dir * _disFromBody;

            //设置八个手的位置到合适的地方
            _handsList[i].transform.position = Game_ExFunc.fitOnTerrain(pos);
            _handsList[i].transform.right = dir;
            // Stores the direction and distance so getOriDir, getOriDis and setOriDir can use them
            // later.
            _handsList[i].cfgData(dir, _disFromBody);
        }
    }

    /// <summary>
    ///     播放展示动画
    /// </summary>
    private void playAni()
    {
        foreach (Octopus_hand tempHand in _handsList)
        {
            // The opening clip plays once, and endIdle queues the looping idle after it.
            tempHand.playAni("rc");  //播放开场
            tempHand.endIdle();  //播放发呆
        }
    }

    private void Update()
    {
       
        //死亡了 但是自己还是不在地面
        foreach (Octopus_hand hand in _handsList)
        {
            //挪到地面上
            if (hand != null)
            {
                // Every frame, each hand is refit to the terrain at its current position.
                hand.transform.position = Game_ExFunc.fitOnTerrain(hand.transform.position);
            }
            // Destruction starts only when an end clip is set, the role is dead, its current
            // animation is the first death animation, and the hand has not begun destruction. A
            // delay of 0 plays the end clip at the coroutine's first step.
            if (CommonCode.Ex.isNotNull(_clipEnd) && !_role.rIsAlive && _role.rCurAniName == _role.rAniComp._dead[0] && !hand.rwIsClipEnd)
            {
                 hand.setHandDestory(_clipEnd, 0f);
            }
             
        }
    }

  }

}
