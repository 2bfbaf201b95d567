/*
 * Drives a weapon trail for the role that owns this skill. Start creates the trail under the
 * role's transform and hides it. fire shows it on the start key and hides it on the end keys.
 * Update moves its two ends to the set bones each frame while this skill is the role's action
 * skill.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using XftWeapon;

namespace JalmeDex {
	
	/// <summary>
/// 主角专用拖尾
/// </summary>
    public class Game_RoleSkillEvt_RoleTrail : Game_RoleSkillEvt {
        [SerializeField] RefGameObject _pfbTrail;
        [SerializeField] string _startKey = "role_start_trail";
        [SerializeField] string _endKey = "role_end_trail";

        [SerializeField] string _boneStart;
        [SerializeField] string _boneEnd;

        static Color _colorAlpha = new Color(1f, 1f, 1f, 0f);

        Game_RoleSkill _parentSkill;
        Game_Role _role;
        XWeaponTrail _trail;

        void Start() {
            _parentSkill = GetComponent<Game_RoleSkill>();
            _role = _parentSkill.rRole;
            var pre = _parentSkill.getRepFx(_pfbTrail);
            _trail = GameObject.Instantiate(pre.loaded).GetComponent<XWeaponTrail>();
            _trail.transform.parent = _role.rTrans;
            // Alpha 0 keeps the trail hidden until the start key.
            _trail.MyColor = _colorAlpha;
            // Lists, space-separated, the three keys this component handles.
            _onKey = $"{_startKey} {_endKey} {_key_end}";
        }

        void OnDestroy() {
            if (_trail != null) {
                // The trail sits under the role, not this object, so it must be destroyed here.
                _trail.gameObject.safeDestory();
                _trail = null;
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            if (key == _startKey) {
                if (_trail != null) {
                    _trail.MyColor = Color.white;
                    _trail.gameObject.to(true);
                }
            }
            else {
                if (key == _endKey || key == _key_end) {
                    if (_trail != null) {
                        _trail.MyColor = _colorAlpha;
                        _trail.gameObject.to(false);
                    }
                }
            }
        }


        void Update() {
            if (_role.rActionSkill != _parentSkill)
                return;

            _trail.PointStart.position = _role.getBonePos(_boneStart, -0.05f);
            _trail.PointEnd.position = _role.getBonePos(_boneEnd, -0.05f);
        }
    }
}
