/*
 * Runs a toggled summoning skill. The first key press starts a coroutine that spawns sword objects
 * around the role. Each frame after that it drains mana, scans an area around the role at a set
 * interval, and every ten seconds prunes targets that are no longer valid. The `_targetList` it
 * fills is the same list object handed to every sword, so the skill adds and prunes entries while
 * the swords read them and adjust their `_num` counts. A second key press, running out of mana,
 * the role dying or the component being destroyed all go through `finish`, which destroys the
 * swords and empties the target list.
 */
using UnityEngine;
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using System;

namespace JalmeDex
{
    public class Game_RoleSkill_SummonSword : Game_RoleSkill
    {
        /// <summary>
        /// Filled by `coProcess` and emptied in `clearSwordList`. Each entry is a sword this skill
        /// instantiated and must destroy.
        /// </summary>
        private List<Game_RoleSkill_SummonSword_sword> _swordList = new List<Game_RoleSkill_SummonSword_sword>(3);
        /// <summary>
        /// The swords keep a reference to this list rather than a copy, so clearing or pruning it
        /// changes what every sword can choose from.
        /// </summary>
        private List<TargetInfo> _targetList = new List<TargetInfo>(30);

        [Header("------")]
        [SerializeField] private float _checkInv;
        [SerializeField] private RefGameObject _swordPfb;//召唤剑的预制体

        /// <summary>
        /// Non-null exactly while the skill is running. `isActived`, `canUse` and `use` all branch
        /// on it, and `finish` resets it.
        /// </summary>
        private System.Collections.IEnumerator _coProcess;

        /// <summary>
        /// Seconds between prunes of invalid targets.
        /// </summary>
        private const float _timeRemoveNullObj = 10.0f;

        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// While the coroutine runs, the mana check is skipped. This lets a second press always get
        /// through to `use`, which turns the skill off.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            if(_coProcess == null)
            {
                if (!isManaOk())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only key-down presses act. A press while running stops the skill instead of restarting
        /// it, so the same input toggles the skill on and off.
        /// </summary>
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

            if(_coProcess != null)
            {
                StopCoroutine(_coProcess);
                // `stopAction` also stops the coroutine, clears state through `finish` and fires
                // "end". So the `StopCoroutine` call just above only makes sure the coroutine is
                // halted first.
                stopAction(false);
                return true;
            }

            // The "ready" event is fired before the coroutine starts, and the coroutine waits one
            // frame before spawning any swords.
            fireEvts("ready", _role, null, this);

            // The handle is stored inside the same expression, so it is already set by the time
            // `use` returns.
            StartCoroutine(_coProcess = coProcess());
            return true;
        }

        /// <summary>
        /// `finish` runs here so that swords and targets are released even when the component goes
        /// away without `stopAction`. This path does not fire "end".
        /// </summary>
        private void OnDestroy()
        {
            if (_coProcess != null)
            {
                StopCoroutine(_coProcess);
            }

            finish();
        }

        public override bool isActived()
        {
            return _coProcess != null;
        }

        /// <summary>
        /// Built lazily on first read and then cached. The pack holds one `RandRef` whose object is
        /// the sword prefab's `_entityPfb`, so the sword prefab must be loaded when this getter
        /// first runs.
        /// </summary>
        public override RandRefPack rwSummonPfb
        {
            get
            {
                if (_rwSummonPfb != null)
                    return _rwSummonPfb;

                RandRefPack pack = new RandRefPack();
                pack._refList = new RandRef[] {
                        new RandRef(),
                    };

                pack._refList[0]._objType = _swordPfb.loaded.GetComponent<Game_RoleSkill_SummonSword_sword>()._entityPfb;
                _rwSummonPfb = pack;
                return _rwSummonPfb;
            }

            set
            {
                _rwSummonPfb = value;
            }
        }

        private IEnumerator coProcess()
        {
            yield return null;

            int num = Ex.getPropInt(rRunData, eRoleSkillPropType.summon);
            // The summon count is capped by `checkSkillPropVal`. For example, a summon value of 5
            // and a returned value of 3 spawn three swords.
            num = CommonCode.Ex.min(num, (int)Vals.Inst.checkSkillPropVal(num, eRoleSkillPropType.summon));
            float angle = 30.0f;     //生成角度

            for (int i=0; i<num; i++)
            {
                // Sword i gets an initial angle of 30·i degrees, so three swords sit at 0°, 30°
                // and 60° behind the role.
                var c = UnityEngine.Object.Instantiate(_swordPfb.loaded).GetComponent<Game_RoleSkill_SummonSword_sword>();
                c.initialize(this, angle * i, _targetList, _role);
                _swordList.Add(c);
            }

            // The attack distance is read once per activation. Changes to it while the skill runs
            // do not affect the scan radius.
            float radius = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            float timeStamp = 0.0f;
            float removeNullTime = 0.0f;            

            while (true)
            {
                if (!_role.rIsAlive)
                    break;

                // On the frame a timer fires, it is reset instead of advanced. The real interval
                // is therefore the threshold plus about one frame.
                if (removeNullTime > _timeRemoveNullObj)
                {
                    removeNullTime = 0.0f;
                    processRemoveNullObj();
                }
                else
                {
                    removeNullTime += Glb.rGameDTime;
                }

                if(timeStamp > _checkInv)
                {
                    timeStamp = 0.0f;
                    checkTarget(radius);
                }
                else
                {
                    timeStamp += Glb.rGameDTime;
                }

                // The check uses this frame's delta before the cost is paid. The loop ends as soon
                // as the mana left cannot cover one more frame.
                if (!isManaOk(Glb.rGameDTime))
                    break;

                costMana(Glb.rGameDTime);

                yield return null;
            }

            stopAction(false);
        }

        private void processRemoveNullObj()
        {
            // The loop walks backwards so that `RemoveAt` does not shift entries that have not
            // been checked yet.
            for(int i=_targetList.Count - 1;i>-1;i--)
            {
                var role = _targetList[i]._target;
                if (!isValidTarget(role))
                {
                    _targetList.RemoveAt(i);
                }
            }
        }

        private bool isValidTarget(Game_Role target)
        {
            if (target == null)
                return false;

            if (!target.rIsAlive)
                return false;

            if (target.rwFakeKill)
                return false;

            if (target.rwStealth)
                return false;

            if (target.rwIgnoreDamage)
                return false;

            return true;
        }

        private void checkTarget(float radius)
        {
            // The callback skips roles that are fake-killed, stealthed or immune to damage. It
            // also skips roles already in the list (matched by reference with a linear scan), so
            // each role appears at most once and keeps its existing `_num` count.
            checkArea(
                _role,
                radius,
                _role.transform.position,
                null,
                (hitOne, hitList) =>
                {
                    if (hitOne.rwFakeKill)
                        return;

                    if (hitOne.rwStealth)
                        return;

                    if (hitOne.rwIgnoreDamage)
                        return;

                    foreach(var node in _targetList)
                    {
                        if (node._target == hitOne)
                            return;
                    }

                    _targetList.Add(new TargetInfo(hitOne));
                }
                );
        }

        public override void stopAction(bool isCancel)
        {
            if (_coProcess != null)
                StopCoroutine(_coProcess);

            finish();
            fireEvts("end", _role, null, this);
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<Game_RoleSkill_SummonSword_sword> getSowrdList()
        {
            return _swordList;
        }

        //放到仙界之外 不可见
        static readonly Vector3 _posOutScreen = new Vector3(0.0f, 1000.0f, 0.0f);

        /// <summary>
        /// `_coProcess` is cleared first, so `isActived` reports false from here on even though the
        /// swords are destroyed afterwards.
        /// </summary>
        private void finish()
        {
            _coProcess = null;
            clearSwordList();
            _targetList.Clear();
        }

        private void hideSwordList()
        {
            // Moves each sword to `_posOutScreen` and drops the references without destroying the
            // objects.
            if (_swordList.Count > 0)
            {
                foreach (var sword in _swordList)
                {
                    if (sword == null)
                        continue;
                    sword.gameObject.transform.position = _posOutScreen;
                }

                _swordList.Clear();
            }
        }

        private void clearSwordList()
        {
            if (_swordList.Count > 0)
            {
                foreach (var sword in _swordList)
                {
                    // Destroyed Unity objects compare equal to null, so entries whose object is
                    // already gone are skipped.
                    if (sword == null)
                        continue;

                    Ex_GameObject.safeDestory(sword.gameObject);
                }

                _swordList.Clear();
            }
        }
    }
}
