/*
 * Fires a tongue-like chain from a bone, catches a role, and reels it back. use hands the skill to
 * the role's action system, which runs coAction: it charges mana and cooldown, shows aiming hints
 * through coMakeHint while the start clip plays, then shootChain moves the hook outward until
 * catchTarget grabs the target or the flight time ends. The pull clip's "ji_fashe" event starts
 * backChain, and once the hook is home targetFall drops a caught target to the ground and
 * unfreezes it. Update keeps the line anchored to the bone and drags a caught target along with
 * the hook each frame. stopAction and OnDestroy kill tweens and remove hints and the line.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_ChainByTongue : Game_RoleSkill
    {
        [SerializeField] string _clipStart;
        [SerializeField] string _clipwait;
        [SerializeField] string _clipPull;
        [SerializeField] string _boneName;
        [SerializeField] float _chainFlySpd;
        [SerializeField] float _chainBackSpd;
        [SerializeField] float _targetFallSpd;
        [SerializeField] RefGameObject _chainPfb;
        [SerializeField] RefGameObject _hintPfb;
        [SerializeField] RefGameObject _hint2Pfb;
        [SerializeField] float _timeChangeHint;
            
        /// <summary>
        /// Line whose point 0 follows the bone and point 1 the hook; the hook is its first child.
        /// </summary>
        LineRenderer _chainFx;
        Tweener _tweener;
        /// <summary>
        /// Polled by coAction to wait for the outgoing and returning tweens.
        /// </summary>
        bool _finishFly;
        bool _finishBack;
        /// <summary>
        /// Set only when catchTarget succeeds; non-null means the hook is carrying a role.
        /// </summary>
        Game_Role _target;
        GameObject _hint1;
		GameObject _hint2;
		IEnumerator _coMakeHint;
        Transform _hookTrans;
        Vector3 _offset;

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// updateCd runs every frame, even when idle. While a line exists, the hook's position is
        /// read back and re-applied so its facing and sprite flip track the moving bone, and a
        /// caught target is held 1.5 units past the hook along the bone-to-hook direction.
        /// </summary>
        protected void Update()
		{
			updateCd();

            if (_role!=null && _chainFx!=null)
            {
                var bonePos = _role.getBonePos(_boneName);
                _chainFx.SetPosition(0,bonePos);
                if (_hookTrans != null)
                {
                    var curPos = _hookTrans.position;
                    var curDir = curPos - bonePos;
                    setHookTrans(curPos,curDir.normalized);
                    setTongueFxPos(_target!=null,curPos,curDir.normalized);

                    if (_target!=null)
                    {
                        _target.rTrans.position = curPos + curDir.normalized*1.5f;
                    }

                }
            }
		}

        /// <summary>
        /// Form-type skills skip every check; otherwise a disableActionSkill property above 0.5
        /// blocks use, then cooldown and mana must both pass.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType()!=eRoleSkill_FormType.none)
            {
                return true;
            }
            
            if (Ex.getProp(_role.getFData(),eRolePropType.disableActionSkill,_role)>0.5f)
            {
                return false;
            }

            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
            {
                return false;
            }

            return true;
        }

        public override bool use(bool isKeyDown=true,params object[] msgData)
        {
            if (getFormType()!=eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
            }
            else
            {
                if (!isKeyDown)
                {
                    return false;
                }

                // The key path always targets the level's current player; with no player the skill
                // does not fire.
                Game_Role target = Game_Level.rwInst.rPlayer;

                if (target==null)
                {
                    return false;
                }

                if (!_role.action(this,target))
                {
                    return false;
                }
            }

            return  true;
		}

        /// <summary>
        /// Skill duration is rebuilt from the start and pull clips only; the wait clip is not
        /// counted.
        /// </summary>
        void setSkillSpd()
        {
            resetSkillDuration();

            addAniDurInSkillDur(_role,_clipStart);
            addAniDurInSkillDur(_role,_clipPull);    

            calculateSkillSpd();      
        }

        /// <summary>
        /// Mana and cooldown are charged before any animation, and no path in stopAction gives them
        /// back.
        /// </summary>
        public override System.Collections.IEnumerator coAction(Game_Role target)
        {
			costMana();

            cdReset(true);
            setSkillSpd();

            // Cleared so Update and the closing fall only see a role caught in this cast.
            _target = null;
            
            _role.faceTo(target);

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt",_role,target,this,"run");


            _finishFly = false;

			// Hints run alongside the start clip and are removed just before the chain is shot.
			StartCoroutine(_coMakeHint = coMakeHint(target));

            var processTime = playAniWithEvts(_role,_clipStart,target,key=>{
            });


            yield return new WaitForSeconds(processTime);

			stopHint();

            shootChain(target);

            // shootChain sets _finishFly at once when the target is missing or dead; otherwise the
            // wait clip loops until the hook catches or its flight time ends.
            if (!_finishFly)
            {
                _role.changeAni(_clipwait,true);
                while (!_finishFly)
                {
                    yield return null;
                }
            }

            _finishBack = false;

            // backChain starts only when the pull clip raises its "ji_fashe" event, and the loop
            // below waits for the tween it starts.
            processTime = playAniWithEvts(_role,_clipPull,target,key=>{
                if (key.Equals("ji_fashe"))
                {
                    backChain();
                }
            });

            while (!_finishBack)
            {
                yield return null;
            }

            // Only a living caught role is dropped here; the following stopAction(false) then just
            // removes the line and fires "end".
            if (_target != null && _target.rIsAlive)
            {
                targetFall();
            }

            stopAction(false);
            
        }

        /// <summary>
        /// A cancel ends the fly wait, removes hints, kills any running tween and hands the target
        /// to stopActionForTarget; both paths destroy the line and fire "end". _chainFx is
        /// destroyed but not set to null, so Update's null check depends on Unity reporting
        /// destroyed objects as null.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            if (isCancel)
            {
                _finishFly = true;
				stopHint();

                if (_tweener!=null)
                {
                    _tweener.Kill();
                    _tweener  = null;
                }

                stopActionForTarget();
            }

            if (_chainFx!=null)
            {
                _chainFx.gameObject.safeDestory();
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt",_role,null,this,"end");
        }

        /// <summary>
        /// Repeats the cancel cleanup without firing events, so a destroyed skill still lets go of
        /// a caught role.
        /// </summary>
        void OnDestroy()
        {
            _finishFly = true;
            stopHint();

            if (_tweener!=null)
            {
                _tweener.Kill();
                _tweener  = null;
            }

            stopActionForTarget();

            if (_chainFx!=null)
            {
                _chainFx.gameObject.safeDestory();
            }
        }

        /// <summary>
        /// Lands _target on the terrain below it, or, if that spot is not a valid stand position,
        /// where the line from the role toward it is blocked. Drops over 0.5 units tween with
        /// InQuint over height / _targetFallSpd seconds, e.g. 3 units at speed 6 take 0.5 s;
        /// smaller drops snap into place. The forceEx freeze set by catchTarget is lifted only once
        /// the role lands.
        /// </summary>
        void targetFall()
        {
            var endPos = _target.rTrans.position.fitOnTerrain();
            if (!Game_ExFunc.checkStandPosValid(endPos))
            {
                endPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position,endPos).fitOnTerrain();
            }
            var fallHeight = _target.rTrans.position.y - endPos.y;
            if (fallHeight>0.5f)
            {
                _target.rTrans.DOMove(endPos,fallHeight/_targetFallSpd)
                .SetEase(Ease.InQuint)
                .OnComplete(()=>{
                    _target.freeze(this,eRoleFreezeType.forceEx,false,this);
                });
            }
            else
            {
                _target.rTrans.position = endPos;
                _target.freeze(this,eRoleFreezeType.forceEx,false,this);
            }
        }

        /// <summary>
        /// Used on cancel: if the hook had not finished returning, the role is moved to the ground
        /// in a fixed 0.3 s tween and unfrozen when it ends; otherwise it falls as on a normal
        /// finish. Dead or uncaught roles are left alone.
        /// </summary>
        void stopActionForTarget()
        {
            if (_target==null || !_target.rIsAlive)
            {
                return;
			}

            var endPos = _target.rTrans.position.fitOnTerrain();
            

            if(!_finishBack)
            {   
                if (!Game_ExFunc.checkStandPosValid(endPos))
                {
                    endPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position,endPos).fitOnTerrain();
                }
                _target.rTrans.DOMove(endPos,0.3f)
                .SetEase(Ease.InQuint)
                .OnComplete(()=>{
                    _target.freeze(this,eRoleFreezeType.forceEx,false,this);
                });
            }
            else
            {
                targetFall();
            }         
            
        }

        /// <summary>
        /// The aim point is atkDis along the bone-to-target direction, or the target's own position
        /// when that point would sink below the role's ground height. Flight time is that distance
        /// minus 3, divided by _chainFlySpd; e.g. atkDis 15 at speed 6 gives (15 - 3) / 6 = 2 s.
        /// </summary>
        void shootChain(Game_Role target)
        {
            if (target == null || !target.rIsAlive)
            {
                _finishFly = true;
                return;
            }
            var rolePos = _role.getBonePos(_boneName);

            var direction = target.rTrans.position-rolePos;
            direction = direction.normalized;
            
            var beginPos = rolePos +  direction * Ex.getProp(rRunData,eRoleSkillPropType.atkDis);
            var minY = _role.rTrans.position.fitOnTerrain().y;

            if (beginPos.y < minY)
            {
                beginPos = target.rTrans.position;
            }
            

            
            direction = beginPos-rolePos;
            beginPos = -direction.normalized*3f; // 钩子离开的初始脱离点
            
            var flyTime = ((direction.magnitude-3f) / _chainFlySpd);
            direction = direction.normalized;

			_chainFx = creatChain(rolePos);
            setHookTrans(rolePos,direction);
            openTongueFx(false);
            
            // The tween only supplies timing and its value is ignored: each update steps the hook
            // by _chainFlySpd times the game frame delta. The catch sweep reaches dis + 3 ahead of
            // the hook, so a target is grabbed shortly before the hook reaches it.
            _tweener = DOTween.To(()=>0,(float val)=>{

                var dis = _chainFlySpd * Glb.rGameDTime;
                  
                var nextPos = _hookTrans.position +  direction * dis;
                
                if (catchTarget(target,_hookTrans.position, dis+3f,direction))
                {
                    _target = target;
                    _offset = target.rTrans.position-nextPos;
                    openTongueFx(true);
                    _finishFly = true;
                    _tweener.Kill();
                    _tweener = null;
                }
                
                _chainFx.SetPosition(1,nextPos);
                _hookTrans.position = nextPos;
                
            },1,flyTime).SetEase(Ease.InQuint).OnComplete(()=>{
                _finishFly = true;
                _tweener = null;
            });
        }

        /// <summary>
        /// Reels the hook from its current spot to the bone position taken now, lerping between
        /// these two fixed points over distance / _chainBackSpd seconds, e.g. 12 units at 24 take
        /// 0.5 s; Update keeps a caught role on the hook meanwhile. Without a hook the return
        /// counts as finished at once.
        /// </summary>
        void backChain()
        {
            if (_hookTrans != null)
            {
                var startPos = _hookTrans.position;
                var endPos = _role.getBonePos(_boneName);
                var backTime = (endPos-startPos).magnitude/_chainBackSpd;

                _tweener = DOTween.To(()=>0,(float val)=>{                        
                    var nextPos = startPos + (endPos-startPos)*val;
                    _chainFx.SetPosition(1,nextPos);
                    _hookTrans.position = nextPos;
                },1,backTime).SetEase(Ease.InQuint).OnComplete(()=>{
                    _finishBack = true;
                    _tweener = null;
                });
            }
            else
            {
                _finishBack = true;
            }

        }

        /// <summary>
        /// Sweeps the target's own layer with the skill radius and succeeds only for the intended
        /// target. The freeze is requested first; if rForceAffector then names another source, the
        /// catch fails, and the hit-fly animation plays only on success.
        /// </summary>
        bool catchTarget(Game_Role target, Vector3 pos,float flyDis, Vector3 dir)
        {
            float atkRadius = Ex.getProp(rRunData,eRoleSkillPropType.radius);

            var hitTargets = getTargetListByForward(Game_ExFunc.getSelfLayerE(target),pos,atkRadius,dir,flyDis,true);
            
            if (hitTargets.Length < 1)
            {
                return false;
            }     
            

            for (int j=0;j<hitTargets.Length;++j)
            {                    
                var hitTarget = hitTargets[j];

                if (hitTarget==null || !hitTarget.rIsAlive)
                {
                    continue;
                }      
                
                if (hitTarget != target)
                {
                    continue;
                }

                hitTarget.freeze(this,eRoleFreezeType.forceEx,true,this);

                if(hitTarget.rForceAffector != (object)this)
                {
                    return false;
                }

                hitTarget.changeAni(target.getBaseAni(eAniTypeBase.hitFly),true,true);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Both line points start at the bone; the fly tween then moves point 1.
        /// </summary>
        LineRenderer creatChain(Vector3 pos)
        {
            var chain = Instantiate(getRepFx(_chainPfb).loaded,pos,Quaternion.identity).GetComponent<LineRenderer>();
            var startPos = _role.getBonePos(_boneName);
            chain.SetPosition(0,startPos);
            chain.SetPosition(1,startPos);          

            return chain;
        }

        /// <summary>
        /// Looks up the hook as the line's first child on every call, points its right axis along
        /// dir, and flips the hook sprite vertically when dir has positive x in camera space.
        /// </summary>
        void setHookTrans(Vector3 pos,Vector3 dir)
        {
            _hookTrans = _chainFx.transform.GetChild(0);
            _hookTrans.right = dir;
            _hookTrans.position = pos;
			// The implicit Vector4 has w = 0, so the matrix applies the camera's rotation and
			// scale but not its position.
			Vector4 trDir = CommonCode.Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix*dir;
            _hookTrans.GetChild(0).GetComponent<tk2dSprite>().FlipY = trDir.x > 0;
        }

        /// <summary>
        /// Swaps the empty-hook sprite (child 0) for the catching pair (children 1 and 2), with the
        /// same camera-space flip as setHookTrans.
        /// </summary>
        void openTongueFx(bool open)
        {
            var curDir = _hookTrans.right;
            Vector4 dirTr = CommonCode.Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix*curDir;
            _hookTrans.transform.GetChild(0).gameObject.SetActive(!open);
            var child1 = _hookTrans.transform.GetChild(1).gameObject;
            child1.SetActive(open);
            child1.GetComponent<tk2dSprite>().FlipY = dirTr.x > 0;
            var child2 = _hookTrans.transform.GetChild(2).gameObject;
            child2.GetComponent<tk2dSprite>().FlipY = dirTr.x > 0;
            child2.SetActive(open);
        }

        void setTongueFxPos(bool hasTarget,Vector3 pos,Vector3 dir)
        {
            _hookTrans.right = dir;
            _hookTrans.position = pos;
            
            if (hasTarget)
            {   var child2 = _hookTrans.transform.GetChild(2);
                var eulerAng = child2.localEulerAngles;
                eulerAng.z = eulerAng.y;
                child2.localEulerAngles = eulerAng;
            }
        }

        /// <summary>
        /// Spawns both hints at the role. For _timeChangeHint seconds the first hint's length is
        /// lerped toward the distance to the aim point by the elapsed fraction, so it reaches full
        /// length as that time ends; after that it follows the distance directly until stopHint
        /// stops this coroutine. All distances are measured at the role's ground height, taken once
        /// at the start.
        /// </summary>
        IEnumerator coMakeHint(Game_Role target)
		{
			_hint1 = Instantiate(_hintPfb.loaded,_role.rTrans.position,Quaternion.identity);
            _hint2 = Instantiate(_hint2Pfb.loaded,_role.rTrans.position,Quaternion.identity);
            var timeStampChangeHint = 0f;

            var rolePos = _role.rTrans.position.fitOnTerrain();


            float lastLength = 0;


            // When _timeChangeHint is zero or less this growing phase is skipped.
            while(timeStampChangeHint < _timeChangeHint && target!=null)
            {
				timeStampChangeHint = timeStampChangeHint + Glb.rGameDTime;
                var t = timeStampChangeHint / _timeChangeHint;
                var endPos = calculateEndPos(target); 
                endPos.y = rolePos.y;
                var offsetTar = endPos - rolePos;

                var distance = offsetTar.sqrMagnitude;

                setHint2Pos(distance,rolePos,target.rTrans.position);               

				// E.g. a distance of 10 with t = 0.1 on the first frame moves the length from 0 to
				// 1.
				lastLength = Mathf.Lerp(lastLength,offsetTar.magnitude,t);

				_hint1.transform.right = offsetTar.normalized;
                _hint1.transform.localScale = new Vector3(1,1,lastLength);
                yield return null;
            }



            while(target!=null)
            {
                var endPos = calculateEndPos(target); 
                endPos.y = rolePos.y;
                var offsetTar = endPos - rolePos;

                var distance = offsetTar.sqrMagnitude;

                setHint2Pos(distance,rolePos,target.rTrans.position);
                _hint1.transform.right = offsetTar.normalized;
                _hint1.transform.localScale = new Vector3(1,1,offsetTar.magnitude);
                yield return null;
            }
        }

        /// <summary>
        /// dis is the squared flat distance to the aim point; the second hint shows at the target
        /// only when that reach is at least the flat distance to the target, and is otherwise
        /// parked at Const._objInitPos.
        /// </summary>
        void setHint2Pos(float dis,Vector3 rolePos,Vector3 targetPos)
        {
            var posOffset = targetPos - rolePos;
            posOffset.y = 0;

            if (dis < posOffset.sqrMagnitude)
            {
                _hint2.transform.position = Const._objInitPos;
            }
            else
            {
                _hint2.transform.position = targetPos;
            }
        }

		/// <summary>
		/// Can be called repeatedly; each resource is set to null after release.
		/// </summary>
		void stopHint()
		{
			if (_coMakeHint!=null)
            {
                StopCoroutine(_coMakeHint);
				_coMakeHint = null;
            }

            if (_hint1!=null)
            {
                _hint1.safeDestory();
                _hint1 = null;
            }

            if (_hint2 != null)
            {
                _hint2.safeDestory();
                _hint2 = null;
            }
		}


        /// <summary>
        /// Same aim-point rule as shootChain, recomputed every frame so the hints follow the
        /// target.
        /// </summary>
        Vector3 calculateEndPos(Game_Role target)
        {
            var rolePos = _role.getBonePos(_boneName);

            var direction = target.rTrans.position-rolePos;
            direction = direction.normalized;
            
            var beginPos = rolePos +  direction * Ex.getProp(rRunData,eRoleSkillPropType.atkDis);
            var minY = _role.rTrans.position.fitOnTerrain().y;

            if (beginPos.y < minY)
            {
                beginPos = target.rTrans.position;
            }

            return beginPos;
        }
    }
}
