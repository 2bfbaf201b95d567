using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Base of every skill cast object (fly, area, bomb...): holds caster, target, skill and the extra
    /// data it was cast with, passes its hits and its end to the handlers the caster hung on it, counts
    /// pierce, and goes back to the pool or is destroyed when it ends.
    /// </summary>
    public class Game_CastObj : MonoBehaviour
    {
        protected Game_Role _caster;
        protected Game_Role _target;
        protected Game_RoleSkill _skill;
        protected object[] _exData;
        protected Transform _trans;

        // fly, hitPos, hitOne, stackPfb, exDamage_x
        public Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> _evtHit;
        public Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> _evtEnd;
        // extra skill props applied to each hit, e.g. scaled by the pierce left
        public List<Func<Game_CastObj, List<Game_RoleSkill_PropMod>>> _onAddPropDataFunc = new List<Func<Game_CastObj, List<Game_RoleSkill_PropMod>>>();

        private List<Game_RoleSkill_PropMod> _baseData = new List<Game_RoleSkill_PropMod>();
        private int _curPierce;
        private int _hitCount;
        protected int lastHitFrame = -1;
        private List<DG.Tweening.Tween> _lifeTweenList = new List<DG.Tweening.Tween>();

        public Transform rTrans { get { return _trans; } }
        public Game_Role rCaster { get { return _caster; } }
        public Game_Role rTarget { get { return _target; } }
        public Game_RoleSkill rSkill { get { return _skill; } }
        // pierce left: each hitting frame spends one, below 0 the object ends
        public int rwCurPierce { get { return _curPierce; } set { _curPierce = value; } }
        public int rHitCount { get { return _hitCount; } }
        // tweens that live as long as this object, killed with it
        public List<DG.Tweening.Tween> rLifeTweenList { get { return _lifeTweenList; } }
        // false while a hit of this frame has already spent pierce
        protected bool rIsNewHitFrame { get { return lastHitFrame != Time.frameCount; } }

        // skill props added to every hit of this object
        public List<Game_RoleSkill_PropMod> rBaseData { get { return _baseData; } }

        // rBaseData and the props the handlers add now; null when there are none
        public List<Game_RoleSkill_PropMod> rData
        {
            get
            {
                List<Game_RoleSkill_PropMod> ret = _baseData.Count > 0 ? new List<Game_RoleSkill_PropMod>(_baseData) : null;
                foreach (var func in _onAddPropDataFunc.ToArray())
                {
                    var mods = func(this);
                    if (mods == null) continue;
                    if (ret == null) ret = new List<Game_RoleSkill_PropMod>();
                    ret.AddRange(mods);
                }
                return ret;
            }
        }

        protected virtual void Awake()
        {
            _trans = transform;
        }

        protected virtual void OnDestroy()
        {
            killLifeTweens();
        }

        public void init(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_trans == null) _trans = transform;
            _caster = caster;
            _target = target;
            _skill = skill;
            _exData = exData ?? new object[0];
            onInit();
        }

        public virtual void onInit()
        {
        }

        /// <summary>
        /// Called when a pooled object is taken out again: forgets the last cast.
        /// </summary>
        public virtual void ResetCast()
        {
            killLifeTweens();
            _evtHit = null;
            _evtEnd = null;
            _onAddPropDataFunc.Clear();
            _baseData.Clear();
            _caster = null;
            _target = null;
            _skill = null;
            _exData = null;
            _curPierce = 0;
            _hitCount = 0;
            lastHitFrame = -1;
        }

        private void killLifeTweens()
        {
            foreach (var tween in _lifeTweenList)
            {
                if (tween != null) tween.Kill();
            }
            _lifeTweenList.Clear();
        }

        public Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> getEvtHit()
        {
            return _evtHit;
        }

        public Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> getEvtEnd()
        {
            return _evtEnd;
        }

        public void onHit(Game_CastObj fly, Vector3 hitPos, Game_Role hitOne = null, RefGameObject stackPfb = null, float exDamageX = 0f)
        {
            _hitCount++;
            if (_caster != null && hitOne != null)
            {
                _caster.rEvtManager.onCastHit(this, hitOne);
            }
            if (_evtHit != null) _evtHit(fly, hitPos, hitOne, stackPfb, exDamageX);
        }

        public void onEnd(Game_CastObj fly, Vector3 endPos, Game_Role hitOne = null, RefGameObject stackPfb = null, float exDamageX = 0f)
        {
            if (_evtEnd != null) _evtEnd(fly, endPos, hitOne, stackPfb, exDamageX);
        }

        protected void onEndDestroy(Game_CastObj fly, Vector3 endPos)
        {
            onEnd(fly, endPos);
            selfEnd();
        }

        // the hit state of each hit this object made goes to the caster's listeners
        public void onCastHitState(HitState hitState)
        {
            if (_caster != null)
            {
                _caster.rEvtManager.onCastHitState(this, hitState);
            }
        }

        /// <summary>
        /// Puts a pooled object back to its pool; false when it is not pooled.
        /// </summary>
        protected bool checkPoolFx()
        {
            var helper = GetComponent<fx_pool_helper>();
            if (helper == null) return false;
            killLifeTweens();
            SingletonUnity<fx_tool_pool>.Instance.addFx(helper);
            return true;
        }

        /// <summary>
        /// Ends the effects under this object; they are detached first so they can play out.
        /// </summary>
        public void endFx(bool isSelfEnd = false)
        {
            var fxs = GetComponentsInChildren<Game_Fx>();
            foreach (var fx in fxs)
            {
                if (fx.gameObject == gameObject) continue;
                fx.rTrans.parent = null;
                if (isSelfEnd)
                {
                    fx.selfEnd();
                }
                else
                {
                    fx.end();
                }
            }
        }

        /// <summary>
        /// Ends the object at once: a pooled one goes back to its pool, any other one lets its
        /// effects play out and is destroyed.
        /// </summary>
        public void endFxAndDestroy()
        {
            if (checkPoolFx()) return;
            endFx();
            Ex_GameObject.safeDestory(gameObject);
        }

        public virtual void selfEnd()
        {
            endFx(true);
            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
