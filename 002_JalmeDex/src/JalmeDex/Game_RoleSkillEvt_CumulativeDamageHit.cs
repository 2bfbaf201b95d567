/*
 * Accumulates damage per target over repeated triggers and pays it out on a separate hit key. The
 * cumulative key adds the absolute value of exData[1] to the target's stored total and stacks a
 * mark buff. Once the mark's overlap level reaches _overIapMax, the mark is swapped for a cooldown
 * buff that blocks further accumulation, and _keyFireFinish is fired. The hit key deals the stored
 * total as one HP change, clears it and spawns a hit effect. When the component is destroyed, both
 * buffs are removed from living tracked targets.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_CumulativeDamageHit : Game_RoleSkillEvt 
    {
        #region 运行时数据
        /// <summary>
        /// One entry per target ever marked; the entry is kept after payout with its damage reset
        /// to 0.
        /// </summary>
        protected class TargetInfo
        {
            public Game_Role _target;
            public Game_RoleBuff _markBuff;
            public float _damage;
        }
        List<TargetInfo> _targetInfos = new List<TargetInfo>();
        #endregion

        [SerializeField] string _keyCumulativeDamage;
        [SerializeField] string _keyHit;
        [SerializeField] string _keyFireFinish;
        [SerializeField] RefGameObject _markBuff;
        [SerializeField] RefGameObject _cdBuff;
        [SerializeField] int _overIapMax;
        [SerializeField] RefGameObject _pfbHitObj;

        Game_RoleSkill _skill;
        Game_Role _role;

        void Awake()
        {
            // _onKey holds both keys separated by a space, and fire then branches on which one
            // arrived.
            _onKey = string.Format("{0} {1}", _keyCumulativeDamage, _keyHit);
        }

        void Start()
        {
            // Looks up the skill on a parent first, falling back to this object.
            _skill = GetComponentInParent<Game_RoleSkill>();
            if (_skill == null)
            {
                _skill = GetComponent<Game_RoleSkill>();
            }
            _role = _skill.rRole;
        }

        void OnDestroy()
        {
            foreach (var info in _targetInfos)
            {
                if (info._target == null)
                {
                    continue;
                }
                // Dead targets are skipped; only live ones have their mark and cooldown buffs
                // removed.
                if(!info._target.rIsAlive)
                {
                    continue;
                }
                info._target.delBuff(_markBuff.rResName);
                info._target.delBuff(_cdBuff.rResName);
            }
            _targetInfos.Clear();
            _targetInfos = null;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if(key == _keyCumulativeDamage)
            {
                CumulativeDamage(role, target, skill, exData);
            }
            else if(key == _keyHit)
            {
                Hit(role, target, skill, exData);
            }
        }

        /// <summary>
        /// 积伤
        /// </summary>
        /// <param name="role">技能拥有者</param>
        /// <param name="target">目标</param>
        /// <param name="skill">技能实例</param>
        /// <param name="exData">额外数据</param>
        protected void CumulativeDamage(Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // While the cooldown buff is on the target, no damage is accumulated.
            if(target.hasBuff(_cdBuff.rResName) != null)
            {
                return;
            }
            // exData[1] is the damage amount. Its absolute value is used, so -10 and 10 both add
            // 10, and a missing value adds 0.
            float baseDamage = Mathf.Abs(exData.getVal<float>(1, 0f));
            var buff = target.hasBuff(_markBuff.rResName);
            // Checked before addBuff: a missing mark means a fresh stack, so any old total left in
            // the entry must be discarded.
            bool neededBaseBuffInfo = buff == null;
            buff = target.addBuff(_markBuff.loaded, _role, _skill);
            var targetInfo = _targetInfos.Find((val) => val._target == target);
            if (targetInfo == null)
            {
                targetInfo = new TargetInfo()
                {
                    _target = target,
                    _damage = baseDamage,
                    _markBuff = buff
                };
                _targetInfos.Add(targetInfo);
            }
            else
            {
                // A fresh stack on a known target replaces the leftover total: an old 30 plus a
                // new 12 becomes 12, not 42.
                if(neededBaseBuffInfo)
                {
                    targetInfo._damage = 0;
                    targetInfo._markBuff = buff;
                }
                targetInfo._damage += baseDamage;
            }
            // When the stack completes, the mark is removed and the cooldown buff added, but the
            // stored total stays for the next Hit.
            if (buff.rOverlapLv >= _overIapMax)
            {
                target.delBuff(_markBuff.rResName);
                target.addBuff(_cdBuff.loaded,_role,_skill);
                _skill.fireEvts(_keyFireFinish, _role, target, _skill, exData);
            }
        }

        /// <summary>
        /// 结算伤害
        /// </summary>
        /// <param name="role">技能拥有者</param>
        /// <param name="target">目标</param>
        /// <param name="skill">技能实例</param>
        /// <param name="exData">额外数据</param>
        protected void Hit(Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (target == null || !target.rIsAlive)
            {
                return;
            }
            // Only targets with an entry can be hit; a target that was never marked gets nothing.
            var targetInfo = _targetInfos.Find((val) => val._target == target);
            if (targetInfo == null)
            {
                return;
            }
            // Pays out the whole stored total at once. The stored damage is then cleared, so a later
            // Hit on the same target does not pay the same amount again.
            Game_Event.calHPAffect(targetInfo._damage, target.getFData(), target);
            Game_Event.showDamage(eDamageType.phy, targetInfo._damage, target, Vector3.up, false, false, skill.rwDamageMul);
            targetInfo._damage = 0;
            if (_pfbHitObj.loaded != null)
            {
                Vector3 pos = target.transform.position;
                // exData[0] gives the effect direction, with Vector3.right used when it is absent.
                Vector3 dir = exData.getVal(0, Vector3.right);
                var refGo = _skill.getRepFx(_pfbHitObj);
                // Tries the effect pool first and instantiates the prefab only when the pool
                // returns nothing.
                GameObject fx = SingletonUnity<fx_tool_pool>.Instance.getFx(refGo, pos);
                if (fx == null)
                {

                    fx = GameObject.Instantiate(refGo.loaded, pos, Quaternion.identity);
                }
                Game_Fx fx2 = fx.GetComponent<Game_Fx>();
                fx2.setDir(dir.normalized);
                fx2.setScale(_role, target);
            }
        }
    }
}
