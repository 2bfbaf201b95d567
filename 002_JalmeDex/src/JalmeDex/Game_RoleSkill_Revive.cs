/*
 * A death-triggered revive that a message can cancel. use clears freezes, marks the role as
 * fake-killed, notifies _fakeKillMsgKey and runs coRevive directly on this component. coRevive
 * strips buffs, stops the role's current action, switches off AI and collision, frees the grid
 * cell and knocks the role back. It then waits _waitingTime seconds. If onMsg receives
 * _notReviveMsgKey meanwhile, the wait ends and the role is killed. Otherwise the role rises with
 * restored hp and AI back on. Start registers the skill with the summoner, and OnDestroy
 * unregisters it and removes the waiting effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_Revive : Game_RoleSkill
    {
        #region define

        [SerializeField] private string _clipName;

        [SerializeField]
        private string _clipXhName;
        
        [SerializeField]
        private RefGameObject _fxWaitRise;
        
        [SerializeField]
        private RefGameObject _fxRise;
        
        [SerializeField]
        private RefGameObject _fxRiseFail;

        [SerializeField]
        private float _riseHpRate = 1.0f;

        [SerializeField]
        private float _waitingTime = 3.0f;//s

        [SerializeField, Header("------")]
        protected string _fakeKillMsgKey;

        [SerializeField]
        protected string _notReviveMsgKey;

        [SerializeField]
        private bool _onlyClearDebuff;
        #endregion

        UnityEngine.Vector3 _hitVec;

        /// <summary>
        /// Waiting effect instance. It is destroyed when the wait ends or when this component is
        /// destroyed.
        /// </summary>
        private GameObject _waitRiseFx;

        private GameObject _riseFx;

        /// <summary>
        /// canUse returns this flag. Start sets it true and onMsg sets it false; nothing else in
        /// this class changes it.
        /// </summary>
        private bool _isRevive = true;
        
        protected void Update()
        {
            updateCd();
        }


        #region interface

        public override bool canUse()
        {
            if (!isCdOK())
                return false;

            if (!isManaOk())
            {
                return false;
            }

            return _isRevive;
        }

        public override bool isDeadTriggerSkill()
        {
            return true;
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            _role.clearFreeze();
            _role.rwFakeKill = true;
            _role.notify(_fakeKillMsgKey);
            _hitVec = msgData.getVal(0, Vector3.up);
            // The coroutine is not run through role.action, so coRevive calls actionStop itself.
            StartCoroutine(coRevive(null));
            return true;
        }

        private void Start()
        {
            _isRevive = true;
            // Registers with the summoner, if any; OnDestroy removes it.
            if (_role.rwSummoner != null)
                _role.rwSummoner.addCell(this);
            
        }

        public IEnumerator coRevive(Game_Role target)
        {
            if (_onlyClearDebuff)
            {
                _role.delBuffByTag("debuff");
            }
            else
            {
                _role.clearBuffs();

            }
            cdReset();
            costMana();

            // The role's current action stops and its AI is switched off while it lies fake-dead.
            // The AI comes back only on the success path.
            _role.actionStop();
            if (_role.rAi != null)
            {
                _role.rAi.to(false);
            }

            _role.rMisc._col.enabled = false;
            _role.rMisc._isCheckRole = false;

            Game_TileMap_Grid grid = Game_TileMap.getStandGrid(_role.rTrans.position);
            if (grid != null && grid.rwObj == _role)
            {
                grid.rwObj = null;
            }

            _role.rwStealth = true;
            yield return null;
            
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            Vector3 flyingVec = _hitVec;
            flyingVec.y = 0;
            flyingVec.Normalize();
            flyingVec.z *= Vals.Inst._deadFlyVec.z;
            flyingVec.y = Vals.Inst._deadFlyVec.y;
        
            _role.freeze(this,eRoleFreezeType.fly,true,flyingVec,Vals.Inst._deadFlyVec.x,-1f,false);
            
            // fake dead, waiting for revive
            var timeStamp = _waitingTime;
            
            TrackEntry  te;
            // The clip and the loop clip are both required: the first plays once, then its
            // Complete handler switches to the looping clip.
            if (_clipName.isNotNull()&&_clipXhName.isNotNull())
            {
                te = _role.changeAni(_clipName, false);
                if (te != null)
                    te.Complete += (e) =>
                    {
                        _role.changeAni(_clipXhName, true);
                    };
            }
            
            if (_fxWaitRise.loaded)
            {
                _waitRiseFx = GameObject.Instantiate(_fxWaitRise.loaded, _role.rTrans.position,
                    Quaternion.identity);
            }

            // Example: _waitingTime 3 with 0.02 s frames is about 150 frames. The >= 0 test allows
            // one more frame at zero. Clearing _isRevive ends the wait early.
            while (timeStamp >= 0 && _isRevive)
            {
                timeStamp -= Glb.rGameDTime;
                yield return null;
            }

            // The fake-kill flag is cleared before both outcomes, so it is already false when kill
            // runs on the failure path.
            _role.rwFakeKill = false;
            fireEvts("revive", _role, null, this);



            if (_waitRiseFx != null)
            {
                Ex_GameObject.safeDestory(_waitRiseFx);
            }


            if (!_isRevive)
            {
                // Failure path: the fail effect spawns, stopAction turns collision back on, and
                // the role is killed. The hp restore is skipped and the AI stays off.
                GameObject.Instantiate(_fxRiseFail.loaded, _role.rTrans.position, Quaternion.identity);
                stopAction(false);
                _role.kill(Vector3.up, eKillType.normal);
                yield break;
            }
            
            
            if (_fxRise.loaded)
            {
                _riseFx =  GameObject.Instantiate(_fxRise.loaded, _role.rTrans.position, Quaternion.identity);
                
            }
            te = _role.changeAni(_role.getBaseAni(eAniTypeBase.rise));
			
            yield return new WaitForSeconds(te.Animation.Duration);
            
            // recover hp
            float mHp = Ex.getProp(_role.getFData(false), eRolePropType.hp, _role);
            // Hp is set to max hp times the rate. Example: 300 at 1.0 restores 300, shown as
            // "+300".
            Ex.setProp(_role.getFData(false), eRolePropType.rtHp, mHp * _riseHpRate, false);
            string valStr = (mHp * _riseHpRate).ToString("+#0;-#0");
            Game_ExFunc.popRiseMsgHitHpRestore(valStr, _role.rHitPos, Vals.Inst._colorAddHp, Vector3.zero, _role);
            callBuffsOnHit(_role, null);

            _role.rwStealth = false;
            _role.rwIsKilled = false;
            if (_role.rAi != null)
            {
                _role.rAi.to(true);
            }

            // Takes the cell back only if it is still free.
            if (grid != null && grid.rwObj == null)
            {
                grid.rwObj = _role;
            }

            stopAction(false);
        }

        /// <summary>
        /// Turns collision back on. The fake-kill flag is not touched here, because coRevive has
        /// already cleared it.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");

            _role.rMisc._col.enabled = true;
            _role.rMisc._isCheckRole = true;
        }
        #endregion

        /// <summary>
        /// Clears the fake-kill flag, unregisters from the summoner and removes any waiting effect
        /// left by an interrupted revive.
        /// </summary>
        private void OnDestroy()
        {
            if (_role != null)
            {
                _role.rwFakeKill = false;
            }

            if (_role != null && _role.rwSummoner != null)
            {
                _role.rwSummoner.removeCell(this);
            }

            if (_waitRiseFx != null)
            {
                Ex_GameObject.safeDestory(_waitRiseFx);
            }
        }
        
        /// <summary>
        /// Reads the first argument as the key, defaulting to "msg_generic". Only an exact match
        /// with _notReviveMsgKey clears _isRevive, which ends the wait and makes the role die. The
        /// method returns null in every case.
        /// </summary>
        public override System.Object onMsg(params System.Object[] rawData)
        {
            string key = rawData.getVal<string>(0, "msg_generic");
            if (!key.Equals(_notReviveMsgKey))
            {
                return null;
            }

            _isRevive = false;
            
            return null;
        }
    }
}
