/*
 * Repeatedly buffs this role's own summons of a chosen role type. Start launches a loop only if a
 * buff prefab is set. Every _timeInv seconds the loop walks the role's team and adds the buff to
 * each living summon whose summoner is this role and whose type matches _roleType. Summons of
 * other team members are skipped, so each summoner's aura reaches only its own summons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using FLOAT = System.Single;
using BOOL = System.Boolean;
using INT = System.Int32;

namespace JalmeDex
{
    //--------------------------------------------
    //烈火狼-烈火精灵-召唤物被动技能，分裂果实-普通果实，每秒会
    public class Game_RoleSkill_TotemAndTrapAffect : Game_RoleSkill
    {
        //------
        [SerializeField]
        private eRoleType _roleType = eRoleType.totem;
        [SerializeField]
        private RefGameObject _buffPfb = null;
        [SerializeField]
        private FLOAT _timeInv = 1f;
        //--------
        //--------------------------------------------
        public override Boolean canUse()
        {
            return true;
        }

        //--------------------------------------------
        public override Boolean isActionSkill()
        {
            return false;
        }

        //--------------------------------------------
        public override Boolean use(Boolean isKeyDown = true, params System.Object[] msgData)
        {
            return true;
        }

        //--------------------------------------------
        private void Start()
        {
            // Without a buff prefab the loop is never started.
            if (_buffPfb.loaded == null)
            {
                return;
            }
            //
            StartCoroutine(coBuffAffect());
        }

        //--------------------------------------------
        private IEnumerator coBuffAffect()
        {
            // The team set is fetched once and walked again on each pass. The loop never exits on
            // its own and runs until the coroutine is stopped along with its component or object.
            HashSet<Game_Role> selfTeam = _role.getSelfTeam();
            //
            while (true)
            {
                foreach (Game_Role oneTotem in selfTeam)
                {
                    if(oneTotem == null)
                    {
                        continue;
                    }
                    //
                    if (oneTotem.rIsAlive == false)
                    {
                        continue;
                    }
                    //排除自己
                    if (oneTotem == _role)
                    {
                        continue;
                    }
                    //
                    if(oneTotem.rwSummoner == null)
                    {
                        continue;
                    }
                    //隔离其他召唤着的召唤物，类似烈火狼在场时，联火牧师的召唤火个体，只受烈火狼光环加成
                    if (oneTotem.rwSummoner != _role)
                    {
                        continue;
                    }
                    //只处理图腾类召唤物
                    if(oneTotem.rMisc._roleType != _roleType)
                    {
                        continue;
                    }
                    //
                    oneTotem.addBuff(_buffPfb.loaded, _role, this);
                    continue;
                }
                //
                yield return new WaitForSeconds(_timeInv);
            }
        }
    }
}
