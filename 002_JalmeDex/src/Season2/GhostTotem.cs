/*
 * Spawns a skeleton totem whose attached role becomes an elite enemy when Open is called. InitRole
 * runs only once: it picks a random level pack entry, then keeps the role inert and untouchable
 * while the entrance animation plays, and only then assigns its level and skills. Start hooks both
 * the role's death event and its body-sink proxy. Both handlers stop coroutines, play the same
 * animation, hide the background, drop the entrance effect and remove the role from the roles
 * manager. Only death raises onDieEvent and spawns the death effect. Destroying the totem also
 * destroys the role's object.
 */
using CommonCode;
using Spine.Unity;
using System;
using UnityEngine;

namespace Season2
{
    public class GhostTotem : MonoBehaviour
    {
        public event Action onDieEvent;

        public SkeletonAnimation skAni;
        public JalmeDex.Game_Role role;
        public GameObject bgEffect;
        public GameObject enterEffectPre;
        public GameObject dieEffectPre;
        // Start is called before the first frame update
        void Start()
        {
            role.rEvtManager._onDead += OnDie;
            role.bodySinkProxy = OnBodySink;
        }

		private void OnBodySink(JalmeDex.Game_Role role)
		{
            StopAllCoroutines();
            skAni.PlayAnimation("si");
            if (bgEffect != null)
            {
                bgEffect.SetActive(false);
            }
            if (_enterEffect != null)
            {
                Destroy(_enterEffect);
            }
            JalmeDex.GameRolesManager.remove(role);
        }

		private void OnDie(JalmeDex.Game_Role caster, JalmeDex.Game_RoleSkill skill)
        {
            StopAllCoroutines();
            skAni.PlayAnimation("si");
            if (bgEffect != null)
            {
                bgEffect.SetActive(false);
            }           
            if (_enterEffect != null)
            {
                Destroy(_enterEffect);
            }
            onDieEvent?.Invoke();
            if (dieEffectPre != null)
            {
                var effect= Instantiate(dieEffectPre);
                effect.transform.position = this.transform.position;
                effect.gameObject.SetActive(true);
                // The delayed destroy is attached to a component added to the effect itself, not
                // to this totem, and removes the effect after 4 s.
                CommonCode.Ex.delayCall(effect.AddComponent<EmptyEffect>(), 4f, () =>
                {
                    Destroy(effect);
                });
            }
            JalmeDex.GameRolesManager.remove(role);
        }

        private bool _hasInitRole = false;
        private GameObject _enterEffect;
        void InitRole()
        {
            if (_hasInitRole)
            {
                return;
            }
            _hasInitRole = true;
            // Parenting the skeleton under the role makes it follow the role and get destroyed
            // with it in OnDestroy.
            skAni.transform.SetParent(role.transform);
            role.gameObject.SetActive(true);

            var foolList = JalmeDex.Game_Level.rwInst.rData._rLevelMonList;

            
            var foolpack = foolList.randGet(null);

            // The chosen pack entry is only used once the entrance ends, when its level, quality
            // and power values go to setLv.
            var camp = foolpack.randChoose();
            role.rwMonType = JalmeDex.MonType.Elite;
            JalmeDex.Game_Level.rwInst.addLevelBuff(role);
            JalmeDex.Game_Level.rwInst.addLevelSkill(role);

            _enterEffect= Instantiate(enterEffectPre);
            _enterEffect.transform.position = this.transform.position;

            // The role is disabled, ignores damage and has its box collider off until the entrance
            // clip finishes; the callback restores all three before levelling and starting the
            // loop.
            role.enabled = false;
            role.rwIgnoreDamage = true;
            var collider=role.GetComponent<BoxCollider>();
            if (collider != null)
            {
                collider.enabled = false;
            }
            skAni.PlayAnimation("rc", false, () =>
            {
                if (collider != null)
                {
                    collider.enabled = true;
                }
                role.rwIgnoreDamage = false;
                skAni.PlayAnimation("xh", true);
                role.enabled = true;
                role.setLv(camp._lv, camp._quality, camp._exPower, camp._equipPower);
                role.initSkills();
                // The entrance effect is kept one second after the entrance and then cleared;
                // OnDie and OnBodySink destroy it early if the role falls first.
                CommonCode.Ex.delayCall(this, 1f, () =>
                {
                    Destroy(_enterEffect);
                    _enterEffect = null;
                });
            });
            // Applies the newly started animation immediately, so the skeleton shows its entrance
            // pose on this frame.
            skAni.Update(0);
        }

        // Update is called once per frame
        void Update()
        {

        }

		private void OnDestroy()
		{
            if (role != null)
            {
                Destroy(role.gameObject);
                role = null;
			}		
		}

		public void Open()
        {
            InitRole();
        }
    }
}
