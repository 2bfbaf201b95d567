/*
 * Implements five Game_RoleSkill variants: a chained dash that strikes enemies one after another,
 * two bullet skills that turn spare mana into a shot count (one fires once, one repeats on a
 * timer), a curved out-and-back flight that drops hit-dealing trail objects, and a skill that
 * makes another role use its base skill. The action skills share one flow. canUse checks form
 * type, the disabled-action property, cooldown and mana. use resolves the AI's current target and
 * passes it to _role.action. The coAction or coroutine bodies reset cooldown and fire "run". They
 * end through stopAction, which fires "end" events and sends the msg_on_skillEvt notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 瞬移
	/// </summary>
	public class Game_RoleSkill_Flash : Game_RoleSkill
	{
		/// <summary>
		/// Keys fired by stopAction to stop the slash, thrust and trail presentation; the trail
		/// start key fires once when coAction begins the chain.
		/// </summary>
		const string _key_blade_end 		= "hui_zhu_ting";
		const string _key_blade1_end 		= "hui_ci_ting";
		const string _key_trail_start 		= "role_start_trail";
		const string _key_trail_end 		= "role_end_trail";

		[Header("------")]
		[SerializeField] int						_maxHitNum;
		/// <summary>
		/// Speed that turns dash distance into a duration; slow enough speeds or short distances
		/// are floored by _moveMinTime.
		/// </summary>
		[SerializeField] float 						_moveSpeed;
		[SerializeField] CommonCode.RefGameObject 	_fxPrefab				= null;
		/// <summary>
		/// One entry is picked at random per dash; its _repeatFromTime and _repeatEndTime fractions
		/// mark the loop segment that playAnimation uses to split one clip across several dashes.
		/// </summary>
		[SerializeField] Game_RoleSkillEvt_ClipList[] _clipList 			= null;
		[SerializeField] string						_endingClip;
		/// <summary>
		/// Seconds of slide after the chain, divided by the animation scale in coAction;
		/// setSlidePos also uses the undivided value to turn remaining time into curve progress.
		/// </summary>
		[SerializeField] float						_slideWalkTime;
		[SerializeField] float						_slideWalkSpeed;
		[SerializeField] AnimationCurve				_slideCurve 			= null;
		[SerializeField] Game_RoleAudio				_sndStart 				= null;
		[SerializeField] Game_RoleAudio				_sndEnd 				= null;
		[SerializeField] Game_RoleAudio				_sndHit 				= null;

		/// <summary>
		/// Each dash overshoots the target by this many units along the facing direction, shortened
		/// where the line is blocked.
		/// </summary>
		const float 		_moveDistance 		= 4;
		const float 		_moveMinTime 		= 0.01f;
		const float 		_hitStopTime 		= 0.1f;
		Game_Fx 			_fx 				= null;
		DG.Tweening.Tweener _hitTweener 		= null;
		/// <summary>
		/// Instance IDs of roles already struck in the current chain; findNewTarget skips them and
		/// empties the set when every enemy in range has been hit.
		/// </summary>
		HashSet<int> 		_targetIDSet 		= new HashSet<int>();
		/// <summary>
		/// Total dash count for the current use; playAnimation compares the remaining count against
		/// it to tell the first, middle and last dash apart.
		/// </summary>
		int 				_hitNum				= 0;

		public override bool isActionSkill()
		{
			return true;
		}

		protected void Update()
		{
			// 更新cd
			updateCd();
		}

		public override bool canUse()
		{
			// 非战斗技能不作判定
			if(getFormType() != eRoleSkill_FormType.none)
				return true;
			// 禁用了动作技能
			if( _role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f )
				return false;
			// cd检查
			if(!isCdOK())
				return false;
			// 魔力检查
			if(!isManaOk())
				return false;
			return true;
		}

		/// <summary>
		/// Form skills go straight to _role.action; otherwise only key-down acts, and key release
		/// returns false.
		/// </summary>
		public override bool use(bool isKeyDown=true, params object[] msgData)
		{
			if(getFormType() != eRoleSkill_FormType.none)
			{
				if(!_role.action(this))
					return false;
				return true;
			}

			if(isKeyDown)
			{
				Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
				// check target cond
				if( !checkUseCondition(target, false, false, true) ) {
					var new_target = findNewTarget(target);
					if(new_target != null)
						target = new_target;
					if( !checkUseCondition(target, false, true, true) )
						return false;
				}	// end if

				return _role.action(this, target);
			}
			return false;
		}

		void OnDestroy()
		{
			endFx();
			endTween();
		}

		/// <summary>
		/// Kills the dash tween so its setter stops moving the role once the action stops or the
		/// component is destroyed.
		/// </summary>
		void endTween()
		{
			if(_hitTweener != null) {
				_hitTweener.Kill();
			}
		}

		/// <summary>
		/// Runs after the chain and slide finish, or early when the role dies. It clears the effect
		/// and tween first, so no further hit callback can fire after the stop events.
		/// </summary>
		public override void stopAction( bool isCancel )
		{
			endFx();
			endTween();
			// 技能状态事件激发
			fireEvts(_key_blade_end,  	_role);		// 停止下劈
			fireEvts(_key_blade1_end,  	_role);		// 停止刺
			fireEvts(_key_trail_end, 	_role);		// 停止拖尾
			fireEvts("end", _role, null, this, isCancel);
			// 通知
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}

		void endFx()
		{
			if(_fx != null) {
				_fx.end();
				_fx = null;
			}
		}

		public override IEnumerator coAction(Game_Role target)
		{
			// 耗蓝
			costMana();
			// 重置cd
			cdReset();

			// 技能状态事件激发
			fireEvts("run",				_role, target);
			// 通知
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			// The first target is recorded up front, so findNewTarget cannot return it as the
			// second target.
			_targetIDSet.Clear();
			_targetIDSet.Add(target.GetInstanceID());

			// 激发事件
			fireEvts(_key_trail_start,	_role, target);

			// 计算攻击次数
			int hitNum = (int)(_maxHitNum * ( 1 + rRunData.getProp(eRoleSkillPropType.repeat, true) ) );
			if(hitNum < _maxHitNum) {
				hitNum = _maxHitNum;
			}

			_hitNum = hitNum;

			// 音效
			Ex.fmod_play(_sndStart, _role);

			// 获取替换特效
			var fxReplace = getRepFx(_fxPrefab);

			// Each pass faces the target, computes a landing point beyond it, and tweens the role
			// linearly there. The hit fires when the role crosses the target's fraction of the
			// path. The loop then picks the next target.
			while(hitNum > 0)
			{
				if( target == null || !_role || !_role.rIsAlive )
					break;

				// 激发事件
				fireEvts("fakeBody", _role, target);

				// 转身
				Vector3 dir = _role.faceTo(target);

				// 记录初始的位置（在开始移动前）
				Vector3 startPos = _role.rTrans.position;
				// 计算结束位置
				Vector3 targetPos = target.rTrans.position;
				Vector3 endPos = this.getEndPosition(targetPos, dir);

				// 计算时间
				float totalDis 	= 	getDis(startPos, endPos);
				// Example: 6 units at speed 30 take 0.2 s; a zero-length dash still takes
				// _moveMinTime.
				float minTime 	=	Ex.max(totalDis / _moveSpeed, _moveMinTime);
				// The tween runs for the duration playAnimation returns, not for minTime. Middle
				// dashes use only the clip's loop segment, so they can be shorter.
				float totalTime =   playAnimation(target, hitNum, minTime);

				// 判定目标的索引
				float hitDis 	= 	getDis(startPos, targetPos);
				// Where along the path the target sits, capped at 0.9 so the hit fires before the
				// end even when the landing point collapses onto the target. Example: target 2
				// units away, path 6 gives 0.33.
				float disRate 	= 	Ex.min(hitDis / totalDis, 0.9f);
				bool completeHit = false;

				// Tweens a value from 0 to 1 over totalTime; completeHit limits the sound, hit
				// effect and onHit to once per dash.
				_hitTweener = DOTween.To( ()=>0, (val)=>{
					_role.rTrans.position = startPos + (endPos - startPos) * val;
					_role.rTrans.position.fitOnTerrain();
					// 超过目标，则切换表现状态
					if(!completeHit && val > disRate)
					{
						// 播放特效
						Ex.fmod_play(_sndHit, _role);
						if(fxReplace.loaded != null) {
							fxReplace.loaded.instFxHit(target, _role);
						}
						// 激发事件
						fireEvts("hitTarget", _role, target);
						onHit( _role, target, this, 0.0f, dir );
						// 完成命中表现
						completeHit = true;
					}
				}, 1.0f, totalTime).SetEase(Ease.Linear);		// end tweener;

				// 移动行为
				yield return new WaitForSeconds(totalTime);

				// 还在的话，则设为最终位置
				if(_role) {
					// Snaps to the exact landing point, because the last tween frame before the
					// wait ends may not have reached 1.
					_role.rTrans.position = endPos;
				}

				// 循环递减
				if(--hitNum == 0)
					break;
				// The chain ends early when no new valid enemy is found; otherwise it pauses for
				// _hitStopTime before the next dash.
				target = findNewTarget(target);
				if(target == null)
					break;
				yield return new WaitForSeconds(_hitStopTime);
			}	// end while

			// A dead or destroyed role skips the end sound, slide and ending clip and stops at
			// once.
			if(_role == null || !_role.rIsAlive)
			{
				stopAction(false);
				yield break;
			}

			// 激发结尾音效
			Ex.fmod_play(_sndEnd, _role);

			// 重置技能系统计时器，让技能在上个循环结束后才结束，例如角色隐蔽技能，由敌人持续击打中断
			resetSkillDuration();

			// 结尾播动画
			addAniDurInSkillDur(_role, _endingClip);
			calculateSkillSpd();
			// 特殊处理，让动画停下来
			var slideWalkTrack = _role.changeAni(_endingClip, false, false);
			if(slideWalkTrack != null) {
				slideWalkTrack.TimeScale = 0.0f;
			}

			// 滑行，防止穿墙
			float slideWalkTime = (_slideWalkTime / getAniScale()).max(0.05f);
			Vector3 tempDir = _role.rwDir;
			while(slideWalkTime > 0.0f)
			{
				// The slide ends early when setSlidePos finds neither a valid position nor a wall
				// slide.
				if(!this.setSlidePos(slideWalkTime, tempDir))
					break;
				slideWalkTime -= Glb.rGameDTime;
				yield return null;
			}	// end while

			// 停止拖尾
			fireEvts(_key_trail_end, 	_role);

			// 让动画播完
			if(slideWalkTrack != null) {
				slideWalkTrack.TimeScale = getAniScale();
				// Waits for the clip's full duration at the restored scale. The clip restarts its
				// wait from there, not from where it was frozen.
				float stayTime = slideWalkTrack.Animation.Duration / getAniScale();
				yield return new WaitForSeconds( stayTime );
			}

			// 停止actiom
			stopAction(false);

			yield break;
		}

		/// <summary>
		/// 纠正结束的位置
		/// </summary>
		Vector3 getEndPosition(Vector3 pos, Vector3 dir)
		{
			// Offsets the target position by _moveDistance along dir, then pulls it back to where
			// the line from the target is blocked and drops it onto the terrain.
			Vector3 endPos = pos + dir * _moveDistance;
			endPos = pos.findLineBlockedPos(endPos).fitOnTerrain();
			return endPos;
		}

		float getDis(Vector3 startPos, Vector3 endPos)
		{
			// Height is zeroed, so only horizontal distance counts toward timing and the hit
			// fraction.
			Vector3 dis = (endPos - startPos);
			dis.y = 0;
			return dis.magnitude;
		}

		/// <summary>
		/// Splits one animation across the dashes. A single dash plays the whole clip in totalTime.
		/// The first of several plays from 0 to repeatEndTime, and middle ones replay the segment
		/// from repeatFromTime to repeatEndTime. The last plays from repeatFromTime to the end.
		/// Example: totalTime 0.5, fractions 0.2 and 0.6 return 0.3, then 0.2 per middle dash, then
		/// 0.4.
		/// </summary>
		float playAnimation(Game_Role target, int hitNum, float totalTime)
		{
			Game_RoleSkillEvt_ClipList clipInfo = _clipList.randGet();
			string clipName = clipInfo._clipName;
			// 计算出循环的时间段
			float repeatFromTime = clipInfo._repeatFromTime * totalTime;
			float repeatEndTime = clipInfo._repeatEndTime * totalTime;
			float repeatDur = repeatEndTime - repeatFromTime;

			// 播放动画，只执行一次
			var trackEntry = _role.changeAni(clipName, false, false);
			// 抬升timeScale
			trackEntry.TimeScale = trackEntry.Animation.Duration / totalTime;													// 调整animation播放总速度

			// 事件监听
			trackEntry.Event += ( trackEntry, e ) => {
				// Spine event names are split on '#'; the first part is the event key and the
				// whole array is passed as extra data. A listener is attached for each dash's
				// track entry.
				string[] evtNameList = e.Data.Name.Split('#');
				fireEvts(evtNameList[0], _role, target, this, evtNameList);
				_role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
			};

			// 由于运行时变速要求播放totalTime，故此计算持续时间
			if(_hitNum == 1)
				return totalTime;

			if(hitNum == _hitNum)
				return repeatEndTime;
			else if(hitNum == 1) {
				// TrackTime is in animation time, so the wall-clock offset is multiplied by
				// TimeScale.
				trackEntry.TrackTime = repeatFromTime * trackEntry.TimeScale;
				return totalTime - repeatFromTime;
			}else {
				trackEntry.TrackTime = repeatFromTime * trackEntry.TimeScale;
				return repeatDur;
			}
		}

		/// <summary>
		/// Looks for the closest valid enemy within attack distance. If none qualifies but a
		/// living, non-stealthed enemy is still in range, every enemy has already been struck. The
		/// set is cleared and the search repeats once, so earlier targets can be hit again.
		/// </summary>
		Game_Role findNewTarget(Game_Role target)
		{
			Func<Game_Role, bool> validF = (Game_Role hitOne) => {
				if(hitOne == null || !hitOne.rIsAlive || hitOne.rwStealth)
					return false;
				if(_targetIDSet.Contains(hitOne.GetInstanceID()))
					return false;
				if( !hitOne.rTrans.position.fitOnTerrain().checkStandPosValid() )
					return false;
				return true;
			};

			// Compares squared distances to the caster, so no square roots are taken.
			Func<Game_Role, Game_Role, bool> compareF = (left, right) => {
				float leftDis2 = (left.transform.position - _role.transform.position).sqrMagnitude;
				float rightDis2 = (right.transform.position - _role.transform.position).sqrMagnitude;
				return leftDis2 > rightDis2;
			};

			Vector3 checkPos = _role.rTrans.position;
			float radius = getAtkDis();
			// 需要反选
			eLayer oppsiteL = _role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_1 : eLayer.team_0;
			for(int i = 0; i < 2; ++i)
			{
				Game_Role validTarg = getRole_closest(_role.rTrans.position, oppsiteL, radius, validF, compareF);
				if(validTarg != null) {
					_targetIDSet.Add(validTarg.GetInstanceID());
					return validTarg;
				}

				if( !checkHasTarget(checkPos, radius) ) {
					return null;
				}

				_targetIDSet.Clear();
			}

			return null;
		}

		Vector3 dirToTarget(Game_Role target)
		{
			Vector3 dir = (target.rTrans.position - _role.rTrans.position);
			dir.y = 0.0f;
			return dir.normalized;
		}

		/// <summary>
		/// True when at least one non-null, living, non-stealthed role of the opposite layer is
		/// within radius of pos.
		/// </summary>
		bool checkHasTarget(Vector3 pos, float radius)
		{
			var oppsiteL = _role.getOppositeLayerE();
			var targetL = getTargetListByArea(oppsiteL, radius, pos);
			if(targetL == null || targetL.Length <= 0)
				return false;
			foreach(var one in targetL) {
				if(one == null || !one.rIsAlive || one.rwStealth)
					continue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// 角色滑行
		/// </summary>
		bool setSlidePos(float slideWalkTime, Vector3 dir)
		{
			// Distance is speed × curve(progress) × frame time, and progress runs from 0 toward 1
			// as slideWalkTime counts down. Example: a 0.4 s setting with animation scale 2 starts
			// at 0.2 s remaining, so the curve starts at progress 0.5.
			float dis = _slideWalkSpeed * _slideCurve.Evaluate(1 - slideWalkTime / _slideWalkTime) * Glb.rGameDTime;
			Vector3 pos = _role.rTrans.position + dir * dis;
			pos = pos.fitOnTerrain();
			if( !pos.checkStandPosValid() )
			{
				// An invalid stand position falls back to sliding along the wall. That can turn
				// the role's facing; a null result ends the slide.
				var slideRst = _role.rTrans.position.moveWithWall(dir, dis);
				if(slideRst == null)
					return false;
				pos = slideRst.Item1;
				_role.rwDir = slideRst.Item2;
			}
			_role.rTrans.position = pos;
			return true;
		}

	}	// end Game_RoleSkill_Flash

	/// <summary>
	/// 拉弓发射弹幕
	/// </summary>
	public class Game_RoleSkill_FlyBullet : Game_RoleSkill
	{
		[Header("这个值不同于魔力保留，是代表该技能使用后还能剩下多少蓝的意思")]
		[SerializeField] float 						_keepRtManaVal 			= 5.0f;
		/// <summary>
		/// Upper bound on bullets per use, applied after the mana-based count.
		/// </summary>
		[SerializeField] int						_maxBulletNum;
		/// <summary>
		/// When this clip is not set, coAction spends no mana and fires no shot; it only resets
		/// cooldown and stops.
		/// </summary>
		[SerializeField] string						_clipLoop 				= null;
		[SerializeField] float						_time;

		public override bool isActionSkill()
		{
			return true;
		}

		protected void Update()
		{
			// 更新cd
			updateCd();
		}

		/// <summary>
		/// Unlike the dash, this also refuses while the manaCostSwitch property is above 0.
		/// </summary>
		public override bool canUse()
		{
			// 非战斗技能不作判定
			if(getFormType() != eRoleSkill_FormType.none)
				return true;
			// 禁用了动作技能
			if( _role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f )
				return false;
			// cd检查
			if(!isCdOK())
				return false;
			// 魔力检查
			if(!isManaOk())
				return false;
			// 魔法耗蓝开关条件检查
			if(_role.getFData().getPropInt(eRolePropType.manaCostSwitch) > 0)
				return false;
			return true;
		}

		public override bool use(bool isKeyDown=true, params object[] msgData)
		{
			if(getFormType() != eRoleSkill_FormType.none)
			{
				if(!_role.action(this))
					return false;
				return true;
			}

			if(isKeyDown)
			{
				Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
				// check target cond
				if( !checkUseCondition(target, false, true, true) )
					return false;
				return _role.action(this, target);
			}
			return false;
		}

		public override IEnumerator coAction(Game_Role target)
		{
			yield return null;

			// 重置cd
			cdReset();

			// 技能状态事件激发
			fireEvts("run",				_role, target);
			// 通知
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			// 计算公式 （魔力值 - 保留蓝量） / 魔力单价
			float bulletPendTimes = (_role.getFData().getProp(eRolePropType.rtMana, _role) + _role.getFData().getProp(eRolePropType.rtManaShield, _role) - _keepRtManaVal) / getManaCostPerOne();
			// Example: mana 30, shield 5, keep 5 and unit cost 4 give 7.5 shots; mul 1 doubles
			// that to 15. A negative spare amount gives a negative count, and no "shoot" event
			// fires.
			int bulletNum = (int)Math.Floor( (rRunData.getPropInt(eRoleSkillPropType.mul, true 	) + 1) * bulletPendTimes );
			//装弹量限制
			bulletNum = Ex.min(bulletNum, _maxBulletNum);

			if(_clipLoop.isNotNull())
			{
				// Only rtMana pays, never dropping below the keep value and never more than the
				// shots cost. Example: 30 − 5 = 25 against 15 × 4 = 60 takes 25. The whole shield
				// is removed on the next line regardless.
				float consumMana = Math.Max(0.0f, Ex.min(_role.getFData().getProp(eRolePropType.rtMana, _role) - _keepRtManaVal, bulletNum * getManaCostPerOne()));
				_role.addRtMana( -consumMana );			// 一次性脱掉所有点
				_role.addRtManaShield(- _role.getFData().getProp(eRolePropType.rtManaShield, _role));		//护盾列表全部消除

				_role.changeAni(_clipLoop, true, true);

				if(bulletNum > 0)
					fireEvts("shoot", _role, target, this, bulletNum);
				yield return new WaitForSeconds(_time);
			}

			// 停止技能
			stopAction(false);
		}

		// 获取魔力单价
		float getManaCostPerOne()
		{
			// Base cost is floored at 1, then scaled by 1 + manaCost_x. Example: base 2 with 0.5
			// gives 3.
			float manaCost = Ex.max( rRunData.getProp(eRoleSkillPropType.manaCost, true), 1.0f );
			float k_manaCost_x = _role.getFData().getProp(eRolePropType.manaCost_x, _role);
			return manaCost * (1.0f + k_manaCost_x);
		}

		public override void stopAction( bool isCancel )
		{
			// 技能状态事件激发
			fireEvts("end", _role, null, this, isCancel);
			// 通知
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}
	}

	/// <summary>
	/// 常开射击型魔法
	/// </summary>
	public class Game_RoleSkill_FlyBulletActive : Game_RoleSkill
	{
		/// <summary>
		/// Seconds between shot attempts before dividing by the animation scale.
		/// </summary>
		[SerializeField] float		_timeInv 		= 1.0f;
		[Header("这个值不同于魔力保留，是代表该技能使用后还能剩下多少蓝的意思")]
		[SerializeField] float 		_keepRtManaVal	= 5.0f;
		/// <summary>
		/// When set, Start launches the loop and use never toggles it.
		/// </summary>
		[SerializeField] bool		_alwaysOn 		= false;
		/// <summary>
		/// When set, shots are still counted from mana but no mana is deducted; the shield is still
		/// cleared.
		/// </summary>
		[SerializeField] bool		_isNoMana		= false;
		[SerializeField] int		_maxBulletNum;

		/// <summary>
		/// The running loop; isActived reports it, use toggles it, and stopAction stops and clears
		/// it.
		/// </summary>
		IEnumerator _coProcess		= null;

		public override bool isActionSkill()
		{
			return false;
		}

		public override bool canUse()
		{
			// 非战斗技能不作判定
			if(getFormType() != eRoleSkill_FormType.none)
				return true;
			// cd检查
			if(!isCdOK())
				return false;
			// 魔法耗蓝开关条件检查
			if(_role.getFData().getPropInt(eRolePropType.manaCostSwitch) > 0)
				return false;
			return true;
		}

		public override bool isActived()
		{
			return _coProcess != null;
		}

		public override bool use(bool isKeyDown=true, params object[] msgData)
		{
			if(getFormType() != eRoleSkill_FormType.none)
			{
				if(!_role.action(this))
					return false;
				return true;
			}

			if(!isKeyDown) {
                return false;
            }

			// Returns false only for always-on skills; otherwise a press ends an active loop or
			// starts a new one, and both return true.
			if(_alwaysOn) {
				return false;
			}
			// 已激活
			if(_coProcess != null)
				stopAction(false);
			else {
				fireEvts("ready",				_role );
				StartCoroutine(_coProcess = coProcess());
			}
			return true;
		}

		void Start()
		{
			if(_alwaysOn) {
				StartCoroutine(_coProcess = coProcess());
			}
		}

		IEnumerator coProcess()
		{
			fireEvts("run", _role, null, this);

			// A negative stamp lets the first frame after starting attempt a shot at once.
			float timeStamp = -1.0f;
			while(true)
			{
				yield return null;
				if(!_role.rIsAlive)
					break;
				if(timeStamp > 0.0f) {
					timeStamp -= Glb.rGameDTime;
					continue;
				}
				calculateSkillSpd();
				// Example: _timeInv 1 at animation scale 2 waits 0.5 s. The timer restarts even
				// when the target check below fails.
				timeStamp = _timeInv / getAniScale();

				Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
				// check target cond
				if( !checkUseCondition(target, false, true, true) )
					continue;
				// 计算公式 （魔力值 - 保留蓝量） / 魔力单价
				float bulletPendTimes = (_role.getFData().getProp(eRolePropType.rtMana, _role) + _role.getFData().getProp(eRolePropType.rtManaShield, _role) - _keepRtManaVal) / getManaCostPerOne();
				int bulletNum = (int)Math.Floor( (rRunData.getPropInt(eRoleSkillPropType.mul, true) + 1) * bulletPendTimes );
				// Too little spare mana skips this attempt without spending anything.
				if(bulletNum < 1)
					continue;
				//装弹量限制
				bulletNum = Ex.min(bulletNum, _maxBulletNum);

				float consumMana = Math.Max(0.0f, Ex.min(_role.getFData().getProp(eRolePropType.rtMana, _role) - _keepRtManaVal, bulletNum * getManaCostPerOne()));

				if(_isNoMana) {
					consumMana = 0.0f;
				}

				_role.addRtMana( -consumMana );			// 一次性脱掉所有点
				_role.addRtManaShield(- _role.getFData().getProp(eRolePropType.rtManaShield, _role));		//护盾列表全部消除
				fireEvts("shoot", _role, target, this, bulletNum);
			}

			// 停止技能
			stopAction(false);
		}

		// 获取魔力单价
		float getManaCostPerOne()
		{
			float manaCost = Ex.max(rRunData.getProp(eRoleSkillPropType.manaCost, true), 1.0f);
			float k_manaCost_x = _role.getFData().getProp(eRolePropType.manaCost_x, _role);
			return manaCost * (1.0f + k_manaCost_x);
		}

		public override void stopAction(bool isCancel)
		{
			if(_coProcess != null)
				StopCoroutine(_coProcess);
			_coProcess = null;

			// 技能状态事件激发
			fireEvts("end", _role, null, this, isCancel);
			// 通知
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}

	}	// end Game_RoleSkill_FlyBulletActive

	/// <summary>
	/// 远距离旋转思维
	/// </summary>
	public class Game_RoleSkill_FlyCircle : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField] float 						_moveLen 				= 9;
		[SerializeField] float 						_offsetLen 				= 4.5f;
		[SerializeField] float 						_moveTime 				= 2.0f;
		/// <summary>
		/// Distance travelled between trail objects.
		/// </summary>
		[SerializeField] float 						_trailInv 				= 3.0f;
		[SerializeField] protected string 			_clipStart				= null;
		[SerializeField] protected string 			_clipName 				= null;
		[SerializeField] protected string 			_clipEnd 				= null;
		[SerializeField] protected bool				_reTargetOnEnd			= false;
		[SerializeField] AnimationCurve				_offsetCurve 			= null;
		[SerializeField] CommonCode.RefGameObject 	_trail 					= null;
		[SerializeField] CommonCode.RefGameObject	_lightFx 				= null;
		[Header("-audio-")]
		[SerializeField] Game_RoleAudio				_sndHit 				= null;

		/// <summary>
		/// Set on each use when msgData[0] equals "AIMode", and passed to the range check.
		/// </summary>
		bool _aiMode 	= false;

		protected void Update()
		{
			// 更新cd
			updateCd();
		}

		public override bool isActionSkill()
		{
			return true;
		}

		public override bool canUse()
		{
			// 非战斗技能不作判定
			if(getFormType() != eRoleSkill_FormType.none)
				return true;
			// 禁用了动作技能
			if( _role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f )
				return false;
			// cd检查
			if(!isCdOK())
				return false;
			// 魔力检查
			if(!isManaOk())
				return false;
			return true;
		}

		public override bool use(bool isKeyDown=true, params object[] msgData)
		{
			if(getFormType() != eRoleSkill_FormType.none)
			{
				if(!_role.action(this))
					return false;
				return true;
			}

			if(!isKeyDown)
				return false;
			Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
			if(target == null)
				return false;

			if(msgData.getVal<string>(0, "") == "AIMode") {
				_aiMode = true;
			}else {
				_aiMode = false;
			}	// end else

			if( !isPosInRange(target, true, _aiMode) )
			{
				// The out-of-range hint is limited to one per 3 seconds by the lock.
				if(!Ex.isLocked("hint_outOfRange", 3.0f))
					Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, default(Color), default(Vector3), _role);
				return false;
			}

			// 执行action
			if(!_role.action(this, target))
				return false;
			return true;
		}

		public override IEnumerator coAction(Game_Role target)
		{
			// 重置cd
			cdReset();
			// 耗蓝
			costMana();

			//转身
			Vector3 initDir = (target.rTrans.position - _role.rTrans.position);
			// Flattened before normalising, so the flight stays horizontal even when the target is
			// higher or lower.
			initDir.y = 0;
			initDir = initDir.normalized;
			_role.rwDir = initDir;

			//首段
			if(_clipStart.isNotNull())
			{
				Spine.TrackEntry trackEntry =_role.changeAni(_clipStart, false, false);
				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}

			_role.changeAni(_clipName, true, true);

			// 技能状态事件激发
			fireEvts("run", _role, target);
			// 通知
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			// Attached to every spawned trail object, so each trail hit plays the sound and
			// applies onHit from this skill.
			System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc = (fly, hitPos, hitOne, stackPfb, exDamage)=> {
				// 音效
				Ex.fmod_play(_sndHit, _role);
				Game_RoleSkill.onHit(_role, hitOne, this);
			};

			Vector3		startPos 			= _role.rTrans.position;
			// The sideways axis is initDir rotated −90° about Y; the outward half bends to this
			// side and the return half to the opposite side.
			Vector3 	rightDir 			= initDir.rotateY(-90);
			Vector3		targetPos 			= startPos + initDir * _moveLen;
			Vector3 	moveVec 			= targetPos - startPos;
			float 		halfTime 			= _moveTime * 0.5f;

			//移动
			float timeStamp = 0;
			// Starts at 0, so a trail object spawns on the first frame; each spawn adds _trailInv
			// and movement subtracts, giving roughly one object per _trailInv units.
			float checkDis = 0.0f;
			// Outward half: example rate 0.5 places the role at start + half of moveVec + rightDir
			// × _offsetLen × curve(0.5).
			while(timeStamp < halfTime)
			{
				float rate = timeStamp / halfTime;
				Vector3 pos = startPos + moveVec * rate;
				pos += rightDir * (_offsetLen * _offsetCurve.Evaluate(rate));
				pos = pos.fitOnTerrain();
				// 本体朝向
				Vector3 tempDir = pos - _role.rTrans.position;
				tempDir.y = 0;
				_role.rwDir = tempDir.normalized;
				// 本体位置
				_role.rTrans.position = pos;
				//主循环的时候用smoothDeltaTime
				timeStamp += Time.smoothDeltaTime;

				checkDis -= tempDir.magnitude;
				//拖尾处理
				if(checkDis < 0.001f)
				{
					var trailObj = GameObject.Instantiate(_trail.loaded, pos, Quaternion.identity).GetComponent<Game_CastObj>();
					trailObj._evtHit += hitFunc;
					trailObj.init(_role, target, this, _role.rwDir);
					checkDis += _trailInv;

					if(_lightFx.loaded != null) {
						GameObject.Instantiate(_lightFx.loaded, pos, Quaternion.identity);
					}
				}	// end

				yield return null;
			}

			timeStamp = 0;
			// Return half mirrors the path from targetPos back toward startPos; checkDis carries
			// over, so trail spacing continues without a reset.
			while(timeStamp < halfTime)
			{
				float rate = timeStamp / halfTime;
				Vector3 pos = targetPos + (-moveVec) * rate;
				pos += (-rightDir) * (_offsetLen * _offsetCurve.Evaluate(rate));
				pos = pos.fitOnTerrain();
				// 本体朝向
				Vector3 tempDir = pos - _role.rTrans.position;
				tempDir.y = 0;
				_role.rwDir = tempDir.normalized;
				// 本体位置
				_role.rTrans.position = pos;
				timeStamp += Time.smoothDeltaTime;

				checkDis -= tempDir.magnitude;
				//拖尾处理
				if(checkDis < 0.001f)
				{
					var trailObj = GameObject.Instantiate(_trail.loaded, pos, Quaternion.identity).GetComponent<Game_CastObj>();
					trailObj._evtHit += hitFunc;
					trailObj.init(_role, target, this, _role.rwDir);
					checkDis += _trailInv;

					if(_lightFx.loaded != null) {
						GameObject.Instantiate(_lightFx.loaded, pos, Quaternion.identity);
					}
				}	// end

				yield return null;
			}
			// The last frame stops short of rate 1, so the role is snapped back to where it
			// started.
			_role.rTrans.position = startPos;

			// 结尾段
			if(_clipEnd.isNotNull())
			{
				Spine.TrackEntry trackEntry = _role.changeAni(_clipEnd, false, false);
				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}

			_role.changeAni("", true, true);

			stopAction(false);

			// 重置目标
			if(_reTargetOnEnd && _role.rAi != null) {
				_role.rAi.reTarget(null);
			}
		}

		public override void stopAction( bool isCancel )
		{
			// 技能状态事件激发
			fireEvts("end", _role, null, this, isCancel);
			// 通知
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}

	}	// end Game_RoleSkill_FlyCircle

	/// <summary>
	/// 强制使用技能
	/// </summary>
	public class Game_RoleSkill_ForceOp : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField] eChooseTarget 				_target = eChooseTarget.pick_target;

		/// <summary>
		/// Always usable; the actual checks happen in use on the chosen role.
		/// </summary>
		public override bool canUse()
		{
			return true;
		}

		public override bool isActionSkill()
		{
			return false;
		}

		/// <summary>
		/// Called with the role's message (name, caster, target, ...): the picked role is made to
		/// use its base skill at once, and the "run" events fire on it.
		/// </summary>
		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			// Reads message slot 1 for pick_caster and slot 2 for any other choice; a missing or
			// wrong-typed entry yields null and use fails.
			Game_Role target = CommonCode.Ex.getVal<Game_Role>(msgData, _target == eChooseTarget.pick_caster ? 1 : 2, null);
			if (target == null || !target.rIsAlive || target.rBaseSkill == null)
				return false;
			fireEvts("run", _role, target, this);
			// The "run" events fire before the forced call, even when the target's base skill then
			// refuses and false is returned.
			return target.rBaseSkill.use(true);
		}

	}	// end Game_RoleSkill_ForceOp

}	// end namespace
