/*
 * Lets a role cast a non-basic skill without input. Each frame, Update advances the cooldown. Once
 * the skill is affordable and the role may act, Update picks a wounded role within attack range on
 * the chosen team and passes it to use, which hands the skill to the role's action. coAction
 * charges cooldown and mana, turns the role toward the target, plays the clip and relays its Spine
 * events until the clip's length has passed. stopAction only announces the end.
 */
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 自动释放非普攻技能
    /// </summary>
    public class Game_RoleSkill_Auto : Game_RoleSkill
    {
        /// <summary>
        /// Clip played by coAction; an empty string falls back to the role's base attack animation.
        /// </summary>
        [Header("------")]
        [SerializeField]
        protected string _clipName;

        /// <summary>
        /// When true the skill looks for targets on the opposite team, otherwise on the role's own
        /// team.
        /// </summary>
        [SerializeField]
        private bool _affectEnemy;

        protected void Update()
        {
            updateCd();
            if (!canUse()) return;
            if (!_role.canAction(false))
                return;
            float secAtkDis=Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            eLayer property;
            // Team is read from the GameObject layer and only team_0 is tested, so any other layer
            // counts as team_1: with _affectEnemy a team_0 role targets team_1 and every other
            // role targets team_0.
            if (_affectEnemy)
            {
                property = _role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_1 : eLayer.team_0;
            }
            else
            {
                property = _role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_0 : eLayer.team_1;
            }

            // Candidates need current HP (rtHp) below max HP, so roles at full health are never
            // picked and nothing is cast while everyone in range is full; the comparer is true
            // when g2 has less current HP than g1.
            var target = getRole_closest(_role.rTrans.position, property, secAtkDis,
                hitOne => Ex.getProp(hitOne.getFData(false), eRolePropType.rtHp, hitOne) < Ex.getProp(hitOne.getFData(false), eRolePropType.hp, hitOne),
                (g1, g2) => Ex.getProp(g2.getFData(false), eRolePropType.rtHp, g2) < Ex.getProp(g1.getFData(false), eRolePropType.rtHp, g1)
                );
            if (target != null)
            {
                use(true, target);
            }
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            if (!isCdOK())
                return false;
            if (!isManaOk())
                return false;
            return true;
        }

        /// <summary>
        /// <para>1.Game_Role</para>
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            Game_Role enemy = Ex.getVal<Game_Role>(msgData, 0, null);
            if (!_role.action(this, enemy)) return false;
            return true;
        }

        /// <summary>
        /// 开始发动技能
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are charged before the null check, so a cast whose target is
            // already gone still costs them.
            cdReset();
            costMana();
            if (target == null || _role == null)
            {
                yield break;
            }
            Vector3 vDir = target.rTrans.position - _role.rTrans.position;
            // Y is zeroed so the role only turns on the horizontal plane.
            vDir.y = 0;
            _role.rwDir = vDir.normalized;
            var spine = _role.changeAni(_clipName.Length > 0 ? _clipName : _role.getBaseAni(eAniTypeBase.attack));
            Ex.assert(spine, "change clip failed :" + _clipName);

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            spine.Event += (trackEntry, e) =>
            {
                string custom_name= e.Data.Name;
                // Spine event names may carry arguments after '#': for a name like "a#b" listeners
                // get "a" as the event and the whole split array as data, while notify still
                // receives the raw name.
                string[] info = custom_name.Split('#');
                var evtName = info[0];
                fireEvts(evtName, _role, target, this, info);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };
            // The wait uses the clip's Duration without dividing by the track's TimeScale.
            float duration = spine.Animation.Duration;
            yield return new WaitForSeconds(duration);
            // The role is aimed again because the target may have moved while the clip played.
            if (target != null)
            {
                Vector3 vDir2 = target.rTrans.position - _role.rTrans.position;
                vDir2.y = 0;
                vDir2.Normalize();
                _role.rwDir = vDir2;
            }
            fireEvts("end", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");
        }
        public override void stopAction(bool isCancel)
        {
            // Listeners receive isCancel but no target.
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
