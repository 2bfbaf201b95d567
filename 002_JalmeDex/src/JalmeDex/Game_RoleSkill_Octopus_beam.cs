/*
 * Runs a spinning multi-beam attack for a many-handed role. use() starts it through _role.action,
 * and coAction then runs as a coroutine. The hands play a start clip and slide outward, and
 * animation events from the first hand set local flags that open each phase: the ready effect
 * appears, two pooled extra hands join and all hands are spaced evenly, then beams sweep while the
 * Hands parent rotates. Hits gathered each frame are applied every _checkInv seconds. Afterwards
 * the beams end, the extras are parked off screen, the hands return, and stopAction fires the end
 * events; stopAction(true) does the same cleanup at once on cancel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_Octopus_beam : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _clipHandStart;

        [SerializeField]
        private string _clipHandWait;

        [SerializeField]
        private string _clipHandEnd;

        [SerializeField]
        private float _beamLen = 20f;

        [SerializeField]
        private float _beamSize = 2f;

        /// <summary>
        /// Seconds between damage ticks in the beam phase. With 0, checkStamp is reset to 0 each
        /// tick, so damage applies every frame.
        /// </summary>
        [SerializeField]
        private float _checkInv;

        /// <summary>
        /// Degrees per second during the beam phase. With _circleNum the phase lasts
        /// _circleNum*360/_circleAngleSpd seconds, e.g. 2 turns at 180°/s take 4 s.
        /// </summary>
        [SerializeField]
        private float _circleAngleSpd;

        [SerializeField]
        private int _circleNum;

        [SerializeField]
        private float _baseLen;

        [SerializeField]
        private RefGameObject _pfbExtraHand;

        [SerializeField]
        private RefGameObject _pfbFxBeamReady;

        [SerializeField]
        private RefGameObject _pfbFxBeam;

        [SerializeField]
        private RefGameObject _pfbFxBeamCast;

        [SerializeField]
        private RefGameObject _pfbFxBeamEnd;

        [SerializeField]
        private RefGameObject _pfbFxBeamHit;

        [SerializeField]
        private Game_RoleAudio _sndStart;

        [SerializeField, EventRef]
        private string _sndShoot;

        private Transform _handsTrans;
        /// <summary>
        /// The role's own hands, taken from UnityAnimation_Octopus in Start; their indices stay
        /// fixed for the life of the skill.
        /// </summary>
        private Octopus_hand[] _handsArray;
        /// <summary>
        /// Two hands made once in Start and reused on every cast; when not in use they wait at
        /// _outScreenPos under the role.
        /// </summary>
        private Octopus_hand[] _extraHandsArray;
        /// <summary>
        /// Hands in the current beam set: the base hands first, then the extras appended by the
        /// "add" event. removeExtraHand removes them from the end, so base hand indices never
        /// shift.
        /// </summary>
        private List<Octopus_hand> _handsList = new List<Octopus_hand>();
        /// <summary>
        /// Parking spot for idle extra hands and idle cast or end effects.
        /// </summary>
        private static readonly Vector3 _outScreenPos = new Vector3(0, 1000, 0);
        /// <summary>
        /// Start appends the instance ID, so each role's shoot sound has its own key for fmod_stop.
        /// </summary>
        private string _shootSndKey = "shoot";
        private const int _numExtarHand = 2;
        private const float _moveDis = 1f;
        /// <summary>
        /// Base hands plus the two extras. It sizes the effect arrays, so beam slot i matches
        /// _handsList[i].
        /// </summary>
        private int _totalNumHand;

        /// <summary>
        /// Effect slots indexed like _handsList, filled lazily and kept between frames.
        /// </summary>
        private Game_Fx[] _fxBeamList;
        private Transform[] _fxBeamCastList;
        private Transform[] _fxBeamEndList;
        private Game_Fx _fxReady;

        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// While a form type other than none is active, the skill is usable and the disable prop,
        /// cooldown and mana checks are skipped. Otherwise a disableActionSkill value above 0.5
        /// blocks it.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }

            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > .5f)
            {
                return false;
            }

            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// In a form, both key-down and key-up go to action without a target. Otherwise only
        /// key-down works, and only if the AI has a target.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            if (!isKeyDown)
            {
                return false;
            }

            Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;

            if (target == null)
            {
                return false;
            }

            if (!_role.action(this, target))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Must run before any coAction, because it fills the hand arrays and sizes the effect
        /// arrays from the hand count.
        /// </summary>
        private void Start()
        {
            _handsTrans = _role.rTrans.Find("Hands");
            _handsArray = _role.GetComponent<UnityAnimation_Octopus>().getHandsList();
            int numHands = _handsArray.Length;
            _totalNumHand = numHands + _numExtarHand;
            _extraHandsArray = new Octopus_hand[_numExtarHand];

            foreach (var h in _handsArray)
            {
                _handsList.Add(h);
            }

            for (int i = 0; i < _numExtarHand; i++)
            {
                var extraHand = Instantiate(_pfbExtraHand.loaded, _role.rTrans).GetComponent<Octopus_hand>();
                extraHand.init();
                extraHand.transform.position = _outScreenPos;
                _extraHandsArray[i] = extraHand;
            }

            _fxBeamList = new Game_Fx[_totalNumHand];
            _fxBeamCastList = new Transform[_totalNumHand];
            _fxBeamEndList = new Transform[_totalNumHand];

            _shootSndKey = _shootSndKey + gameObject.GetInstanceID();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are spent before any animation, so a cast that is cancelled later
            // still costs both.
            cdReset(true);
            costMana();
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            _sndStart.fmod_play(_role);
            bool startCircle = false;
            bool startBeam = false;
            bool startAdd = false;
            // Only the first base hand gets this callback (see the i == 0 branch), so the phase
            // flags rise once, from that hand's events. The coroutine polls them every frame.
            var callBack = new System.Action<string>((key) => {
                if (key.Equals("ji_xuanzhuan"))
                {
                    startCircle = true;
                }
                else if (key.Equals("ji_fang"))
                {
                    startBeam = true;
                }
                else if (key.Equals("ji_add"))
                {
                    startAdd = true;
                }
            });

            for (int i = 0; i < _handsArray.Length; ++i)
            {
                var h = _handsArray[i];

                // first fill data and start the clip
                h.setOriDir();
                // Each hand slides _moveDis (1 unit) outward along its saved direction, over the
                // length of the start clip.
                Vector3 handDstPos = _role.rTrans.position + h.getOriDir() * _moveDis;

                if (i == 0)
                {
                    h.playAni(_clipHandStart, false, callBack);
                }
                else 
                {
                    h.playAni(_clipHandStart, false, null);
                }
                h.addAni(_clipHandWait);
                h.transform.DOMove(handDstPos, h.getAniTime(_clipHandStart), false);
            }

            // Extra hands start their clips while still off screen, so their animation matches the
            // others when they are attached.
            foreach (var h in _extraHandsArray)
            {
                h.playAni(_clipHandStart, false, null);
                h.addAni(_clipHandWait);
            }

            // One list reused each frame through Clear; 32 is only its starting capacity.
            List<KeyValuePair<Game_Role, Vector3>> totalHitList = new List<KeyValuePair<Game_Role, Vector3>>(32);
            var checkLayer = _role.getOppositeLayer();
            float checkStamp = 0f;
            // Remaining sweep in degrees, e.g. _circleNum 3 gives 1080.
            float totalAngle = _circleNum * 360f;

            while (!startCircle)
            {
                yield return null;
            }

            if (_pfbFxBeamReady.loaded != null)
            {
                _fxReady = Instantiate(_pfbFxBeamReady.loaded, _role.rTrans.position, Quaternion.identity).GetComponent<Game_Fx>();
            }

            // Until the beam event, the hands spin at a fixed 360°/s. The count check attaches the
            // extras only once; after that _handsList.Count equals _totalNumHand. If the beam
            // event comes first, only the base hands fire.
            while (!startBeam)
            {
                if (startAdd && _handsList.Count != _totalNumHand)
                {
                    foreach (var h in _extraHandsArray)
                    {
                        h.transform.parent = _handsTrans;
                        _handsList.Add(h);
                    }
                    setNewPosAndDir();
                }
                // Rotating the Hands parent turns every hand under it, including extras reparented
                // just above.
                _handsTrans.Rotate(Vector3.up, 360f * Glb.rGameDTime);
                yield return null;
            }

            _shootSndKey.fmod_play(_sndShoot);

            Vector3 shootPos = Vector3.one;
            Vector3 dir = Vector3.one;
            float dis = 0f;

            // Runs until the remaining angle reaches zero or below, so the last frame can pass the
            // exact total by up to one frame's step.
            while (totalAngle > 0f)
            {
                float deltaAngle = _circleAngleSpd * Glb.rGameDTime;
                _handsTrans.Rotate(Vector3.up, deltaAngle);

                totalAngle -= deltaAngle;
                // Cleared each frame, so a damage tick uses only the current frame's hits. A
                // target crossed by two beams is listed twice and is hit twice.
                totalHitList.Clear();
                for (int i = 0; i < _handsList.Count; ++i)
                {
                    dir = getDir(_handsList[i].transform);
                    shootPos = _handsList[i].getBeamShootPos();
                    Vector3 endPos = getEndPos(shootPos, dir);
                    Vector3 disV = endPos - shootPos;
                    dis = disV.magnitude;

                    makeFxBeam(i, shootPos, dis, dir);
                    caclulateHit(totalHitList, checkLayer, shootPos, dis, dir);
                }

                // checkStamp starts at 0, so the first beam frame deals damage at once, then again
                // after each _checkInv seconds.
                if (checkStamp > 0)
                {
                    checkStamp -= Glb.rGameDTime;
                }
                else
                {
                    checkStamp = _checkInv;
                    makeHitOnTarget(totalHitList);
                }
                yield return null;
            }

            hideBeam();
            removeExtraHand();
            _shootSndKey.fmod_stop();

            // The first base hand's end clip sets the return time for every hand and for the final
            // wait.
            float dTime = _handsArray[0].getAniTime(_clipHandEnd);

            foreach (var h in _handsArray)
            {
                h.playAni(_clipHandEnd, false, null);
                h.endIdle();
                // Hands go back to their saved distance, not _moveDis.
                Vector3 handDstPos = _role.rTrans.position + h.getOriDir() * h.getOriDis();
                h.transform.DOMove(handDstPos, dTime, false);
            }
            yield return new WaitForSeconds(dTime);
            stopAction(false);
        }

        /// <summary>
        /// On cancel, tweens are killed and the hands snap back to rest on the terrain at once.
        /// Both paths then set idle, end the ready effect and fire "end" with isCancel.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            if (isCancel)
            {
                _shootSndKey.fmod_stop();
                hideBeam();
                removeExtraHand();
                foreach (var h in _handsArray)
                {
                    h.transform.DOKill();
                    Vector3 handDstPos = _role.rTrans.position + h.getOriDir() * h.getOriDis();
                    h.transform.position = handDstPos.fitOnTerrain();
                    h.playClipIdle();
                }
            }

            foreach (var h in _handsArray)
            {
                h.playClipIdle();
            }

            if (_fxReady != null)
            {
                _fxReady.end();
                _fxReady = null;
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        /// <summary>
        /// The hand's local right axis with its height removed, so beams stay level.
        /// setNewPosAndDir sets this axis to each hand's spread direction.
        /// </summary>
        private Vector3 getDir(Transform trans)
        {
            Vector3 dir = trans.right;
            dir.y = 0;
            return dir;
        }

        /// <summary>
        /// Raycasts only the scene layer, up to _beamLen. On a hit the end is pulled back 0.1 along
        /// dir, e.g. a wall at x=7 from the origin ends the beam at x=6.9. With no hit the beam
        /// runs its full length (20 by default).
        /// </summary>
        private Vector3 getEndPos(Vector3 shootPos, Vector3 dir)
        {
            RaycastHit hitInfo;
            bool isHit = false;
            if (Physics.Raycast(shootPos, dir, out hitInfo, _beamLen, eLayer.scene.toBit()))
            {
                isHit = true;
            }

            if (isHit)
            {
                return hitInfo.point - dir * .1f;
            }
            else
            {
                return shootPos + dir * _beamLen;
            }
        }

        /// <summary>
        /// The length is used only when a slot's effect is first created; later frames only move
        /// and turn it.
        /// </summary>
        private void makeFxBeam(int index, Vector3 pos, float len, Vector3 dir)
        {
            var fxBeam = _fxBeamList[index];
            if (fxBeam == null)
            {
                fxBeam = Game_ExFunc.instFxAOE(_pfbFxBeam.loaded, len, pos);
                _fxBeamList[index] = fxBeam;
            }
            fxBeam.transform.position = pos;
            fxBeam.setDir(dir);
        }

        /// <summary>
        /// Creates the cast effect for a slot on first use, then only moves it. hideBeam parks it
        /// off screen instead of destroying it.
        /// </summary>
        private void makeFxBeamCast(int index, Vector3 pos)
        {
            if (_fxBeamCastList[index] == null)
            {
                _fxBeamCastList[index] = Instantiate(_pfbFxBeamCast.loaded).transform;
            }
            _fxBeamCastList[index].position = pos;
        }

        private void makeFxBeamEnd(int index, Vector3 pos)
        {
            if (_fxBeamEndList[index] == null)
            {
                _fxBeamEndList[index] = Instantiate(_pfbFxBeamEnd.loaded).transform;
            }
            _fxBeamEndList[index].position = pos;
        }

        /// <summary>
        /// Width has a floor of 0.1. Null or dead targets are dropped, and each hit stores its beam
        /// direction for onHit.
        /// </summary>
        private void caclulateHit(List<KeyValuePair<Game_Role, Vector3>> totalHitList, int checkLayer, Vector3 shootPos, float length, Vector3 dir)
        {
            float realSize = Mathf.Max(_beamSize, .1f);
            Game_Role[] tList = getTargetListByForward(_role.getOppositeLayerE(), shootPos, realSize,
                dir, length, true);
            foreach (var it in tList)
            {
                if (it == null)
                    continue;
                if (!it.rIsAlive)
                    continue;

                totalHitList.Add(Vals.pair(it, dir));
            }
        }

        /// <summary>
        /// Aliveness is checked again because an earlier onHit in the same tick may have killed a
        /// later entry. The hit effect spawns only when onHit returns true.
        /// </summary>
        private void makeHitOnTarget(List<KeyValuePair<Game_Role, Vector3>> totalHitList)
        {
            if (totalHitList.Count == 0)
            {
                return;
            }

            foreach (var v in totalHitList)
            {
                var hitOne = v.Key;
                if (hitOne == null)
                    continue;
                if (!hitOne.rIsAlive)
                    continue;
                var dir = v.Value;

                if (onHit(_role, hitOne, this, 0, dir))
                {
                    setHitFx(hitOne);
                }
            }
        }

        /// <summary>
        /// Spreads all hands evenly around the role. For example, with 6 base hands the total is 8
        /// and the step is 45°, so hand i sits at (i+1)*45° from the facing and the last one lands
        /// on the facing itself. Indexing runs to _totalNumHand, so it is called only right after
        /// the extras are added.
        /// </summary>
        private void setNewPosAndDir()
        {
            float avangle = 360f / _totalNumHand;

            Vector3 centerPos = _role.rTrans.position;

            for (int i = 0; i < _totalNumHand; ++i)
            {
                Vector3 otherDir = _role.rwDir.rotateY((i + 1) * avangle).normalized;
                Vector3 otherPos = centerPos + otherDir * _moveDis;
                _handsList[i].transform.position = otherPos.fitOnTerrain();
                _handsList[i].transform.right = otherDir;

            }
        }

        private void setHitFx(Game_Role hitOne)
        {
            var hitFx = Instantiate(_pfbFxBeamHit.loaded, hitOne.rHitPos, Quaternion.identity).GetComponent<Game_Fx>();
            hitFx.setScale(hitOne, _role);
        }

        #region delFx
        /// <summary>
        /// Runs from OnDestroy. Beams already ended by hideBeam are null here; cast and end effects
        /// are destroyed.
        /// </summary>
        private void delAllFx()
        {
            foreach (var fx in _fxBeamList)
            {
                if (fx != null)
                {
                    fx.gameObject.safeDestory();
                }
            }

            foreach (var fx in _fxBeamCastList)
            {
                if (fx != null)
                {
                    fx.gameObject.safeDestory();
                }
            }

            foreach (var fx in _fxBeamEndList)
            {
                if (fx != null)
                {
                    fx.gameObject.safeDestory();
                }
            }
        }

        /// <summary>
        /// Beams are ended and their slots cleared, so the next cast creates them again with new
        /// lengths. Cast and end transforms are kept and moved off screen.
        /// </summary>
        private void hideBeam()
        {
            for (int i = 0; i < _fxBeamList.Length; ++i)
            {
                if (_fxBeamList[i] != null)
                {
                    _fxBeamList[i].end();
                    _fxBeamList[i] = null;
                }
            }

            foreach (var fx in _fxBeamCastList)
            {
                if (fx != null)
                {
                    fx.position = _outScreenPos;
                }
            }

            foreach (var fx in _fxBeamEndList)
            {
                if (fx != null)
                {
                    fx.position = _outScreenPos;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns at once when only base hands remain, so a second call, e.g. a cancel after a
        /// normal end, does nothing. With 8 hands in total it removes indices 7 and 6 and puts them
        /// back under the role, out of the rotation.
        /// </summary>
        private void removeExtraHand()
        {
            if (_handsList.Count <= _totalNumHand - _numExtarHand)
            {
                return;
            }

            for (int i = _totalNumHand - 1; i > (_totalNumHand - _numExtarHand) - 1; --i)
            {
                _handsList[i].transform.position = _outScreenPos;
                _handsList[i].transform.parent = _role.rTrans;
                _handsList.RemoveAt(i);
            }
        }

        private void OnDestroy()
        {
            delAllFx();
        }
    }

    public struct stBlockInfo
    {
        public Vector3 midDir;
        public Octopus_hand[] hands;

        /// <summary>
        /// midDir is world forward turned about the Y axis by angle, taken as the middle direction
        /// for the two hands.
        /// </summary>
        public stBlockInfo(Octopus_hand h1, Octopus_hand h2, float angle)
        {
            midDir = CommonCode.Ex.rotateY(Vector3.forward, angle);
            hands = new Octopus_hand[2];
            hands[0] = h1;
            hands[1] = h2;
        }
    }

}
