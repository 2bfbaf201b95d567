/*
 * Area trigger: after Init gives it an owner role, it polls roles every _invTime seconds of game
 * time. It fires OnTrigger for each role whose horizontal distance to this object is within
 * _areaRadius, or outside it when _isInArea is false. _checkType decides which roles are tested:
 * the owner alone, the owner's team, or the opposing team. A dictionary kept across polls holds
 * each matching role's accumulated time. With _checkEnterTime above zero, a role triggers once for
 * each _checkEnterTime of time spent matching. Roles that stop matching are dropped and start
 * over. Subclasses may override coRun and OnTrigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using FMODUnity;
using Sirenix.OdinInspector;

/// <summary>
/// description: 世界中通用的区域触发机制
/// </summary>
namespace JalmeDex
{
  public class Game_AreaObj : MonoBehaviour
  {
    public enum eCheckType
    {
      Self = 0,
      Friend = 1,
     Enemy = 2,
    }

    [SerializeField]
    [LabelText("检查类型")]
    public eCheckType _checkType = eCheckType.Self;

    [SerializeField]
    [LabelText("进入间隔时间")]
    private float _checkEnterTime = 0f;

    [SerializeField]
    [LabelText("存在区域半径")]
    private float _areaRadius = 0.0f;

    [SerializeField]
    [LabelText("是否在范围内")]
    public bool _isInArea = true;

    [SerializeField]
    [LabelText("检测区域时间间隔")]
    private float _invTime = 0.1f;

    [Header("---audio---")]
    [EventRef]
    public string _sndTrigger;

    protected Game_Role _role;
    protected Game_RoleSkill _skill;
    protected System.Action<Game_Role> _onTrigger;
    protected Game_Fx _enterFx;
    private float _recordTime = 0;

    void OnDestroy() {
      endFx(false);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init(Game_Role role, Game_RoleSkill skill = null, System.Action<Game_Role> onTrigger = null)
    {
      _role = role;
      _skill = skill;
      _onTrigger = onTrigger;
      // The object's uniform scale is set to the radius, which the distance test also uses.
      transform.localScale = Vector3.one * _areaRadius;
      StartCoroutine(coRun());
    }

    /// <summary>
    /// 每次update都会检查自己
    /// </summary>
    protected virtual IEnumerator coRun()
    {
      Dictionary<Game_Role, float> dicRoleList = new Dictionary<Game_Role, float>();
      _recordTime = 0;
      while (true)
      {
        // While the owner is missing or dead, the timer does not advance and no roles are tested.
        if(_role == null || _role.rIsAlive == false) {
          yield return null;
          continue;
        }
        // Game time accumulates until it reaches _invTime (0.1 by default); the whole elapsed
        // amount is then used for this poll and reset afterwards.
        _recordTime += Glb.rGameDTime;
        if (_recordTime < _invTime)
        {
          yield return null;
          continue;
        }

        List<Game_Role> lastFrameList = new List<Game_Role>();
        List<Game_Role> checkTargetList = new List<Game_Role>();
        bool isFirst = true;
        if (_checkType == eCheckType.Self)
        {
          checkTargetList.Add(_role);
        }
        else
        {
          eLayer _layer;
          // Friend tests the owner's own layer and Enemy the opposite one; any layer other than
          // team_0 maps to the team_1 list.
          if (_checkType == eCheckType.Friend) _layer = _role.getSelfLayerE();
          else _layer = _role.getOppositeLayerE();

          var _checkRoles = (_layer == eLayer.team_0? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1);
          checkTargetList.AddRange(_checkRoles);
        }

        if (checkTargetList.Count > 0)
        {
          foreach (var role in checkTargetList)
          {
            if (role == null) continue;
            if (role.rIsAlive==false) continue;
            if (role != null && role.rwIgnoreDamage) continue;
            var _v3Part = role.rTrans.position - transform.position;
            // Height is ignored, and squared lengths are compared so no square root is needed.
            _v3Part.y = 0f;
            bool result = _v3Part.sqrMagnitude < (_areaRadius * _areaRadius);//距离判定
            // A role counts when it is inside and _isInArea is set, or outside and _isInArea is
            // clear.
            bool _isRun = (result == _isInArea);
            if (_isRun)
            {
              if (_checkEnterTime <= 0)
              {
                if (dicRoleList.ContainsKey(role) == false) {
                dicRoleList.Add(role, 0);
                  if (isFirst) {
                    Ex.fmod_play("", _sndTrigger);
                    isFirst = false;
                  }

                }

                // With no enter interval, every matching role triggers on every poll.
                OnTrigger(role);
              }
              else
              {
                if (dicRoleList.ContainsKey(role) == false)
                {
                  dicRoleList.Add(role, 0);
                  if (isFirst)
                  {
                    Ex.fmod_play("", _sndTrigger);
                    isFirst = false;
                  }
                }
                // For example, with _invTime 0.1 and _checkEnterTime 0.25, a role reaches about
                // 0.3 on its third poll and triggers. Subtracting the interval then carries the
                // remaining 0.05 into the next count.
                dicRoleList[role] += _recordTime;
                if (dicRoleList[role] > _checkEnterTime)
                {
                  OnTrigger(role);
                  dicRoleList[role] -= _checkEnterTime;
                }
              }
              lastFrameList.Add(role);

            }
          }
        }
        _recordTime = 0;

        //存储掉落列表，删掉落了的角色继续操作
        var subDicRoleList = new Dictionary<Game_Role, float>();
        // The dictionary is rebuilt from this poll's matches, so a role that leaves or stops
        // matching loses its accumulated time.
        foreach (var item in lastFrameList)
        {
          subDicRoleList.Add(item, dicRoleList[item]);
        }
        dicRoleList = subDicRoleList;


        yield return null;
      }
    }

    protected virtual void OnTrigger(Game_Role role)
    {
      _onTrigger?.Invoke(role);
    }

    public void endFx(bool isSelfEnd = false) {
      // Child effects are unparented before being ended, so destroying this object does not take
      // them with it; isSelfEnd picks selfEnd over end, and OnDestroy uses end.
      var fxs = GetComponentsInChildren<Game_Fx>();
      foreach(var fx in fxs) {
        fx.rTrans.parent = null;
        if (isSelfEnd)
        {
          fx.selfEnd();
        }
        else
        {
          fx.end();
        }
      }
    }
  }
}
