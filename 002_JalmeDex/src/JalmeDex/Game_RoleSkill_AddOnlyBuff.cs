/*
 * Treats the buffs in _buffData as mutually exclusive options on a target. AddBuff either adds a
 * buff, stacks the one already present, or subtracts stacks from a different present buff,
 * replacing it when the count goes below zero. ExChangeBuff swaps the present buff for a random
 * absent one and carries its stacks over. _cacheRoleBuff records the last buff name given to each
 * target so OnDestroy can remove it. canUse is always false and use() does nothing; the protected
 * methods are the entry points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    
    public class Game_RoleSkill_AddOnlyBuff : Game_RoleSkill
    {
        public override bool canUse()
        {
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }
        
        [UnityEngine.SerializeField]
        bool _noneSameBuffRandAdd = true;

        [UnityEngine.HeaderAttribute("------")]
        [UnityEngine.SerializeField]
        protected BuffData[] _buffData;
        [UnityEngine.SerializeField]
        protected int _maxOverLap;

        [UnityEngine.SerializeField]
        protected string _reachMaxOverLapFireKey;

        /// <summary>
        /// Passing this key to AddBuff stacks whichever listed buff the target already has, instead
        /// of a buff chosen by _msgKey.
        /// </summary>
        private const string _addSameBuffKey = "addSameBuffKey";
        private const string _exChangeBuffKey = "exChangeBuffKey";

        [System.Serializable]
        public class BuffData
        {
            public string _msgKey;
            public CommonCode.RefGameObject _buff;
            public CommonCode.RefGameObject _addBuffEff;
        }


        /// <summary>
        /// One name per target: the last buff added replaces the earlier record.
        /// </summary>
        private Dictionary<Game_Role, string> _cacheRoleBuff = new Dictionary<Game_Role, string>();

        void OnDestroy()
        {
            foreach (KeyValuePair<Game_Role, string> keyValuePair in _cacheRoleBuff)
            {
                keyValuePair.Key.delBuff(keyValuePair.Value);
            }
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return true;
        }

        protected void AddBuff(Game_Role target, string buffKey, int overLap)
        {
            Game_RoleBuff tReqBuff = null;
            bool isSelf = false;
            BuffData data = null;

            int power = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
            float exBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);
            // The first listed buff present on the target is stacked. If none is present, a random
            // entry is added when _noneSameBuffRandAdd is set; otherwise data stays null and
            // nothing happens.
            if (buffKey == _addSameBuffKey)
            {
                foreach (BuffData buff in _buffData)
                {
                    Game_RoleBuff b = target.hasBuff(buff._buff.rResName);
                    if (b != null)
                    {
                        data = buff;
                        tReqBuff = b;
                        isSelf = true;
                        break;
                    }
                }
                if (tReqBuff == null && _noneSameBuffRandAdd)
                {
                    int randIndex = UnityEngine.Random.Range(0, _buffData.Length);
                    data = _buffData[randIndex];
                }
            }
            else
            {
                // data becomes the entry whose _msgKey matches, and tReqBuff the first listed buff
                // found on the target. The loop stops early only when that found buff is itself
                // the matching one, which marks the case as self.
                foreach (BuffData buff in _buffData)
                {
                    if (buff._msgKey.Equals(buffKey))
                    {
                        data = buff;
                    }

                    if (tReqBuff == null)
                    {
                        tReqBuff = target.hasBuff(buff._buff.rResName);
                        if (tReqBuff != null && buff._msgKey.Equals(buffKey))
                        {
                            isSelf = true;
                            break;
                        }
                    }
                }
            }

            // A key that matches no entry changes nothing.
            if (data == null) return;

            if (tReqBuff == null)
            {
                AddBuff(target, data, power, exBuffTime, overLap);
                if (data._addBuffEff.loaded != null)
                {
                    Game_ExFunc.instFxHit(data._addBuffEff, target, _role).transform.parent = target.transform;
                }
            }
            else
            {
                // For example, an opposing buff at 3 stacks hit with overLap 5 gives -2, so it is
                // removed and the requested buff is added at 2 stacks. The same buff at 3 stacks
                // with overLap 2 gives 5.
                int overLapLv = tReqBuff.rOverlapLv;
                if (isSelf)
                {
                    overLapLv += overLap;
                }
                else
                {
                    overLapLv -= overLap;
                }

                if (overLapLv < 0)
                {
                    overLapLv = Ex.abs(overLapLv);
                    target.delBuff(tReqBuff.name);
                    AddBuff(target, data, power, exBuffTime, overLapLv);
                    if (data._addBuffEff.loaded != null)
                    {
                        Game_ExFunc.instFxHit(data._addBuffEff, target, _role).transform.parent = target.transform;
                    }

                    return;
                }

                // With _maxOverLap 5, a result of 5 or more fires the max key and "<msgKey>_max"
                // on the target.
                if (_maxOverLap <= overLapLv)
                {
                    fireEvts(_reachMaxOverLapFireKey, _role, target, this);
                    fireEvts(data._msgKey + "_max", target, target, this);
                }

                // A result of exactly 0 removes the present buff without adding the requested one,
                // so the two cancel out.
                if (overLapLv > 0)
                {
                    tReqBuff.wOverlapLv = overLapLv;
                }
                else
                {
                    target.delBuff(tReqBuff.name);
                }

                // The add effect plays only when the target's own buff was stacked, not when an
                // opposing one was reduced.
                if (isSelf)
                {
                    if (data._addBuffEff.loaded != null)
                    {
                        Game_ExFunc.instFxHit(data._addBuffEff, target, _role).transform.parent = target.transform;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the buff with the given stacks and records its name, so OnDestroy can delete it
        /// later.
        /// </summary>
        protected void AddBuff(Game_Role target, BuffData data, int power, float exBuffTime, int overLap)
        {
            target.addBuff(data._buff.loaded, _role, this, power, exBuffTime, exOverLap:overLap);
            if (!_cacheRoleBuff.ContainsKey(target))
            {
                _cacheRoleBuff.Add(target, "");
            }

            _cacheRoleBuff[target] = data._buff.loaded.name;
        }

        /// <summary>
        /// Needs at least one listed buff present and at least one absent. For example, a present
        /// buff at 2 stacks with overLap 1 is removed and a random absent buff is added at 3
        /// stacks.
        /// </summary>
        protected void ExChangeBuff(Game_Role target, int overLap)
        {
            int power = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
            float exBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);

            Game_RoleBuff tReqBuff = null;
            List<CommonCode.RefGameObject> otherBuff = new List<CommonCode.RefGameObject>();
            foreach (BuffData buff in _buffData)
            {
                Game_RoleBuff b = target.hasBuff(buff._buff.rResName);
                if (b == null)
                {
                    otherBuff.Add(buff._buff);
                }

                if (tReqBuff == null && b != null)
                {
                    tReqBuff = b;
                }
            }

            if (tReqBuff != null && otherBuff.Count > 0)
            {
                int overLapLv = tReqBuff.rOverlapLv;
                overLapLv += overLap;


                target.delBuff(tReqBuff.name);
                CommonCode.RefGameObject buff = Ex.randGet(otherBuff, null);
                target.addBuff(buff.loaded, _role, this, power, exBuffTime, exOverLap:overLapLv);
                if (!_cacheRoleBuff.ContainsKey(target))
                {
                    _cacheRoleBuff.Add(target, "");
                }

                _cacheRoleBuff[target] = buff.loaded.name;
            }
        }
    }
}
