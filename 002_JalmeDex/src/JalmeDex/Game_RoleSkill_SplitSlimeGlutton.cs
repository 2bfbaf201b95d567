/*
 * An action skill in which the role devours one of its own living, non-immortal summons. The role
 * plays a start clip, hides and shrinks itself onto the summon, and flies an effect to it. It then
 * freezes the summon, waits, raises its own hp to the summon's hp rate if that rate is higher,
 * kills the summon and reappears at a free spot nearby. _onSummon marks the skill as in progress,
 * which blocks reuse. stopAction either cancels, restoring both roles, or just clears state and
 * fires "end".
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{

	public class Game_RoleSkill_SplitSlimeGlutton : Game_RoleSkill
	{
		#region vars
		[SerializeField]
		private float _gluttonTime = 1f;
		[Header("------")]
		[SerializeField]
		private string _clipStart;
		[SerializeField]
		private string _clipEnd;
		[SerializeField]
		private RefGameObject _fxPfbStart;
		[SerializeField]
		private RefGameObject _fxPfbFly;
		[SerializeField]
		private AnimationCurve _flyHeightCurve;
		[SerializeField]
		private float _flyTime;
		[SerializeField]
		private RefGameObject _fxPfbGet;
		[SerializeField]
		private RefGameObject _fxPfbEnd;
		[SerializeField]
		private Game_RoleAudio _sndAttach;

		private bool _onSummon = false;
		private Game_Role _summonRole = null;
		private Vector3 _originalScale = Vector3.one;
		private Game_Fx _fxFly;
		#endregion

		#region unity
		/// <summary>
		/// The cooldown is ticked every frame, whether or not the skill is running.
		/// </summary>
		protected void Update() 
		{
            updateCd();
		}
		#endregion

		public override bool isActionSkill()
		{
			return true;
		}
		/// <summary>
		/// The checks run in this order: action skills disabled on the role, skill already in
		/// progress, cooldown, then mana.
		/// </summary>
		public override bool canUse()
		{
			if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
				return false;
			if (_onSummon)
				return false;
            if (!isCdOK()) 
                return false;
            if (!isManaOk())
                return false;
			return true;
		}

        public override bool use(bool isKeyDown = true, params object[] msgData)  
		{
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null))
                    return false;
                return true;
            }

            if (!isKeyDown)
                return false;

            // Pressing again while the skill is in progress clears _onSummon. That ends the flight
            // loop in coAction early, and the devouring continues from there.
            if (!_onSummon)
            {
                Game_Role target = chooseTarget();
                if (target == null)
                    return false;

                if (!_role.action(this, target))
                    return false;
            }
            else
                _onSummon = false;

            return true;
        }
        /// <summary>
        /// Returns the first summon the team set yields that is not the role itself, is alive, is
        /// not immortal and belongs to this role. It returns null when there is none.
        /// </summary>
        private Game_Role chooseTarget()
        {
            HashSet<Game_Role> set = Game_ExFunc.getSelfTeam(_role);
            List<Game_Role> list = new List<Game_Role>();
            foreach (var one in set)
            {
                if (one == _role)
                    continue;
                if (!one.rIsAlive)
                    continue;
                if (one.rMisc._isImmortal)
                    continue;
                if (!_role.mySummon(one))
                    continue;
                list.Add(one);
            }
            if (list.Count == 0) return null;
            return list[0];
        }
        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipEnd);
            calculateSkillSpd();
        }
        /// <summary>
        /// Mana is spent and state is set before any waiting, so a later cancel does not give the
        /// mana back.
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            fireEvts("run", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "run");


            costMana();
            _onSummon = true;
            _summonRole = target;
            // The scale is saved so that moveOut can restore it after the role has been shrunk to
            // zero.
            _originalScale = _role.rTrans.localScale;
            if (Ex.isNotNull(_clipStart))
            {
                var tr = _role.changeAni(_clipStart, false, true);
                yield return new WaitForSeconds(tr.Animation.Duration);
            }
            // If the target died during the start clip, another one is picked. If none is found,
            // the action is cancelled.
            if (_summonRole == null || !_summonRole.rIsAlive)
            {
                target = chooseTarget();
				if (target)
				{
					_summonRole = chooseTarget();
				}
				else
				{
					stopAction(true);
					yield break;
				}
            }
            _role.faceTo(_summonRole);
            // The summon is hidden and ignores damage while it is being eaten. A cancel through
            // stopAction turns both flags back off.
            _summonRole.rwStealth = true;
            _summonRole.rwIgnoreDamage = true;
            _role.disappear(true);

            var startPos = _role.rCenterPos;
            if (_fxPfbStart.loaded != null)
            {
                Game_ExFunc.instFxNormal(_fxPfbStart, _role, this, startPos, null);
            }

            _role.rTrans.localScale = Vector3.zero;
            _role.rTrans.position = _summonRole.rTrans.position;
            float timeStamp = 0f;
            _fxFly = Game_ExFunc.instFxNormal(_fxPfbFly, _role, this, startPos, null);
            // The tween value runs from -1 to 1. At -1 the effect sits at the mirror of startPos
            // away from the summon, at 0 it is at startPos, and at 1 it reaches the summon's hit
            // position. The curve adds height for each value.
            var flyTween = DOTween.To(() => -1f, (val) =>
            {
                if (_summonRole != null)
                {
                    var pos = startPos + (_summonRole.rHitPos - startPos) * val;
                    pos.y += _flyHeightCurve.Evaluate(val);
                    _fxFly.transform.position = pos;
                }
            }, 1f, _flyTime)
            .OnComplete(() =>
            {
                if (_fxFly != null)
                    _fxFly.end();
            });
            // The flight waits _flyTime in game delta, and ends early when _onSummon is cleared.
            // If the summon dies, the tween is killed and the action is cancelled.
            while (_onSummon && timeStamp < _flyTime)
            {
                timeStamp += Glb.rGameDTime;
                yield return null;
                if (_summonRole == null || !_summonRole.rIsAlive)
                {
                    flyTween.Kill();
                    stopAction(true);
                    yield break;
                }
            }
            _summonRole.freeze(this, eRoleFreezeType.none, true);
            if (_fxPfbGet.loaded != null)
            {
                var fx = Game_ExFunc.instFx(_fxPfbGet.loaded, _summonRole.rHitPos);
            }
            Ex.fmod_play(_sndAttach, _role);
            yield return new WaitForSeconds(_gluttonTime);
            if (_summonRole == null || !_summonRole.rIsAlive)
            {
                flyTween.Kill();
                stopAction(true);
                yield break;
            }
            // For example, the role at rate 0.4 and the summon at 0.9 with max hp 200 passes 180.
            // Nothing happens when the summon's rate is not higher.
            if (_summonRole._HpRate > _role._HpRate)
            {
                float val = Ex.getProp(_role.getFData(), eRolePropType.hp, _role) * _summonRole._HpRate;
                _role.AddRtHPTo(val);
            }
			// The summon's death is processed with the role and this skill as its source.
			Game_Event.processDead(_role, _summonRole, this, eDamageType.anyType);
			moveOut();
            if (Ex.isNotNull(_clipEnd))
            {
                var tr = _role.changeAni(_clipEnd, false, true);
                yield return new WaitForSeconds(tr.Animation.Duration);
            }
            stopAction(false);
            // The cooldown resets only when the skill completes in full. A cancelled run goes
            // through stopAction, which does not reset it.
            cdReset(true);
        }
        private void moveOut()
        {
            var pos = getOutPos(_role.rTrans.position);
            _role.disappear(false);
            _role.rTrans.localScale = _originalScale;
            _role.rTrans.position = pos;
            if (_fxPfbEnd.loaded != null)
            {
                var fx = Game_ExFunc.instFx(_fxPfbEnd.loaded, pos);
            }
        }
        /// <summary>
        /// Tries 8 directions 45° apart, starting from the facing direction and 3 units out. Each
        /// point is cut short at blocking lines and fitted to the terrain. A point on a blocked
        /// grid gets one retry through findMovePos. If all 8 fail, the role's own position is used.
        /// </summary>
        private Vector3 getOutPos(Vector3 rolePos)
        {
            float angStep = 360f / 8;
            Vector3 dir = _role.rwDir;
            for (int i = 0; i < 8; ++i)
            {
                if (i != 0)
                    dir = dir.rotateY(-angStep);
                Vector3 pos = rolePos + dir * 3f;
                pos = Game_ExFunc.findLineBlockedPos(rolePos, pos);
                pos = Game_ExFunc.fitOnTerrain(pos);
                bool isBlock = Ex.isBlocked(Game_TileMap.getStandGrid(pos));
                if (isBlock)
                {
                    pos = Game_ExFunc.findMovePos(rolePos, pos);
                    pos = Game_ExFunc.fitOnTerrain(pos);
                    isBlock = Ex.isBlocked(Game_TileMap.getStandGrid(pos));
                    if (isBlock)
                        continue;
                }
                return pos;
            }
            return rolePos;
        }
        /// <summary>
        /// A cancel brings the role back out and restores the summon's visibility, damage intake
        /// and freeze. Both paths clear the target and fire "end" with the cancel flag.
        /// </summary>
        public override void stopAction(bool isCancel) 
		{
            if (isCancel)
            {
                moveOut();
                if (_summonRole != null)
                {
                    _summonRole.rwStealth = false;
                    _summonRole.rwIgnoreDamage = false;
                    _summonRole.freeze(this, eRoleFreezeType.none, false);
                }
            }
            _onSummon = false;
            _summonRole = null;
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end"); 
        }
    }
}
