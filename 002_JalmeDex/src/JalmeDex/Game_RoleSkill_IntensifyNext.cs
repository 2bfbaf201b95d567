/*
 * Opens a timed window in which the role's next action skills are intensified. use starts
 * coProcess instead of acting, and the handle kept in _coProcess makes canUse refuse until
 * stopAction clears it. While the window runs, Update freezes the cooldown, updateFx keeps the
 * loop and intensify effects on their bones, and each intensified action consumes one charge. The
 * window ends when _duration of game time passes or the charges run out, and stopAction then
 * removes the effects, restarts the cooldown and fires end.
 */
namespace JalmeDex
{
    using UnityEngine;
    using System.Collections.Generic;
    using System.Collections;
    using CommonCode;
    using DG.Tweening;
    using static CommonCode.Glb;
    using Spine;
    using UnityEngine.Rendering;
    using FMOD;

    /// <summary>
    /// Condition component read by the intensify skill; each one found on the same object is asked
    /// whether a skill may be intensified.
    /// </summary>
    public interface IGame_ConditionCheck_Skill
    {
        public bool ICheckSkillCondition(Game_RoleSkill skill);
    }

    //增幅下一个动作技能效果
    public class Game_RoleSkill_IntensifyNext : Game_RoleSkill
    {
        [SerializeField]
        private float _duration = 30;

        [SerializeField]
        private int _intensifyNum = 1;

        [SerializeField]
        protected string _clipName;

        [SerializeField]
        private Game_RoleSkill_PlayFx _loopFxPfb;

        [SerializeField]
        private Game_RoleSkill_PlayFx _intensifyFxPfb;

        [SerializeField]
        private Game_RoleSkill_PropMod[] _intensifyProp;

        private IEnumerator _coProcess;

        private float _timePast = 0;

        private Game_RoleSkill _curActionSkill;
        private bool _curActionSkillStart;

        private Dictionary<Game_Fx, string> _updateFxList;

        private IGame_ConditionCheck_Skill[] _skillConditionList;

        private void Start()
        {
            // Cached once, so components added later are not seen.
            _skillConditionList = GetComponents<IGame_ConditionCheck_Skill>();
        }

        public override void init(Game_Role role)
        {
            base.init(role);
            _role.addCell(this);
        }

        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateFx();
            // The cooldown ticks only while no window is running: _timePast is 0 before the first
            // use and after stopAction, and reaches _duration when the window times out.
            if (_timePast > 0 && _timePast < _duration)
            {
                return;
            }
            updateCd();
        }

        public override bool canUse()
        {
            // When a form type is set, every other check is skipped and use hands straight off to
            // _role.action.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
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
            if (_coProcess != null)
            {
                return false;
            }
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return _role.action(this, null, false);
            }

            if (isKeyDown)
            {
                // The handle is stored so that canUse refuses a second window and stopAction can
                // stop this one.
                StartCoroutine(_coProcess = coProcess());
            }
            //不释放，只触发增幅
            return false;
        }

        private IEnumerator coProcess()
        {
            _timePast = 0;
        	_updateFxList = new Dictionary<Game_Fx, string>();

			// Charges are copied for each window, so every use starts with the full _intensifyNum.
			int intensifyNum = _intensifyNum;
            _curActionSkillStart = false;

            fireEvts("run", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "run");
            // Falls back to the role's base attack clip when _clipName is empty.
            string a = CommonCode.Ex.isNotNull(_clipName) ? _clipName : _role.getBaseAni(eAniTypeBase.attack);
            _role.changeAni(a, false, false);

            if (_loopFxPfb._fxPfb.loaded != null)
			{
				Vector3 ptPos = _role.getBonePos(_loopFxPfb._bonePt);
				Game_Fx gfx = Game_ExFunc.instFx(_loopFxPfb._fxPfb.loaded, ptPos).GetComponent<Game_Fx>();
                _updateFxList.Add(gfx,_loopFxPfb._bonePt);
			}
            // Example: with _duration 30 and _intensifyNum 1, the window closes after 30 seconds
            // of game time or right after one intensified action, whichever comes first.
            while (_timePast < _duration && intensifyNum>0)
            {
                _timePast += rGameDTime;
                if (_curActionSkillStart)
                {
                    intensifyNum--;

                    if (_intensifyFxPfb._fxPfb.loaded != null)
					{
						Game_Fx gfx = Game_ExFunc.instFx(_intensifyFxPfb._fxPfb.loaded, _role.getBonePos(_loopFxPfb._bonePt)).GetComponent<Game_Fx>();
						_updateFxList.Add(gfx,_intensifyFxPfb._bonePt);
					}
                    // Waits for the animation time of the action skill stored by
                    // isAllSkillConditionOk before firing done.
                    yield return new WaitForSeconds(_curActionSkill.rwCurAniTime);

                    fireEvts("done", _role, null, this);
                    _role.notify("msg_on_skillEvt", _role, null, this, "done");
                }
                yield return null;
            }

            // Reaching this point is a normal finish, so end is fired with isCancel false.
            stopAction(false);
        }
        private void updateFx()
        {
            if (_updateFxList != null)
			{
				foreach (var obj in _updateFxList)
				{
					// Destroyed effects compare equal to null in Unity and are skipped until endFx
					// clears the map.
					if (obj.Key != null)
					{
						obj.Key.rTrans.position = _role.getBonePos(obj.Value);
					}
				}
			}
		}

		private void endFx()
		{
			if (_updateFxList != null)
			{
				foreach (var obj in _updateFxList)
				{
					if (obj.Key != null)
					{
						obj.Key.selfEnd();
					}
				}
				_updateFxList.Clear();
			}
			_updateFxList = null;
		}

		public override void stopAction(bool isCancel)
        {
            _timePast = 0;
            if (_coProcess != null)
            {
                StopCoroutine(_coProcess);
            }
            _coProcess = null;

			endFx();
            cdReset(true);
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        /// <summary>
        /// Each pass of the loop turns down this skill itself and null before asking the condition
        /// component; a skill that gets through is stored as _curActionSkill, whose animation time
        /// coProcess waits on.
        /// </summary>
        private bool isAllSkillConditionOk(Game_RoleSkill skill)
        {
            foreach (var condition in _skillConditionList)
            {
                //放技能的时候要排除增幅技能自己
                if (skill == this)
                {
                    return false;
                }
                if (skill == null)
                {
                    return false;
                }
                if (!condition.ICheckSkillCondition(skill))
                {
                    return false;
                }
            }
            _curActionSkill = skill;

            return true;
        }
    }

}
