/*
 * Spawns skill visual effects and sounds when the skill fires named keys, and ends them on later
 * keys. fire walks _fxList. An entry whose _from matches the key spawns a pooled effect at a bone;
 * the effect can be snapped to terrain, scaled, turned and tinted by rune element. The entry keeps
 * the instance in its _rtFx when it has an end key or must follow the role. A key matching _to
 * ends it, and the skill end key ends every held entry that has a _to. Update moves held effects
 * along with _role and can rescale them from the stored skill. Sounds use each entry's hash code
 * as their play id, so the same id can stop them later, including in OnDestroy.
 */
using UnityEngine;
using CommonCode;
using Rewired;

namespace JalmeDex
{
    // 特效控制器
    public class Game_RoleSkillEvt_FxCtrl : Game_RoleSkillEvt
    {
        //===================================
        [SerializeField]
        Game_RoleSkillEvt_Fx[] _fxList = null;
        /// <summary>
        /// Sound entries. One whose _to is set plays under an id that a later key or OnDestroy can
        /// stop.
        /// </summary>
        [SerializeField]
        Game_RoleSkillEvt_Audio[] _sndList = null;

        //-------------------------------------
        Game_Role _role;

        //--------------------------------------
        [System.NonSerialized]
        public bool banSound = false;
        
        //==============================================
        void Awake()
        {
            // Uses _key_all as this component's key setting; fire matches each entry's _from and
            // _to itself.
            _onKey = _key_all;
        }

        //------------------------------------
        void OnDestroy()
        {
            // Ends any effect still held, choosing selfEnd or end per entry, and clears the
            // runtime fields on the shared entry objects.
            foreach (var fx in _fxList)
            {
                if (fx._rtFx != null)
                {
                    if (fx._selfEnd)
                        fx._rtFx.selfEnd();
                    else
                        fx._rtFx.end();
                    
                    fx._rtFx = null;
                    fx._skill = null;
                }
            }

            foreach (var fx in _sndList)
            {
                if (CommonCode.Ex.isNotNull(fx._to))
                {
                    // Same id that fire passes to fmod_play for sounds with a _to, so only those
                    // tracked sounds are stopped.
                    Ex.fmod_stop(fx.GetHashCode().ToString(), 0.6f);
                }
            }
        }

        //------------------
        public override void fire(string key, Game_Role role, Game_Role target
            , Game_RoleSkill skill, params System.Object[] exData)
        {
            // A null role keeps the previously cached caster, which Update and _useRoleRotDir
            // read.
            if (role != null)
            {
                _role = role;
            }

            //----------
            foreach (var fx in _fxList)
            {
                if (key.Equals(fx._from))
                {
                    float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, fx._limitScale);

                    Vector3 pos = role.getBonePos(fx._bonePt);
                    // A non-empty _spBone overrides _bonePt as the spawn bone.
                    if(Ex.isNotNull(fx._spBone))
                    {
                        pos = role.getBonePos(fx._spBone);
                    }

                    RefGameObject fxPfb = skill.getRepFx(fx._fx);
                    // A missing replacement prefab skips only this entry; the rest of the list
                    // still runs.
                    if (fxPfb.loaded == null)
                    {
                        Ex.log("替换特效为空，刷新resource或检查技能"+skill.rGameName+"上特效"+fx._fx.rResName+"是否正确配置", Color.yellow);
                        continue;
                    }
                    // Light effects are not spawned for fake players.
                    if (fxPfb.loaded.GetComponent<Game_Fx_Light>() != null && role.isFakePlayer())
                    {
                        continue;
                    }

                    if (fx._fitOnTerrain)
                    {
                        pos = Game_ExFunc.fitOnTerrain(pos);
                        // A snapped height above 10 is flattened to ground: for example, y 12.5
                        // becomes 0, while y 3 is kept.
                        if (pos.y > 10f)
                        {
                            pos.y = 0f;
                        }
                    }

                    Game_Fx rtFx;
                    // Both branches take the instance from the pool; _fitScale also overwrites its
                    // local scale with the factor derived from the caster's mass.
                    if (fx._fitScale)
                    {
                        rtFx = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(fxPfb, pos).GetComponent<Game_Fx>();
                        rtFx.transform.localScale = Vector3.one * Game_ExFunc.getFxScale(role.rMisc._mass);
                    }
                    else
                    {
                        rtFx = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(fxPfb, pos).GetComponent<Game_Fx>();
                    }

                    if(!fx._notSetDir)
                    {
                        rtFx.setDir(role.rwDir);
                    }

                    // Replaces the role direction with a level direction toward the target's hit
                    // position: from (0,1,0) to (3,2,4) gives (3,0,4), normalized to (0.6,0,0.8).
                    if (fx._useBoneDir && target != null)
                    {
                        var tDir = target.rHitPos - pos;
                        tDir.y = 0f;
                        rtFx.setDir(tDir.normalized);
                    }
                    // Copies only the yaw of the cached caster's skeleton transform and keeps the
                    // effect's own pitch and roll.
                    if(fx._useRoleRotDir)
                    {
                        var tEuler = rtFx.rTrans.localEulerAngles;
                        tEuler.y = _role.rSkTrans.localEulerAngles.y;
                        rtFx.rTrans.localEulerAngles = tEuler;
                    }
                    rtFx.setScale(role, target, radius);

                    // Remembered so Update can keep recomputing the radius for _updateScale.
                    fx._skill = skill;

                    // Light effects are tinted by the first element tag found, checked in the
                    // order fire, ice, thunder, poison. The entry's _to is then set to the end
                    // key, so the effect is held and ended with the skill. That change stays on
                    // the entry for later fires.
                    var lightEx = rtFx as ILightExTween;
                    if (lightEx != null)
                    {
                        var tags = skill.getRuneData() as string[];
                        if (tags != null)
                        {
                            if (Ex.containWord(tags, "rune_element_fire"))
                            {
                                lightEx.setColorType("fire");
                            }
                            else if (Ex.containWord(tags, "rune_element_ice"))
                            {
                                lightEx.setColorType("ice");
                            }
                            else if (Ex.containWord(tags, "rune_element_thunder"))
                            {
                                lightEx.setColorType("thunder");
                            }
                            else if (Ex.containWord(tags, "rune_element_poison"))
                            {
                                lightEx.setColorType("poison");
                            }
                        }
                        fx._to = _key_end;
                    }

                    // Instances with no end key and no follow flag are not kept, so this component
                    // never ends them.
                    if (Ex.isNotNull(fx._to) || fx._chasePt || fx._chaseRoleRot)
                    {
                        fx._rtFx = rtFx;
                    }
                }
                else if (fx._rtFx != null && key.Equals(fx._to))
                {
                    // Ending is per entry: selfEnd when _selfEnd is set, otherwise end.
                    if (fx._selfEnd)
                    {
                        fx._rtFx.selfEnd();
                    }
                    else
                    {
                        fx._rtFx.end();
                    }
                    fx._rtFx = null;
                    fx._skill = null;
                }
            }

            // Entries held only for following, with an empty _to, are left running here and are
            // ended in OnDestroy.
            if (key.Equals(_key_end))
            {
                endUnfinishedFx();
            }


            // banSound blocks both starting and stopping sounds for this fire.
            if (!banSound)
            {
                foreach (var snd in _sndList)
                {
                    if (key.Equals(snd._from))
                    {
                        // Sounds with no _to get an empty id and are not stopped by this
                        // component. The clip first goes through the role's animation component
                        // replacement.
                        if (Ex.isNull(snd._to))
                        {
                            Ex.fmod_play("", role.rAniComp.GetAudioReplace(snd._audio)
                                , Vector3.zero, null);
                        }
                        else
                        {
                            Ex.fmod_play(snd.GetHashCode().ToString(), role.rAniComp.GetAudioReplace(snd._audio)
                                , Vector3.zero, null);
                        }
                    }
                    else if (key.Equals(snd._to) || key.Equals(_key_end))
                    {
                        // A tracked sound stops on its own _to key or on the skill end key.
                        Ex.fmod_stop(snd.GetHashCode().ToString(), 0.6f);
                    }
                }
            }
        }

        /// <summary>
        /// Ends and releases every held effect whose _to is set, whatever key that is.
        /// </summary>
        private void endUnfinishedFx()
        {
            foreach (var fx in _fxList)
            {
                if(fx._rtFx!=null && Ex.isNotNull(fx._to))
                {
                    if (fx._selfEnd)
                        fx._rtFx.selfEnd();
                    else
                        fx._rtFx.end();

                    fx._rtFx = null;
                    fx._skill = null;
                }
            }
        }

        //------------------
        private void Update()
        {
            // Runs every frame over held effects only; entries with no instance are skipped.
            foreach(var fx in _fxList)
            {
                if (fx._rtFx == null)
                    continue;

                if(fx._chasePt)
                {
                    // Same bone choice as in fire, with _spBone taking precedence.
                    Vector3 pos = _role.getBonePos(fx._bonePt);
                    if (Ex.isNotNull(fx._spBone))
                    {
                        pos = _role.getBonePos(fx._spBone);
                    }
                    fx._rtFx.setPosWithOffset( pos );
                }

                if(fx._chaseRoleRot)
                {
                    var tEuler = fx._rtFx.rTrans.localEulerAngles;
                    tEuler.y = _role.rSkTrans.localEulerAngles.y;
                    fx._rtFx.rTrans.localEulerAngles = tEuler;
                }


                // Rescales from the stored skill's radius with no target, so the size follows run
                // data that changes during the skill.
                if(fx._updateScale &&fx._skill!=null)
                {
                    var radius = Ex.getProp(fx._skill.rRunData, eRoleSkillPropType.radius, fx._limitScale);
                    fx._rtFx.setScale(_role, null, radius);
                }
           }
        }
    }

}
