/*
 * Draws beams from each spell dust role within the skill's radius to the owning role while the
 * coroutine started by _startKey runs. It can also set the skill's rune power to the dust count
 * plus one. Each frame the beams are matched to the current dust set. A dust that already had a
 * beam keeps it, and any other dust takes a beam from _beamCache or gets a new instance. Leftover
 * beams are hidden and cached. The run ends after _duration seconds, on _endKey or on destroy, and
 * then EndBeam destroys every beam and resets the power to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CommonCode;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Security.Policy;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_SpellDustBeam : Game_RoleSkillEvt
    {
        [Header("持续时间,如果是开关则用endKey控制结束,此值为-1")]
        [SerializeField]
        float _duration = -1;
        [SerializeField]
        string _startKey;
        [SerializeField]
        string _endKey;
        [SerializeField]
        RefGameObject _fxBeam;
        [Header("是否根据浮尘数量设置power")]
        [SerializeField]
        bool _isSpellDustCount2Power = false;

        Stack<Game_Fx_Beam> _beamCache = new Stack<Game_Fx_Beam>();
        Dictionary<Game_Role, Game_Fx_Beam> _beamDic = new Dictionary<Game_Role, Game_Fx_Beam>();

        Game_Role _role;
        Game_RoleSkill _skill;
        Game_Role _target;

        Coroutine _coFireBeam;

        void Awake()
        {
            // The start and end keys are added to _onKey only when an end key is configured.
            if (_endKey.isNotNull())
            {
                _onKey += " " + _startKey;
                _onKey += " " + _endKey;
            }
        }

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }

        void OnDestroy()
        {
            EndBeam();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key == _startKey)
            {
                // A second start restarts the run, so two loops never share the same beam
                // dictionaries.
                if (_coFireBeam != null) StopCoroutine(_coFireBeam);
                _coFireBeam = StartCoroutine(coFireBeam());
            }
            else if (key == _endKey)
            {
                EndBeam();
            }
        }

        protected IEnumerator coFireBeam()
        {
            float time = 0;
            int curPower = 0;
            // A negative _duration loops until EndBeam stops it. The wait comes before the first
            // scan, so beams appear from the next frame.
            while (_duration < 0 || time < _duration)
            {
                yield return null;
                time += Glb.rGameDTime;
                Game_Role[] totems = GetSpellDust();
                if (totems == null || totems.Length == 0)
                {
                    foreach(var beam in _beamDic)
                    {
                        // The Contains check keeps a beam from being pushed into the cache twice.
                        if (!_beamCache.Contains(beam.Value))
                        {
                            _beamCache.Push(beam.Value);
                        }
                        if (beam.Value.gameObject.activeSelf)
                        {
                            beam.Value.gameObject.SetActive(false);
                        }
                    }
                    _beamDic.Clear();
                    // curPower starts at 0, so the first frame with no dust sets power 1. The
                    // power is only rewritten when it changes, and the dynamic values are cleared
                    // first.
                    if (_isSpellDustCount2Power && curPower != 1)
                    {
                        _skill.clearDynamicVal();
                        curPower = 1;
                        _skill.setRuneData(_skill.getRuneData(), curPower);
                    }
                    continue;
                }

                var newBeamDic = new Dictionary<Game_Role, Game_Fx_Beam>();
                foreach (var t in totems)
                {
                    shootBeam(t, newBeamDic);
                }

                foreach(var beam in _beamDic)
                {
                    if (!newBeamDic.ContainsValue(beam.Value))
                    {
                        _beamCache.Push(beam.Value);
                        beam.Value.gameObject.SetActive(false);
                    }
                }
                _beamDic = newBeamDic;

                // Example: three dust roles give power 4.
                if (_isSpellDustCount2Power && curPower != totems.Length + 1)
                {
                    _skill.clearDynamicVal();
                    curPower = totems.Length + 1;
                    _skill.setRuneData(_skill.getRuneData(), curPower);
                }
            }
            // The field is cleared before EndBeam, so EndBeam does not call StopCoroutine on the
            // coroutine that is running.
            _coFireBeam = null;
            EndBeam();
        }

        protected Game_Role[] GetSpellDust()
        {
            // The spellDust ban is lifted only for this area query on the role's own layer, and it
            // is set again afterwards.
            _skill.rwBanRoleTypes.Remove(eRoleType.spellDust);

            var range = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            var totems = _skill.getTargetListByArea(_role.getSelfLayerE(), range, _role.rTrans.position, CheckSpellDust);

            _skill.rwBanRoleTypes.Add(eRoleType.spellDust);

            return totems;
        }

        protected bool CheckSpellDust(Game_Role role)
        {
            if (role == null || role.rMisc._roleType != eRoleType.spellDust)
            {
                return false;
            }

            return true;
        }
       
        void EndBeam()
        {
            if(_coFireBeam != null)
            {
                StopCoroutine(_coFireBeam);
            }

            // Active and cached beams are both destroyed rather than pooled, so a later start
            // builds new ones.
            foreach(var beam in _beamDic)
            {
                if (beam.Value != null)
                {
                    beam.Value.gameObject.safeDestory();
                }
            }
            foreach(var beam in _beamCache)
            {
                if (beam != null)
                {
                    beam.gameObject.safeDestory();
                }
            }
            _beamDic.Clear();
            _beamCache.Clear();

            // The check is needed because OnDestroy can call EndBeam before Start has set _skill.
            if (_skill != null)
            {
                _skill.setRuneData(_skill.getRuneData(), 0);
            }
        }

        void shootBeam(Game_Role shootRole, Dictionary<Game_Role, Game_Fx_Beam> beamDic)
        {
            // A dust that appears twice in the list gets only one beam.
            if (beamDic.ContainsKey(shootRole))
            {
                return;
            }
            Vector3 startPos = shootRole.rCenterPos;
            // Every beam ends at the owning role's centre, since GetTarget returns _role.
            Vector3 endPos = GetTarget().rCenterPos;
            Vector3 dir = (endPos - startPos).normalized;
            Vector3 targetPos = endPos;

            Game_Fx_Beam beamFx = null;
            if (_beamDic.ContainsKey(shootRole))
            {
                beamFx = _beamDic[shootRole];
            }
            else
            {
                if (_beamCache.Count > 0)
                {
                    beamFx = _beamCache.Pop();
                }
                // A new beam is instantiated only when the cache is empty, and its prefab goes
                // through the skill's getRepFx.
                if (beamFx == null)
                {
                    GameObject fo = UnityEngine.Object.Instantiate(_skill.getRepFx(_fxBeam).loaded);
                    beamFx = fo.GetComponent<Game_Fx_Beam>();
                }
            }

            beamDic.Add(shootRole, beamFx);
            beamFx.rPosList.Clear();
            beamFx.rPosList.Add(startPos);
            beamFx.rPosList.Add(targetPos);
            beamFx.beamPos();
            beamFx.wBeamWidth = 1;
            beamFx.gameObject.SetActive(true);
        }

        Game_Role GetTarget()
        {
            return _role;
        }
    }
}
