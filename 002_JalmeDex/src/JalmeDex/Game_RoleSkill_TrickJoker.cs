/*
 * Places a trap at the caster's feet during the start animation, after which the caster carries a
 * buff and a cell until the trap is gone or its duration runs out. coAction spends mana up front,
 * handles the animation events, adds the buff and hands the timed phase to coSprite before
 * resetting the cooldown; coSprite plays the end clip and removes the buff, cell and trap. On
 * cancel, stopAction performs that cleanup itself. moveTarget pulls a role through the caster and
 * drops it onto the trap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Game_RoleSkill_TrickJoker : Game_RoleSkill
    {
        [SerializeField] private string _clipStart;
        [SerializeField] private string _clipEnd;
        [SerializeField] private string _teleportBone;

        [SerializeField] private float _trapDuration = 0;//小丑陷阱持续时间

        [SerializeField] private RefGameObject _teleportEnterFxPfb;
        [SerializeField] private RefGameObject _trapPfb;
        [SerializeField] private RefGameObject _buffPfb;
        [SerializeField] private string _fireSpriteRun;
        [SerializeField] private string _fireSpriteEnd;
        [SerializeField] private string _fireSuction;

        /// <summary>
        /// Shared by coAction, coSprite, stopAction and moveTarget; Unity's boolean test on it
        /// becomes false once the trap object is destroyed.
        /// </summary>
        GameObject _trap;
        Game_Fx _teleportEnterFx;

        public override bool isActionSkill()
        {
            return true;
        }

        protected virtual void Update()
        {
            updateCd();
        }


        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none) return true;
            // -------------------
            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
                return true;
            }

            // -------------------
            if (isKeyDown)
            {
                // The AI target may be null; the action is started either way.
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                return _role.action(this, target);
            }

            return false;
        }

        void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Mana is spent before the animation, while the cooldown only resets after the buff
            // phase has been started.
            costMana();

            setSkillSpd();

            // invoke actionskill start event
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // start ani
            float dur = playAniWithEvts(_role, _clipStart, target, key =>
            {
                switch (key)
                {
                    case "ji_nianye":
                        {
                            _trap = GameObject.Instantiate(_trapPfb.loaded, _role.rTrans.position, Quaternion.identity);
                            // The trap is parented under the tile map root, and the same event key
                            // is then forwarded to the skill's event handlers.
                            _trap.transform.parent = Game_TileMap.rRootTrans;
                        }
                        fireEvts(key, _role, null, this);

                        break;
                    case "ji_heidong":
                        if (Ex.isNotNull(_fireSpriteRun))
                        {
                            fireEvts(_fireSpriteRun, _role, null, this);
                        }
                        break;
                }
            });

            yield return new WaitForSeconds(dur);

            _role.addBuff(_buffPfb.loaded, _role, this);

            // coSprite runs as its own coroutine, so coAction finishes right after starting it and
            // resetting the cooldown.
            StartCoroutine(coSprite());

            // 释放后CD
            cdReset();
        }
        IEnumerator coSprite()
        {
            float timeStame = 0;

            _role.addCell(this);

            //陷阱携带者 死亡，陷阱销毁
            while (_trap && timeStame < _trapDuration)
            {
                // Elapsed time follows the game's delta; with the default _trapDuration of 0 the
                // loop never waits and cleanup follows at once.
                timeStame += Glb.rGameDTime;

                yield return null;
            }

            if (Ex.isNotNull(_clipEnd))
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipEnd));
            }

            if (Ex.isNotNull(_fireSpriteEnd))
            {
                fireEvts(_fireSpriteEnd, _role, null, this);
            }

            _role.removeCell(this);
            _role.delBuff(_buffPfb.rResName);

            if (_trap)
            {
                _trap.gameObject.safeDestory();
            }
        }
        public override void stopAction(bool isCancel = false)
        {
            // Only a cancel undoes the cell, buff, trap and teleport effect here; on the normal
            // path coSprite removes the cell, buff and trap.
            if (isCancel)
            {
                _role.removeCell(this);
                _role.delBuff(_buffPfb.rResName);

                if (_trap)
                {
                    _trap.gameObject.safeDestory();
                }

                if (_teleportEnterFx)
                {
                    _teleportEnterFx.selfEnd();
                }
            }

            // invoke actionskill end event
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        void moveTarget(Game_Role target)
        {
            // The target is put in its hit-fly animation, frozen, made immune to damage, hidden
            // and has its AI switched off for the whole pull; all of these are restored when the
            // final drop lands.
            target.changeAni(target.getBaseAni(eAniTypeBase.hitFly), true, true);
            target.freeze(this, eRoleFreezeType.forceEx, true, this, false);
            target.rwIgnoreDamage = true;
            target.rwStealth = true;
            target.rAi.to(false);

            // Requires _trap to be set when called; the drop point is the trap's position and the
            // effect appears 3 units above it.
            Vector3 fallPos = _trap.transform.position;

            Vector3 outPos = fallPos + Vector3.up * 3;

            if (_teleportEnterFxPfb.loaded)
            {
                _teleportEnterFx = Game_ExFunc.instFx(_teleportEnterFxPfb.loaded, outPos, 1, null).GetComponent<Game_Fx>();
            }

            // The pull is chained: 0.5 s to the caster's _teleportBone, an instant jump to the
            // point above the trap, a 0.3 s pause after which the effect ends, then 0.5 s falling
            // onto the trap, about 1.3 s in all.
            target.transform.DOMove(_role.getBonePos(_teleportBone), 0.5f).SetEase(Ease.InCirc).OnComplete(() =>
            {
                if (Ex.isNotNull(_fireSuction))
                {
                    fireEvts(_fireSuction, _role, null, this);
                }

                target.rTrans.position = outPos;

                Ex.delayCallLite(0.3f, () =>
                {
                    if (_teleportEnterFx)
                    {
                        _teleportEnterFx.selfEnd();
                    }

                    target.transform.DOMove(fallPos, 0.5f).SetEase(Ease.OutCirc).OnComplete(() =>
                    {
                        target.rwIgnoreDamage = false;
                        target.rwStealth = false;

                        // The trap is only force-triggered on the target if it still exists when
                        // the fall completes.
                        if (_trap)
                        {
                            _trap.GetComponent<Game_ContentObj_Catcher>().forceTrigger(target);
                        }

                        target.rAi.to(true);
                        target.freeze(this, eRoleFreezeType.forceEx, false, this, false);
                    });
                });
            });
        }
    }
}
