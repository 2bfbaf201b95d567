/*
 * Fires projectiles (Game_CastObj) and spawns summons where they hit or land. The launch point is
 * the first existing bone in _castBone, else the caster's attack position, or exData[0] with no
 * caster. Mul props select one projectile, a fan, a 360° spread, or a parallel row. Every
 * projectile sends both its hit and end events to one shared action. That action applies hit
 * damage and fx, then places a ring of summons around the point. _flyList makes each projectile
 * summon only once. The "divide" key relaunches from exData as a fan sized by the divide prop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // 召唤（释放投射物）
    public class Game_RoleSkillEvt_Summon_Cast : Game_RoleSkillEvt_Summon
    {
        [Header("--Cast Config--")]
        private static IEnumerable _boneList = Const._boneList;
        [SerializeField] private string[] _castBone;
        /// <summary>
        /// When true, aim follows the caster's facing even if a target exists.
        /// </summary>
        [SerializeField] private bool _dirBaseRole;                             // 根据角色移动朝向施法
        /// <summary>
        /// When false, the aim is flattened onto the horizontal plane.
        /// </summary>
        [SerializeField] private bool _allow3dDir;
        /// <summary>
        /// When false, a target more than 90° from the caster's facing is ignored in favour of the
        /// facing.
        /// </summary>
        [SerializeField] private bool _allowNegDir;             
        /// <summary>
        /// Total arc in degrees that a fan spreads across.
        /// </summary>
        [SerializeField] private float _fanAngle = 60f;
        [Tooltip("只在落地未击中目标时召唤")]
        [SerializeField] private bool _onlyEndSummon;

        /// <summary>
        /// Projectile prefab; skill.getRepFx may swap it for a replacement.
        /// </summary>
        [SerializeField] private RefGameObject _pfbCastObj;
        /// <summary>
        /// Tagged cast_obj, it is launched as a new projectile at the hit; otherwise it is played
        /// as a Game_Fx.
        /// </summary>
        [SerializeField] private RefGameObject _pfbHitObj;
        /// <summary>
        /// Fx shown when the hit role is immune to the skill.
        /// </summary>
        [SerializeField] RefGameObject _pfbDisappearObj;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndCast;
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] Game_RoleAudio _sndShout;
        [SerializeField] private Game_RoleAudio _sndObjEnd;

        /// <summary>
        /// Projectiles that have already spawned summons, so a hit followed by an end event spawns
        /// only once.
        /// </summary>
        private List<Game_CastObj> _flyList = new List<Game_CastObj>();

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            Vector3 castPos = role != null ? role.rAtkPos : exData.getVal<Vector3>(0, Vector3.zero);
            if (null != role)
            {
                for (int i = 0; i < _castBone.Length; i++)
                {
                    if (role.hasBone(_castBone[i]))
                    {
                        castPos = role.getBonePos(_castBone[i]);
                        break;
                    }
                }
            }

            // Capped by clearing, which also forgets projectiles still in flight.
            if (_flyList.Count > 1023)
                _flyList.Clear();

            // Without a caster, the skill's owner is credited.
            Game_Role castRole = (role ?? (skill.rRole));

            var mulCount = skill.rRunData.getPropInt(eRoleSkillPropType.mul);
            var mulCountRate = skill.rRunData.getProp(eRoleSkillPropType.mul_x);
            // The mul count is raised by mul_x and truncated: mul 3 with mul_x 0.5 gives 4.
            mulCount = (int)(mulCount * (1 + mulCountRate));

            // These three counts only pick the layout; each multi layout then launches mulCount
            // projectiles.
            var fanCount = skill.rRunData.getPropInt(eRoleSkillPropType.mul_fan);
            var spreadCount = skill.rRunData.getPropInt(eRoleSkillPropType.mul_spread);
            var parallelCount = skill.rRunData.getPropInt(eRoleSkillPropType.mul_parallel);
            Vector3 disVec = Vector3.zero;
            if (null != target && !_dirBaseRole)
            {
                disVec = target.rHitPos - castPos;
                if (Vector3.Angle(disVec, castRole.rwDir) > 90 && !_allowNegDir) disVec = castRole.rwDir;
            }
            else disVec = castRole.rwDir;
            // With no caster, the aim runs from castPos to the point in exData[1].
            if (null == role)
                disVec = exData.getVal<Vector3>(1, Vector3.zero) - castPos;

            // 分裂针对公共数量进行分裂
            var divideCount = skill.rRunData.getPropInt(eRoleSkillPropType.divide);
            // For "divide", with fanCount 1 the fan branch is taken. Its count then becomes the
            // divide prop, e.g. divide 3 gives three projectiles across _fanAngle.
            if (key.Equals("divide"))
            {
                castPos = exData.getVal<Vector3>(0, Vector3.one);
                mulCount = divideCount;
                fanCount = 1;
                spreadCount = 0;
                parallelCount = 0;
            }

            // Runs on both hit and end; hitOne is null when the projectile ends without a hit.
            var action = new Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float>((fly, hitPos, hitOne, stackPfb, exDamage) =>
            {
                if (null == _skill)
                    _skill = GetComponent<Game_RoleSkill>();

                if (null != hitOne)
                {
                    bool onHit = false;
                    onHit = Game_RoleSkill.onHit(castRole, hitOne, skill, 0, fly.rTrans.right);

                    // Both immune paths return before summoning.
                    if (hitOne.isSkillImmue(skill))
                    {
                        if (_pfbDisappearObj.loaded == null)
                            return;
                        GameObject disFx = GameObject.Instantiate(skill.getRepFx(_pfbDisappearObj).loaded, hitPos, Quaternion.identity);
                        disFx.GetComponent<Game_Fx>().setDir(disVec.normalized);
                        return;
                    }
                    
                    // Arrows stick only when onHit succeeded; caster and victim both get the
                    // message.
                    if (onHit && stackPfb != null && stackPfb.loaded != null)
                    {
                        List<GameObject> arrows = hitOne.addArrowToStack(stackPfb.loaded, fly.rTrans.right, skill);
                        castRole.notify("msg_on_addArrowStack", castRole, hitOne, skill, arrows);
                        hitOne.notify("msg_on_addArrowStack", castRole, hitOne, skill, arrows);
                    }

                    if (_pfbHitObj.loaded != null && _pfbHitObj.loaded.tag == eTag.cast_obj.ToString())
                    {
                        GameObject fxObj = SingletonUnity<fx_tool_pool>.Instance.getFx(_pfbHitObj, hitPos);
                        if (fxObj == null)
                        {
                            fxObj = GameObject.Instantiate<GameObject>(_pfbHitObj.loaded, hitPos, Quaternion.identity);
                        }
                        fxObj.GetComponent<Game_CastObj>().init(castRole, hitOne, skill);
                    }
                    else
                    {
                        if (_pfbHitObj.loaded != null)
                        {
                            RefGameObject pfb = skill.getRepFx(_pfbHitObj);
                            GameObject go = SingletonUnity<fx_tool_pool>.Instance.getFx(pfb, hitPos);
                            Game_Fx hitFx = (go != null ? go : GameObject.Instantiate(pfb.loaded, hitPos, Quaternion.identity)).GetComponent<Game_Fx>();
                            hitFx.setDir(disVec.normalized);
                            hitFx.setScale(role, hitOne, 1);
                        }
                    }
                }

                // With _onlyEndSummon, only landings without a hit spawn summons.
                if (_onlyEndSummon && hitOne) return;
                if (_flyList.Contains(fly)) return;
                _flyList.Add(fly);

                int summonMax = skill.rRunData.getPropInt(eRoleSkillPropType.summon);
                // Movement checks start from the caster, or from the target when _pick is not
                // pick_caster, so that case needs a target.
                Vector3 entrancePos = _pick == eChooseTarget.pick_caster ? role.rTrans.position : target.rTrans.position;

                Vector3 casterDir = role.rwDir;
                int summonPerCast = CommonCode.Ex.max(_summonPerCast, 1) + skill.rRunData.getPropInt(eRoleSkillPropType.summon_num);
                _summonPerTotal = summonPerCast;

                // Summons form a ring around the hit point at _summonDisToCaster, starting along
                // the caster's facing. 4 summons sit 90° apart.
                float singleAngle = 360f / summonPerCast;
                Vector3 summonDir = casterDir;

                reListSummons();

                for (int t = 0; t < summonPerCast; t++)
                {
                    if (t != 0)
                    {
                        summonDir = CommonCode.Ex.rotateY(summonDir, -singleAngle);
                    }

                    Vector3 sumPos = hitPos + summonDir * _summonDisToCaster;
                    // Ground summons whose spot and fallback are both blocked are skipped, not
                    // retried, so fewer than summonPerCast may appear.
                    if (!_summonIsFly)
                    {
                        sumPos = Game_ExFunc.findLineBlockedPos(entrancePos, sumPos);
                        sumPos = Game_ExFunc.fitOnTerrain(sumPos);

                        if (Ex.isBlocked(Game_TileMap.getStandGrid(sumPos)))
                        {
                            sumPos = Game_ExFunc.findMovePos(entrancePos, sumPos);
                            sumPos = Game_ExFunc.fitOnTerrain(sumPos);

                            if (Ex.isBlocked(Game_TileMap.getStandGrid(sumPos))) continue;
                        }
                    }

                    //召唤数量控制
                    if (_summonList.First != null && _summonList.Count >= summonMax)
                    {
                        Game_Role delRole = _summonList.First.Value; _summonList.RemoveFirst();
                        if (null != delRole) delRole.del();
                    }

                    if (null == role || !role.rIsAlive) break;

                    createNewSummon(sumPos, role, skill);

                }
            });

            if (!_allow3dDir) disVec.y = 0;
            Vector3 castDir = disVec.normalized;
            // Listeners get the direction before the exData override below.
            if (null != role) role.notify("msg_enchant_cast", role, target, skill, castDir);
            // An int in exData[1] selects one of four diagonal offsets; other values leave the
            // offset at 0. On which side castDir falls in camera space picks the right or left
            // base. Example: 45 with a positive camera x gives rotateY(right, 180).
            if (exData != null && exData.Length > 1)
            {
                int hitDir = exData.getVal<int>(1, 0);
                float dirOffsetRad = 0;
                switch (hitDir)
                {
                    case 45:
                        dirOffsetRad = 135;
                        break;
                    case -45:
                        dirOffsetRad = -135;
                        break;
                    case 135:
                        dirOffsetRad = 45;
                        break;
                    case 225:
                        dirOffsetRad = -45;
                        break;
                }
                // Vector3 converts to Vector4 with w 0 here, so only the camera's rotation and
                // scale apply, not its position.
                var camReverseDir = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * castDir;
                if (camReverseDir.x > 0)
                {
                    castDir = CommonCode.Ex.rotateY(Vector3.right, 45 + dirOffsetRad);

                }
                else
                {
                    castDir = CommonCode.Ex.rotateY(Vector3.left, 45 - dirOffsetRad);
                }
            }
            // 公共音效
            Ex.fmod_play(_sndCast, role);
            Ex.fmod_play(_sndShout, role);

            // Fan, spread and parallel fall back to _pfbCastObj if this is null; the single branch
            // does not.
            RefGameObject tmpPfb = skill.getRepFx(_pfbCastObj);

            // 正常情况(单箭矢生成)
            if (fanCount == 0 && spreadCount == 0 && parallelCount == 0)
            {
                var cast = GameObject.Instantiate(tmpPfb.loaded, castPos, Quaternion.identity).GetComponent<Game_CastObj>();
                cast._evtHit += action;
                cast.init(castRole, target, skill, castDir);
                cast._evtEnd += action;
                castRole.notify("msg_on_castObj", castRole, target, skill, cast);
            }
            else if (fanCount > 0)
            {
                // 针对箭的俯视图进行调整， 逻辑主节点不要删除
                fanCount = mulCount; //多数量与扇面数量生效一个；
                // Three projectiles over 60° start 30° off castDir and step by 30°, covering +30,
                // 0 and -30.
                fanCount = CommonCode.Ex.max(fanCount, 1);
                if (key.Equals("divide"))
                    castDir = exData.getVal<Vector3>(1, Vector3.one);

                float angle = fanCount > 1 ? (_fanAngle / (fanCount - 1)) : 0;
                Vector3 dir = fanCount > 1 ? CommonCode.Ex.rotateY(castDir, _fanAngle * 0.5f) : castDir;
                for (int i = 0; i < fanCount; i++)
                {
                    var cast = GameObject.Instantiate(tmpPfb == null ? _pfbCastObj.loaded : tmpPfb.loaded, castPos, Quaternion.identity).GetComponent<Game_CastObj>();
                    if (i != 0)
                    {
                        dir = CommonCode.Ex.rotateY(dir, -angle);
                    }

                    cast._evtHit += action;
                    if (key.Equals("divide") && target != null)
                    {
                        // Divide projectiles with no credited role are destroyed and skipped.
                        if(castRole == null)
                        {
                            Ex_GameObject.safeDestory(cast.gameObject);
                            continue;
                        }
                        cast.init(castRole, target, skill, dir, target);
                    }
                    else
                        cast.init(castRole, target, skill, dir);
                    cast._evtEnd += action;
                    castRole.notify("msg_on_castObj", castRole, target, skill, cast);
                }
            }
            else if (spreadCount > 0)
            {
                // 针对箭的俯视图进行调整， 逻辑主节点不要删除
                spreadCount = mulCount; //多数量与扇面数量生效一个；
                spreadCount = CommonCode.Ex.max(spreadCount, 1);

                // Evenly spaced around a full circle, starting from disVec rather than castDir, so
                // the exData override does not apply.
                float angle = 360f / spreadCount;
                Vector3 dir = disVec.normalized;

                for (int i = 0; i < spreadCount; i++)
                {
                    var cast = GameObject.Instantiate(tmpPfb == null ? _pfbCastObj.loaded : tmpPfb.loaded, castPos, Quaternion.identity).GetComponent<Game_CastObj>();
                    if (i != 0)
                    {
                        dir = CommonCode.Ex.rotateY(dir, -angle);
                    }

                    cast._evtHit += action;
                    cast.init(castRole, target, skill, dir);
                    cast._evtEnd += action;
                    castRole.notify("msg_on_castObj", castRole, target, skill, cast);
                }
            }
            else if (parallelCount > 0)
            {
                // 针对箭的俯视图进行调整， 逻辑主节点不要删除
                parallelCount = mulCount; //多数量与扇面数量生效一个；
                parallelCount = CommonCode.Ex.max(parallelCount, 1);

                // Spacing between parallel projectiles; the row is laid along the horizontal
                // perpendicular of the aim.
                float dis = 1.5f;
                Vector3 dir = disVec.normalized;

                Vector3 normal = dir;
                normal.y = 0;
                normal.Normalize();
                normal = CommonCode.Ex.rotateY(normal, 90);
                // Shifts the first projectile to one side: 4 projectiles sit at offsets 2.25,
                // 0.75, -0.75 and -2.25.
                castPos = castPos + normal * dis * ((parallelCount >> 1) - 0.5f);
                for (int i = 0; i < parallelCount; i++)
                {
                    if (i != 0)
                    {
                        castPos = castPos + (-normal * dis);
                    }

                    var cast = GameObject.Instantiate(tmpPfb == null ? _pfbCastObj.loaded : tmpPfb.loaded, castPos, Quaternion.identity).GetComponent<Game_CastObj>();
                    cast._evtHit += action;
                    cast.init(castRole, target, skill, dir);
                    cast._evtEnd += action;
                    castRole.notify("msg_on_castObj", castRole, target, skill, cast);
                }
            }
        }
    }
}
