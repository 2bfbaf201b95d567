/*
 * A toggled channelled skill that drains mana each frame while running and keeps a hook on the
 * role's current main attack skill. Through that hook, the main attack looks for its targets among
 * the caster's own spell-dust roles. Separately, checkLinkSpellDusts builds a chain of links
 * between nearby spell dusts, starting from _startSpellDust. coBeamLink then draws a beam along
 * each link every frame and damages enemies caught in the beams at a fixed interval. stopAction
 * and endBeam undo all of this: they unhook the main skill, destroy the beam effects, end the beam
 * coroutine and clear the link lists.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_BeamLinkSpellDust : Game_RoleSkill_Chain
    {
        [HeaderAttribute("------")]
        [SerializeField]
        private float _beamSize = 1f;

        /// <summary>
        /// Seconds between damage ticks in coBeamLink. It is divided by getAniScale() and then
        /// clamped with max(0.1f).
        /// </summary>
        [SerializeField]
        private float _checkInv = 0.2f;

        /// <summary>
        /// Seconds between calculateSkillSpd refreshes in coProcess, also divided by getAniScale().
        /// </summary>
        [SerializeField]
        private float _timeInv = 1f;

        [SerializeField]
        private RefGameObject _fxBeam;

        [SerializeField]
        private RefGameObject _fxBeamCast;

        [SerializeField]
        private RefGameObject _fxBeamEnd;

        [SerializeField]
        private RefGameObject _fxHit;

        /// <summary>
        /// Spell dusts already placed in the chain. The walk in checkLinkSpellDusts runs only as
        /// long as this list keeps growing.
        /// </summary>
        private List<Game_Role> _linkSpellDusts = new List<Game_Role>();
        private int _timeFrameCount = -1;
        /// <summary>
        /// Every in-range pair of spell dusts found during the walk. Reversed pairs count as
        /// duplicates, so each pair is stored once.
        /// </summary>
        private List<KeyValuePair<Game_Role, Game_Role>> _canLinkDict = new List<KeyValuePair<Game_Role, Game_Role>>();
        /// <summary>
        /// Links that actually get a beam. An entry's position in this list is its slot index in
        /// the _rtBeam* arrays.
        /// </summary>
        private List<KeyValuePair<Game_Role, Game_Role>> _curLinkDict = new List<KeyValuePair<Game_Role, Game_Role>>();
        /// <summary>
        /// Each enemy a beam touched this frame, with that beam's direction. An enemy crossed by
        /// two beams appears twice.
        /// </summary>
        List<KeyValuePair<Game_Role, Vector3>> _totalHitList = new List<KeyValuePair<Game_Role, Vector3>>(32);
        /// <summary>
        /// Spell dusts whose incoming beam was cut short. Links starting from them fire no beam
        /// until they are unbanned.
        /// </summary>
        private List<Game_Role> _banLinkRole = new List<Game_Role>();
        /// <summary>
        /// Lifetime of the beam loop, reduced by Time.smoothDeltaTime each frame.
        /// </summary>
        private float _keepTime = 1f;
        private Game_Role _startSpellDust = null;

        /// <summary>
        /// The main attack skill that currently carries the exGetTargetList hook. It is compared
        /// against rMainAttckSkill each frame so the hook can move when that skill changes.
        /// </summary>
        private Game_RoleSkill _curMainBeamSkill = null;

        [HeaderAttribute("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit;

        public override bool isActionSkill() { return false; }

        private IEnumerator _coProcess = null;

        /// <summary>
        /// 是否可施放技能
        /// </summary>
        /// <returns></returns>
        public override bool canUse()
        {
            // Linked-form skills skip the mana and cooldown checks entirely.
            if (getFormType() != eRoleSkill_FormType.none)//连携型的检测
            {
                return true;
            }
            // Mana is only checked while the skill is idle, so a running skill can always be used
            // again to switch it off.
            if (_coProcess == null && !isManaOk(-1f))
            {
                return false;
            }
            if (!isCdOK()) return false;

            return true;
        }

        //skillFormType=0
        public override bool isActived()
        {
            return _coProcess != null;
        }

        //skillFormType=0
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)//连携型的检测
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            // Only key-down presses act. A press while running stops the skill, and a press while
            // idle starts coProcess.
            if (!isKeyDown) return false;

            if (_coProcess != null)
            {
                stopAction();
            }
            else
            {
                fireEvts("ready", _role, null, this);
                StartCoroutine(_coProcess = coProcess());
            }

            return true;
        }


        IEnumerator coProcess()
        {
            fireEvts("run", _role, null, this);
            _role.addCell(this);
            float timeStamp = -1f;
            while (true)
            {
                // The main attack skill can change while running; the hook is attached to the new
                // one, and the previous one is unhooked first.
                if (_curMainBeamSkill != _role.rMainAttckSkill)
                {
                    if (_curMainBeamSkill && _curMainBeamSkill.rRuneTypeAllowed.containWords(_glbAffectType, ' '))
                    {
                        _curMainBeamSkill._exGetTargetList -= exGetTargetList;
                    }
                    _curMainBeamSkill = _role.rMainAttckSkill;
                    if (_curMainBeamSkill.rRuneTypeAllowed.containWords(_glbAffectType, ' '))
                    {
                        _curMainBeamSkill._exGetTargetList += exGetTargetList;
                    }
                }
                yield return null;
                // Mana is checked and spent per frame using the game delta time. Running out ends
                // the loop and falls through to stopAction.
                if (!_role.rIsAlive || !isManaOk(Glb.rGameDTime))
                {
                    break;
                }
                costMana(Glb.rGameDTime);

                // After the first pass, calculateSkillSpd runs once every _timeInv / getAniScale()
                // seconds. For example, _timeInv 1 with an animation scale of 2 gives 0.5 s.
                if (timeStamp > 0)
                {
                    timeStamp -= Glb.rGameDTime;
                    continue;
                }

                calculateSkillSpd();
                timeStamp = _timeInv / getAniScale();
            }
            stopAction();
        }

        /// <summary>
        /// endBeam runs first so beam effects and the link coroutine are gone before the "end"
        /// event fires. The hook is removed under the same rune-type condition that added it.
        /// </summary>
        public override void stopAction(bool isCancel = false)
        {
            endBeam();

            fireEvts("end", _role, null, this);
            if (_coProcess != null)
                StopCoroutine(_coProcess);
            _coProcess = null;
            _role.removeCell(this);
            if (_curMainBeamSkill && _curMainBeamSkill.rRuneTypeAllowed.containWords(_glbAffectType, ' '))
            {
                _curMainBeamSkill._exGetTargetList -= exGetTargetList;
            }
            _curMainBeamSkill = null;
        }

        /// <summary>
        /// Given at least four arguments (position, distance, forward, radius), it searches the
        /// forward area on the caster's own layer and keeps only spell-dust roles. With fewer
        /// arguments it returns null.
        /// </summary>
        private Game_Role[] exGetTargetList(params object[] rawData)
        {
            eLayer selfLayer = Game_ExFunc.getSelfLayerE(_role);
            if (rawData.Length > 3)
            {
                Vector3 pos = rawData.getVal(0, _role.rAtkPos);
                float atkDis = rawData.getVal<float>(1, 0);
                Vector3 forward = rawData.getVal(2, _role.rwDir);
                float searchRadius = rawData.getVal<float>(3, 0);
                Game_Role[] targets = Game_ExFunc.CheckAreaForward(pos, atkDis, forward, searchRadius, selfLayer);
                var targetList = new List<Game_Role>();
                foreach (var target in targets)
                {
                    if (target.rMisc._roleType == eRoleType.spellDust)
                    {
                        targetList.Add(target);
                    }
                }
                return targetList.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Walks outward from _startSpellDust. At each step it takes the nearest in-range spell
        /// dust not yet in the chain and records that edge in both link lists. Every other in-range
        /// neighbour goes only into _canLinkDict. Example with range 4: A(0), B(3), C(5) on a line,
        /// and the list holding A. A links to B, B links to C, and C finds only B, so the walk ends
        /// with links A-B and B-C.
        /// </summary>
        private void checkLinkSpellDusts()
        {
            var key6 = eRoleSkillPropType.beamDis;
            float range = Ex.getProp(rRunData, key6);

            eLayer selfLayer = Game_ExFunc.getSelfLayerE(_role);

            Game_Role curTarget = _startSpellDust;
            Game_Role preTarget = null;

            // The count grows as dusts are added, so an empty list means no walk at all.
            for (int i = 0; i < _linkSpellDusts.Count; i++)
            {
                var targetList = getRoles_closest(curTarget, selfLayer, range);
                if (targetList.Count == 0) break;

                bool isCheckNext = false;
                foreach (var target in targetList)
                {
                    //可用联线列表
                    if (!_linkSpellDusts.Contains(target) && !isCheckNext)
                    {
                        _linkSpellDusts.Add(target);
                        _curLinkDict.Add(new KeyValuePair<Game_Role, Game_Role>(curTarget, target));
                        preTarget = target;

                        isCheckNext = true;
                    }

                    if (!dictContainsKeyValue(_canLinkDict, curTarget, target))
                    {
                        _canLinkDict.Add(new KeyValuePair<Game_Role, Game_Role>(curTarget, target));
                    }
                }
                // If no new dust was found, preTarget still holds the current dust, and the next
                // step searches from the same place again.
                curTarget = preTarget;
            }

            var keyDup = eRoleSkillPropType.mul;
            // The mul property adds up to that many extra beams, taken from in-range pairs that
            // have no beam yet. A value of 0 adds none.
            int dupNum = Ex.getPropInt(rRunData, keyDup);

            int newBeamCount = 0;
            if (dupNum == 0)
            {
                return;
            }
            foreach (var cur in _canLinkDict)
            {
                if (!dictContainsKeyValue(_curLinkDict, cur.Key, cur.Value))
                {
                    _curLinkDict.Add(new KeyValuePair<Game_Role, Game_Role>(cur.Key, cur.Value));
                    newBeamCount++;
                    if (newBeamCount == dupNum)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A linear scan that treats a pair as undirected, so (a, b) also matches a stored (b, a).
        /// </summary>
        private bool dictContainsKeyValue(List<KeyValuePair<Game_Role, Game_Role>> dict, Game_Role key, Game_Role value)
        {
            foreach (var cur in dict)
            {
                if (cur.Key == key && cur.Value == value)
                {
                    return true;
                }
                if (cur.Key == value && cur.Value == key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the spell dusts on the given team, other than target, whose horizontal distance
        /// is within searchDis. They are ordered nearest first. Distances are compared squared, and
        /// y is ignored.
        /// </summary>
        public List<Game_Role> getRoles_closest(Game_Role target, eLayer team, float searchDis)
        {
            var dis2Dict = new LinkedList<KeyValuePair<float, Game_Role>>();
            var teamRoles = team == eLayer.team_0 ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;
            var searchDisSqr = searchDis * searchDis;
            var tPos = target.rTrans.position;
            foreach (var role in teamRoles)
            {
                if (role.rMisc._roleType == eRoleType.spellDust)
                {
                    if (role != target)
                    {
                        Vector3 dxz = role.rTrans.position - tPos;
                        dxz.y = 0;
                        var dis2 = dxz.sqrMagnitude;
                        if (dis2 > searchDisSqr)
                            continue;
                        bool isInserted = false;
                        for (var cur = dis2Dict.First; cur != null; cur = cur.Next)
                        {
                            // A strict less-than comparison, so a role at the same distance as an
                            // earlier one is placed after it.
                            if (dis2 < cur.Value.Key)
                            {
                                dis2Dict.AddBefore(cur, new KeyValuePair<float, Game_Role>(dis2, role));
                                isInserted = true;
                                break;
                            }
                        }
                        if (!isInserted)
                            dis2Dict.AddLast(new KeyValuePair<float, Game_Role>(dis2, role));
                    }
                }
            }

            var ret = new List<Game_Role>(dis2Dict.Count);
            foreach (var pair in dis2Dict)
            {
                ret.Add(pair.Value);
            }

            return ret;
        }

        Game_Fx_Beam[] _rtBeamList = null;
        Transform[] _rtBeamCastList = null;
        Transform[] _rtBeamEndList = null;

        int _beamNum = 0;
        IEnumerator _coBeamLink = null;

        IEnumerator coBeamLink()
        {
            // The slot arrays are sized by _canLinkDict. checkLinkSpellDusts puts every
            // _curLinkDict pair into _canLinkDict as well, so each beam index has a slot.
            _beamNum = _canLinkDict.Count;
            if (_beamNum < 1)
                yield break;

            _rtBeamList = new Game_Fx_Beam[_beamNum];
            _rtBeamCastList = new Transform[_beamNum];
            _rtBeamEndList = new Transform[_beamNum];

            calculateSkillSpd();

            //击穿
            int pierce = Ex.getPropInt(rRunData, eRoleSkillPropType.pierce);

            float checkStamp = 0f;

            while (_keepTime > 0f)
            {
                // Unity's overloaded null check stops the loop once this component has been
                // destroyed.
                if (this == null) break;

                // Beams are redrawn and hits gathered every frame. Only the frame on which the
                // check timer expires deals damage.
                _totalHitList.Clear();

                int beamIndex = 0;
                foreach (var cur in _curLinkDict)
                {
                    // A link whose source totem is banned is skipped this frame but keeps its
                    // beam slot.
                    if (!_banLinkRole.Contains(cur.Key))
                    {
                        var shootPos = cur.Key.rCenterPos;
                        var endPos = cur.Value.rCenterPos;
                        Vector3 dir = (endPos - shootPos).normalized;

                        // A beam stopped early by pierce bans its end dust, so beams leaving that
                        // dust stop. Once a later beam into that dust reaches full length again,
                        // the dust is unbanned.
                        if (!(shootBeam(beamIndex, shootPos, endPos, dir, pierce)))
                        {
                            _banLinkRole.Add(cur.Value);

                        }
                        else
                        {
                            if (_banLinkRole.Contains(cur.Value))
                            {
                                _banLinkRole.Remove(cur.Value);
                            }
                        }
                    }
                    beamIndex++;
                }

                // Between ticks the loop only counts down and yields. Both timers still advance
                // here.
                if (checkStamp > 0)
                {
                    checkStamp -= Glb.rGameDTime;
                    _keepTime -= Time.smoothDeltaTime;
                    yield return null;
                    continue;
                }

                // For example, _checkInv 0.2 with an animation scale of 4 gives 0.05, which the
                // max(0.1f) clamp sets to 0.1.
                checkStamp = _checkInv / getAniScale();
                checkStamp = checkStamp.max(0.1f);

                if (_totalHitList.Count > 0)
                {
                    // Damage is scaled by the total number of hit entries across all beams. Each
                    // entry then deals it once, with its own sound and direction.
                    var realDam = getOverlapDamage(_totalHitList.Count);
                    foreach (var cur in _totalHitList)
                    {
                        var target = cur.Key;
                        var dir = cur.Value;
                        if (target == null || !target.rIsAlive) continue;
                        Ex.fmod_play(_sndHit, _role, Vector3.zero);
                        onHit(_role, target, this, realDam, dir, _fxHit);
                    }
                }

                _keepTime -= Time.smoothDeltaTime;
                yield return null;
            }
            endBeam();
        }

        /// <summary>
        /// Destroys every spawned beam, cast and end effect, stops the beam coroutine and clears
        /// the start dust and both link lists. Null checks allow it to run when nothing was
        /// started.
        /// </summary>
        void endBeam()
        {
            if (_rtBeamList != null)
            {
                foreach (var cur in _rtBeamList)
                {
                    if (cur != null)
                    {
                        cur.gameObject.safeDestory();
                    }
                }
            }
            if (_rtBeamCastList != null)
            {
                foreach (var cur in _rtBeamCastList)
                {
                    if (cur != null)
                    {
                        cur.gameObject.safeDestory();
                    }
                }
            }
            if (_rtBeamEndList != null)
            {
                foreach (var cur in _rtBeamEndList)
                {
                    if (cur != null)
                    {
                        cur.gameObject.safeDestory();
                    }
                }
            }

            if (_coBeamLink != null)
            {
                Glb.endCo(_coBeamLink);
            }
            _coBeamLink = null;

            _startSpellDust = null;

            _curLinkDict.Clear();

            _canLinkDict.Clear();
        }

        /// <summary>
        /// Draws one link's beam between two dust centres. Effects are created lazily per slot and
        /// reused on later frames. Cast and end effects appear only when their prefabs are loaded.
        /// </summary>
        bool shootBeam(int index, Vector3 shootPos, Vector3 endPos, Vector3 dir, int pierce)
        {
            var dis = Vector3.Distance(shootPos, endPos);
            var beam = _rtBeamList[index];
            if (beam == null)
            {
                beam = Instantiate(getRepFx(_fxBeam).loaded).GetComponent<Game_Fx_Beam>();
                _rtBeamList[index] = beam;
            }
            if (_fxBeamCast.loaded)
            {
                var beamCast = _rtBeamCastList[index];
                if (beamCast == null)
                {
                    beamCast = Instantiate(getRepFx(_fxBeamCast).loaded).transform;
                    _rtBeamCastList[index] = beamCast;
                    beamCast.position = shootPos;
                }
                else
                {
                    beamCast.position = shootPos;
                }
            }
            if (_fxBeamEnd.loaded)
            {
                var beamEnd = _rtBeamEndList[index];
                if (beamEnd == null)
                {
                    beamEnd = Instantiate(getRepFx(_fxBeamEnd).loaded).transform;
                    _rtBeamEndList[index] = beamEnd;
                }
            }

            beam.rPosList.Clear();
            beam.rPosList.Add(shootPos);

            var nowShootPos = shootPos;
            var nowEndPos = endPos;
            var nowDir = dir;
            var nowShootDis = dis;

            // Enemies within _beamSize of the segment on the opposing layer are collected in the
            // order the lookup returns them.
            var targetList = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role), nowShootPos, _beamSize, nowDir, nowShootDis);

            foreach (var target in targetList)
            {
                if (target == null || !target.rIsAlive) continue;

                _totalHitList.Add(Vals.pair(target, nowDir));

                // Each hit uses up one pierce. With pierce 1, the first target is passed through
                // and the second cuts the beam at its hit position. With pierce 0, the first
                // target cuts it.
                pierce--;
                if (pierce < 0)
                {
                    var curShootDis = (target.rHitPos - nowShootPos).magnitude;

                    nowEndPos = nowShootPos + nowDir * curShootDis;
                    nowShootDis = curShootDis;
                    break;
                }
            }

            if (_fxBeamEnd.loaded)
            {
                _rtBeamEndList[index].position = nowEndPos;
            }
            beam.rPosList.Add(nowEndPos);
            beam.beamPos();
            beam.wBeamWidth = 1f;
            // Returns true only when no target cut the beam, so the drawn length still equals the
            // full link distance.
            return nowShootDis == dis;
        }
    }
}
