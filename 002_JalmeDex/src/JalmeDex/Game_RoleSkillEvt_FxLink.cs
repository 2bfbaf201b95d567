/*
 * Draws a beam effect between pairs of roles while a skill runs: the start key passed to fire
 * opens a link from role to target, and the end key closes it. Each link pairs two roles with one
 * Game_Fx_Beam. An ended link hides its beam and pushes it onto a stack, so later links reuse a
 * cached beam before a new one is instantiated from the prefab. Each frame, Update moves every
 * beam to both roles' centre positions and ends any link whose role is gone or no longer alive.
 * Start must have fetched the Game_RoleSkill before a link needs a new beam, because the prefab is
 * loaded through it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_FxLink : Game_RoleSkillEvt
    {
        /// <summary>
        /// One live link: the ordered pair of roles it joins and the beam drawn between them, which
        /// becomes null once the link ends.
        /// </summary>
        public class LinkRole
        {
            public Game_Role role1;
            public Game_Role role2;
            public Game_Fx_Beam fxBeam;
        }
        [SerializeField]
        private string _startKey;
        [SerializeField]
        private string _endKey;
        [SerializeField]
        private CommonCode.RefGameObject _fxBeam;
        /// <summary>
        /// When true, at most one link is kept: starting a new pair retargets the first existing
        /// link and keeps its beam instead of adding another.
        /// </summary>
        [SerializeField]
        protected bool _isOnlyLink = true;
        /// <summary>
        /// Live links in the order they started; EndLink removes entries.
        /// </summary>
        protected LinkedList<LinkRole> _linkRoles = new LinkedList<LinkRole>();
        protected Game_RoleSkill _skill;
        /// <summary>
        /// Hidden beams from ended links. StartLink reuses them last-in first-out, and OnDestroy
        /// destroys them.
        /// </summary>
        protected Stack<Game_Fx_Beam> _fxBeamCache = new Stack<Game_Fx_Beam>();

        private void Awake()
        {
            // Both keys are stored together, separated by a space, in the inherited _onKey.
            _onKey = string.Format("{0} {1}", _startKey, _endKey);
        }
        protected virtual void Start()
        {
            // StartLink uses this skill to load the beam prefab when the cache is empty.
            _skill = GetComponent<Game_RoleSkill>();
        }
        private void OnDestroy()
        {
            // Live links are ended first so their beams join the cache, then all cached beams are destroyed.
            if (_linkRoles.Count > 0)
            {
                // The next node is read before EndLink removes the current one from the list.
                var one = _linkRoles.First;
                while (one != null)
                {
                    var next = one.Next;
                    EndLink(one.Value);
                    one = next;
                }
            }
            while (_fxBeamCache.Count > 0)
            {
                CommonCode.Ex_GameObject.safeDestory(_fxBeamCache.Pop().gameObject);
            }
        }

        /// <summary>
        /// Keys other than the start key and the end key do nothing.
        /// </summary>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_startKey == key)
            {
                StartLink(role, target);
            }
            else if (_endKey == key)
            {
                EndLink(role, target);
            }
        }
        public void StartLink(Game_Role role, Game_Role target)
        {
            // A link that already exists for this exact ordered pair is left unchanged; (target,
            // role) counts as a different pair.
            if (!HasInfo(role, target))
            {
                LinkRole temp = null;
                // With _isOnlyLink, the first link is retargeted and keeps its beam, so only one
                // beam is ever shown.
                if (_isOnlyLink && _linkRoles.Count > 0)
                {
                    temp = _linkRoles.First.Value;
                }
                if (temp == null)
                {
                    temp = new LinkRole();
                    _linkRoles.AddLast(temp);
                }
                temp.role1 = role;
                temp.role2 = target;

                // A cached beam is taken first; the prefab is loaded through the skill and
                // instantiated only when the cache is empty.
                if (temp.fxBeam == null)
                {
                    Game_Fx_Beam beam = null;
                    if (_fxBeamCache.Count > 0)
                    {
                        beam = _fxBeamCache.Pop();
                    }
                    if (beam == null)
                    {
                        _skill.getRepFx(_fxBeam);
                        var obj = GameObject.Instantiate(_fxBeam.loaded);
                        beam = obj.GetComponent<Game_Fx_Beam>();
                    }
                    temp.fxBeam = beam;
                }

                // Positioning ends the link at once if either role is null or dead, which clears
                // fxBeam, so the null check below keeps the beam hidden.
                SetBeamPos(temp);

                if (temp.fxBeam != null)
                {
                    temp.fxBeam.gameObject.SetActive(true);
                }
            }
        }
        /// <summary>
        /// Looks up the link for this ordered pair; if there is none, EndLink(null) returns without
        /// doing anything.
        /// </summary>
        public void EndLink(Game_Role role, Game_Role target)
        {
            var info = FindInfo(role, target);
            EndLink(info);
        }
        public void EndLink(LinkRole info)
        {
            if (info == null)
            {
                return;
            }
            // The beam is hidden and cached rather than destroyed, and it is detached so this info
            // no longer holds it.
            if (info.fxBeam != null)
            {
                info.fxBeam.gameObject.SetActive(false);
                _fxBeamCache.Push(info.fxBeam);
                info.fxBeam = null;
            }
            _linkRoles.Remove(info);
        }
        /// <summary>
        /// Re-anchors the beam to both roles' current centre positions, or ends the link when
        /// either role is missing or no longer alive.
        /// </summary>
        public void SetBeamPos(LinkRole info)
        {
            if (info == null)
            {
                return;
            }
            if (info.role1 == null || !info.role1.rIsAlive)
            {
                EndLink(info);
                return;
            }
            if (info.role2 == null || !info.role2.rIsAlive)
            {
                EndLink(info);
                return;
            }
            // The point list is rebuilt with exactly two points, role1 then role2, before beamPos
            // applies it, and then the width is set to 1.
            info.fxBeam.rPosList.Clear();
            info.fxBeam.rPosList.Add(info.role1.rCenterPos);
            info.fxBeam.rPosList.Add(info.role2.rCenterPos);
            info.fxBeam.beamPos();
            info.fxBeam.wBeamWidth = 1;
        }
        public bool HasInfo(Game_Role role, Game_Role target)
        {
            return FindInfo(role, target) != null;
        }
        /// <summary>
        /// Linear scan, by reference, for the first link whose role1 is role and whose role2 is
        /// target; returns null when there is no match.
        /// </summary>
        public LinkRole FindInfo(Game_Role role, Game_Role target)
        {
            foreach (var one in _linkRoles)
            {
                if (one.role1 == role && one.role2 == target)
                {
                    return one;
                }
            }
            return null;
        }

        private void Update()
        {
            // Runs every frame so beams follow moving roles; SetBeamPos can end links during this
            // walk.
            if (_linkRoles.Count > 0)
            {
                var one = _linkRoles.First;
                do
                {
                    SetBeamPos(one.Value);
                    one = one.Next;
                } while (one != null);
            }
        }
    }
}
