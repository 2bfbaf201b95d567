/*
 * Once at Start, scales an assigned effect uniformly to the radius property of a skill on the same
 * object, with a floor of 1.
 */
namespace JalmeDex {
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public class Game_Tool_FitFxScaleOnSkill : MonoBehaviour {
        [SerializeField]
        private Transform _fx;
        private Game_RoleSkill _skill;

        private void Start() {
            if (this._fx != null) {
                this._skill = base.GetComponent<Game_RoleSkill>();
                if (this._skill != null) {
                    float a = Ex.getProp(this._skill.rRunData, eRoleSkillPropType.radius, true);
                    // A radius of 0.5 gives scale 1; a radius of 3 gives scale 3.
                    this._fx.localScale = Vector3.one * Ex.max(a, 1f);
                }
            }
        }
    }
}
