/*
 * When the role dies, it flies back along the kill direction, may play a stay clip, calls
 * changeToDeadHsb and waits. Then it spawns _NumSplit new roles from _pfbSplit around its position
 * and deletes itself. The new roles copy the dead role's level, quality and powers, and get the
 * level's buffs and skills. With _isBossSplit the new roles become bosses, and a coroutine saves
 * the boss as killed once the level has no boss left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_DeadSplit : Game_RoleSkill
    {
        /// <summary>
        /// Set only when coAction starts, so canUse stays true until then.
        /// </summary>
        bool _bUsed = false;
        [Header("------")]
        [SerializeField] float _stayOnGround = 3f;
        [SerializeField] string _stayClip;
        [SerializeField] CommonCode.RefGameObject _pfbSplit;
        [SerializeField] CommonCode.RefGameObject _fxSplit;
        /// <summary>
        /// Packed fly settings: x is the fly time, y the upward part, and z scales the z part of
        /// the direction.
        /// </summary>
        [SerializeField] Vector3 _deadFly = Vector3.zero;
        [SerializeField] bool _isBossSplit = false;
        [SerializeField] bool _needDropItem = false;
        [SerializeField] int _NumSplit = 1;
        List<Game_Role> _splitList = new List<Game_Role>(3);
        Vector3 _hitVec = Vector3.zero;

        public override bool canUse()
        {
            return !_bUsed;
        }

        public override bool isDeadTriggerSkill()
        {
            return true;
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// The death message data starts with the kill direction; the split runs as a forced
        /// action (coAction marks it used).
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            _hitVec = CommonCode.Ex.getVal(msgData, 0, Vector3.up);
            _role.clearFreeze();
            _role.action(this, null, true);
            return true;
        }

        public override IEnumerator coAction(Game_Role target)
        {
            _bUsed = true;
            _role.rwIgnoreDamage = _role.rwStealth = true;
            Game_TileMap_Grid standGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
            if (standGrid != null && standGrid.rwObj == _role)
            {
                standGrid.rwObj = null;
            }
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            // The hit direction is flattened and normalized, then z is scaled and y set, while x
            // stays as it is. E.g. hit (3,5,4) becomes (0.6,0,0.8); with _deadFly (1,2,0.5) the
            // role flies along (0.6,2,0.4) for 1 s.
            Vector3 moveDir = _hitVec;
            moveDir.y = 0;
            moveDir.Normalize();
            moveDir.z *= _deadFly.z;
            moveDir.y = _deadFly.y;
            _role.freeze(this, eRoleFreezeType.fly, true, moveDir, _deadFly.x, -1f, false, null, false);
            yield return new WaitForSeconds(_deadFly.x);
            if (CommonCode.Ex.isNotNull(_stayClip))
            {
                // The wait uses the Spine animation's duration for the stay clip.
                Spine.TrackEntry entry = _role.changeAni(_stayClip, true);
                yield return new WaitForSeconds(entry.Animation.Duration);
            }
            _role.changeToDeadHsb();
            yield return new WaitForSeconds(_stayOnGround);
            fireEvts("end", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
			
			// While the global damage-stop flag is set, nothing spawns, but the role is still
			// deleted.
			if(!Game_GlbRtData._gStopCalDamage)
            {
                try
                {
                    var pos = _role.rTrans.position;
                    if (_NumSplit > 1)
                    {
                        // Spawn points sit 3 units out at even angles; e.g. 3 splits go at 0, 120
                        // and 240 degrees. Each point is passed through
                        // Game_ExFunc.findLineBlockedPos from the center, and only the first spawn
                        // counts toward kills.
                        float angleDel = 360f / _NumSplit;
                        Vector3 thisPos = new Vector3(3, 0, 0);
                        for (int i = 0; i < _NumSplit; i++)
                        {
                            var newPos = pos + Quaternion.Euler(0, angleDel * i, 0) * thisPos;
                            newPos = Game_ExFunc.findLineBlockedPos(pos, newPos);
                            genNewMon(newPos, i > 0);
                        }
                    }
                    else
                    {
                        // A single split spawns right at the dead role's position.
                        genNewMon(_role.rTrans.position);
                    }
                    if (_isBossSplit)
                    {
                        // The level id and role name are read now; the role is deleted right after
                        // this block while the save coroutine keeps waiting.
                        var name = _role.name;
                        var id = Game_Level.rwInst.rData._id;
                        CommonCode.Glb.startCo(recordBossStatus(id, name));
                        Game_Level.rwInst.changeBossState(_role, true);
                    }  
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            _role.del();
        }

        /// <summary>
        /// Waits until the level has no boss; if the level is left first, nothing is saved.
        /// </summary>
        IEnumerator recordBossStatus(string id, string name)
        {
            while (Game_Level.rIsInLevel && Game_Level.rwInst.NoBoss() == false)
            {
                yield return null;
            }
            if (Game_Level.rIsInLevel)
            {
                Game_SaveLoad.setBossKilled(id, name);
            }
        }

        /// <summary>
        /// Spawns one split role: an optional effect at the spot, then an instance at
        /// Const._objInitPos that is set up and only then moved to initPos.
        /// </summary>
        void genNewMon(Vector3 initPos, bool noAddKill = false)
        {
            if (_fxSplit.loaded != null)
            {
                Instantiate(_fxSplit.loaded, initPos, Quaternion.identity);
            }
            GameObject pfb = _pfbSplit.loaded;
            GameObject newMon = Instantiate(pfb, Const._objInitPos, Quaternion.identity);
            newMon.name = pfb.name;
            Game_Role scMon = newMon.GetComponent<Game_Role>();
            _splitList.Add(scMon);
            if (_isBossSplit)
            {
                Game_Level.rwInst.addInBossDic(scMon, false);
                // Boss splits join the level's boss dictionary and get the boss drop type and role
                // type.
                scMon.rwDropTpye = eRoleDropType.boss;
                scMon.rMisc._roleType = eRoleType.boss;
            }
            else
            {
                scMon.rwDropTpye = eRoleDropType.normal;
                scMon.rMisc._roleType = eRoleType.summon;
                if (noAddKill)
                {
                    scMon.notAddKillCount = true;
                }
                if (_role != null)
                {
                    // Normal splits are summons with normal drops, unless the dead role has no
                    // drop type; then they drop nothing either.
                    if (_role.rwDropTpye == eRoleDropType.none)
                    {
                        scMon.rwDropTpye = eRoleDropType.none;
                    }
                }
            }
            
            // Level, quality and powers are copied before skills are initialized and the level's
            // buffs and skills are added.
            scMon.setLv(_role.rLv, _role.rQuality, _role.rExPower, _role.rEquipPower);
            scMon.initSkills(true);

            scMon.rTrans.position = initPos;
            scMon.changeAni("");
            Game_Level.rwInst.addLevelBuff(scMon, true);
            Game_Level.rwInst.addLevelSkill(scMon, true);
            Game_ExFunc.instFxMonEnter(scMon.rTrans.position);
        }

        /// <summary>
        /// Does nothing, so a stop request does not run the base stop logic for this skill.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
        }
    }
}
