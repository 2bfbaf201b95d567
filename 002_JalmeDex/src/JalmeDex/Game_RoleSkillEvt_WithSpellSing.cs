/*
 * Attaches itself as a cell on the role that owns the sibling Game_RoleSkill when it starts, and
 * detaches when destroyed. coGetSpellDust collects spellDust-type roles on the caster's own layer
 * within the skill radius. For each one it clones the dust's effect, announces and deletes the
 * dust role, then tweens the clone toward the caster. It then waits for the longest flight and
 * stores how many were taken in _getCount.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>skilrune[withabout.][1tostart2toend.]</summary>
    public class Game_RoleSkillEvt_WithSpellSing : Game_RoleSkillEvt
    {
        [SerializeField] private eSpellSingWithType _withType = eSpellSingWithType.assimilateSpellDust;
        [SerializeField] private string _skillRuneType;

        [SerializeField] private float _perAdd = 0.1f;
        [SerializeField] private ValMinMax _flyTime;
        [SerializeField] private RefGameObject _flyFxPfb;
        [SerializeField] private RefGameObject _delFxPfb;

        private string _keyOnStart = "sing_start";
        private string _keyOnEnd = "sing_end";

        private Game_Role _role;
        private Game_RoleSkill _skill;
        private Game_RoleSkill _singSkill;

        private int _getCount;
        private IEnumerator _coGetSpellDust;

        /// <summary>
        /// Requires a Game_RoleSkill on the same GameObject. _role is assigned only here, which is
        /// why OnDestroy bails out when Start never ran.
        /// </summary>
        private void Start()
        {
            _skill = this.GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }

        private void OnDestroy()
        {
            if (_role == null)
            {
                return;
            }


            // Unity's bool conversion is false for a missing or destroyed skill, so the dynamic
            // value is removed only from a live one.
            if (_singSkill)
            {
                _singSkill.removeDynamicVal(eRoleSkillPropType.atkM_roleRate);
            }

            _role.removeCell(this);
        }

        private IEnumerator coGetSpellDust()
        {
            var radius = _skill.rRunData.getProp(eRoleSkillPropType.radius, true);
            var roleList = _skill.getTargetListByArea(_role.getSelfLayerE(), radius, _role.rTrans.position);
            var addedRoleList = new List<Game_Role>();
            var maxFlyTime = 0f;
            foreach (var role in roleList)
            {
                if (role == null || role.rMisc._roleType != eRoleType.spellDust)
                {
                    continue;
                }


                addedRoleList.Add(role);
                var startPos = role.rTrans.position;
                // The effect is cloned before role.del() so that the tween has an object of its
                // own to move. Instantiate without a parent puts the clone at the scene root.
                var spellDustFx = GameObject.Instantiate(role.GetComponentInChildren<Game_Fx>().gameObject)
                    .GetComponent<Game_Fx>();
                spellDustFx.rTrans.position = role.rTrans.position;
                if (_flyFxPfb.loaded)
                {
                    _flyFxPfb.loaded.instFx(Vector3.zero, 1, spellDustFx.rTrans);
                }

                // The notification is sent before del so that listeners receive the dust role
                // while it still exists.
                _role.notify("msg_on_del", _role, role);
                role.del();
                var flyTime = _flyTime.RandVal;
                // Tracks the longest random flight. For example, flights of 0.4, 0.7 and 0.5 s
                // make the coroutine wait 0.7 s.
                maxFlyTime = maxFlyTime.max(flyTime);
                // Tweens a plain 0 to 1 value and lerps from the fixed start point toward the
                // caster's current position on every update, so the effect follows a moving
                // caster. Updates are skipped once either object is gone.
                DOTween.To(() => { return 0f; }, (val) =>
                    {
                        if (spellDustFx && _role)
                        {
                            var pos = Vector3.Lerp(startPos, _role.rTrans.position, val);
                            spellDustFx.rTrans.position = pos;
                        }
                    }, 1f, flyTime)
                    .SetEase(Ease.OutSine)
                    .OnComplete(() =>
                    {
                        // On arrival, a delete effect is spawned where the clone ended, then the
                        // clone is ended.
                        if (_delFxPfb.loaded)
                        {
                            _delFxPfb.loaded.instFx(spellDustFx.rTrans.position);
                        }

                        if (spellDustFx)
                        {
                            spellDustFx.end();
                        }
                    });
            }


            // The count is stored before the wait, so it is readable while the effects are still
            // flying.
            _getCount = addedRoleList.Count;
            yield return new WaitForSeconds(maxFlyTime);
            // Clearing the handle after the longest flight marks that no gathering run is active.
            _coGetSpellDust = null;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }

        private enum eSpellSingWithType
        {
            none,
            assimilateSpellDust,
        }
    }
}
