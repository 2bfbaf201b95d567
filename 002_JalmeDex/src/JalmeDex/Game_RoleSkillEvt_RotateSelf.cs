/*
 * Spins the role through _rotateAngle over the length of its current animation and fires a hit key
 * on roles the turn sweeps over. fire starts coRotate only when none runs. The coroutine turns
 * rwDir and the optional effect each frame and runs check every _checkInv seconds. At the end it
 * stops the effect, fires _endFire and clears _coRotate so a later fire can start again.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
  public class Game_RoleSkillEvt_RotateSelf : Game_RoleSkillEvt {
    [SerializeField] private float _rotateAngle;
    [SerializeField] private Game_RoleSkill_PlayFx _rotFxPfb;
    [SerializeField] private string _endFire;
    [SerializeField] private string _hitFire;
    [SerializeField] private float _checkInv;
    
    private Game_Role _role;
    private Game_RoleSkill _skill;
    private Game_Fx _rotFx;
    private Vector3 _initDir;
    private IEnumerator _coRotate;

    private void Start() {
      _skill = GetComponent<Game_RoleSkill>();
      _role = _skill.rRole;
    }

    private void OnDestroy() {
      if (_coRotate != null)
        StopCoroutine(_coRotate);

      if (_rotFx)
        _rotFx.selfEnd();
    }

    public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
      if (_coRotate == null) {
        StartCoroutine(_coRotate = coRotate());
      }
    }

    private IEnumerator coRotate() {
      float scale = _skill.getAniScale();
      float time = _role.rCurAnim.Duration / scale;
      // Angular speed: _rotateAngle 360, a 1s animation and scale 2 give 0.5s and 720 degrees per
      // second.
      var perRotAnlge = _rotateAngle / time;
      var curDir = _role.rwDir;
      _initDir = _role.rwDir;
      var rotAngle = 0f;
      if (_rotFxPfb._fxPfb.loaded) {
        _rotFx = Game_ExFunc.instFx(_rotFxPfb._fxPfb.loaded, _role.getBonePos(_rotFxPfb._bonePt, 0), 1f).GetComponent<Game_Fx>();
      }

      var checkTime = _checkInv;
      while (time > 0f) {
        yield return null;
        time -= Glb.rGameDTime;
        checkTime -= Glb.rGameDTime;
        if (_role == null || _role.rIsAlive == false) {
          // Leaving early still ends the effect and fires _endFire.
          break;
        }

        curDir = curDir.rotateY(perRotAnlge * Glb.rGameDTime);
        rotAngle += perRotAnlge * Glb.rGameDTime;
        _role.rwDir = curDir;
        if (_rotFx)
          _rotFx.setDir(curDir);

        if (checkTime <= 0f) {
          checkTime = _checkInv;
          check(rotAngle);
        }
      }

      if (_rotFx)
        _rotFx.end();

      if (_endFire.isNotNull()) {
        _skill.fireEvts(_endFire, _role, null, _skill);
      }

      _coRotate = null;
    }

    private void check(float checkAngle) {
      var radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
      _skill.checkArea(_role, radius, _role.rTrans.position, (hitOne) => {
        if (hitOne == null || false == hitOne.rIsAlive)
          return false;

        var dir = hitOne.rTrans.position - _role.rTrans.position;
        dir.y = 0f;
        // Roles nearer than radius minus 1 are ignored, so with radius 5 only those 4 or more away
        // count.
        if (dir.sqrMagnitude < (radius - 1f) * (radius - 1f)) {
          return false;
        }

        dir.Normalize();
        // Only roles within the angle turned so far from the start direction pass. Vector3.Angle
        // tops out at 180, so after half a turn the whole ring passes, and each check tests
        // everyone again.
        if (Vector3.Angle(dir, _initDir) > checkAngle) {
          return false;
        }

        return true;
      }, (hitOne, hitList) => {
        if (_hitFire.isNotNull()) {
          _skill.fireEvts(_hitFire, _role, hitOne, _skill);
        }
      });
    }
  } // public class Game_RoleSkillEvt_RotateSelf : Game_RoleSkillEvt
}
