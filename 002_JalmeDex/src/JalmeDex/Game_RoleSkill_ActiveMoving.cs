/*
 * Runs a movement-driven channel: while it runs it drains mana every frame and, at each interval,
 * fires the space-separated keys in _key if the role is moving at that moment. When the skill has
 * no form type, use() toggles the coroutine on a key press; otherwise the press is passed to the
 * role's action. With _alwaysOn the coroutine starts in Start. The run ends, firing "end" and
 * clearing _coProcess, when the role dies, mana runs short or the optional _aiTime runs out;
 * isActived reports whether _coProcess is set.
 */
using System.Collections;
using CommonCode;
using Spine;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
    public class Game_RoleSkill_ActiveMoving : Game_RoleSkill
    {
        public override bool isActionSkill()
        {
            return false;
        }

        protected void Update()
        {
            updateCd();
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }

            // Mana is checked only before a run starts, so a running skill still passes and the
            // key can toggle it off.
            if (_coProcess == null && !isManaOk()) return false;
            if (!isCdOK()) return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
            }
            else
            {
                if (!isKeyDown) return false;
                // A second key press while running stops the routine here, firing "end" first so
                // listeners see the stop before _coProcess is cleared.
                if (_coProcess != null)
                {
                    fireEvts("end", _role, null, this);

                    StopCoroutine(_coProcess);
                    _coProcess = null;
                }
                else
                {
                    fireEvts("ready", _role, null, this);

                    StartCoroutine(_coProcess = coProcess());
                }
            }

            return true;
        }

        public override bool isActived()
        {
            return _coProcess != null;
        }

        [UnityEngine.HeaderAttribute("------")]
        [UnityEngine.SerializeField]
        string _clip;

        [UnityEngine.SerializeField]
        string _key;

        [UnityEngine.SerializeField]
        float _timeInv = 1f;

        [UnityEngine.SerializeField]
        float _aiTime;

        [UnityEngine.SerializeField]
        bool _alwaysOn;

        void Start()
        {
            if (_alwaysOn)
            {
                // This start skips the "ready" event and the mana check that use() applies.
                StartCoroutine(_coProcess = coProcess());
            }
        }

        IEnumerator _coProcess;

        IEnumerator coProcess()
        {
            // cdReset is called at the start of every run, including the always-on one, before the
            // one-frame yield.
            cdReset(true);
            yield return null;
            float timeStamp = 0;
            // aiStamp counts down from _aiTime in game delta time; an _aiTime of 0.0001 or less
            // turns this timeout off.
            float aiStamp = _aiTime;

            fireEvts("run", _role, null, this);
            if (Ex.isNotNull(_clip))
            {
                // The wait lasts one play of the clip's animation; a null entry or animation gives
                // a zero wait.
                TrackEntry te = _role.changeAni(_clip, false, true);
                //注意 循环动画也计算进去 否则会非常频繁执行 appear的动作
                yield return new WaitForSeconds(te == null || te.Animation == null ? 0 : te.Animation.Duration);
            }

            while (true)
            {
                if (!_role.rIsAlive)
                {
                    fireEvts("end", _role, null, this);
                    _coProcess = null;
                    yield break;
                }
                if (isManaOk(Glb.rGameDTime))
                {
                    costMana(Glb.rGameDTime);

                    // timeStamp starts at 0, so the first tick fires at once. With _timeInv 1,
                    // keys fire at most about once per game second. The interval restarts even
                    // when the role is not moving, so a tick that falls while the role stands
                    // still is skipped.
                    if (timeStamp > 0)
                    {
                        timeStamp -= Glb.rGameDTime;
                    }
                    else
                    {
                        timeStamp = _timeInv;
                        if (_role.condition_isMoving())
                        {
                            // The key string is split again on every tick that fires.
                            string[] keys = _key.Split(' ');
                            foreach (var key in keys)
                            {
                                fireEvts(key, _role, null, this);
                            }
                        }
                    }
                }
                else
                {
                    fireEvts("end", _role, null, this);
                    _coProcess = null;
                    yield break;
                }

                // Only the AI timeout uses aiStamp. For example, _aiTime 3 ends the run after
                // about 3 seconds of game delta time.
                if (_aiTime > 0.0001f)
                {
                    if (aiStamp > 0)
                    {
                        //不使用真实时间计算
                        aiStamp -= Glb.rGameDTime;
                    }
                    else
                    {
                        fireEvts("end", _role, null, this);
                        _coProcess = null;
                        yield break;
                    }
                }

                yield return null;
            }
        }
    }
}
