/*
 * Applies configured changes to a role's run-time pools when a skill event fires, and shows
 * floating text for some of them. The pools covered are current hp, mana, shield, mana shield,
 * anger, block, golden anger, thunder power and hp shield. fire picks the caster or the target,
 * then for each _modData entry calls caclulateMod, which applies the change and returns an amount;
 * displayChange then shows that amount. Start must run before the first fire so that _skill is set
 * when caclulateMod reads the power property. An add op gives a flat amount; any other op scales
 * by a base pool.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace MiroVex {
    /// <summary>
    /// 改变角色属性 修改临时属性
    /// </summary>
    public class Game_RoleSkillEvt_ChangeRtProp : JalmeDex.Game_RoleSkillEvt {
        /// <summary>
        /// key and exData are not read; only the role chosen through _userCaster is changed.
        /// </summary>
        public override void fire(string key, JalmeDex.Game_Role role,
            JalmeDex.Game_Role target, JalmeDex.Game_RoleSkill skill,
            params object[] exData) {
            JalmeDex.Game_Role mod_role = this._userCaster ? role : target;
            foreach (var i_propMod in this._modData) {
                // rate is left at its default of 1 here.
                var real_mod = this.caclulateMod(mod_role, i_propMod);
                this.displayChange(mod_role, i_propMod._prop._type, real_mod);
            }
        }

        void Start() {
            this._skill = GetComponent<JalmeDex.Game_RoleSkill>();
        }

        private float caclulateMod(JalmeDex.Game_Role role,
            JalmeDex.Game_Role_PropMod propMod, float rate = 1f) {
            // The amount grows with skill power as value times (1 + power). For example, _val 0.2
            // with power 2 gives 0.2 * 3 = 0.6. Without _userPower, power stays 0 and the value is
            // unchanged.
            float modVal = propMod._prop._val;
            int power = 0;
            if (this._userPower) {
                power = JalmeDex.Ex.getPropInt(
                    this._skill.rRunData, JalmeDex.eRoleSkillPropType.power,
                    true);
            }

            modVal *= 1 + power;
            // -1 is returned for any prop type not handled below, and no change is made for that
            // type.
            float realMod = -1f;
            switch (propMod._prop._type) {
            case JalmeDex.eRolePropType.rtHp: {
                if (propMod._op == JalmeDex.eOp.add) {
                    realMod = modVal * rate;
                } else {
                    // For non-add ops, the base is the max pool (hp) when CommonCode.Ex.isNull
                    // reports _spData as null, and otherwise the current pool (rtHp). For example,
                    // modVal 0.6 with max hp 500 gives 300.
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(JalmeDex
                            .eRolePropType.hp, role)
                        : role.getFData(false).getProp(JalmeDex
                            .eRolePropType.rtHp, role);
                    realMod = modVal * rt_val;
                }

                // Both ops share this single addRtHP call after the branch.
                role.addRtHP(realMod, true);
                break;
            }
            case JalmeDex.eRolePropType.rtMana: {
                if (propMod._op == JalmeDex.eOp.add) {
                    realMod = modVal * rate;
                    role.addRtMana(realMod);
                } else {
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(JalmeDex
                            .eRolePropType.mana, role)
                        : role.getFData(false).getProp(JalmeDex
                            .eRolePropType.rtMana, role);
                    // For example, modVal 0.6, max mana 100 and rate 1 give 60 mana.
                    realMod = modVal * rt_val * rate;
                    role.addRtMana(realMod);
                }

                break;
            }
            // Shields have no add helper here, so the current value is read, capped at the max
            // shield and written back with setProp.
            case JalmeDex.eRolePropType.rtShield: {
                if (propMod._op == JalmeDex.eOp.add) {
                    float max = role.getFData(false).getProp(
                        JalmeDex.eRolePropType.shield, role);
                    float rt_val = role.getFData(false).getProp(
                        propMod._prop._type,
                        role);
                    realMod = modVal * rate;
                    // For example, with a max of 50, a current value of 40 and realMod 20, min(50,
                    // 60) = 50 is stored, while 20 is returned and shown.
                    rt_val = Mathf.Min(max, rt_val + realMod);
                    role.getFData(false).setProp(
                        propMod._prop._type, rt_val);
                } else {
                    // The base is the max shield or the current shield, as for hp. The new value
                    // is the current shield plus modVal times base times rate, capped at the max
                    // shield.
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(
                            JalmeDex.eRolePropType.shield, role)
                        : role.getFData(false).getProp(JalmeDex.eRolePropType
                            .rtShield, role);
                    // Despite its name, this local holds the current rtShield value until the
                    // capped result replaces it.
                    float max = role.getFData(false).getProp(
                        propMod._prop._type, role);
                    realMod = modVal * rt_val * rate;
                    max = Mathf.Min(role.getFData(false).getProp(
                        JalmeDex.eRolePropType.shield, role), max + realMod);
                    role.getFData(false).setProp(
                        propMod._prop._type, max);
                }

                break;
            }
            // Mana shield follows the mana pattern: flat or scaled amounts go through
            // addRtManaShield.
            case JalmeDex.eRolePropType.rtManaShield: {
                if (propMod._op == JalmeDex.eOp.add) {
                    realMod = modVal * rate;
                    role.addRtManaShield(realMod);
                } else {
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(JalmeDex
                            .eRolePropType.manaShield, role)
                        : role.getFData(false).getProp(JalmeDex
                            .eRolePropType.rtManaShield, role);
                    realMod = modVal * rt_val * rate;
                    role.addRtManaShield(realMod);
                }

                break;
            }
            // Anger follows the mana pattern through addRtAngry, with angry as the max-pool base.
            case JalmeDex.eRolePropType.rtAngry: {
                if (propMod._op == JalmeDex.eOp.add) {
                    realMod = modVal * rate;
                    role.addRtAngry(realMod);
                } else {
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(JalmeDex
                            .eRolePropType.angry, role)
                        : role.getFData(false).getProp(JalmeDex
                            .eRolePropType.rtAngry, role);
                    realMod = modVal * rt_val * rate;
                    role.addRtAngry(realMod);
                }

                break;
            }
            // Block follows the mana pattern through AddRtBlock, with block as the max-pool base.
            case JalmeDex.eRolePropType.rtBlock: {
                if (propMod._op == JalmeDex.eOp.add) {
                    realMod = modVal * rate;
                    role.AddRtBlock(realMod);
                } else {
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(JalmeDex
                            .eRolePropType.block, role)
                        : role.getFData(false).getProp(JalmeDex
                            .eRolePropType.rtBlock, role);
                    realMod = modVal * rt_val * rate;
                    role.AddRtBlock(realMod);
                }

                break;
            }
            // Golden anger uses the clamped read-add-write pattern of rtShield, capped at
            // goldenAngry.
            case JalmeDex.eRolePropType.rtGoldenAngry: {
                if (propMod._op == JalmeDex.eOp.add) {
                    float max = role.getFData(false).getProp(
                        JalmeDex.eRolePropType.goldenAngry, role);
                    float rt_val = role.getFData(false).getProp(
                        propMod._prop._type,
                        role);
                    realMod = modVal * rate;
                    rt_val = Mathf.Min(max, rt_val + realMod);
                    role.getFData(false).setProp(
                        propMod._prop._type, rt_val);
                } else {
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(
                            JalmeDex.eRolePropType.goldenAngry, role)
                        : role.getFData(false).getProp(JalmeDex.eRolePropType
                            .rtGoldenAngry, role);
                    float max = role.getFData(false).getProp(
                        propMod._prop._type, role);
                    realMod = modVal * rt_val * rate;
                    max = Mathf.Min(role.getFData(false).getProp(
                        JalmeDex.eRolePropType.goldenAngry, role), max + realMod);
                    role.getFData(false).setProp(
                        propMod._prop._type, max);
                }

                break;
            }
            // Thunder power uses the clamped read-add-write pattern of rtShield, capped at
            // thunderPower.
            case JalmeDex.eRolePropType.rtThunderPower: {
                if (propMod._op == JalmeDex.eOp.add) {
                    float max = role.getFData(false).getProp(
                        JalmeDex.eRolePropType.thunderPower, role);
                    float rt_val = role.getFData(false).getProp(
                        propMod._prop._type,
                        role);
                    realMod = modVal * rate;
                    rt_val = Mathf.Min(max, rt_val + realMod);
                    role.getFData(false).setProp(
                        propMod._prop._type, rt_val);
                } else {
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(
                            JalmeDex.eRolePropType.thunderPower, role)
                        : role.getFData(false).getProp(JalmeDex
                            .eRolePropType.rtThunderPower, role);
                    float max = role.getFData(false).getProp(
                        propMod._prop._type, role);
                    realMod = modVal * rt_val * rate;
                    max = Mathf.Min(role.getFData(false).getProp(
                        JalmeDex.eRolePropType.thunderPower, role), max + realMod);
                    role.getFData(false).setProp(
                        propMod._prop._type, max);
                }

                break;
            }
            // Hp shield uses the clamped read-add-write pattern of rtShield, capped at hpShield.
            case JalmeDex.eRolePropType.rtHpShield: {
                if (propMod._op == JalmeDex.eOp.add) {
                    float max = role.getFData(false).getProp(
                        JalmeDex.eRolePropType.hpShield, role);
                    float rt_val = role.getFData(false).getProp(
                        propMod._prop._type,
                        role);
                    realMod = modVal * rate;
                    rt_val = Mathf.Min(max, rt_val + realMod);
                    role.getFData(false).setProp(
                        propMod._prop._type, rt_val);
                } else {
                    float rt_val = CommonCode.Ex.isNull(propMod._spData)
                        ? role.getFData(false).getProp(JalmeDex
                            .eRolePropType.hpShield, role)
                        : role.getFData(false).getProp(JalmeDex
                            .eRolePropType.rtHpShield, role);
                    float max = role.getFData(false).getProp(
                        propMod._prop._type, role);
                    realMod = modVal * rt_val * rate;
                    max = Mathf.Min(role.getFData(false).getProp(
                        JalmeDex.eRolePropType.hpShield, role), max + realMod);
                    role.getFData(false).setProp(
                        propMod._prop._type, max);
                }

                break;
            }
            }

            // For the clamped pools, this is the requested amount before capping, not the stored
            // difference.
            return realMod;
        }

        /// <summary>
        /// Text is shown only for rtHp, rtMana, rtShield and rtBlock; other types show nothing.
        /// Changes within ±0.1 show nothing. The format "+#0;-#0" rounds to a signed integer, so
        /// 12.6 shows as "+13" and -4.2 as "-4".
        /// </summary>
        public void displayChange(Game_Role role, eRolePropType type,
            float changeVal) {
            switch (type) {
            case eRolePropType.rtHp: {
                // Gains use the rising restore popup; losses use the hit popup, directed opposite
                // to the role's facing.
                if (changeVal > 0.1f) {
                    Game_ExFunc.popRiseMsgHitHpRestore(
                        changeVal.ToString("+#0;-#0"),
                        role.rHitPos, Vals.Inst._colorAddHp, Vector3.zero,
                        role);
                } else if (changeVal < -0.1f) {
                    // Hp losses take entry 0 of _damageColor and mana losses entry 1, with white
                    // as the other argument.
                    Game_ExFunc.popHitMsgBuff(
                        changeVal.ToString("+#0;-#0"), role.rHitPos,
                        Vals.Inst._damageColor.getVal(0, Color.white),
                        -role.rwDir, role);
                }

                break;
            }
            case eRolePropType.rtMana: {
                if (changeVal > 0.1f) {
                    Game_ExFunc.popRiseMsgHitHpRestore(
                        changeVal.ToString("+#0;-#0"),
                        role.rHitPos, Vals.Inst._colorAddMana, Vector3.zero,
                        role);
                } else if (changeVal < -0.1f) {
                    Game_ExFunc.popHitMsgBuff(
                        changeVal.ToString("+#0;-#0"), role.rHitPos,
                        Vals.Inst._damageColor.getVal(1, Color.white),
                        -role.rwDir, role);
                }

                break;
            }
            case eRolePropType.rtShield: {
                if (changeVal > 0.1f) {
                    Game_ExFunc.popRiseMsgHitHpRestore(
                        changeVal.ToString("+#0;-#0"),
                        role.rHitPos, Color.blue, Vector3.zero, role);
                } else if (changeVal < -0.1f) {
                    bool isPlayer =
                        role == JalmeDex.Game_Level.rwInst.rPlayer;
                    Game_ExFunc.popHitMsgBuff(
                        changeVal.ToString("+#0;-#0"), role.rHitPos,
                        isPlayer ? Color.blue : Color.blue, -role.rwDir,
                        role);
                }

                break;
            }
            case eRolePropType.rtBlock: {
                // Block uses the rising popup with the same color for both gains and losses.
                if (changeVal > 0.1f) {
                    Game_ExFunc.popRiseMsgHitHpRestore(
                        changeVal.ToString("+#0;-#0"),
                        role.rHitPos, Vals.Inst._colorAddBlock,
                        Vector3.zero, role);
                } else if (changeVal < -0.1f) {
                    Game_ExFunc.popRiseMsgHitHpRestore(
                        changeVal.ToString("+#0;-#0"),
                        role.rHitPos, Vals.Inst._colorAddBlock,
                        Vector3.zero, role);
                }

                break;
            }
            }
        }

        /// <summary>
        /// Found in Start on the same GameObject; it supplies the run data holding the power
        /// property.
        /// </summary>
        private JalmeDex.Game_RoleSkill _skill;

        /// <summary>
        /// Each entry names a pool in _prop._type, a value in _prop._val, an op in _op and a base
        /// selector in _spData.
        /// </summary>
        [SerializeField] private JalmeDex.Game_Role_PropMod[] _modData;

        /// <summary>
        /// When true, modVal is multiplied by (1 + the skill's power property).
        /// </summary>
        [SerializeField] private bool _userPower = false;
        /// <summary>
        /// When true, the role argument of fire is changed; when false, the target argument is
        /// changed.
        /// </summary>
        [SerializeField] private bool _userCaster = true;
    }
}
