using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// ult_n-21_昆Ult
    /// 带旋转效果的碰撞检测 
    /// </summary>

    public class Game_RoleSkillEvt_HitColAreaWithAngle : Game_RoleSkillEvt
    {
        [SerializeField] private Collider _col;
        [SerializeField] private float _checkDuration = 0.1f;//检测允许的持续时间
        [SerializeField] private KeyRefGameObj[] _hitFx;

        private float _startCheckTime;
        private Game_Role _role;
        private Game_RoleSkill _skill;
        /// <summary>
        /// _hitList is cleared on each start, so each collider is hit at most once per cast.
        /// </summary>
        private HashSet<int> _hitList = new HashSet<int>();

        private Transform _trans;

        private void Awake()
        {
            _trans = gameObject.transform;
            _col.enabled = false;
            _skill = GetComponent<Game_RoleSkill>();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (role == null)
                return;

            if (key.Equals(_key_start))
            {
                _role = role;
                _hitList.Clear();
                // Starting the counter at _checkDuration lets the first contact hit at once.
                _startCheckTime = _checkDuration;
                _col.enabled = true;
                _trans.position = _role.getBonePos("o");
                // The sweep runs from -30 to +30 degrees around the facing, over 1 second.
                _trans.localEulerAngles = CommonCode.Ex.rotateY(_role.rwDir, -30);
                ShortcutExtensions.DORotate(_trans, CommonCode.Ex.rotateY(_role.rwDir, 30), 1f);
                return;
            }

            if (key.Equals(_key_done))
            {
                _col.enabled = false;
                _trans.DOKill(false);
            }
        }

        private void Update()
        {
            if (_col.enabled)
                _startCheckTime += Glb.rGameDTime;
        }

        private void OnTriggerStay(Collider other)
        {
            // Hits are rate-limited by one shared timer: after any new contact, the next one must
            // wait _checkDuration of game time, whatever the collider.
            if (_startCheckTime < _checkDuration)
                return;

            // The timer resets after the duplicate check, so a contact from an already-hit
            // collider does not use up the interval.
            var iid = other.GetInstanceID();
            if (_hitList.Contains(iid))
                return;
            _hitList.Add(iid);
            _startCheckTime = 0;

            var target = other.GetComponent<Game_Role>();
            if (target == null || !target.rIsAlive)
                return;

            Game_RoleSkill.onHit(_role, target, _skill, 0f, default(Vector3), null);
        }
    }
}
