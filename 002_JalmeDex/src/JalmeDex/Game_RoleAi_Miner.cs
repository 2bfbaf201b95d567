/*
 * Picks attack targets for an allied unit from a target list that every instance shares, so that
 * several such units spread over different enemies. Each TargetInfo entry pairs an enemy with a
 * count of the units that picked it. searchTarget_closest takes the valid enemy nearest the player
 * when _lockClosePlayer is set. Otherwise it prunes invalid entries, adds newly seen enemies, then
 * takes the least-picked entry, or the nearest one when _lockClosed is set. glbSearchTarget
 * searches only when the current target fails isValidTarget.
 */
using UnityEngine;
using System.Collections.Generic;
using CommonCode;
using Sirenix.OdinInspector;

namespace JalmeDex
{
    public class Game_RoleAi_Miner : Game_RoleAi_Ally
    {
        [Header("锁定离自己最近的敌人")]
        [SerializeField] bool _lockClosed = false;

        [Header("锁定离玩家最近的敌人")]
        [SerializeField] bool _lockClosePlayer = false;

        /// <summary>
        /// Entry chosen by the last list search, kept so that to(false) can decrement its _num.
        /// </summary>
        TargetInfo _curFindInfo;
        /// <summary>
        /// Static, so the list and its _num counts are shared by all instances; an entry stays
        /// until processRemoveNullObj finds its enemy invalid.
        /// </summary>
        static List<TargetInfo> _targetList = new List<TargetInfo>(30);

        new static IProduct create(object[] msg)
        {
            GameObject org = CommonCode.Ex.getVal<GameObject>(msg, 0);
            if (org == null) return null;

            return org.AddComponent<Game_RoleAi_Miner>();
        }

        public override void to(bool bActive)
        {
            enabled = bActive;
            if (bActive)
            {
                _target = null;
                startState(AI_State_Type.Idle);
            }
            else
            {
                if (_curState != null) _curState.Exit();
                _role.changeAni(string.Empty, true, true);

                // Hands back one pick on the last chosen entry, so the shared count drops when
                // this unit stops.
                if( _curFindInfo != null ) _curFindInfo._num--;
            }
            ignorePathBlock = true;
        }

        void processRemoveNullObj()
        {
            // Walks backwards so that RemoveAt does not shift entries still to be checked.
            for (int i = _targetList.Count - 1; i > -1; i--)
            {
                var info = _targetList[i];
                Game_Role target = info._target;
                if (!isValidTarget(target))
                {
                    _targetList.RemoveAt(i);
                    continue;
                }
            }
        }

        private bool isValidTarget(Game_Role target)
        {
            if (target == null) return false;
            if (!target.rIsAlive) return false;
            if (target.rwFakeKill) return false;
            if (target.rwStealth) return false;
            if (target.rwIgnoreDamage) return false;
            if (!defCheckCondition(target)) return false;

            return true;
        }

        public override Game_Role glbSearchTarget(bool searchEnemy = true)
        {
            if (isValidTarget(_target)) return _target;

            searchTarget_closest();
            return _target;
        }

        public override void searchTarget_closest()
        {
            if (_lockClosePlayer)
            {
                if( GameRolesManager.rwPlayer == null ) return;

                // Searches within 10000 units of the player, not of this unit; when no valid role
                // is found the old target is kept.
                var role = GameRolesManager.rwPlayer.rTrans.position.getRole_closest(GameRolesManager.rwPlayer.getOppositeLayerE(), 10000f, null, isValidTarget);
                if( role == null) return;
                if( _target == role) return;

                _target = role;
                return;
            }

            processRemoveNullObj();
            // Valid enemies on the opposite layer within 10000 units are added once each, because
            // Find skips roles already in the list.
            var checkRoles = _role.rTrans.position.getRoles_closest(_role.getOppositeLayerE(), 10000f);
            foreach (var checkRole in checkRoles)
            {
                if (!isValidTarget(checkRole)) continue;
                if (_targetList.Find(val => val._target == checkRole) != null) continue;

                _targetList.Add(new TargetInfo(checkRole));
            }

            if (_targetList.Count == 0) return;

            // The strict compare sends ties to the earlier entry, and an entry with 1000 or more
            // picks is never chosen. Example: counts 2, 0, 1 pick the second entry, stop early at
            // zero and raise its count to 1.
            int val = 1000;
            var newTarget = default(Game_Role);

            if (!_lockClosed)
            {
                foreach (var info in _targetList)
                {
                    if (info._num < val)
                    {
                        val = info._num;
                        newTarget = info._target;
                        _curFindInfo = info;

                        if (val == 0) break;
                    }
                }

                if (newTarget != null)
                {
                    _target = newTarget;
                    _curFindInfo._num++;
                }
            }
            else
            {
                // Takes the entry closest to this unit, and adds nothing to its pick count.
                var myPos = _role.rTrans.position;
                // Squared distances keep the order without a square root; with at least one entry
                // present, the first finite distance sets _curFindInfo.
                float bestDist = float.MaxValue;
                foreach (var info in _targetList)
                {
                    float dist = (info._target.rTrans.position - myPos).sqrMagnitude;
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        _curFindInfo = info;
                    }
                }
                _target = _curFindInfo._target;
            }
        }
    }
}
