/*
 * A toggled passive skill: while its loop runs, it drains mana every frame, keeps an area marker
 * on the role, and on each interval tick it eats poison-attack summons of the role's team to raise
 * a stack count, then damages every enemy in range. use starts the coroutine on key-down, or ends
 * it through stopAction if it is already running. The loop also ends by itself when the role dies
 * or mana runs out. CurOverLap is mirrored on the role as a display buff carrying the count, and
 * each tick that hits scales the newest poison damage entry of every poisoned target by that
 * count.
 */
using CommonCode;
using DG.Tweening;
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalmeDex
{
    public class Game_RoleSkill_StaffPestilence : Game_RoleSkill
    {

        // 叠加值
        [SerializeField]
        private int _overLapMin = 1;
        // 叠加值
        [SerializeField]
        private int _overLapMax = 30;
        // 每多少个亡灵的时候
        [SerializeField]
        private int _perSumAddOverLap = 1;
        // 每命中一次
        [SerializeField]
        private int _perHitCostOverLap = 1;
        [SerializeField]
        private RefGameObject _aoeFxPfb;     // 阵法
        [SerializeField]
        private RefGameObject _aoeHitFxPfb;     // 命中范围
        [SerializeField]
        private RefGameObject _hitFxPfb;
        [SerializeField]
        private RefGameObject _showLvBuffPfb;
        [SerializeField]
        private float _timeInv = 1f;     // 命中间隔
        private int _curOverLap = 0;

        private Game_Fx _aoeFx = null;
        IEnumerator _coProcess = null;
        /// <summary>
        /// Maps each poison buff to the list node last scaled for it, so later ticks don't multiply
        /// the same node again. Entries are never removed in this class.
        /// </summary>
        private Dictionary<Game_RoleBuff, object> _scaledPoison = new Dictionary<Game_RoleBuff, object>();

        public override bool isActionSkill() { return false; }

        /// <summary>
        /// Mana is only checked while the loop is not running, so a running skill can pass here
        /// with low mana. The cooldown is always checked.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            if (_coProcess == null && !isManaOk(-1f))
                return false;

            if (!isCdOK())
                return false;

            return true;
        }

        public override bool isActived()
        {
            return _coProcess != null;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if(getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;

                return true;
            }

            if (!isKeyDown)
                return false;

            // A second key-down while active turns the skill off.
            if (_coProcess != null)
            {
                stopAction(false);
            }
            else
            {
                fireEvts("ready", _role, null, this);

                // The enumerator is stored in _coProcess in the same statement that starts it, so
                // isActived and stopAction can see and stop it.
                StartCoroutine(_coProcess = coProcess());
            }

            return true;
        }

        public int CurOverLap
        {
            get
            {
                return _curOverLap;
            }
            // The display buff is rebuilt only when the value changes, and the new count is passed
            // as the buff's last argument. A value of 0 or less leaves no buff on the role.
            set
            {
                if (_curOverLap != value)
                {
                    if (_role.hasBuff(_showLvBuffPfb.rResName))
                    {
                        _role.delBuff(_showLvBuffPfb.rResName);
                    }
                    if (value > 0)
                    {
                        _role.addBuff(_showLvBuffPfb.loaded, _role, this, 0, 0, true, false, value);
                    }
                }

                _curOverLap = value;
            }
        }

        IEnumerator coProcess()
        {
            fireEvts("run", _role, null, this);

            _role.addCell(this);     // 如果是被动技能，那么一直生效

            // Every activation starts from the minimum stack, not from the previous value.
            CurOverLap = _overLapMin;
            float dis = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
            if (_aoeFxPfb.loaded)
            {
                _aoeFx = Game_ExFunc.instFxAOE(_aoeFxPfb.loaded, dis, _role.rTrans.position);
            }

            // Starting below zero makes the first tick fire on the first frame.
            float timeStamp = -1f;
            while (true)
            {
                yield return null;

                // Mana for this frame's delta is checked before it is spent, so the loop stops
                // instead of overdrawing.
                if (!_role.rIsAlive || !isManaOk(Glb.rGameDTime))
                    break;

                costMana(Glb.rGameDTime);

                if(_aoeFx)
                {
                    _aoeFx.setPosWithOffset(_role.rTrans.position);
                    // The marker is hidden whenever the stack is 0 or lower.
                    _aoeFx.gameObject.SetActive(CurOverLap > 0);
                }

                if (timeStamp > 0)
                {
                    timeStamp -= Glb.rGameDTime;
                }
                else
                {
                    calculateSkillSpd();
                    // The interval shrinks with animation speed. With _timeInv 1 and getAniScale
                    // 2, a tick fires every 0.5 s.
                    timeStamp = _timeInv / getAniScale();

                    // Summons are consumed before the hit, so stacks they add already scale this
                    // tick's poison.
                    consumeSummon();
                    makeHit();
                }

            }

            // 确定关不掉的情况
            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            if (_aoeFx) _aoeFx.end();
            fireEvts("end", _role, null, this);
            // role那边会clear，所以这边得先Stop

            if (_coProcess != null) StopCoroutine(_coProcess);
            _coProcess = null;

            _role.removeCell(this);     // 如果是被动技能，那么一直生效

        }

        /// <summary>
        /// stopAction runs here even if the loop never started, so "end" fires and removeCell is
        /// called anyway.
        /// </summary>
        void OnDestroy()
        {
            stopAction(true);
        }

        void consumeSummon()
        {
            HashSet<Game_Role> team = Game_ExFunc.getRoleTeam(_role, eRoleType.summon);
            if (team.Count < 1)
                return;

            foreach (Game_Role oneSummon in team)
            {
                if (oneSummon == null)
                    continue;
                if (!oneSummon.rIsAlive)
                    continue;
                if (oneSummon.rwIgnoreDamage)
                    continue;
                // Only summons with atkPoison of at least 0.5 are taken. Dead, null and
                // damage-ignoring summons are skipped.
                if (Ex.getProp(oneSummon.rBaseSkill.rRunData, eRoleSkillPropType.atkPoison, true) < 0.5f)
                    continue;

                oneSummon.del();
                // The cap is tested before adding. With max 30 and step 1 the stack stops at 30,
                // but with step 5 from 28 it reaches 33.
                if (CurOverLap < _overLapMax)
                    CurOverLap += _perSumAddOverLap;
            }
        }

        void makeHit()
        {
            fireEvts("tick", _role, null, this);
            float dis = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
            if (_aoeHitFxPfb.loaded)
            {
                Game_ExFunc.instFxAOE(_aoeHitFxPfb.loaded, dis, _role.rTrans.position);
            }

            bool hasHit = false;
            checkArea(_role, dis, _role.rTrans.position, null, (hitOne, hitList) =>
            {
                // hit
                float damage = getOverlapDamage(hitList.Length);

                Vector3 dir = hitOne.rTrans.position - _role.rTrans.position;
                // A target standing exactly on the role would give a zero vector, so the role's
                // facing is used instead.
                if (dir == Vector3.zero) dir = _role.rwDir;
                onHit(_role, hitOne, this, damage, dir, _hitFxPfb);
                fireEvts("hit", _role, hitOne, this);

                Game_RoleBuff rb2 = hitOne.hasBuff("buff_elem_poison");
                if (rb2)
                {
                    // The node to scale is the last entry in the poison component's damage list.
                    var rbCell = rb2.GetComponent<Game_RoleBuff_SpPoisonDamage>();
                    var lastNode = rbCell.rDamageList.Last;
                    object scaledNode;
                    // Only the most recently added poison entry is scaled. A stack of 3 turns 10
                    // into 30. Each entry is scaled at most once.
                    if (!_scaledPoison.TryGetValue(rb2, out scaledNode) || !ReferenceEquals(scaledNode, lastNode))
                    {
                        float orglDamage = lastNode.Value;
                        lastNode.Value = orglDamage * CurOverLap;    // 加进去的是原值 保护起来 不受影响
                        _scaledPoison[rb2] = lastNode;
                    }
                }

                hasHit = true;

            }, true);

            // The stack drops once per tick that hits anything, not once per target. It is not
            // lowered when already at or below the minimum, so with min 1, step 1 and stack 5, it
            // goes to 4.
            if(hasHit)
            {
                if (CurOverLap > _overLapMin)
                    CurOverLap -= _perHitCostOverLap;
            }
        }
    }
}
