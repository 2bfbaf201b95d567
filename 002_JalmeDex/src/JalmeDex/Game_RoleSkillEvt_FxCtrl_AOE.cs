/*
 * Spawns area effects at the point and radius recorded in the skill's fire data. Held effects end
 * on their _to key or when the skill's end key arrives. An entry's instance is kept in its _rtFx
 * only when _to is set, so entries without one are spawned and left alone. OnDestroy ends whatever
 * is still held.
 */
using UnityEngine;
using CommonCode;
using Rewired;

namespace JalmeDex
{
    // 特效控制器
    [System.Serializable]
    public class Game_RoleSkillEvt_Fx_AOE
    {
        /// <summary>
        /// Key that spawns this entry's effect; _to, when set, ends it.
        /// </summary>
        public string _from = "run";
        public string _to = "";
        [NoLabel]
        public RefGameObject _fx;
        public bool _selfEnd = false;
        public Vector3 _posOffset;
        
        //--------------------------
        [System.NonSerialized]
        [HideInInspector]
        public Game_Fx _rtFx;
    }


    /// <summary>
    /// Matches keys for every entry itself. There is no per-frame update, so effects stay where
    /// they spawned.
    /// </summary>
    public class Game_RoleSkillEvt_FxCtrl_AOE : Game_RoleSkillEvt
    {
        //===================================
        [SerializeField]
        Game_RoleSkillEvt_Fx_AOE[] _fxList = null;

        //-------------------------------------
        GameObject _fxObj = null;
        Game_Fx _curFx = null;
        //==============================================
        void Awake()
        {
            // Uses _key_all as the key setting; entries filter keys in fire.
            _onKey = _key_all;
        }

        //------------------------------------
        void OnDestroy()
        {
            foreach (var fx in _fxList)
            {
                if (fx._rtFx != null)
                {
                    if(fx._selfEnd)
                        fx._rtFx.selfEnd();
                    else
                        fx._rtFx.end();
                    fx._rtFx = null;
                }
            }
        }

        //------------------
        public override void fire(string key, Game_Role caster, Game_Role target
            , Game_RoleSkill skill, params System.Object[] exData)
        {
            foreach (var fx in _fxList)
            {
                if (key.Equals(fx._from))
                {
                    float radius = skill.rwSkillTempFireData._aoeRadius;

                    Vector3 pos = skill.rwSkillTempFireData._checkPos;

                    // Placed at the recorded check position with a scale from the caster's mass,
                    // then sized to the recorded AOE radius.
                    Game_Fx rtFx = Game_ExFunc.instFx(skill.getRepFx(fx._fx).loaded, pos, Game_ExFunc.getFxScale(caster.rMisc._mass)).GetComponent<Game_Fx>();

                    // A zero cast direction, the Vector3 default, falls back to the caster's
                    // facing.
                    rtFx.setDir(skill.rwSkillTempFireData._castDir == default(Vector3) ? caster.rwDir : skill.rwSkillTempFireData._castDir);
                    rtFx.setScale(caster, target, radius);

                    if (Ex.isNotNull(fx._to))
                    {
                        fx._rtFx = rtFx;
                    }
                }
                else if (fx._rtFx != null && key.Equals(fx._to))
                {
                    if (fx._selfEnd)
                    {
                        fx._rtFx.selfEnd();
                    }
                    else
                    {
                        fx._rtFx.end();
                    }
                    fx._rtFx = null;
                }
            }

            // The end key also ends every held entry whose _to differs from it.
            if(key.Equals(_key_end))
            {
                endUnfinishedFx();
            }
        }

        /// <summary>
        /// Ends and drops every held effect with a _to, using selfEnd or end per entry.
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
                }
            }
        }
    }

}
