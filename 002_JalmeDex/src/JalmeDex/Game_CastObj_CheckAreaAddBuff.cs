/*
 * Keeps a timed area effect alive on its GameObject. onInit places and scales the effect and reads
 * the skill's buff time and power, Start picks a lifetime, and Update counts game time. Each time
 * the check interval elapses, Update runs a damage pass and then a buff pass. Both passes ask the
 * skill for roles within its radius around the terrain-fitted position and skip roles inside the
 * inner ring. When the lifetime runs out, or a bound caster dies or a bound skill is gone, the
 * effect ends through its Game_Fx or destroys itself, and isEnd stops all further updates.
 */
using UnityEngine;

using CommonCode;
using Sirenix.OdinInspector;

namespace JalmeDex
{
    public class Game_CastObj_CheckAreaAddBuff : Game_CastObj
    {
        #region 参数
        //总存活时间
        [SerializeField]
        protected float _time = 5f;
        //检查间隔
        [SerializeField]
        protected float _checkInv = 0.5f;
        //环内限外算法
        [SerializeField]
        float _ringInner;
        //瞬移到目标位置
        [SerializeField]
        protected bool _warpToTarget;
        //适配地形
        [SerializeField]
        protected bool _fitTerrain;
        //随机时间
        [SerializeField]
        protected ValMinMax _randomTime;
        //适配fx的scale为AOE范围
        [SerializeField]
        protected bool _isAOEFx;
        //使用玩家攻速
        [SerializeField]
        bool _useRoleAtkSpd;
        //绑定施法者
        [SerializeField]
        protected bool _bindCaster;
        //绑定技能
        [SerializeField]
        protected bool _bindSkill;
        //是否是友方
        [SerializeField]
        protected bool _isFriendly;
        //若友方 是否召唤物
        [SerializeField]
        protected bool _isSummoner;
        //添加buff
        [SerializeField]
        protected RefGameObject[] _addBuffs;
        #endregion

        /// <summary>
        /// Lifetime in seconds, chosen by Start. It is ignored while _eternity is set.
        /// </summary>
        protected float _realTime;
        protected float _timeStamp;
        /// <summary>
        /// Countdown to the next check. It starts at 0, so the first Update after Start runs both
        /// passes at once.
        /// </summary>
        protected float _checkTimeStamp;
        protected bool _eternity;

        /// <summary>
        /// Read once in onInit from the skill's buff_time and power, and passed to every addBuff
        /// call.
        /// </summary>
        protected float _exBuffTime;
        protected int _exPower;

        public override void onInit()
        {
            // With no caster or transform, nothing is placed and the buff time and power keep
            // their default zeros.
            if (_caster == null || _trans == null) { return; }
            if (_warpToTarget && (bool)_target) { _trans.position = _target.rTrans.position; }
            if (_fitTerrain) { _trans.position = Game_ExFunc.fitOnTerrain(_trans.position, _trans.position.y); }
            if (_isAOEFx) { _trans.localScale = Vector3.one * Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius); }
            if (_useRoleAtkSpd)
            {
                // Dividing by attack speed shortens the interval for faster casters: 0.5 s at
                // speed 2 becomes 0.25 s.
                var spd = Ex.getProp(_caster.getFData(false), eRolePropType.atkSpd, _caster);
                _checkInv /= spd;
            }
            _exBuffTime = Ex.getProp(_skill.rRunData, eRoleSkillPropType.buff_time);
            _exPower = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.power);
            _checkInv = Ex.max(_checkInv, 0.1f);
        }

        public float getRadius()
        {
            return Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
        }

        /// <summary>
        /// Start also assigns _realTime whenever _time is not negative, so a value set before Start
        /// runs gets replaced.
        /// </summary>
        public void setRealTime(float duration)
        {
            _realTime = duration;
        }

        protected bool isEnd = false;

        /// <summary>
        /// A _time above 0.001 is used as is. A negative _time means the effect never expires by
        /// time. Anything in between, such as 0, draws a random lifetime from _randomTime.
        /// </summary>
        public void Start()
        {
            if (_time > 0.001f)
            { _realTime = _time; }
            else if (_time < 0f)
            { _eternity = true; }
            else
            { _realTime = _randomTime.RandVal; }
            isEnd = false;
            _timeStamp = 0f;
        }

        void Update()
        {
            if (isEnd) { return; }
            if ((_bindCaster && (_caster == null || !_caster.rIsAlive)) || (_bindSkill && _skill == null))
            {
                var fx = gameObject.GetComponent<Game_Fx>();
                if (fx != null) { fx.end(); }
                else { gameObject.safeDestory(); }
                isEnd = true;
                return;
            }

            // _timeStamp advances on every frame, including frames spent waiting for the next
            // check, so the lifetime measures game time rather than the number of checks.
            if ((_timeStamp < _realTime) || _eternity)
            {
                _timeStamp += Glb.rGameDTime;
                // This early return holds both passes until the countdown reaches 0 or below, so
                // they run about once per interval rather than once per frame.
                if (_checkTimeStamp > 0f) { _checkTimeStamp -= Glb.rGameDTime; return; }
                _checkTimeStamp = Ex.max(_checkInv, 0.1f);
                hitCheck();

                // Within one tick, damage is applied before buffs.
                AddBuffCheck();
            }
            else
            {
                //onhit包含播放fx  在move前先播放fx | 没有命中  也播放 结束fx
                if (_trans != null) { onEnd(this, _trans.position); }
                // Ending through Game_Fx lets the effect finish playing. Without a Game_Fx the
                // object is destroyed at once.
                var fx = gameObject.GetComponent<Game_Fx>();
                if (fx != null) { fx.end(); }
                else { gameObject.safeDestory(); }
                isEnd = true;
            }
        }

        /// <summary>
        /// Damages opposite-layer roles in range. The overlap damage is computed from the full
        /// count the query returns, so roles later skipped by the ring test still count toward it.
        /// </summary>
        void hitCheck()
        {
            if (_caster == null) { return; }
            float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);

            var ringInner = _ringInner * radius;
            var sqrInnerSize = ringInner * ringInner;
            var checkPos = Game_ExFunc.fitOnTerrain(_trans.position);

            eLayer layer = Game_ExFunc.getOppositeLayerE(_caster);
            var roleList = _skill.getTargetListByArea(layer, radius, checkPos);
            if (roleList.Length == 0) { return; }

            float damage = _skill != null ? _skill.getOverlapDamage(roleList.Length) : 0;
            foreach (var target in roleList)
            {
                if (target == null || !target.rIsAlive) continue;
                if (!CheckFeasible(_ringInner, sqrInnerSize, checkPos, target)) { continue; }
                onHit(this, target.rHitPos, target, null, damage);
            }
        }

        void AddBuffCheck()
        {
            if (_caster == null || _addBuffs == null || _addBuffs.Length == 0) { return; }

            float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);

            var ringInner = _ringInner * radius;
            var sqrInnerSize = ringInner * ringInner;
            var checkPos = Game_ExFunc.fitOnTerrain(_trans.position);

            // A friendly effect queries the caster's own layer; otherwise it queries the opposite
            // layer.
            eLayer layer = _isFriendly ? Game_ExFunc.getSelfLayerE(_caster) : Game_ExFunc.getOppositeLayerE(_caster);
            var roleList = _skill.getTargetListByArea(layer, radius, checkPos);
            if (roleList.Length == 0) { return; }
            foreach (var role in roleList)
            {
                if (role == null || !role.rIsAlive) continue;
                //是否召唤物
                if (_isSummoner && _isFriendly && role != _caster.rwSummoner)
                { continue; }
                if (!CheckFeasible(_ringInner, sqrInnerSize, checkPos, role)) { continue; }

                //添加buff
                foreach (var buffPrefab in _addBuffs)
                {
                    // Prefabs that are not loaded are skipped, and each loaded prefab adds its own
                    // buff to the role.
                    if (buffPrefab.loaded == null) { continue; }
                    role.addBuff(buffPrefab.loaded, _caster, _skill, _exPower, _exBuffTime);
                }
            }

        }

        /// <summary>
        /// Returns false only for roles horizontally inside the inner ring; y is zeroed so height
        /// differences don't count. Example: radius 4 and _ringInner 0.5 give an inner ring of 2,
        /// squared 4. A role 1.5 away (squared 2.25) is rejected.
        /// </summary>
        bool CheckFeasible(float ringInner, float sqrInnerSize, Vector3 checkPos, Game_Role target)
        {
            if (ringInner > 0.1f)
            {
                //检测环内限外
                Vector3 checkDir = target.rTrans.position - checkPos;
                checkDir.y = 0f;
                if (checkDir.sqrMagnitude < sqrInnerSize)
                { return false; }
                return true;
            }
            return true;
        }
    }
}
