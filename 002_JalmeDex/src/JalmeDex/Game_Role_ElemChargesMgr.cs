using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// The player's element charges (fire, ice, poison, thunder). Each element holds between its
    /// minimum and maximum charges; a charge older than the element's duration falls off, down to
    /// the minimum. Every charge applies the element's property mods once to the role's run data,
    /// and one charge effect per charge is shown under the element's root.
    /// </summary>
    public class Game_Role_ElemChargesMgr : MonoBehaviour
    {
        [SerializeField] ElemChargesConfig[] _configs = new ElemChargesConfig[0];
        [SerializeField] int _baseMinCharges = 0;
        [SerializeField] int _baseMaxCharges = 3;
        [SerializeField] float _baseDuration = 10f;

        /// <summary>
        /// A charge was added; the flag tells whether the element is now full.
        /// </summary>
        public event Action<eElemType, bool> onAddElemCharges;
        /// <summary>
        /// Charges were used; the count is how many.
        /// </summary>
        public event Action<eElemType, int> onUseElemCharges;
        /// <summary>
        /// A charge was offered to an element that is already full.
        /// </summary>
        public event Action<eElemType> onCantAddRtElemCharges;

        Game_Role _role;
        readonly Dictionary<eElemType, Game_Role_ElemCharges> _elemCharges = new Dictionary<eElemType, Game_Role_ElemCharges>();
        readonly Dictionary<eElemType, float> _durationRate = new Dictionary<eElemType, float>();
        readonly Dictionary<eElemType, int> _appliedCharges = new Dictionary<eElemType, int>();
        readonly Dictionary<eElemType, List<GameObject>> _chargesFx = new Dictionary<eElemType, List<GameObject>>();
        readonly Dictionary<eElemType, IEnumerator> _timeSteps = new Dictionary<eElemType, IEnumerator>();

        public void initElemCharges(Game_Role role)
        {
            _role = role;
            foreach (eElemType type in Enum.GetValues(typeof(eElemType)))
            {
                _elemCharges[type] = new Game_Role_ElemCharges(type, _baseMinCharges, _baseMinCharges, _baseMaxCharges,
                    _baseDuration, new List<Game_Role_PropMod>());
                _durationRate[type] = 0f;
                _appliedCharges[type] = 0;
                _chargesFx[type] = new List<GameObject>();
                refreshFx(type);
            }
        }

        public Game_Role_ElemCharges getRunElemCharges(eElemType type)
        {
            return _elemCharges[type];
        }

        int maxOf(Game_Role_ElemCharges ec)
        {
            return Mathf.Max(ec._maxCharges, 0);
        }

        int minOf(Game_Role_ElemCharges ec)
        {
            return Mathf.Clamp(ec._minCharges, 0, maxOf(ec));
        }

        public bool canUseRtElemCharges(eElemType type)
        {
            return getRunElemCharges(type)._rtCharges > 0;
        }

        public void addRtElemCharges(eElemType type)
        {
            var ec = getRunElemCharges(type);
            restartTimeStep(type);
            if (ec._rtCharges >= maxOf(ec))
            {
                onCantAddRtElemCharges?.Invoke(type);
                return;
            }
            setRtCharges(type, ec._rtCharges + 1);
            var cfg = findConfig(type);
            if (cfg != null && cfg._root != null)
            {
                cfg._tweener?.Kill(true);
                cfg._tweener = cfg._root.DOPunchScale(Vector3.one * 0.2f, 0.3f);
            }
            onAddElemCharges?.Invoke(type, ec._rtCharges >= maxOf(ec));
        }

        /// <summary>
        /// Uses one charge, or with useAll every charge held; the element then keeps its minimum.
        /// Returns the number of charges used.
        /// </summary>
        public int useRtElemCharges(eElemType type, bool useAll = true)
        {
            var ec = getRunElemCharges(type);
            int count = useAll ? ec._rtCharges : Mathf.Min(ec._rtCharges, 1);
            if (count <= 0)
            {
                return 0;
            }
            setRtCharges(type, Mathf.Max(ec._rtCharges - count, minOf(ec)));
            onUseElemCharges?.Invoke(type, count);
            return count;
        }

        /// <summary>
        /// Changes the maximum by num; changes are summed as given, so adding and later removing the
        /// same num restores the old maximum.
        /// </summary>
        public void setMaxECWithNum(eElemType type, int num)
        {
            var ec = getRunElemCharges(type);
            ec._maxCharges += num;
            setRtCharges(type, ec._rtCharges);
        }

        public void setMinECWithNum(eElemType type, int num)
        {
            var ec = getRunElemCharges(type);
            ec._minCharges += num;
            setRtCharges(type, ec._rtCharges);
        }

        /// <summary>
        /// rate is a share of the base duration, e.g. 0.5 makes charges last 50% longer.
        /// </summary>
        public void setElemChargesDuration(eElemType type, float rate)
        {
            _durationRate[type] += rate;
            getRunElemCharges(type)._duration = _baseDuration * Mathf.Max(1f + _durationRate[type], 0f);
        }

        /// <summary>
        /// Adds a property mod applied once per charge, or removes one equal mod.
        /// </summary>
        public void setElemChargesProp(eElemType type, Game_Role_PropMod mod, bool isAdd)
        {
            var ec = getRunElemCharges(type);
            applyPropMod(type, false);
            if (isAdd)
            {
                ec._modRoleProps.Add(mod);
            }
            else
            {
                int index = ec._modRoleProps.FindIndex(m => m._op == mod._op && m._prop._type == mod._prop._type && m._prop._val == mod._prop._val);
                if (index >= 0)
                {
                    ec._modRoleProps.RemoveAt(index);
                }
            }
            applyPropMod(type, true);
        }

        /// <summary>
        /// Puts the charges' mods into (or takes them out of) the role's run data; the role calls
        /// this with true after rebuilding its run data.
        /// </summary>
        public void calElemChargesPropMod(bool isActive)
        {
            foreach (eElemType type in _elemCharges.Keys)
            {
                applyPropMod(type, isActive);
            }
        }

        void applyPropMod(eElemType type, bool isActive)
        {
            if (_role == null)
            {
                return;
            }
            var ec = getRunElemCharges(type);
            int charges = isActive ? ec._rtCharges : _appliedCharges[type];
            if (charges > 0)
            {
                foreach (var mod in ec._modRoleProps)
                {
                    Ex.mod(_role.rRunData, _role.rBaseData, mod._op, mod._prop._type, mod._prop._val * charges, isActive, _role);
                }
            }
            _appliedCharges[type] = isActive ? ec._rtCharges : 0;
        }

        /// <summary>
        /// Sets the current charges, kept between the minimum and the maximum, and moves the
        /// property mods and effects along.
        /// </summary>
        void setRtCharges(eElemType type, int val)
        {
            var ec = getRunElemCharges(type);
            val = Mathf.Clamp(val, minOf(ec), maxOf(ec));
            if (val == ec._rtCharges && val == _appliedCharges[type])
            {
                return;
            }
            applyPropMod(type, false);
            ec._rtCharges = val;
            applyPropMod(type, true);
            refreshFx(type);
        }

        ElemChargesConfig findConfig(eElemType type)
        {
            foreach (var cfg in _configs)
            {
                if (cfg._elemType == type)
                {
                    return cfg;
                }
            }
            return null;
        }

        void refreshFx(eElemType type)
        {
            var cfg = findConfig(type);
            if (cfg == null || cfg._root == null)
            {
                return;
            }
            var list = _chargesFx[type];
            int count = getRunElemCharges(type)._rtCharges;
            while (list.Count > count)
            {
                list[list.Count - 1].safeDestory();
                list.RemoveAt(list.Count - 1);
            }
            GameObject pfb = cfg._chargesFxPfb != null ? cfg._chargesFxPfb.loaded : null;
            while (pfb != null && list.Count < count)
            {
                list.Add(Instantiate(pfb, cfg._root));
            }
        }

        /// <summary>
        /// Starts the element's countdown again: after each full duration without a new charge,
        /// one charge falls off until the minimum is reached.
        /// </summary>
        void restartTimeStep(eElemType type)
        {
            if (_timeSteps.TryGetValue(type, out var old) && old != null)
            {
                StopCoroutine(old);
            }
            IEnumerator co = coTimeStep(type);
            _timeSteps[type] = co;
            var cfg = findConfig(type);
            if (cfg != null)
            {
                cfg._coTimeStep = co;
            }
            StartCoroutine(co);
        }

        IEnumerator coTimeStep(eElemType type)
        {
            var ec = getRunElemCharges(type);
            while (true)
            {
                float duration = ec._duration;
                if (duration <= 0f)
                {
                    yield break;
                }
                yield return new WaitForSeconds(duration);
                if (ec._rtCharges <= minOf(ec))
                {
                    yield break;
                }
                setRtCharges(type, ec._rtCharges - 1);
            }
        }

        void OnDestroy()
        {
            foreach (var cfg in _configs)
            {
                cfg._tweener?.Kill();
            }
        }
    }
}
