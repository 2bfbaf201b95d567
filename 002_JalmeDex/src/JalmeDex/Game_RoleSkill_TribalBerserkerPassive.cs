/*
 * Tracks trap objects for other skills without ever being usable itself: each added trap's trigger
 * is forwarded as a world position through _onTrapTrigger, and a triggered trap leaves the list.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine.Unity;
using Spine;

namespace JalmeDex
{
    public class Game_RoleSkill_TribalBerserkerPassive : Game_RoleSkill
    {
        public Action<Vector3> _onTrapTrigger;
        public List<Game_ContentObj_Base> _traps { get; private set; }
        public override bool canUse()
        {
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return false;
        }

        public void addTrap(Game_ContentObj_Base trap)
        {
            // The list is created lazily, and onTrapTrigger is only subscribed after this, so
            // _traps is non-null whenever that handler runs.
            if (_traps == null)
            {
                _traps = new List<Game_ContentObj_Base>();
            }
            _traps.Add(trap);
            trap._onTrigger += onTrapTrigger;
        }
        public void removeTrap(int index)
        {
            if (_traps == null) return;
            // An index past the end is ignored; the entry's object is destroyed before the entry
            // is removed.
            if (_traps.Count - 1 < index) return;
            if (_traps[index] != null)
            {
                _traps[index].gameObject.safeDestory();
            }

            _traps.RemoveAt(index);
        }
        void onTrapTrigger(Game_ContentObj_Base trap)
        {
            if (_onTrapTrigger != null)
            {
                _onTrapTrigger(trap.transform.position);
            }

            if (_traps.Contains(trap))
            {
                // A triggered trap is only dropped from the list, not destroyed or unsubscribed.
                _traps.Remove(trap);
            }
        }
        private void OnDestroy()
        {
            if (_traps != null)
            {
                // Removing index 0 until the list is empty destroys every tracked trap along with
                // this skill.
                while (_traps.Count > 0)
                {
                    removeTrap(0);
                }
            }
        }
    }
}
