/*
 * Runs a charged bow shot. While the skill holds `_keepAction`, each charge interval marks the
 * closest enemies in range with a look fx and adds to an arrow count, with mana drained per frame.
 * When charging ends, the end clip plays and its "da" event fires one "shoot" event per counted
 * arrow, cycling over the marked targets. `_lookDict` maps each marked role to its fx, and `endFx`
 * clears them in `stopAction`.
 */
using CommonCode;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace JalmeDex
{
    public class Game_RoleSkill_BowPressTrack : Game_RoleSkill_PressBase
    {
        [SerializeField]
        private float _firstDelay = .5f;

        [SerializeField]
        private RefGameObject _readyFxPfb;

        [SerializeField]
        private RefGameObject _lookFxPfb;

        [SerializeField]
        private int _arrowPerAdd = 1;

        /// <summary>
        /// Marked targets and their look fx; cleared at the start of each action and in `endFx`.
        /// </summary>
        private Dictionary<Game_Role, List<Game_Fx>> _lookDict = new Dictionary<Game_Role, List<Game_Fx>>();
        private Game_Fx _readyFx;

        
        private List<Game_Role> _targets;

        public override IEnumerator coAction(Game_Role target)
        {
            openInput();
            _lookDict.Clear();

            _keepAction = true;

            setSkillSpeed(_clipEnd);
            var pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime, true);
            var arrowMax = Ex.getPropInt(rRunData, eRoleSkillPropType.mul, true);
            // Charge time is split evenly over the arrow cap. For example, `pressTime` 2 with
            // `mul` 4 gives one tick every 0.5s.
            var pressInv = pressTime / arrowMax;
            var arrowNum = 0;
            // The charge timer starts at `_firstDelay`, so the first tick comes sooner. For
            // example, with a 0.8s interval and a 0.5 delay, the first mark comes after 0.3s at
            // base rate.
            var timeStamp = _firstDelay;

            _waitTime = 0f;
            var layer = Game_ExFunc.getOppositeLayerE(_role);
            var radius = Ex.getProp(rRunData, eRoleSkillPropType.atkDis, true) + _role.rMisc._colSize;
            var targetCount = 0;
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");

            if (_readyFxPfb.loaded)
            {
                var refFx = getRepFx(_readyFxPfb);
                _readyFx = Game_ExFunc.instFx(refFx.loaded, _role.getBonePos("atk", 0f), 1, null).GetComponent<Game_Fx>();
            }
            while (_keepAction)
            {
                if (isManaOk(Glb.rGameDTime) == false)
                {
                    break;
                }
                costMana(Glb.rGameDTime);

                yield return null;

                // `_chargeUpRate` speeds up charging; a rate of 0.5 advances both timers 1.5× per
                // frame.
                timeStamp += Glb.rGameDTime * (1f + _chargeUpRate);
                _waitTime += Glb.rGameDTime * (1f + _chargeUpRate);

                if (timeStamp >= pressInv)
                {
                    timeStamp = 0;
                    _targets = getRoles_closest(_role.rTrans.position, layer, radius);
                    
                    targetCount = _targets.Count;
                    if (targetCount < 1)
                    {
                        continue;
                    }
                    _role.faceTo(_targets[0].rTrans.position);

                    //为了把boss排在前面.
                    for (int i = 0; i < _targets.Count; i++)
                    {
                        if (_targets[i].rMisc._roleType != eRoleType.boss)
                        {
                            continue;
                        }
                        var origin = _targets[i];
                        _targets[i] = _targets[0];
                        _targets[0] = origin;
                        break;
                    }

                    for (int i = 0; i < _arrowPerAdd; i++)
                    {
                        // Starts at arrowNum, so marks rotate through the sorted list rather
                        // than always hitting the closest enemy.
                        var target0 = _targets[(arrowNum + i) % targetCount];
                        if (target0 == null || !target0.rIsAlive) continue;
                        if (_lookFxPfb.loaded == null) continue;
                        Game_Fx fx0 = Game_ExFunc.instFxHit(getRepFx(_lookFxPfb).loaded, target0, _role, target0.rTrans);
                        if (!_lookDict.ContainsKey(target0))
                            _lookDict.Add(target0, new List<Game_Fx> { fx0});
                        else
                            _lookDict[target0].Add(fx0);
                    }
                    arrowNum += _arrowPerAdd;
                    // Capped so the arrow count never exceeds `mul`, even when `_arrowPerAdd`
                    // overshoots.
                    arrowNum = arrowNum.min(arrowMax);
                }
                move(false);
            }
            if (_readyFx)
            {
                _readyFx.selfEnd();
            }

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            if (_clipEnd.isNotNull())
            {
                float aniTime = playAniWithEvts(_role, _clipEnd, target, (key) =>
                {
                    if (key == "da")
                    {
                        // Arrows are shared round-robin in dictionary order. For example, 5 arrows
                        // over two marked targets A and B go A, B, A, B, A.
                        var targets = _lookDict.ToList();
                        if (targets.Count == 0)
                            return;

                        for (int i = 0; i < arrowNum; i++)
                        {
                            fireEvts("shoot", _role, targets[i % targets.Count].Key, this);
                        }
                    }
                });
                yield return new WaitForSeconds(aniTime);
            }

            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            // Look fx are ended before the base stop, so marks go away on both a normal finish and
            // a cancel.
            endFx();
            base.stopAction(isCancel);
        }

        private void endFx()
        {
            if (_lookDict == null)
                return;
            if (_lookDict.Count > 0)
            {
                foreach (var fxList in _lookDict)
                {
                    foreach (var fx in fxList.Value)
                    {
                        if (fx)
                        {
                            fx.selfEnd();
                        }
                    }
                }
                _lookDict.Clear();
            }
        }
    }
}
