/*
 * Sends pooled Spine puppet objects to attack enemy targets. fire reads the skill's puppet count
 * and throttles repeated calls while Glb.IsExistSubstitute is set. It lets the start key through
 * once until the end key resets it, and each accepted key other than the end key calls makeHit.
 * makeHit searches for enemies near the owner and starts one coAtk per puppet, cycling through the
 * targets. coAtk places the puppet beside its target and plays the start, attack and end clips,
 * optionally replaying the attack. Hits land on "da" events through atkTarget, and the puppet then
 * returns to the pool. makeHit depends on the skill, role and layer that Start resolves.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CommonCode;

using Spine;
using Spine.Unity;

using UnityEngine;
using Random = UnityEngine.Random;


namespace JalmeDex
{
    /// <summary>
    /// 木偶攻击
    /// 挂anim组件，设置turner，接收atk事件
    /// </summary>
    public class Game_RoleSkillEvt_PuppetAtk : Game_RoleSkillEvt
    {
        [SerializeField]
        //待机开始动作别名
        protected string _clipStart = "rc";
        [SerializeField]
        //待机结束动作别名
        protected string _clipEnd = "ch2";
        [SerializeField]
        //待机开始时机
        protected string _keyStart;
        [SerializeField]
        //预制件
        protected RefGameObject _pfbPuppt;
        [SerializeField]
        //攻击动作
        protected string _clipAtk;
        [SerializeField]
        //销毁
        protected bool _delOnDestroy = true;
        [SerializeField]
        //重放点
        protected float _repeatEndTime;
        [SerializeField]
        //重放起始
        protected float _repeatFromTime;
        [SerializeField]
        //预制件
        protected RefGameObject _pfbFxSmoke;
        [SerializeField]
        //受击特效
        protected RefGameObject _pfbFxHit;
        //技能大小数据
        [SerializeField]
        protected bool _useMotherSkillData;

        protected Game_RoleSkill _skill = null;
        protected Game_Role _role = null;
        protected eLayer _checkLayer = eLayer.none;
        protected bool _alreadyStart = false;
        //对象池
        protected Stack<GameObject> _puppetPool = new Stack<GameObject>();
        protected List<GameObject> _puppetList = new List<GameObject>(3);
        protected List<Game_Role> _targetList = new List<Game_Role>(3);
        protected Vector3 _puppetDir;
        private float _tempAniScale = 0;
        private float _oldTime = 0;


        private new void Awake()
        {
            // Registers both the end key and _keyStart with this event.
            _onKey += " end " + _keyStart;
        }

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            // With _useMotherSkillData set, every later read of skill data and the owning role
            // goes through the mother skill.
            _skill = _useMotherSkillData ? _skill.rwMotherSkill : _skill;
            _role = _skill.rRole;
            _checkLayer = _role.getOppositeLayerE();
        }

        private void OnDestroy()
        {
            if (_delOnDestroy)
            {
                destroy();
            }
        }

        protected void destroy()
        {
            foreach (GameObject puppet in _puppetList)
            {
                if (puppet != null)
                {
                    puppet.safeDestory();
                }
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            //防止伪装曲灵重复重放
            if (Glb.IsExistSubstitute)
            {
                // Calls that come within 0.2 s of real time after the last accepted call are
                // dropped. Example: calls at 1.00 and 1.15 keep only the first, while a call at
                // 1.25 passes. _oldTime moves only when a call is accepted.
                if (Time.realtimeSinceStartup - _oldTime > 0.2f)
                {
                    _oldTime = Time.realtimeSinceStartup;
                }
                else
                {
                    return;
                }
            }


            
            // The puppet count comes from the skill passed to fire, while makeHit works with
            // _skill.
            int skillPuppetNum = skill.rRunData.getPropInt(eRoleSkillPropType.puppet, true);
            if (skillPuppetNum == 0)
                return;

            if (key == _keyStart)
            {
                // The start key triggers only once until the end key clears _alreadyStart. Any
                // other key falls through to makeHit every time.
                if (_alreadyStart) return;
                _alreadyStart = true;
            }
            else if (key == _key_end)
            {
                _alreadyStart = false;
                return;
            }

            makeHit(skillPuppetNum);
        }


        public virtual void makeHit(int puppetNum)
        {
            // The animation scale is cached so every clip started by this hit uses the same time
            // scale.
            _tempAniScale = _skill.getAniScale();
            //搜索目标
            searchTarget();
            if (_targetList.Count > 0)
            {
                int len = _targetList.Count;
                // i % len cycles through the targets: 3 puppets and 2 targets attack targets 0, 1
                // and 0.
                for (int i = 0; i < puppetNum; ++i)
                {
                    if (_useMotherSkillData)
                    {
                        // With mother skill data the coroutine runs through Glb.startCo instead of
                        // this component's StartCoroutine.
                        Glb.startCo(coAtk(getPuppet(), _targetList[i % len]));
                    }
                    else
                    {
                        StartCoroutine(coAtk(getPuppet(), _targetList[i % len]));
                    }
                }
            }
        }


        /// <summary>
        /// 校验距离
        /// </summary>
        /// <param name="caster"></param>
        /// <param name="target"></param>
        /// <param name="skill"></param>
        /// <returns></returns>
        protected virtual bool checkRoleDis(Game_Role caster, Game_Role target, Game_RoleSkill skill)
        {
            Vector3 casterPos = caster.rTrans.position;
            Vector3 targetPos = target.rTrans.position;
            Vector3 diff = targetPos - casterPos;
            diff.y = 0;
            float diffVal = diff.sqrMagnitude;

            //技能生效范围优先
            float skillDis = skill.rRunData.getProp(eRoleSkillPropType.atkDis, true);
            // The skill's attack distance is used when it is above 0.1; otherwise the caster's own
            // atkDis property is used. Example: caster range 3 and collision sizes of 0.5 each
            // give 4, which is compared squared as 16. The range never goes below 1.
            float validDis = skillDis > 0.1f ? skillDis : caster.getFData().getProp(eRolePropType.atkDis, caster);

            validDis += caster.rMisc._colSize + target.rMisc._colSize;
            validDis = Mathf.Max(1, validDis);
            return diffVal <= (validDis * validDis);
        }


        /// <summary>
        /// 搜索目标
        /// </summary>
        protected virtual void searchTarget()
        {
            _targetList.Clear();
            eLayer targetLayer = _role.getOppositeLayerE();
            // Candidates are taken in a circle of _runePuppetSearchDis around the owner.
            Game_Role[] targets = _skill.getTargetListByArea(targetLayer, Vals.Inst._exVals._runePuppetSearchDis, _role.rTrans.position);

            if (targets == null || targets.Length == 0)
                return;

            _targetList.Clear();
            foreach (Game_Role role in targets)
            {
                if (role == null)
                    continue;

                if (!role.rIsAlive)
                    continue;

                //过滤隐身目标
                if (role.rwStealth)
                    continue;

                _targetList.Add(role);
            }
        }

        protected virtual GameObject getPuppet()
        {
            GameObject puppet = null;
            // Pops until a non-null puppet is found. Pooled entries that compare equal to null are
            // thrown away.
            while (puppet == null && _puppetPool.Count > 0)
            {
                puppet = _puppetPool.Pop();
            }

            if (puppet != null)
            {
                puppet.SetActive(true);
                return puppet;
            }

            // New puppets are added to _puppetList so destroy can reach them. Pooled puppets are
            // already in that list.
            puppet = Instantiate(_pfbPuppt.loaded, Vector3.zero, Quaternion.identity);
            _puppetList.Add(puppet);
            return puppet;
        }

        protected virtual IEnumerator coAtk(GameObject puppet, Game_Role target)
        {
            // The puppet is placed next to the target, turned toward it, and marked with a smoke
            // effect.
            Vector3 pos = setPos(target);
            puppet.transform.position = pos;

            SkeletonAnimation ani = puppet.GetComponent<SkeletonAnimation>();
            setDir(ani, pos, target.rTrans.position);

            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_pfbFxSmoke, pos);

            // Waits exactly as long as the start clip plays at the cached scale.
            yield return new WaitForSeconds(playNormalAni(ani, _clipStart));

            float repeatTime = _skill.rRunData.getProp(eRoleSkillPropType.repeat, true);
            TrackEntry track = playAtkAni(puppet, ani, _clipAtk, target);
            // aniTime is the attack clip's length in seconds at its time scale.
            float aniTime = track.Animation.Duration / track.TimeScale;
            // Example: a 1.0 s clip at scale 1, with _repeatEndTime 0.8 and _repeatFromTime 0.3.
            // The first play waits 0.8 s, and each replay jumps to 0.3 s into the clip. Middle
            // replays wait 0.5 s, and the last one waits 0.7 s to reach the end of the clip.
            if (repeatTime > 0)
            {
                yield return new WaitForSeconds(aniTime * _repeatEndTime);
                // The jump target uses the unscaled clip duration because TrackTime is in clip
                // time, while the waits use scaled seconds.
                float replayPos = _repeatFromTime * track.Animation.Duration;
                float replayMidTime = (_repeatEndTime - _repeatFromTime) * aniTime;
                float replayTime = (1 - _repeatFromTime) * aniTime;

                // The repeat value is a float, so the loop runs its ceiling: 2.5 gives three
                // replays, and the last one plays to the end of the clip.
                for (int i = 0; i < repeatTime; ++i)
                {
                    track = playAtkAni(puppet, ani, _clipAtk, target);
                    if (track == null)
                        break;

                    track.TrackTime = replayPos;

                    if (i < repeatTime - 1)
                    {
                        yield return new WaitForSeconds(replayMidTime);
                    }
                    else//最后一次播放至尾部
                    {
                        yield return new WaitForSeconds(replayTime);
                    }
                }
            }
            else
            {
                yield return new WaitForSeconds(aniTime);
            }


            yield return new WaitForSeconds(playNormalAni(ani, _clipEnd));

            finishAtk(puppet);

            // When puppets are not removed on destroy, every puppet created so far is destroyed
            // after each attack. That includes the one just pushed into the pool.
            if (!_delOnDestroy)
                destroy();
        }

        /// <summary>
        /// 预测方向
        /// </summary>
        /// <param name="ani"></param>
        /// <param name="puppetPos"></param>
        /// <param name="targetPos"></param>
        protected virtual void setDir(SkeletonAnimation ani, Vector3 puppetPos, Vector3 targetPos)
        {
            _puppetDir = targetPos - puppetPos;
            _puppetDir.y = 0;
            _puppetDir = _puppetDir.normalized;
            // The facing direction is moved into camera space, and the skeleton is flipped by its
            // horizontal sign. Between -0.1 and 0.1 the previous flip is kept.
            Vector4 dirView = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix.MultiplyVector(_puppetDir);

            if (dirView.x > 0.1f)
            {
                ani.skeleton.FlipX = false;
            }
            else if (dirView.x < -0.1f)
            {
                ani.skeleton.FlipX = true;
            }
        }

        protected virtual Vector3 setPos(Game_Role target)
        {
            // A random angle within 90 degrees of the target's facing puts the puppet somewhere in
            // front of the target. Its distance is the attack distance minus 1, at least 1: 3
            // gives 2, and 1.5 gives 1.
            float randy = Random.Range(-90f, 90f);
            Vector3 pos = Quaternion.Euler(0, randy, 0) * target.rwDir;
            pos.y = 0;
            pos = pos.normalized;
            pos = target.rTrans.position + pos * (_skill.getAtkDis() - 1).max(1);
            return pos;
        }

        protected virtual float playNormalAni(SkeletonAnimation ani, string clipName)
        {
            TrackEntry track = ani.state.SetAnimation(0, clipName, false);
            track.TimeScale = _tempAniScale;
            // Returns the clip length in seconds at the cached scale; a 1.2 s clip at scale 2
            // returns 0.6.
            return track.Animation.Duration / track.TimeScale;
        }

        protected virtual TrackEntry playAtkAni(GameObject puppet, SkeletonAnimation ani, string clipName, Game_Role target)
        {
            TrackEntry track = ani.state.SetAnimation(0, clipName, false);
            track.TimeScale = _tempAniScale;

            //设置帧事件回调
            track.Event += (trackEntry, e) =>
            {
                string val = e.Data.Name.Split('#')[0];
                if (val.Equals("da"))
                {
                    atkTarget(puppet, target);
                }
            };

            return track;
        }

        protected virtual void atkTarget(GameObject puppet, Game_Role target)
        {
            Vector3 puppetPos = puppet.transform.position;
            // If the target is dead or out of range of the puppet, the closest enemy within attack
            // distance of the puppet is used instead. That enemy may be null.
            if (!checkAtkCondition(puppetPos, target))
            {
                //当前不满足攻击条件，位置重选候选
                target = _skill.getRole_closest(puppetPos, _checkLayer, _skill.getAtkDis());
            }

            if (target == null)
                return;

            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_skill.getRepFx(_pfbFxHit), target.rHitPos)?
    .GetComponent<Game_Fx>()?.setScale(_role, target);
            if (target != null)
            {
                // _puppetDir is shared by all puppets of this component. It is refreshed just
                // before it is passed to onHit as the hit direction.
                reCalDir(puppetPos, target.rTrans.position);
            }

            Game_RoleSkill.onHit(_role, target, _skill, 0, _puppetDir);
        }

        protected virtual void reCalDir(Vector3 puppetPos, Vector3 targetPos)
        {
            _puppetDir = targetPos - puppetPos;
            _puppetDir.y = 0;
            _puppetDir = _puppetDir.normalized;
        }

        protected virtual bool checkAtkCondition(Vector3 pos, Game_Role target)
        {
            if (target == null || !target.rIsAlive)
                return false;

            return checkIsInRange(pos, target);
        }

        protected virtual bool checkIsInRange(Vector3 pos, Game_Role target)
        {

            Vector3 diff = target.rTrans.position - pos;
            diff.y = 0;
            float skillRange = _skill.getAtkDis();
            // The test is strict, so a target exactly at attack distance counts as out of range.
            return (diff.sqrMagnitude < (skillRange * skillRange));
        }

        protected virtual void finishAtk(GameObject puppet)
        {
            if (puppet == null)
                return;

            // The puppet is pooled before it is deactivated; getPuppet reactivates it on reuse.
            if (_puppetPool != null)
                _puppetPool.Push(puppet);

            puppet.SetActive(false);
        }
    }
}
