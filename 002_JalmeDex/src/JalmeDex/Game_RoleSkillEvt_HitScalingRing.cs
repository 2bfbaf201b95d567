/*
 * Spawns an expanding ring that hits units as its edge passes them. Each fire call fixes a center
 * and starts a coroutine. For _waveTime seconds, every game frame, that coroutine sets the radius
 * to _radiusCurve times the skill's radius property, scales the wave effect to it and calls
 * makeHit. makeHit damages each living candidate whose distance from the center lies within one
 * unit inside the current radius, and a per-wave list keeps a unit from being hit twice by the
 * same ring. Running coroutines and wave effects are kept in lists so OnDestroy can stop and end
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 伸缩的圆环
    /// </summary>
    public class Game_RoleSkillEvt_HitScalingRing : Game_RoleSkillEvt
    {
        [SerializeField] private RefGameObject _waveFxPfb;
        [SerializeField] private RefGameObject _hitFxPfb;
        [SerializeField] private string _chasePt;
        [SerializeField] private AnimationCurve _radiusCurve;
        [SerializeField] private float _waveTime;
        [SerializeField] private eChoseType _choseType = eChoseType.enemy;
        [SerializeField] private eChoseArea _choseArea;

        [Header("snd")] [SerializeField] private Game_RoleAudio _sndHit;
        Game_Role _role;
        Game_RoleSkill _skill;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        /// <summary>
        /// Stops every wave started by fire and ends their effects, so no ring keeps hitting or
        /// stays on screen once this component is gone.
        /// </summary>
        void OnDestroy()
        {
            foreach (var var in _coWaveList)
            {
                if (var != null) StopCoroutine(var);
            }

            _coWaveList.Clear();
            foreach (var fx in _waveFxList)
            {
                if (fx)
                {
                    fx.selfEnd();
                }
            }

            _waveFxList.Clear();
        }

        List<IEnumerator> _coWaveList = new List<IEnumerator>();
        List<Game_Fx> _waveFxList = new List<Game_Fx>();
        /// <summary>
        /// Center handed from fire to the coroutine it starts; all waves share it, so each wave
        /// keeps its own copy.
        /// </summary>
        Vector3 _exPos;

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The first extra argument, if given, sets the center; otherwise the caster's _chasePt
            // bone position is used. A negative height is raised to 0.
            _exPos = CommonCode.Ex.getVal(exData, 0, caster.getBonePos(_chasePt));
            if (_exPos.y < 0)
                _exPos.y = 0;
            IEnumerator co;
            StartCoroutine(co = coWave(caster));
            _coWaveList.Add(co);
        }

        private IEnumerator coWave(Game_Role caster)
        {
            Game_Fx waveFx = null;
            // Copies the center now, because a later fire call overwrites _exPos while this wave
            // is still running.
            var center = _exPos;
            if (_waveFxPfb.loaded)
            {
                var repFx = _skill.getRepFx(_waveFxPfb);
                //init
                var trans = Game_ExFunc.instFx(repFx.loaded, _exPos, 0);
                waveFx = trans.GetComponent<Game_Fx>();
                _waveFxList.Add(waveFx);
            }

            float curRadius = 0f;
            var radiusProp = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, _choseArea == eChoseArea.area);
            List<Game_Role> hitList = new List<Game_Role>();
            float waveStep = 0;
            while (waveStep < _waveTime)
            {
                // waveStep / _waveTime runs from 0 up to just below 1; with a curve value of 0.5
                // and a radius property of 6, the ring has radius 3 on that frame.
                curRadius = _radiusCurve.Evaluate(waveStep / _waveTime) * radiusProp;
                // Restores the shared center, which makeHit reads, in case another wave changed
                // it.
                _exPos = center;
                makeHit(caster, hitList, curRadius);
                if (waveFx)
                {
                    setFx(waveFx, curRadius);
                }

                // Advances by game delta time, so the wave lasts _waveTime in game time; one extra
                // frame passes before the effect ends.
                waveStep += Glb.rGameDTime;
                yield return null;
            }

            yield return null;
            if (waveFx)
            {
                waveFx.selfEnd();
            }
        }

        void setFx(Game_Fx waveFx, float curRadius)
        {
            waveFx.rTrans.localScale = Vector3.one * curRadius;
        }

        void makeHit(Game_Role caster, List<Game_Role> hitList, float curRadius)
        {
            var center = _exPos;
            // Layer mask to search: scene by default, the caster's own or opposite layer, or for
            // both, scene combined with both layers.
            eLayer rLayer = eLayer.scene;
            switch (_choseType)
            {
                case eChoseType.ally:
                    rLayer = Game_ExFunc.getSelfLayerE(caster);
                    break;
                case eChoseType.enemy:
                    rLayer = Game_ExFunc.getOppositeLayerE(caster);
                    break;
                case eChoseType.both:
                    rLayer |= Game_ExFunc.getSelfLayerE(caster);
                    rLayer |= Game_ExFunc.getOppositeLayerE(caster);
                    break;
            }

            // Candidates come from a circle of radius curRadius around the caster's current
            // position; they are then filtered by their distance from the wave center.
            var list = _skill.getTargetListByArea(rLayer, curRadius, caster.rTrans.position);
            var i = 0;
            foreach (var t in list)
            {
                if (t == null || !t.rIsAlive) continue;
                float disSqr = (Game_ExFunc.fitOnTerrain(t.rTrans.position) - center).magnitude;
                // Only units in the ring's edge band are hit: with curRadius 5, distances from 4
                // to 5 qualify. Distance uses the unit's position fitted on terrain.
                if (disSqr >= curRadius - 1 && disSqr <= curRadius && !hitList.Contains(t))
                {
                    hitList.Add(t);
                    // Units on this role's own layer are marked as hit but take no damage. The
                    // named entity with skin "1", when this role cast the ring, starts a new ring
                    // of its own through fire, centered on that entity's _chasePt bone.
                    if (t.gameObject.layer == _role.gameObject.layer)
                    {
                        if (t.name.Equals("boss_s4_doChoice_entity") && t != _role &&
                            t.rAni.Skeleton.Skin.Name == "1" && caster == _role)
                        {
                            fire(_onKey, t, null, _skill);
                        }
                        continue;
                    }
                    // i counts the units damaged in this call, so getOverlapDamage receives 0 for
                    // the first, 1 for the second and so on.
                    float overlapDamage = _skill.getOverlapDamage(i);
                    var atkDis = Ex.getProp(_skill.rRunData, eRoleSkillPropType.rangeDamage_x);
                    atkDis = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(_skill.rRole,
                        eRoleSkillPropType.rangeDamage_x, atkDis, "msg_generic", caster, t);
                    // Adds rangeDamage_x per whole unit of distance: at 4.7 units with
                    // rangeDamage_x 2, this adds 8.
                    overlapDamage += atkDis * (int)disSqr;
                    if (_hitFxPfb.loaded)
                    {
                        Game_ExFunc.instFxHit(_skill.getRepFx(_hitFxPfb).loaded, t);
                    }

                    Ex.fmod_play(_sndHit, _role);
                    Game_RoleSkill.onHit(_role, t, _skill, overlapDamage);

                    i++;
                }
            }
        }
    }
}
