/*
 * Cycles the caster through a list of stand animations, one step per use. For the step reached, it
 * plays a trigger clip whose Spine events replace a buff on every living opponent with one at that
 * step's overlap level. use starts coWait and restarts it if one is already running, so each use
 * restarts the hold. After _duration of game time the buff is removed and the stand returns to the
 * first entry. _targetList keeps the team that received the buff, so delBuff removes it from those
 * same roles.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine;
using UnityEngine;

#endregion

namespace JalmeDex
{
    public class Game_RoleSkill_CurseEye : Game_RoleSkill
    {
        [SerializeField]
        private float _duration = 10;

        [Header("------")]
        [SerializeField]
        private RefGameObject _buffPfb;

        [SerializeField]
        private string[] _triggerAnis;

        [SerializeField]
        private string[] _changeStandAnis;

        private IEnumerator _coWait;

        private HashSet<Game_Role> _targetList;

        public override bool canUse()
        {
            return true;
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (_role == null || !_role.rIsAlive)
            {
                return false;
            }

            // On the last stand entry, use reports success but leaves the running hold and buff
            // untouched.
            if (_role.getBaseAni(eAniTypeBase.stand) == _changeStandAnis[_changeStandAnis.Length - 1])
            {
                return true;
            }

            if (_coWait != null)
            {
                StopCoroutine(_coWait);
            }

            StartCoroutine(_coWait = coWait());
            return true;
        }

        private IEnumerator coWait()
        {
            string curStand = _role.getBaseAni(eAniTypeBase.stand);
            // Example: with stands a, b, c, a stand of a gives 1 and b gives 2. A stand not in the
            // list leaves the index at 0.
            int newIndex = 0;
            for (int i = 0; i < _changeStandAnis.Length; ++i)
            {
                string ani = _changeStandAnis[i];
                if (curStand == ani)
                {
                    if (i + 1 == _changeStandAnis.Length)
                    {
                        newIndex = 0;
                        break;
                    }

                    newIndex = i + 1;
                    break;
                }
            }

            curStand = _changeStandAnis[newIndex];
            _role.rAniComp._stand[0] = curStand;

            float spineDur = 0;
            // _triggerAnis is indexed alongside _changeStandAnis, so it must be at least as long.
            if(CommonCode.Ex.isNotNull(_triggerAnis[newIndex])) 
            {
                var entry = _role.changeAni(_triggerAnis[newIndex], false, true);
                entry.TimeScale = 2f;
                spineDur =entry. Animation.Duration / entry.TimeScale;
                // Each event name is split on '#'. The first part is fired with the whole array,
                // and the buff is swapped for the new level.
                entry.Event += ( t,  e) =>
                    {
                        string[] ss = e.Data.Name.Split('#');
                        fireEvts(ss[0], _role, null, this, ss);
                        delBuff();
                        addBuff(newIndex);
                    };

                yield return new WaitForSeconds(spineDur);
            }
            float timeLeft = 0f;
            while (timeLeft < _duration)
            {
                // Counts rGameDTime, so the hold follows game time rather than real time.
                timeLeft += CommonCode.Glb.rGameDTime;
                yield return null;
            }

            // The buff is removed before the alive check, so opponents lose it even if the caster
            // has died.
            delBuff();
            if (_role == null || !_role.rIsAlive)
            {
                yield break;
            }

            _role.rAniComp._stand[0] = _changeStandAnis[0];
            _role.changeAni(_role.getBaseAni(eAniTypeBase.stand), true, true);
        }

        private void addBuff(int overLapLv)
        {
            // Replaces the stored team on every call, so delBuff acts on the roles most recently
            // buffed.
            _targetList = Game_ExFunc.getOppositeTeam(_role);
            foreach (Game_Role target in _targetList)
            {
                if (target == null)
                {
                    continue;
                }

                if (!target.rIsAlive)
                {
                    continue;
                }

                target.addBuff(_buffPfb.loaded, _role, this, 0, 0f, true, false, overLapLv);
            }
        }

        private void delBuff()
        {
            if (_targetList == null)
            {
                return;
            }

            foreach (Game_Role target in _targetList)
            {
                if (target == null)
                {
                    continue;
                }

                if (!target.rIsAlive)
                {
                    continue;
                }

                target.delBuff(_buffPfb.rResName);
            }
        }
    }
}
