/*
 * Fires a volley of arrow effects from the caster, then after _delayTime rains arrows onto areas
 * around nearby enemies; each area damages the roles in it and stacks arrows on them. fire
 * computes the count _mul, which sets both the number of arrows released and the number of rains.
 * getTargetList fills _targetPosList just before rainArrow reads it. hitArea runs _delayHitTime
 * after each rain effect.
 */
using CommonCode;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_RainingBow : Game_RoleSkillEvt
    {
        /// <summary>
        /// Bone names for the single arrow's release line: the arrow travels from the first bone
        /// toward the second.
        /// </summary>
        [SerializeField] private string _startBone = "atk";
        [SerializeField] private string _endBone = "jian";
        /// <summary>
        /// Seconds from fire until target positions are gathered and the rain starts.
        /// </summary>
        [SerializeField] private float _delayTime = 1.0f;
        [SerializeField] private RefGameObject _arrowFxPfb;
        [SerializeField] private RefGameObject _rainFxPfb;
        /// <summary>
        /// Seconds between a rain effect and its damage.
        /// </summary>
        [SerializeField] private float _delayHitTime = 0.9f;
        [SerializeField] private RefGameObject _stackPfb;
        [SerializeField] private Game_RoleAudio _sndRelease;
        [SerializeField] private Game_RoleAudio _sndHit;

        /// <summary>
        /// Arrow and rain count from getMul, recomputed on each fire.
        /// </summary>
        private int _mul;
        private IEnumerator _coReleaseMulArrowFx;
        /// <summary>
        /// Ground positions the rain can land on, rebuilt by getTargetList for each rain.
        /// </summary>
        private List<Vector3> _targetPosList = new List<Vector3>(10);
        /// <summary>
        /// Units each arrow effect travels during its 0.5 s move.
        /// </summary>
        private const float _flyDis = 30;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            getMul(skill);

            // A count of one fires at once from bone positions. Any other count, zero included,
            // goes through the coroutine, whose loop spawns nothing for zero or less.
            if (_mul == 1)
            {
                releaseOneArrowFx(role, skill);
            }
            else
            {
                StartCoroutine(_coReleaseMulArrowFx = coReleaseMulArrowFx(role, skill));
            }

            // Targets are gathered after the delay rather than at fire time, so positions reflect
            // where enemies stand when the rain starts.
            this.delayCall(_delayTime, () =>
            {
                getTargetList(role, skill);
                rainArrow(role, skill);
            });
        }

        private void getMul(Game_RoleSkill skill)
        {
            int argMul = skill.rRunData.getPropInt(eRoleSkillPropType.mul);
            float fMul = skill.rRunData.getProp(eRoleSkillPropType.mul_x);
            // The result is truncated: mul 3 with mul_x 0.5 gives 4, and mul_x -1 gives 0.
            _mul = (int)(argMul * (1.0f + fMul));
        }

        private void releaseOneArrowFx(Game_Role role, Game_RoleSkill skill)
        {
            Vector3 startPos = role.getBonePos(_startBone);
            Vector3 targetPos = role.getBonePos(_endBone);
            Vector3 dir = (targetPos - startPos).normalized;
            Vector3 fxStartPos = getStartPos(startPos, dir);
            GameObject fxArrow = Object.Instantiate(skill.getRepFx(_arrowFxPfb).loaded, fxStartPos, Quaternion.identity);
            fxArrow.transform.right = dir;
            fxArrow.transform.DOMove(fxStartPos + dir * _flyDis, 0.5f).OnComplete(() =>
            {
                fxArrow.safeDestory();
            });
        }

        private IEnumerator coReleaseMulArrowFx(Game_Role role, Game_RoleSkill skill)
        {
            // Waits one frame before reading positions, then starts from rAtkPos and the fixed
            // "jian" bone instead of the configured bones.
            yield return null;
            Vector3 startPos = role.rAtkPos;
            Vector3 targetPos = role.getBonePos("jian");
            Vector3 dir = (targetPos - startPos).normalized;

            for (int i = 0; i < _mul; ++i)
            {
                Vector3 fxStartPos = getStartPos(startPos, dir);
                GameObject fxArrow = Object.Instantiate(skill.getRepFx(_arrowFxPfb).loaded, fxStartPos, Quaternion.identity);
                fxArrow.transform.right = dir;
                fxArrow.transform.DOMove(fxStartPos + dir * _flyDis, 0.5f).OnComplete(() =>
                {
                    fxArrow.safeDestory();
                });
                // A random gap of 0.05–0.15 s between arrows, so five arrows take about half a
                // second.
                yield return new WaitForSeconds(Random.Range(0.05f, 0.15f));
            }
        }

        private Vector3 getStartPos(Vector3 startPos, Vector3 dir)
        {
            float angle = Random.Range(0, 180.0f);
            float startDis = Random.Range(0.5f, 1.0f);
            // Rotates forward by a random 0–180° through the rotateX extension for a 0.5–1 unit
            // sideways spread, then adds a 0.2–0.4 unit push along the flight direction.
            Vector3 otherDir = Vector3.forward.rotateX(angle);
            Vector3 fxStartPos = startPos + startDis * otherDir;
            float otherStartDis = Random.Range(0.2f, 0.4f);
            return fxStartPos + otherStartDis * dir;
        }

        private void getTargetList(Game_Role role, Game_RoleSkill skill)
        {
            _targetPosList.Clear();
            Vector3 pos = role.rTrans.position;
            eLayer layer = Game_ExFunc.getOppositeLayerE(role);
            float radius = skill.rRunData.getProp(eRoleSkillPropType.atkDis);
            var targetList = skill.getTargetListByArea(layer, radius, pos);
            foreach (var target in targetList)
            {
                // Skips null, dead and stealthed roles, so stealthed enemies draw no rain.
                if (target == null || !target.rIsAlive || target.rwStealth)
                {
                    continue;
                }

                _targetPosList.Add(target.rTrans.position.fitOnTerrain());
            }

            // With no valid enemy, the rain lands atkDis ahead of the caster, cut short by
            // findLineBlockedPos, so the list always has at least one entry.
            if (_targetPosList.Count == 0)
            {
                Vector3 targetPos = pos + role.rwDir * radius;
                targetPos = Game_ExFunc.findLineBlockedPos(pos, targetPos);
                _targetPosList.Add(targetPos.fitOnTerrain());
            }
        }
        private void rainArrow(Game_Role role, Game_RoleSkill skill)
        {
            float radis = skill.rRunData.getProp(eRoleSkillPropType.radius);

            // The count is at least one thanks to the fallback in getTargetList, so the modulo
            // below never divides by zero.
            int confirmIndex = _targetPosList.Count;
            for (int i = 0; i < _mul; ++i)
            {
                // Rains cycle through the positions: 3 targets and _mul 5 use positions 0, 1, 2,
                // 0, 1. The local is declared inside the loop, so each delayed hit keeps its own
                // position.
                Vector3 randomPos = _targetPosList[i % confirmIndex];
                Ex.fmod_play(_sndRelease, role);
                releaseRainFx(randomPos, radis, skill);
                this.delayCall(_delayHitTime, () =>
                {
                    hitArea(randomPos, role, skill);
                });
            }
        }

        private void releaseRainFx(Vector3 pos, float radius, Game_RoleSkill skill)
        {
            // With no loaded prefab there is no effect, but hitArea is still scheduled.
            if (_rainFxPfb.loaded == null)
            {
                return;
            }

            GameObject rainFx = skill.getRepFx(_rainFxPfb).loaded;
            Game_ExFunc.instFxAOE(rainFx, radius, pos);
        }

        private void hitArea(Vector3 pos, Game_Role role, Game_RoleSkill skill)
        {
            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius);
            //远近
            float rangeDamage_x = skill.rRunData.getProp(eRoleSkillPropType.rangeDamage_x);
            float nearDamage_x = skill.rRunData.getProp(eRoleSkillPropType.nearDamage_x);
            // Captured by the callback below, which sets overlapDamage and resets damage_x afresh
            // for each role hit.
            float overlapDamage = 0.0f;
            float damage_x = 0.0f;

            System.Action<Game_Role, Game_Role[]> action = (hitOne, hitList) =>
            {
                // Overlap damage depends on how many roles the area caught.
                overlapDamage = skill.getOverlapDamage(hitList.Length);
                damage_x = 0.0f;
                Ex.fmod_play(_sndHit, role);

                List<GameObject> arrowList = hitOne.addArrowToStack(_stackPfb.loaded, Vector3.down, skill);
                role.notify("msg_on_addArrowStack", role, hitOne, skill, arrowList);
                hitOne.notify("msg_on_addArrowStack", role, hitOne, skill, arrowList);

                // The far-range rate is passed through the prop manager for this caster and target
                // before use.
                float rangeDamageRate = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(skill.rRole, eRoleSkillPropType.rangeDamage_x, rangeDamage_x, "msg_generic", role, hitOne);

                //近远程判定
                if (rangeDamageRate > 0.0001f || nearDamage_x > 0.0001f)
                {
                    // The horizontal distance from the caster's centre to the hit point drives
                    // both bonuses. Example: a far limit of 5, distance 8 and rate 0.1 add 0.3; a
                    // near limit of 3 at distance 8 adds nothing, since negatives are clamped to
                    // 0.
                    var dir = hitOne.rHitPos - role.rCenterPos;
                    dir.y = 0;

                    //伤害公式
                    var distFar = dir.magnitude - Vals.Inst._exVals._rangeDisFar;
                    damage_x += (rangeDamageRate.max(0f) * distFar).max(0);
                    var distNear = Vals.Inst._exVals._rangeDisNear - dir.magnitude;
                    damage_x += (nearDamage_x.max(0f) * distNear).max(0);
                }
                // Vector3.one is passed as the hit direction.
                Game_RoleSkill.onHit(role, hitOne, skill, overlapDamage + damage_x, Vector3.one);
            };

            skill.checkArea(role, radius, pos, null, action);
        }
    }
}
