/*
 * Component that, at most once per checkInterval seconds, tests whether the level's player is
 * within radius of this object. If so, it adds the buff from buffRef, using the level's buff
 * caster. Each Update stops early while the level instance, the player or the resolved buff is
 * missing, and the buff is resolved only once, in Awake.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season6
{
    public class S6BuffRangeCheck : MonoBehaviour
    {
        public RefGameObject buffRef;
        public float checkInterval = 0.2f;
        public float radius = 3f;

        private float _lastCheckTime;
        private Game_RoleBuff _buff;
        private bool _hasAdd;

        private void Awake()
        {
            // If buffRef has no loaded prefab, or the prefab lacks Game_RoleBuff, _buff stays null
            // and Update never adds a buff.
            var pfb = buffRef.loaded;
            if (pfb != null)
            {
                _buff = pfb.GetComponent<Game_RoleBuff>();
            }
        }

        private bool InRange(Vector3 pos)
        {
            // Squared distances are compared, so no square root is taken: radius 3 needs a squared
            // distance below 9, and a point exactly 3 away counts as out.
            return (pos - transform.position).sqrMagnitude < radius * radius;
        }

        private void Update()
        {
            if (Game_Level.rwInst == null)
            {
                return;
            }
            var rPlayer = Game_Level.rwInst.rPlayer;
            if (rPlayer == null)
            {
                return;
            }

            if (_buff == null)
            {
                return;
            }
            
            // With interval 0.2 and the last check at 10.0, the next check runs at 10.2;
            // _lastCheckTime starts at 0, so the first check waits until Time.time reaches the
            // interval.
            if (_lastCheckTime + checkInterval > Time.time)
            {
                return;
            }
            _lastCheckTime = Time.time;
            if (InRange(rPlayer.transform.position))
            {
                _hasAdd = true;
                // addBuff is called again on every check that passes while the player stays in
                // range.
                rPlayer.addBuff(_buff.gameObject,Game_Level.rwInst.rLevelBuffCaster);
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.position,radius);
        }
    }
}
