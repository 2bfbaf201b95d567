/*
 * Abstract base for arrows whose flight coroutine can be restarted and which pick random targets
 * in range. onInit sets pierce and applies the split adjustments (pierce 0, smaller scale) and the
 * size scale. It then clears _isRecycleCast and calls Run. Run stops any running flight before
 * starting the subclass's coFly, so _coFly holds at most one flight at a time.
 */
using System;
using System.Collections;
using CommonCode;
using UnityEngine;
using Object = System.Object;

namespace JalmeDex
{
    public abstract class Game_CastObj_RecoveryArrow : Game_CastObj, IRecoveryArrow
    {
        /// <summary>
        /// Cleared by onInit; subclasses read it to tell a recycle cast from a normal one.
        /// </summary>
        protected bool _isRecycleCast;
        protected Vector3 _dir;
        protected Coroutine _coFly;

        public Vector3 rwDir
        {
            get { return _dir; }
            set { _dir = value; }
        }

        public override void onInit()
        {
            rwCurPierce = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.pierce);
            Game_Role skipRole = _exData.getVal<Game_Role>(1, null);
            bool divide = false;
            if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide) > 0 && skipRole != null)
            {
                divide = true;
                if (skipRole == _target)
                {
                    _target = getTargetInNewRange(_trans.position, skipRole);
                }
            }

            float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size);
            if (divide)
            {
                rwCurPierce = 0;
            }
            
            float scale = 1 + size;
            if (divide)
            {
                scale *= Vals.Inst._exVals._divideScale;
            }
            _trans.localScale *= scale;
            
            _isRecycleCast = false;
            Run();
        }

        public void Run()
        {
            if (_coFly != null)
            {
                StopCoroutine(_coFly);
            }
            _coFly = StartCoroutine(coFly());
        }

        protected abstract IEnumerator coFly();

        /// <summary>
        /// Rejects null, dead or stealthed roles, so callers get either a valid target or null.
        /// </summary>
        private Game_Role checkTarget(Game_Role hitOne)
        {
            if (hitOne == null || !hitOne.rIsAlive)
            {
                return null;
            }
            if (hitOne.rwStealth)
            {
                return null;
            }

            return hitOne;
        }

        /// <summary>
        /// Area-search filter; the base accepts every role and subclasses narrow it.
        /// </summary>
        protected virtual bool CheckHitOne(Game_Role hitOne)
        {
            return true;
        }

        /// <summary>
        /// Searches enemies within the skill's attack distance of checkPos and takes a random one.
        /// When skipRole is given, the pick goes through randOther with skipRole. Any exception is
        /// logged and yields null.
        /// </summary>
        public Game_Role getTargetInNewRange(Vector3 checkPos, Game_Role skipRole = null)
        {
            try
            {
                float checkSize = _skill.getAtkDis();
                Game_Role[] arr = _skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(_caster), checkSize, checkPos, CheckHitOne);
                return checkTarget(skipRole
                    ? CommonCode.Ex.randOther(skipRole, arr)
                    : arr.randGet());
            }
            catch (Exception e)
            {
                CommonCode.Ex.log(e.ToString());
            }

            return null;
        }
    }
}
