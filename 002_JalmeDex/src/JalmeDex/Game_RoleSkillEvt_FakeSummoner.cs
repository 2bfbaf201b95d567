/*
 * Runs a boss entrance in which the owning role vanishes and several summoned roles stand in for
 * it, with their health driving the owner's health. Start caches the skill and its role and
 * registers this component as a cell on that role. A "msg_on_bossEnter" message to onMsg hides the
 * owner, records the start position and launches coSummon at most once. coSummon places the
 * summons and chains each one through loop, start and end clips before activating it. It then
 * waits _enterTime, fires _fireEvt, and every frame copies the summons' health into the owner
 * until the owner dies, then reports the owner's death with the player as the killer. fire does
 * nothing; everything is driven by onMsg.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_FakeSummoner : Game_RoleSkillEvt
    {
        [Header("------")] [SerializeField] private RandRefPack _summon;
        [SerializeField] private RefGameObject _summonFxPfb;
        [SerializeField] private string _summonClipLoop;
        [SerializeField] private string _summonClipStart;
        [SerializeField] private string _summonClipEnd;
        /// <summary>
        /// Both the distance and the angle step are re-rolled for every summon in
        /// generateSummonPosition.
        /// </summary>
        [SerializeField] private ValMinMax _distance;

        [SerializeField] private ValMinMax _angle;
        [SerializeField] private float _initAngle;
        [SerializeField] private float _enterTime;
        [SerializeField] private string _fireEvt;

        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;

        private Game_Role _role;
        private Game_RoleSkill _skill;
        private Vector3 _startPos;
        /// <summary>
        /// Stays null until the first boss-enter message; a later message then cannot start a
        /// second summon sequence.
        /// </summary>
        private IEnumerator _coSummon;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }

        private void OnDestory()
        {
            if (_role)
                _role.removeCell(this);
        }

        #region new

        private IEnumerator coSummon()
        {
            var posArray = generateSummonPosition();
            for (var i = 0; i < posArray.Length; i++)
            {
                var pos = posArray[i];
                var summonRole =
                    Game_ExFunc.generateSummon(_summon.randChoose().loaded, pos, _role, _skill);
                // Each summon is tagged as a boss and added to the skill's summon list, which the
                // health loop below reads.
                summonRole.rMisc._roleType = eRoleType.boss;
                summonRole.addCell(this);
                _skill.rSummonRoleList.AddLast(summonRole);
                Game_ExFunc.instFx(_summonFxPfb.loaded, pos);

                // The initial facing points away from the start position, flattened to the
                // horizontal plane.
                var summonInitDir = pos - _startPos;
                summonInitDir.y = 0;
                // Until the clip chain ends, the summon has AI off, ignores damage and stays
                // stealthed.
                summonRole._evtInit += () =>
                {
                    summonRole.rAi.to(false);
                    summonRole.rwIgnoreDamage = true;
                    summonRole.rwStealth = true;
                    summonRole.rwDir = summonInitDir.normalized;
                };

                // Each clip's End callback starts the next clip (loop, then start, then end); only
                // the end clip's End restores AI, damage and visibility.
                var theTrack = summonRole.changeAni(_summonClipLoop, false, true);
                theTrack.End += entry =>
                {
                    theTrack = summonRole.changeAni(_summonClipStart, false, true);
                    theTrack.End += _ =>
                    {
                        theTrack = summonRole.changeAni(_summonClipEnd, false, true);
                        theTrack.End += _ =>
                        {
                            summonRole.rAi.to();
                            summonRole.rwIgnoreDamage = false;
                            summonRole.rwStealth = false;
                        };
                    };
                };

                Game_Level.rwInst.addLevelBuff(summonRole);
                Game_Level.rwInst.addLevelSkill(summonRole);
            }


            yield return new WaitForSeconds(_enterTime);
            _skill.fireEvts(_fireEvt, _role, null, _skill);

            // Runs once per frame while the owner exists and is alive.
            while (_role && _role.rIsAlive)
            {
                var hpRate = 0f;
                foreach (var role in _skill.rSummonRoleList)
                {
                    // Each living summon adds a third of its HP rate, and dead ones add nothing.
                    // Three summons at full health give 1.0; one dead and two at half give 0.5/3 +
                    // 0.5/3 ≈ 0.333.
                    hpRate += role.rIsAlive ? role._HpRate / 3f : 0;
                }

                // Runtime HP equals that rate times the max HP property; a rate of 0.333 with hp
                // 900 gives about 300.
                _role.getFData().setProp(eRolePropType.rtHp,
                    hpRate * _role.getFData().getProp(eRolePropType.hp, _role));
                yield return null;
            }

            // Reached once the owner is gone or dead, and credits the death to the player with any
            // damage type.
            Game_Event.processDead(Game_Level.rwInst.rPlayer, _role, _skill, eDamageType.anyType);
        }

        /// <summary>
        /// The angle accumulates from _initAngle, measured from +X around Y. With _initAngle 0 and
        /// a fixed step of 120, the angles are 120, 240 and 360. Each point is pulled back to where
        /// the line from the start gets blocked, then fitted to the terrain.
        /// </summary>
        private Vector3[] generateSummonPosition()
        {
            var num = _skill.rRunData.getPropInt(eRoleSkillPropType.summon);
            var ret = new Vector3[num];
            var roleDir = new Vector3(1, 0, 0);
            var offAngle = _initAngle;

            for (var i = 0; i < num; i++)
            {
                offAngle += _angle.RandVal;
                var dir = Quaternion.Euler(new Vector3(0, offAngle, 0)) * roleDir;
                var pos = _startPos + dir * _distance.RandVal;
                pos = Game_ExFunc.findLineBlockedPos(_startPos, pos);
                ret[i] = pos.fitOnTerrain();
            }

            return ret;
        }

        #endregion

        public override object onMsg(params object[] rawData)
        {
            // The first argument is the message key, or an empty string when none is given.
            var key = rawData.getVal(0, "");

            if (key.Equals("msg_on_bossEnter"))
            {
                _role.disappear();
                // The second argument overrides the start position; without it, the owner's
                // current position is used.
                _startPos = rawData.getVal(1, _role.rTrans.position);
                if (_coSummon == null)
                {
                    StartCoroutine(_coSummon = coSummon());
                }
            }

            return null;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
        }
    }
}
