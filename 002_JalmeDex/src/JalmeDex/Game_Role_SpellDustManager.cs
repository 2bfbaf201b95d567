/*
 * Creates, trims and moves the spell dust roles of one owner role. initSpellDust must set the
 * owner first. spellDustNumUpdate then tops up or cuts the _spellDusts list to the wanted count,
 * and createSpellDust builds each new dust from the prefab with the owner's level and powers.
 * Update moves the manager to the owner and places the dusts on the circle every frame, and
 * OnDestroy deletes whatever dusts are still listed.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Keeps as many spell dust roles around its owner as the owner's spellDust property says.
    /// The dusts are allies of the owner that circle it at _radius; skills find them by their role
    /// type (beams, chains, hooks).
    /// </summary>
    public class Game_Role_SpellDustManager : MonoBehaviour
    {
        [SerializeField] RefGameObject _spellDustPfb;
        [SerializeField] float _radius = 1.5f;
        [SerializeField] float _rotateSpeed = 60f;

        Game_Role _owner;
        readonly List<Game_Role> _spellDusts = new List<Game_Role>();
        /// <summary>
        /// Current turn of the circle in degrees, shared by all dusts and kept in [0, 360) by
        /// Update.
        /// </summary>
        float _angle;

        public void initSpellDust(Game_Role role)
        {
            _owner = role;
        }

        public void spellDustNumUpdate(int num)
        {
            num = Mathf.Max(num, 0);
            // Dusts that were destroyed or died are dropped first so they don't count toward num;
            // they are only removed from the list here, not deleted.
            _spellDusts.RemoveAll(dust => dust == null || !dust.rIsAlive);
            // Extra dusts are taken from the end of the list and deleted, e.g. 3 alive with num 1
            // deletes the last two.
            while (_spellDusts.Count > num)
            {
                Game_Role dust = _spellDusts[_spellDusts.Count - 1];
                _spellDusts.RemoveAt(_spellDusts.Count - 1);
                dust.del();
            }
            while (_spellDusts.Count < num)
            {
                Game_Role dust = createSpellDust();
                // createSpellDust returns null when the prefab is not loaded or no owner is set;
                // breaking keeps the loop from running forever, so the count can stay below num.
                if (dust == null)
                {
                    break;
                }
                _spellDusts.Add(dust);
            }
        }

        Game_Role createSpellDust()
        {
            GameObject pfb = _spellDustPfb != null ? _spellDustPfb.loaded : null;
            if (pfb == null || _owner == null)
            {
                return null;
            }
            // The dust is a sibling of the manager under the same parent, not its child, so it
            // keeps its own transform and is not destroyed along with the manager.
            GameObject go = Instantiate(pfb, transform.position, Quaternion.identity, transform.parent);
            go.name = pfb.name;
            go.layer = _owner.gameObject.layer;
            Game_Role dust = go.GetComponent<Game_Role>();
            dust.rwSummoner = _owner;
            dust.rMisc._roleType = eRoleType.spellDust;
            dust.initSkills();
            dust.rwDropTpye = eRoleDropType.none;
            dust.notAddKillCount = true;
            _owner.addCell(dust);
            dust.setLv(_owner.rLv, _owner.rQuality, _owner.rExPower, _owner.rEquipPower);
            return dust;
        }

        /// <summary>
        /// Follows the owner and spreads the dusts evenly on a turning circle around it.
        /// </summary>
        void Update()
        {
            if (_owner == null)
            {
                return;
            }
            Vector3 center = _owner.rTrans.position;
            transform.position = center;
            if (_spellDusts.Count == 0)
            {
                return;
            }
            _angle = (_angle + _rotateSpeed * Time.deltaTime) % 360f;
            float step = 360f / _spellDusts.Count;
            for (int i = 0; i < _spellDusts.Count; i++)
            {
                Game_Role dust = _spellDusts[i];
                if (dust == null)
                {
                    continue;
                }
                // With 3 dusts step is 120, so at _angle 30 they sit at 30, 150 and 270 degrees,
                // each _radius from the owner in the XZ plane.
                float rad = (_angle + step * i) * Mathf.Deg2Rad;
                dust.rTrans.position = center + new Vector3(Mathf.Cos(rad), 0f, Mathf.Sin(rad)) * _radius;
            }
        }

        void OnDestroy()
        {
            foreach (Game_Role dust in _spellDusts)
            {
                if (dust != null)
                {
                    dust.del();
                }
            }
            _spellDusts.Clear();
        }
    }
}
