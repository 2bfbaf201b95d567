/*
 * Creates portal summons around the caster when its cast animation reaches a keyed event, and
 * keeps at most a set number of them alive. `use` hands the skill to the role's action system,
 * which then runs `coAction`. That coroutine resets the cooldown, spends mana, plays the shout and
 * fires the "run" events. `generatedPortal` then places the portals and records them oldest-first
 * in `_portalList`, and "done" and "end" events follow. The same list is how the cap evicts the
 * oldest portal and how `OnDestroy` removes whatever portals remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_Season_SummonCast : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        string _clipName;

        [SerializeField]
        int _perPortalNum = 2;

        [SerializeField]
        int _portalMax = 10;

        [SerializeField]
        RefGameObject _portalPfb;

        [SerializeField]
        float _portalDisToCaster;

        [Header("-audio-")]
        [SerializeField]
        Game_RoleAudio _sndShout;

        /// <summary>
        /// Portals in spawn order, so First is always the oldest. Shared by the eviction cap and by
        /// `OnDestroy`.
        /// </summary>
        protected LinkedList<Game_Role> _portalList = new LinkedList<Game_Role>();

        //< 协程，在skill中维持协程的行为
        protected void Update()
        {
            updateCd();
        }

        //< 技能是否是手动可操作技能
        public override bool isActionSkill()
        { return true; }

        //< 检测技能是否能使用
        public override bool canUse()
        {
            //不是基础技能更随意一些
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            //特殊技能
            if (_role.rBaseSkill != this && Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;

            //检测冷却
            if (!isCdOK())
                return false;

            //法术不足
            if (!isManaOk())
                return false;

            return true;
        }

        //< 使用技能
        public override bool use(bool isKeyDown = true
            , params object[] msgData
            )
        {
            //附加的特殊技能
            if (getFormType() != eRoleSkill_FormType.none )
            {
                if (!_role.action(this))
                    return false;
            }

            //唯一的基本技能
            else
            {
                if (!_role.action(this))
                    return false;
            }

            return true;
        }

        //< 协程的方式持续技能，在few_time_skill中使用
        public override IEnumerator coAction(Game_Role target)
        {
            //重置技能cd
            cdReset();

            //消耗法术
            costMana();


            // Stays 0 when no clip is set. The coroutine then finishes in the same pass and no
            // portals are made, because spawning depends only on the clip's "ji_fang" event.
            float waitTime = 0;

            //音乐
            Ex.fmod_play(_sndShout, _role);

            //触发技能事件
            fireEvts("run", _role, target);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            
            //动作播放
            if (_clipName.isNotNull())
            {
                //生成传送门兵
                waitTime = playAniWithEvts(_role, _clipName, target
                    , delegate (string key) 
                    {
                        if (key.Equals("ji_fang"))
                            generatedPortal();
                    });
            }

            yield return new WaitForSeconds(waitTime);

            //触发技能事件
            fireEvts("done", _role, target);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");

            //完成技能
            stopAction();
        }

        //< 停止持续技能
        public override void stopAction(bool isCancel = false)
        {
            //触发技能事件
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        //< 放置传送门士兵
        void generatedPortal() 
        {
            Vector3 casterPos = _role.rTrans.position;
            // Starts as the caster's facing. The second and later portals turn this vector by
            // `rotateY(-180)` from the previous attempt's value, so the turns add up.
            Vector3 dis = _role.rwDir;

            for (int i = 0; i < _perPortalNum; i++)
            {
                if (i != 0)
                    dis = dis.rotateY(-180);

                // For example, with the caster at the origin, a facing of (0,0,1) and a distance
                // of 3, the first portal goes to (0,0,3) and is then snapped onto the terrain.
                Vector3 generatePos = casterPos + dis * _portalDisToCaster;
                generatePos = generatePos.fitOnTerrain();

                if (Ex.isBlocked(Game_TileMap.getStandGrid(generatePos)))
                {
                    // When the spot is blocked, the code asks for a reachable position between the
                    // caster and the target spot and snaps that onto the terrain as well.
                    generatePos = Game_ExFunc.findMovePos(casterPos, generatePos, 1);
                    generatePos = generatePos.fitOnTerrain();
                }

                // If the fallback spot is blocked too, this attempt is dropped and the count still
                // moves on.
                if (Ex.isBlocked(Game_TileMap.getStandGrid(generatePos)))
                {
                    continue;
                }

                if (_portalList.First != null)
                {
                    // With `_portalMax` at 10 and ten portals alive, the oldest is taken off the
                    // list and deleted before the eleventh is made.
                    if (_portalList.Count >= _portalMax)
                    {
                        var front = _portalList.First.Value;
                        _portalList.RemoveFirst();

                        if (front != null)
                            front.del();
                    }
                }

                var portalRole = Game_ExFunc.generateSpeicalSummon(_portalPfb.loaded, generatePos, _role, this, eRoleType.portal);
                portalRole.addCell(this);

                _portalList.AddLast(portalRole);

                portalRole.rTrans.position = generatePos;

                // Runs when the portal finishes initialising. AI is switched off, its collider and
                // role checks are disabled and it is hidden by stealth. After a delay of 1, its AI
                // is switched back on.
                portalRole._evtInit += delegate ()
                {
                    if (portalRole.rAi != null)
                    {
                        portalRole.rAi.exInit(this);
                        portalRole.rAi.to(false);
                    }

                    portalRole.rMisc._col.enabled = false;
                    portalRole.rMisc._isCheckRole = false;
                    portalRole.rwStealth = true;

                    this.delayCall(1, delegate ()
                    {
                        if (portalRole.rAi != null)
                        {
                            portalRole.rAi.to(true);
                        }
                    });
                };
            }
        }

        //< 销毁
        void OnDestroy()
        {
            // Deletes every recorded portal still present, so portals do not outlive the skill
            // component.
            foreach (var role in _portalList)
            {
                if (role)
                    role.del();
            }
        }
    }
}
