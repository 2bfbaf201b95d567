/*
 * Casts a summoning skill in which the caster becomes untouchable and drifts back while chain
 * roles, each carrying a weighted-random drug, drop in around a point ahead of it. When the loop
 * time ends, every chain still listed is broken and its drug flies to the caster as a buff.
 * coAction drives the sequence: the ready clip's "jineng" event calls generateChain, which fills
 * _chainList, and releaseDrug then consumes the list. onMsg removes chains killed in the meantime
 * so they grant nothing. stopAction always restores the caster's collider, role checks, stealth
 * flag and boss UI, and on cancel delChain sends the remaining chains away instead. Drug and Chain
 * hold the pick table entries and the per-chain records.
 */
using CommonCode;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

namespace JalmeDex
{
    /// <summary>
    /// One entry of the drug table: the sprite shown on a chain, the buff prefab granted on
    /// release, and a relative weight used by getRandomDrug.
    /// </summary>
    [System.Serializable]
    public class Drug
    {
        public UnityEngine.Sprite _drugSprite;
        public RefGameObject _buffPfb;
        public float _weight;
    }

    /// <summary>
    /// Links a summoned chain role to the drug it carries and the sprite object that shows it, so
    /// release, kill and cancel handling can reach all three.
    /// </summary>
    public class Chain
    {
        public Game_Role _role;
        public Drug _drugInfo;
        public GameObject _drugObj;

        public Chain(Game_Role role, Drug d, GameObject dObj)
        {
            _role = role;
            _drugInfo = d;
            _drugObj = dObj;
        }
    }

    public class Game_RoleSkill_SummonDrug : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private float _time;
        [SerializeField] private string _clipReady;
        [SerializeField] private string _clipLoop;
        [SerializeField] private string _clipEnd;
        [SerializeField] private string _chainBreakBone;
        /// <summary>
        /// Number of chains spawned per cast, and also the starting capacity of both lists.
        /// </summary>
        [SerializeField] private int _buffNum;
        [SerializeField] private RefGameObject _chainPfb;
        [SerializeField] private Drug[] _drugInfoList;
        [SerializeField] private string _boneName;
        [SerializeField] private RefGameObject _fxDrugBomb;
        [SerializeField] private RefGameObject _fxFly;
        [SerializeField] private RefGameObject _fxChainAppear;
        [SerializeField] private RefGameObject _fxChainBreak;
        [SerializeField] private RefGameObject _fxGetBuff;
        /// <summary>
        /// Bone on the caster that the drug projectiles fly toward.
        /// </summary>
        [SerializeField] private string _endPos;
        [SerializeField] private AnimationCurve _flyCurve;
        [SerializeField] private Game_RoleSkillEvt_CamShakeCfg _shakeCfg;
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndShout;

        // 位置参数
        private int _maxNumEachRing = 6;
        /// <summary>
        /// With 6 slots per ring, each ring is 18 units deep with 3 units between rings, and each
        /// slot keeps 10 degrees clear on both sides.
        /// </summary>
        private float _widthRing = 18f;
        private float _gapBtwRing = 3f;
        private float _gapAngle = 10f;
        /// <summary>
        /// Positions accepted by checkPosAvaible, used to keep random spawn points 15 units apart.
        /// </summary>
        private List<Vector3> _posList = new(10);

        private List<Chain> _chainList;
        private List<GameObject> _drugChoosedList;

        private Game_TileMap _map;

        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            // Form-type variants bypass the checks, and disableActionSkill only blocks when this
            // is not the base skill.
            if (getFormType() != eRoleSkill_FormType.none)
                return true;
            if (_role.rBaseSkill != this && Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            if (!isCdOK())
                return false;
            if (!isManaOk())
                return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;

                return true;
            }

            if (!isKeyDown)
                return false;

            var target = (_role.rAi != null) ? _role.rAi.rwTarget : null;
            // Casts only on key down, after checkUseCondition with the AI target, which may be
            // null.
            if (!checkUseCondition(target, false, true, true))
                return false;

            if (!_role.action(this, target))
                return false;

            return true;
        }

        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipReady);
            addAniDurInSkillDur(_role, _clipEnd);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are charged as soon as the action starts, and nothing in
            // stopAction gives them back on cancel.
            cdReset();
            costMana();
            setSkillSpd();

            // The lists are created on first use and reused on later casts.
            if (_chainList == null)
                _chainList = new List<Chain>(_buffNum);
            if (_drugChoosedList == null)
                _drugChoosedList = new List<GameObject>(_buffNum);

            // The map comes from the target's standing grid, so a target is required here.
            _map = Game_TileMap.getStandGrid(target.rTrans.position).rMap;

            // For the whole skill the caster's collider and role checks are off and its stealth
            // flag is on. stopAction reverses this.
            roleStateTo(false);

            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");

            Ex.fmod_play(_sndShout, _role);

            if (_clipReady.isNotNull())
                yield return new WaitForSeconds(
                    playAniWithEvts(
                        _role,
                        _clipReady,
                        action: (key) =>
                        {
                            // Chains spawn on the ready clip's "jineng" event, not when the clip
                            // starts. If that event never fires, no chains are made and
                            // releaseDrug returns early.
                            if (key == "jineng")
                            {
                                generateChain();
                            }
                        }));

            // 飘飞移动
            moveBack(true);

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            if (_clipLoop.isNotNull())
                _role.changeAni(_clipLoop, true);
            // The caster holds the loop clip for _time seconds, and chains killed in this time are
            // removed through onMsg.
            yield return new WaitForSeconds(this._time);

            // 飘飞收回
            moveBack(false);

            // 放出药剂
            releaseDrug();

            if (_clipEnd.isNotNull())
                yield return new WaitForSeconds(
                    playAniWithEvts(
                        _role,
                        _clipEnd));

            // A normal finish calls stopAction(false), so delChain does not run on the chains that
            // were already released.
            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            if (isCancel)
                delChain();

            roleStateTo(true);
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        /// <summary>
        /// 用位置来控制飘动
        /// </summary>
        private void moveBack(bool back)
        {
            // Moves 10 units along the facing direction over 1 s, backward when back is true and
            // forward otherwise. The paired calls bring the caster back near where it started.
            Vector3 dir = _role.rwDir * (back ? -1f : 1f);
            Vector3 targetPos = _role.rTrans.position + dir * 10f;

            _role.rTrans.DOMove(targetPos, 1f)
                .SetEase(Ease.InOutSine);
        }

        /// <summary>
        /// 控制玩家状态：碰撞盒、交互盒、仇恨能见度、boss状态界面
        /// </summary>
        private void roleStateTo(bool open)
        {
            // Also hides the boss status UI while the skill runs and shows it again when open is
            // true.
            _role.rMisc._col.enabled = open;
            _role.rMisc._isCheckRole = open;
            _role.rwStealth = !open;
            Glb<Ui_BossStatus>.Inst.gameObject.to(open);
        }

        /// <summary>
        /// Spreads chains over rings of six slots around centerPos. For index 7 this gives ring 1,
        /// slot 1, a distance of 21 plus a random 5.4 to 18, and an angle between 70 and 110
        /// degrees about the Y axis. The point is then passed to findLineBlockedPos with centerPos.
        /// </summary>
        private Vector3 getPos(int index, int length, Vector3 centerPos)
        {
            int nowRing = index / _maxNumEachRing;
            int inRingIndex = index % _maxNumEachRing;

            // The inner edge of ring n is n*(3+18), and the random part keeps each point at least
            // 30% of a ring's width beyond it.
            float dis = _gapBtwRing * nowRing + _widthRing * nowRing + UnityEngine.Random.Range(_widthRing * 0.3f, _widthRing);
            // Each slot covers 360/6 = 60 degrees, and the 10-degree gaps leave a 40-degree band;
            // for example, slot 0 spans 10 to 50 degrees.
            float minAngle = inRingIndex * 360f / _maxNumEachRing + _gapAngle;
            float maxAngle = ((inRingIndex + 1) * 360f / _maxNumEachRing) - _gapAngle;
            float angle = UnityEngine.Random.Range(minAngle, maxAngle);

            var dir = Quaternion.Euler(0f, angle, 0f) * Vector3.right;
            var finalPos = centerPos + dis * dir;

            return Game_ExFunc.findLineBlockedPos(centerPos, finalPos, 1f);
        }

        /// <summary>
        /// 随机找一个位置作为生成点
        /// </summary>
        private Vector3 getPos()
        {
            // Tries up to 10 random ground grids of _map and returns the first that is at least 15
            // units from every accepted point. If none qualify, it returns the last one tried,
            // which is not recorded.
            Vector3 finalResult = Vector3.zero;
            var curMap = _map;
            for (int i = 0; i < 10; i++)
            {
                finalResult = curMap.randGetGroundGrid().rCenterPos;
                if (checkPosAvaible(finalResult))
                {
                    return finalResult;
                }
            }
            return finalResult;
        }

        /// <summary>
        /// 检查是否和已有点距离过近
        /// </summary>
        private bool checkPosAvaible(Vector3 pos)
        {
            bool check = true;
            float minDis = 15f;
            foreach (var pd in _posList)
            {
                // Compares squared distances against 15*15 = 225, so no square root is needed.
                if ((pd - pos).sqrMagnitude < minDis * minDis)
                {
                    check = false;
                    break;
                }
            }
            if (check)
            {
                _posList.Add(pos);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Picks a drug with probability proportional to its weight. With weights 1, 2, 3 the sum
        /// is 6; for r = 4.5 the remaining sum drops to 5 and then 3, and 3 &lt; 4.5 selects index
        /// 1. If the weights sum to zero, the loop does not run and the first entry is returned.
        /// </summary>
        private Drug getRandomDrug()
        {
            var weightSum = 0f;
            foreach (var d in _drugInfoList)
            {
                weightSum += d._weight;
            }
            var r = UnityEngine.Random.Range(0f, weightSum);
            int i = 0;
            while (weightSum > 0 && i < _drugInfoList.Length)
            {
                weightSum -= _drugInfoList[i]._weight;
                if (weightSum < r)
                    break;
                i++;
            }

            return _drugInfoList[i];
        }

        private void releaseDrug()
        {
            // Nothing is released when no chains were spawned or all of them were killed.
            if (_chainList.Count == 0)
            {
                return;
            }

            var endPos = _role.getBonePos(_endPos);

            Vector3[] pathWays = new Vector3[2];

            foreach (var chain in _chainList)
            {
                // Entries whose chain role is gone are skipped.
                if (chain == null || chain._role == null)
                    continue;

                var chainRole = chain._role;

                // Each chain's AI, collider and role checks are turned off and its stealth flag
                // set before it plays its death clip.
                if (chainRole.rAi != null)
                {
                    chainRole.rAi.to(false);
                }

                chainRole.rMisc._col.enabled = false;
                chainRole.rMisc._isCheckRole = false;
                chainRole.rwStealth = true;

                Drug drugInfo = chain._drugInfo;

                var dObj = chain._drugObj;
                var dObjPos = dObj.transform.position;

                // The drug sprite is replaced by a burst effect and a projectile that starts at
                // its position.
                Ex_GameObject.safeDestory(dObj);

                GameObject.Instantiate(_fxDrugBomb.loaded, dObjPos, Quaternion.identity);

                var flyObj = GameObject.Instantiate(_fxFly.loaded, dObjPos, Quaternion.identity);
                var flyFx = flyObj.GetComponent<Game_Fx>();
                var startPos = dObjPos;

                // The value named height is used as the tween duration: 2 s varied by up to 15%,
                // i.e. 1.7 to 2.3 s.
                var height = 2f;
                height += height * UnityEngine.Random.Range(-0.15f, 0.15f);
                // h1 is a sideways direction spun randomly around the facing axis, so the path
                // ends within 3 units of the endPos bone, offset perpendicular to the facing
                // direction.
                var dir = Quaternion.Euler(new Vector3(0f, 90f, 0f)) * _role.rwDir;
                var h1 = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), _role.rwDir) * dir;
                pathWays[1] = endPos + h1 * UnityEngine.Random.Range(0, 3f);
                // The first waypoint lies 9 to 18 units from the drug, within 60 degrees of the
                // facing direction, and is raised by 0.7 to 1.2 times the bone's y.
                var dir2 = Quaternion.Euler(new Vector3(0f, UnityEngine.Random.Range(-60f, 60f), 0f)) * _role.rwDir;
                var distance = UnityEngine.Random.Range(9f, 18f);
                var heightY = endPos.y * (1f + UnityEngine.Random.Range(-0.3f, 0.2f));
                pathWays[0] = startPos + dir2 * distance + Vector3.up * heightY;

                // After a 0.5 s delay the projectile follows a Catmull-Rom curve through both
                // points. On arrival it adds the drug's buff to the caster from this skill and
                // ends the effect.
                flyFx.transform.DOPath(pathWays, height, PathType.CatmullRom, PathMode.Full3D, 10)
                    .SetDelay(0.5f)
                    .OnComplete
                      (() =>
                      {
                          _role.addBuff(drugInfo._buffPfb.loaded, _role, this, 0, 0);
                          flyFx.end();
                      });

                var chainPos = chainRole.getBonePos(_chainBreakBone);
                GameObject.Instantiate(_fxChainBreak.loaded, chainPos, Quaternion.identity);

                // The chain plays "si" and is destroyed when that clip completes.
                chainRole.changeAni("si", false)
                    .Complete += (e) =>
                    {
                        Ex_GameObject.safeDestory(chainRole.gameObject);
                    };
            }
            // Once the list is cleared, delChain and onMsg have nothing to act on until the next
            // cast.
            _chainList.Clear();
        }

        /// <summary>
        /// 生成链条
        /// </summary>
        private void generateChain()
        {
            // Chains from a previous cast are dropped from the list before new ones are made.
            _chainList.Clear();

            // Chains are centred 16 units ahead of the caster, snapped to the terrain.
            var centerPos = Game_ExFunc.fitOnTerrain(_role.transform.position + _role.rwDir * 16f);
            for (int i = 0; i < _buffNum; ++i)
            {
                // 找场地上的位置
                var finalPos = getPos(i, _buffNum, centerPos);

                var startRot = new Vector3(0f, 0f, UnityEngine.Random.Range(-30f, 30f));
                // Each chain starts 20 units above its final spot, tilted up to 30 degrees, and
                // drops into place later.
                var startPos = finalPos + Quaternion.Euler(startRot) * Vector3.up * 20;

                var chainObj = Game_ExFunc.generateSummon(_chainPfb.loaded, startPos, _role, this);
                chainObj.addCell(this);
                var drugImg = chainObj.GetComponentInChildren<SpriteRenderer>();

                var drug = getRandomDrug();
                drugImg.sprite = drug._drugSprite;

                // 设置初始化挂载点
                var drugPos = chainObj.getBonePos(_boneName);
                drugImg.transform.position = drugPos;
                // The sprite is placed on the chain's bone, shifted -0.1 along its local z, and
                // given a random tilt of up to 30 degrees.
                drugImg.transform.localPosition += _zOffset;
                var rZ = drugImg.transform.localEulerAngles;
                rZ.z = UnityEngine.Random.Range(-30f, 30f);
                drugImg.transform.localEulerAngles = rZ;

                _chainList.Add(new Chain(chainObj, drug, drugImg.gameObject));

                // 设置后置缓动
                chainObj._evtInit += () =>
                {
                    // When the summon initialises, it stays inert with stealth on until its 0.2 s
                    // drop ends, after a random delay of up to 0.15 s. The appear effect then
                    // spawns on the terrain and the chain's collider, role checks and visibility
                    // are turned back on.
                    if (chainObj.rAi != null)
                    {
                        chainObj.rAi.to(false);
                    }
                    chainObj.rMisc._col.enabled = false;
                    chainObj.rMisc._isCheckRole = false;
                    chainObj.rwStealth = true;

                    chainObj.changeAni("");
                    chainObj.rTrans
                        .DOMove(finalPos, 0.2f)
                        .SetEase(Ease.InQuad)
                        .SetDelay(UnityEngine.Random.Range(0f, 0.15f))
                        .OnComplete(
                        () =>
                        {
                            GameObject.Instantiate(_fxChainAppear.loaded, Game_ExFunc.fitOnTerrain(finalPos), Quaternion.identity);
                            if (chainObj != null)
                            {
                                chainObj.rMisc._col.enabled = true;
                                chainObj.rMisc._isCheckRole = true;
                                chainObj.rwStealth = false;
                            }
                        });
                };
            }

            // The camera shake is delayed 0.2 s, the length of the drop tween.
            CommonCode.Ex.delayCall(this, 0.2f, () =>
            {
                Glb<Game_CamMgr>.Inst.hitShake(_shakeCfg._time, _shakeCfg._power, _shakeCfg._shakeRate);
            });
        }

        /// <summary>
        /// Runs only on cancel. Each chain is disabled, lifted 15 units along its up axis over 0.5
        /// s and then destroyed, without granting its drug.
        /// </summary>
        private void delChain()
        {
            if (_chainList.Count == 0)
            {
                return;
            }

            foreach (var chain in _chainList)
            {
                var delOne = chain._role;
                if (delOne.rAi != null)
                {
                    delOne.rAi.to(false);
                }
                delOne.rMisc._col.enabled = false;
                delOne.rMisc._isCheckRole = false;
                delOne.rwStealth = true;

                var targetPos = delOne.rTrans.position + delOne.rTrans.up * 15;
                delOne.rTrans
                    .DOMove(targetPos, 0.5f)
                    .SetEase(Ease.InQuad)
                    .OnComplete
                    (() =>
                    {
                        Ex_GameObject.safeDestory(delOne.gameObject);
                    }
                    );
            }
            _chainList.Clear();
        }


        /// <summary>
        /// On "msg_on_kill", the third message value is the killed role. If it is one of the
        /// chains, a break effect plays, its drug sprite bursts without granting a buff, and the
        /// chain leaves the list so releaseDrug skips it.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            var op = CommonCode.Ex.getVal<string>(rawData, 0, "");
            if (op.Equals("msg_on_kill"))
            {
                // 处理锁链击杀
                var deadOne = CommonCode.Ex.getVal<Game_Role>(rawData, 2, null);
                var dieChain = _chainList.Find(item => item._role == deadOne);

                if (dieChain != null)
                {

                    var endBone = dieChain._role.getBonePos(_chainBreakBone);

                    GameObject.Instantiate(_fxChainBreak.loaded, endBone, Quaternion.identity);

                    _chainList.Remove(dieChain);
                    var dObj = dieChain._drugObj;

                    if (dObj != null)
                    {
                        GameObject.Instantiate(_fxDrugBomb.loaded, dObj.transform.position, Quaternion.identity);
                        Ex_GameObject.safeDestory(dObj);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Local offset applied to each drug sprite after it is placed on its bone.
        /// </summary>
        private static readonly Vector3 _zOffset = new Vector3(0f, 0f, -0.1f);
    }
}
