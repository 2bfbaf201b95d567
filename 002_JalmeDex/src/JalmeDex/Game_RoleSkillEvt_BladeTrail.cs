/*
 * Drives one or two weapon trails stretched between pairs of bones on the role. Start creates the
 * trails under the role and chooses the keys to listen for; the second trail and its keys exist
 * only when _boneStart_1 is set. fire turns each trail on (white) or off (transparent) by key, and
 * the end key turns both off. Update makes the trails transparent whenever the role's current
 * action skill is another skill. Otherwise it makes them white and moves their end points onto the
 * bones.
 */
using CommonCode;
using Spine.Unity;
using UnityEngine;
using XftWeapon;
using Spine;

namespace JalmeDex
{
    /// <summary>
    /// 轨迹事件
    /// </summary>
    public class Game_RoleSkillEvt_BladeTrail : Game_RoleSkillEvt
    {
        const string _key_blade_start = "hui_zhu";
        const string _key_blade_end = "hui_zhu_ting";

        const string _key_blade1_start = "hui_ci";
        const string _key_blade1_end = "hui_ci_ting";

        [SerializeField]
        string _boneStart ;

        [SerializeField]
        string _boneEnd;

        [SerializeField]
        string _boneStart_1;

        [SerializeField]
        string _boneEnd_1;

        [SerializeField]
        RefGameObject _pfbTrail;

        Game_RoleSkill _parentSkill;
        Game_Role _role;
        XWeaponTrail _trail;
        XWeaponTrail _trail_1;

        void Start()
        {
            _parentSkill = GetComponent<Game_RoleSkill>();
            _role = _parentSkill.rRole;

            var _trailRef = _parentSkill.getRepFx(_pfbTrail);

            // The main trail starts transparent and is deactivated at the end of Start.
            _trail = GameObject.Instantiate(_trailRef.loaded, _role.rTrans).GetComponent<XWeaponTrail>();
            _trail.MyColor = _colorAlpha;
            // Both trails come from the same prefab, resolved through getRepFx.
            if (CommonCode.Ex.isNotNull(_boneStart_1))
            {
                _trail_1 = GameObject.Instantiate(_trailRef.loaded).GetComponent<XWeaponTrail>();
                _trail_1.transform.parent = _role.rTrans;
                _trail_1.MyColor = _colorAlpha;

                // The key list depends on whether a second bone pair is configured, so it is built
                // here after that check.
                _onKey = string.Format("{0} {1} {2} {3} {4}", _key_blade_start, _key_blade_end, _key_blade1_start, _key_blade1_end, _key_end);
            }
            else
            {
                _onKey = string.Format("{0} {1} {2}", _key_blade_start, _key_blade_end, _key_end);
            }
            _trail.gameObject.to(false);
        }

        void OnDestroy()
        {
            if (null != _trail)
            {
                _trail.gameObject.safeDestory();
                _trail = null;
            }

            if (null != _trail_1)
            {
                _trail_1.gameObject.safeDestory();
                _trail_1 = null;
            }
        }

        /// <summary>
        /// White with zero alpha, used to fade a trail out without changing its hue.
        /// </summary>
        static Color _colorAlpha = new Color(1, 1, 1, 0);

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key == _key_blade_start)
            {
                if (null != _trail)
                {
                    _trail.MyColor = Color.white;
                    _trail.gameObject.to(true);
                }
            }
            else if (key == _key_blade_end)
            {
                if (null != _trail)
                {
                    _trail.MyColor = _colorAlpha;
                    _trail.gameObject.to(false);
                }
            }
            else if (key == _key_blade1_start)
            {
                if (null != _trail_1)
                {
                    _trail_1.MyColor = Color.white;
                    _trail_1.gameObject.to(true);
                }
            }
            else if (key == _key_blade1_end)
            {
                if (null != _trail_1)
                {
                    _trail_1.MyColor = _colorAlpha;
                    _trail_1.gameObject.to(false);
                }
            }
            else if (key == _key_end)
            {
                if (null != _trail)
                {
                    _trail.MyColor = _colorAlpha;
                    _trail.gameObject.to(false);
                }
                if (null != _trail_1)
                {
                    _trail_1.MyColor = _colorAlpha;
                    _trail_1.gameObject.to(false);
                }
            }
        }

        void Update()
        {
            // Update sets the colour every frame, so a colour set by fire lasts only until the
            // next Update: trails are transparent while another skill is the action skill and
            // white while this one is.
            if (_role.rActionSkill != _parentSkill)
            {
                if (null != _trail)
                {
                    _trail.MyColor = _colorAlpha;
                }

                if (null != _trail_1)
                {
                    _trail_1.MyColor = _colorAlpha;
                }
                return;
            }
            else
            {
                if (null != _trail)
                {
                    _trail.MyColor =Color.white;
                }

                if (null != _trail_1)
                {
                    _trail_1.MyColor = Color.white;
                }
            }

            // The end points follow the bones every frame while this skill is active; the second
            // pair is moved only when its start bone is set, matching how Start created it.
            _trail.PointStart.position = _role.getBonePos(_boneStart, -0.05f);
            _trail.PointEnd.position = _role.getBonePos(_boneEnd, -0.05f);

            if (CommonCode.Ex.isNotNull(_boneStart_1))
            {
                _trail_1.PointStart.position = _role.getBonePos(_boneStart_1, -0.05f);
                _trail_1.PointEnd.position = _role.getBonePos(_boneEnd_1, -0.05f);
            }

        }
    }
}
