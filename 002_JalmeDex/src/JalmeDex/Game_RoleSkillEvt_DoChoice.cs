/*
 * Runs an ordered-hit puzzle over the skill's summons: the player must strike them in sequence.
 * fire gathers the summons, registers this component on each one, resets them with recovery and
 * restarts coAction. onMsg handles player attacks. Hitting the summon at _order activates it and
 * advances the order, while any other hit resets everything. coAction prompts the current summon
 * at each wave interval until all are active. It then opens a window where the summons can be
 * damaged, and recovers afterwards. While coAction exists, Update flags teammates for revival, and
 * recovery revives them.
 */
using Spine;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_DoChoice : Game_RoleSkillEvt
    {
        [Header("------")]
        [SerializeField] private float _waveInv = 5;
        [SerializeField] private float _canHitTime = 10;

        [SerializeField] private string _normalAni;
        [SerializeField] private string _activeAni;

        [SerializeField] private RefGameObject _normalFxPfb;
        [SerializeField] private RefGameObject _activeFxPfb;
        [SerializeField] private RefGameObject _buffPfb;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndShout;
        [SerializeField] private Game_RoleAudio _sndRecovery;

        /// <summary>
        /// This list is pruned of dead or destroyed summons each time maxNum is read.
        /// </summary>
        private List<Game_Role> _summonList = new List<Game_Role>(3);
        private Dictionary<Game_Role,Game_Fx> _normalFxList = new Dictionary<Game_Role,Game_Fx>();
        private Dictionary<Game_Role,Game_Fx> _activeFxList = new Dictionary<Game_Role,Game_Fx>();
        private System.Collections.IEnumerator _coAction;

        private int _order;
        private int _activeNum;

        private Game_Role _role;
        private Game_RoleSkill _skill;

        private int _timeFrameCount = -1;

        /// <summary>
        /// Reading this property removes null or dead summons as a side effect, so the count can
        /// drop between checks; that is why the loops re-check it repeatedly.
        /// </summary>
        private int maxNum { get 
            {
                for (int i = _summonList.Count - 1; i >= 0; i--)
                {
                    if (_summonList[i] == null || !_summonList[i].rIsAlive)
                        _summonList.RemoveAt(i);
                }
                return _summonList.Count;
            } }
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;

            // The enumerator is created once and reused. Starting it again after StopCoroutine
            // resumes from its last yield, not from the top.
            _coAction = coAction();
        }

        /// <summary>
        /// Effects spawned for summons are owned here and destroyed along with this component.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var item in _normalFxList)
            {
                if(item.Value)
                    Ex_GameObject.safeDestory(item.Value.gameObject);
            }

            foreach (var item in _activeFxList)
            {
                if(item.Value)
                    Ex_GameObject.safeDestory(item.Value.gameObject);
            }
        }

        System.Collections.IEnumerator coAction()
        {
            while (true)
            {
                var timeLeft = 0f;
                while (_activeNum < maxNum)
                {
                    // The order wraps to the first summon when it runs past the list, which can
                    // shrink.
                    if (_order >= maxNum)
                        _order = 0;
                    if (_activeNum < maxNum)
                        _summonList[_order].action(_summonList[_order].rRtSkills[1]);
                    timeLeft = 0f;
                    while (timeLeft < _waveInv)
                    {
                        if (_activeNum >= maxNum)
                            break;
                        // Time is counted per frame in game delta time rather than with
                        // WaitForSeconds, so the wait ends early once all summons are active.
                        timeLeft += Glb.rGameDTime;
                        yield return null;
                    }
                }

                timeLeft = 0f;
                yield return new WaitForSeconds(1.0f);
                // In the hit window, summons lose damage immunity and stealth and switch skin and
                // stand animation. The puzzle buff and both effects are also removed.
                foreach (var summon in _summonList)
                {
                    summon.rwIgnoreDamage = false;
                    summon.rwStealth = false;
                    summon.rAni.Skeleton.SetSkin("3");
                    summon.rAniComp._stand[0] = "huxi3";
                    summon.changeAni(summon.getBaseAni(eAniTypeBase.stand), true, true);
                    summon.delBuff(_buffPfb.rResName);
                    if(_normalFxList.TryGetValue(summon, out var fx1))
                        fx1.gameObject.to(false);
                    if(_activeFxList.TryGetValue(summon, out var fx2))
                        fx2.gameObject.to(false);
                }
                while (timeLeft < _canHitTime)
                {
                    timeLeft += Glb.rGameDTime;
                    yield return null;
                }
                recovery();
                yield return new WaitForSeconds(2.0f);
            }
        }

        /// <summary>
        /// An activated summon is immune and stealthed with its AI off while _activeAni plays. The
        /// animation event swaps skin and stand animation, and the end event turns AI back on.
        /// Effects are kept per role and reused instead of being spawned again.
        /// </summary>
        void activate(Game_Role role) 
        {
            role.rAi.to(false);
            role.rwIgnoreDamage = true;
            role.rwStealth = true;
            var ent = role.changeAni(_activeAni);
            ent.Event += (t, e) =>
            {
                role.rAni.Skeleton.SetSkin("2");
                role.rAniComp._stand[0] = "huxi2";
            };
            ent.End += (e) =>
            {
                role.rAi.to(true);
            };
            if (_activeFxPfb.loaded)
            {
                if (_activeFxList.TryGetValue(role, out var fx))
                    fx.gameObject.to(true);
                else
                    _activeFxList.Add(role, Game_ExFunc.instFx(_activeFxPfb.loaded, role.rTrans.position).GetComponent<Game_Fx>());
            }

            if (_normalFxList.TryGetValue(role, out var fx1))
                fx1.gameObject.to(false);
        }

        void recovery()
        {
            // Range with ints excludes the upper bound, so three summons give a starting index
            // from 0 to 2.
            _order = UnityEngine.Random.Range(0, maxNum);
            _activeNum = 0;
            foreach (var summon in _summonList)
            {
                // Living summons play _normalAni while immune and stealthed. They get the puzzle
                // buff again, show the normal effect and hide the active one. The animation end
                // restores damage, visibility and AI.
                if (summon.rIsAlive)
                {
                    summon.rAi.to(false);
                    summon.rwIgnoreDamage = true;
                    summon.rwStealth = true;
                    var ent = summon.changeAni(_normalAni);
                    ent.Event += (t, e) =>
                    {
                        summon.rAni.Skeleton.SetSkin("1");
                        summon.rAniComp._stand[0] = "huxi";
                    };
                    ent.End += (e) =>
                    {
                        summon.rAni.Skeleton.SetSkin("1");
                        summon.rAniComp._stand[0] = "huxi";
                        summon.rwIgnoreDamage = false;
                        summon.rwStealth = false;
                        summon.rAi.to(true);
                    };
                    summon.addBuff(_buffPfb.loaded, _role, _skill, 0, 0, true);
                    if (_normalFxPfb.loaded)
                    {
                        if (_normalFxList.TryGetValue(summon, out var fx1))
                            fx1.gameObject.to(true);
                        else
                            _normalFxList.Add(summon, Game_ExFunc.instFx(_normalFxPfb.loaded, summon.rTrans.position).GetComponent<Game_Fx>());
                    }

                    if (_activeFxList.TryGetValue(summon, out var fx2))
                        fx2.gameObject.to(false);
                }
            }
        
            //复活
            foreach (var role in Game_ExFunc.getSelfTeam(_role))
            {
                // The owner's own summons are never revived here.
                if(role.rwSummoner == _role)
                    continue;
                // Only fallen teammates flagged with _isRevive are revived; Update sets that flag
                // every frame.
                if (!role.rIsAlive && role.rMisc._isRevive)
                    role.revive(Game_ExFunc.getSelfLayerE(_role), 1);
            }
        }
        public override object onMsg(params object[] rawData)
        {
            var msg = CommonCode.Ex.getVal<string>(rawData, 0, "");
            if (msg.Equals("msg_on_atk"))
            {
                var casterLayer = CommonCode.Ex.getVal<Game_Role>(rawData, 1);
                // Only attacks made by the level's player role count; hits on immune roles are
                // ignored.
                if (casterLayer != Game_Level.rwInst.rPlayer)
                    return null;
                var target = CommonCode.Ex.getVal<Game_Role>(rawData, 2);
                if (target.rwIgnoreDamage)
                    return null;
                var num = _summonList.IndexOf(target);
                if (_activeNum >= maxNum)
                    return null;

                // For example, with _order 1, hitting summon 1 moves the order to 2 and the active
                // count to 1. Hitting summon 0, or a second hit within the same frame, resets the
                // puzzle instead.
                if (num == _order && _timeFrameCount != Time.frameCount)
                {
                    _order += 1;
                    _activeNum += 1;

                    // The order wraps only while more activations are still needed.
                    if (_activeNum < maxNum && _order >= maxNum)
                        _order = 0;
                    // The player's locked target is cleared, so it does not stay on the summon
                    // that just became immune.
                    casterLayer.rAi.rwLockTarget = null;
                    activate(target);
                }
                else
                {
                    recovery();
                    if(_coAction != null)
                        StopCoroutine(_coAction);
                    StartCoroutine(_coAction);
                }
                // The frame is recorded so that a second hit in the same frame is treated as a
                // wrong hit.
                _timeFrameCount = Time.frameCount;
            }
            return null;
        }
        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The list is rebuilt from the skill's current summons, and each one is given this
            // component so its messages reach onMsg.
            _summonList.Clear();
            foreach (var item in _skill.rSummonRoleList)
            {
                item.addCell(this);
                _summonList.Add(item);
            }
            recovery();
            if(_coAction != null)
                StopCoroutine(_coAction);
            StartCoroutine(_coAction);

        }

        private void Update()
        {
            if (_coAction == null)
                return;
            //触发复活
            foreach (var item in Game_ExFunc.getSelfTeam(_role))
            {
                // The owner and its summons are excluded; every other teammate is flagged for
                // revival.
                if (item == _role || item.rwSummoner == _role)
                    continue;
                item.rMisc._isRevive = true;
            }
        }
    }
}
