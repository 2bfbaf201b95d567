/*
 * Keeps the trial's affix effects up to the current floor. These come from three sources: a
 * config-fixed affix per floor, the affix rolled into the save for each floor, and monster affixes
 * that begin at a configured floor. Init rebuilds this state up to a floor, and OnGotoNextFloor
 * adds what one new floor brings. Both record effects through AddBattleBuff, which sums a stack
 * count per prefab in _buffCountMap and files the prefab under the player, friend or monster lists
 * by flag. Roles get the effects through AddSkillOrBuff: a prefab with Game_RoleBuff becomes a
 * buff, and any other prefab becomes a skill keyed by SKILL_KEY_PRE plus its name.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using SCompet;

namespace SCTrial
{
    public class SCTAffixController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it refers to the most recently awakened controller.
        /// </summary>
        private static SCTAffixController _instance;

        public SCTAffixController instance => _instance;

        /// <summary>
        /// Prefix of every skill key granted here; the clear methods remove any skill whose key
        /// starts with it, including skills from other sources that happen to share it.
        /// </summary>
        public const string SKILL_KEY_PRE = "sc_skill_";

        /// <summary>
        /// Inclusive upper floor for fixed affixes and the number of rolled floors InitFloorAffixes
        /// scans.
        /// </summary>
        private int _nowFloor;

        /// <summary>
        /// Instances of fixed affixes that carry their own ASCTAffix behaviour; they are parented
        /// under this object and run through Use instead of being granted to roles.
        /// </summary>
        private List<ASCTAffix> _floorFixAffixes = new List<ASCTAffix>();

        /// <summary>
        /// Prefabs to grant to each target group; a prefab whose type has several flags is in
        /// several lists, and each AddBattleBuff call appends it again.
        /// </summary>
        private List<GameObject> _playerBuffs = new List<GameObject>();
        private List<GameObject> _friendBuffs = new List<GameObject>();
        private List<GameObject> _monBuffs = new List<GameObject>();

        /// <summary>
        /// Running stack total per prefab; the two-argument AddSkillOrBuff reads the buff strength
        /// or skill level from here.
        /// </summary>
        private Dictionary<GameObject, int> _buffCountMap = new Dictionary<GameObject, int>();

        private List<string> _tempList = new List<string>();

        private void Awake()
        {
            _instance = this;
        }

        public void Exit()
        {
            // Removes granted effects from the player and living teammates; the stored prefab
            // lists and counts are kept.
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
            ClearPlayerBuffs();
        }

        private void onPlayerReviveCallBack(bool result)
        {

        }

        public void Init(int floor)
        {
            _nowFloor = floor;
            InitFloorAffixes();
            // Removing before adding keeps a repeated Init from subscribing the handler twice.
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
            Game_Event.onPlayerReviveCallBack += onPlayerReviveCallBack;
        }


        /// <summary>
        /// Adds only what the new floor brings, and unlike InitFloorAffixes it grants player and
        /// friend effects to the living roles at once.
        /// </summary>
        public void OnGotoNextFloor(int floor)
        {
            _nowFloor = floor;
            //判定最新一层的固定词条
            SCTFloorFixAffixDomain fixAffix = SingletonConfig<SCTrialConfig>.instance.affixSet.GetFloorFixAffix(floor);
            if (fixAffix != null)
            {
                var prefab = fixAffix.affix.loaded;
                if (prefab != null)
                {
                    // A prefab with its own affix behaviour is instantiated and run; otherwise the
                    // prefab itself is the buff or skill to grant.
                    ASCTAffix affix = prefab.GetComponent<ASCTAffix>();
                    if (affix != null)
                    {
                        var ins = GameObject.Instantiate(affix, transform);
                        _floorFixAffixes.Add(ins);
                        ins.Use();
                    }
                    else
                    {
                        // Registered first so that AddSkillOrBuff reads a count of at least 1 for
                        // this prefab.
                        AddBattleBuff(prefab, fixAffix.type);
                        var buffType = fixAffix.type;
                        Game_Role player = Game_Level.rwInst.rPlayer;
                        if (buffType.HasFlag(SCompet.SCAffixBuffType.Player) && player != null)
                        {
                            AddSkillOrBuff(player, prefab);
                            player.DelayRefeshProperty();
                        }

                        if (buffType.HasFlag(SCompet.SCAffixBuffType.Friend))
                        {
                            var team = Game_Role.rTeam_0;
                            foreach (var mate in team)
                            {
                                if (mate != null && mate.rIsAlive)
                                {
                                    AddSkillOrBuff(mate, prefab);
                                    mate.DelayRefeshProperty();
                                }
                            }
                        }
                    }
                }
            }

            // The save holds one entry per floor at index floor - 1, and a negative entry means no
            // affix was rolled there; floors past the list end get none.
            if (floor - 1 < SCData.Data.trialData.affixes.Count)
            {
                //判定有没有刷出新词条
                int affixIdx = SCData.Data.trialData.affixes[floor - 1]; //当前层的词条
                if (affixIdx >= 0)
                {
                    SCTrialAffixDomain domain = SingletonConfig<SCTrialConfig>.instance.affixSet.GetFloorAffix(affixIdx);
                    var buffType = domain.type;
                    // mul is the stack level GetAffixCount gives for this affix at this floor; it
                    // picks the prefab through GetAffixRef and becomes the stored count.
                    var mul = SCData.Data.trialData.GetAffixCount(affixIdx, floor);
                    //如果mul大于1且domain大于1，需要删除上个level的词条
                    GameObject prevInst = null;
                    // When the affix has one prefab per level, the previous level's prefab (mul -
                    // 1) is dropped from the bookkeeping here and from each role below, so only
                    // the new level stays active.
                    if (mul > 1 && domain.affixes.Count > 1)
                    {
                        prevInst = domain.GetAffixRef(mul - 1).loaded;
                        if (prevInst != null)
                        {
                            RemoveBattleBuff(prevInst, buffType);
                        }

                    }
                    GameObject inst = domain.GetAffixRef(mul).loaded;
                    if (inst != null)
                    {
                        // A single-prefab affix reuses the same object at every level, so its
                        // entry is removed and re-added with mul; without this, AddBattleBuff
                        // would sum old and new counts, e.g. 2 + 3 = 5 instead of 3.
                        if (mul > 1 && domain.affixes.Count <= 1)
                        {
                            RemoveBattleBuff(inst, buffType);
                        }
                        AddBattleBuff(inst, buffType, mul);
                        Game_Role player = Game_Level.rwInst.rPlayer;
                        if (buffType.HasFlag(SCompet.SCAffixBuffType.Player) && player != null)
                        {
                            // prevInst is null for single-prefab affixes, so this returns at once
                            // and AddSkillOrBuff's delete-then-add replaces the effect.
                            RemoveSkillOrBuff(player, prevInst);
                            AddSkillOrBuff(player, inst);
                            player.DelayRefeshProperty();
                        }

                        if (buffType.HasFlag(SCompet.SCAffixBuffType.Friend))
                        {
                            var team = Game_Role.rTeam_0;
                            foreach (var mate in team)
                            {
                                if (mate != null && mate.rIsAlive)
                                {
                                    RemoveSkillOrBuff(mate, prevInst);
                                    AddSkillOrBuff(mate, inst);
                                    mate.DelayRefeshProperty();
                                }
                            }
                        }
                    }
                }
            }

            // Each active monster affix gains one stack per floor through the default count. For
            // example, one starting at floor 3 reaches 3 on floor 5, the same total
            // InitFloorAffixes computes. Existing monsters only get it through AddMonBuff.
            if (SingletonConfig<SCTrialConfig>.instance.affixSet.floorAffixes_Mon.Count > 0)
            {
                foreach (SCTrialAffixMon mon in SingletonConfig<SCTrialConfig>.instance.affixSet.floorAffixes_Mon)
                {
                    if (floor >= mon.startFloor && mon.affixes.Count > 0)
                    {
                        foreach (var item in mon.affixes)
                        {
                            if (item.loaded)
                            {
                                AddBattleBuff(item.loaded, SCompet.SCAffixBuffType.Mon);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the state for _nowFloor: fixed affixes up to and including it, rolled affixes
        /// counted over floors 1 to _nowFloor, and monster affix stacks. Nothing is granted to
        /// roles here; AddPlayerBuffs, AddFiendBuff and AddMonBuff do that.
        /// </summary>
        private void InitFloorAffixes()
        {
            //先处理固定词条
            foreach (SCTFloorFixAffixDomain floorFixAffix in SingletonConfig<SCTrialConfig>.instance.affixSet.floorFixAffixes)
            {
                if (floorFixAffix.floor <= _nowFloor)
                {
                    var prefab = floorFixAffix.affix.loaded;
                    if (prefab != null)
                    {
                        ASCTAffix affix = prefab.GetComponent<ASCTAffix>();
                        if (affix != null)
                        {
                            var ins = GameObject.Instantiate(affix, transform);
                            _floorFixAffixes.Add(ins);
                            ins.Use();
                        }
                        else
                        {
                            AddBattleBuff(prefab, floorFixAffix.type);
                        }
                    }
                }
            }

            // Counts how often each affix id was rolled: affixes [2, -1, 2, 5] with _nowFloor 4
            // give {2: 2, 5: 1}, so affix 2 gets its level-2 prefab with count 2.
            Dictionary<int, int> doneAffixes = new Dictionary<int, int>();
            // Index floor covers floors 1 to _nowFloor, matching OnGotoNextFloor's floor - 1
            // indexing.
            for (int floor = 0; floor < _nowFloor; floor++)
            {
                if (floor >= SCData.Data.trialData.affixes.Count)
                {
                    break;
                }

                int affix = SCompet.SCData.Data.trialData.affixes[floor];
                if (affix >= 0)
                {
                    if (!doneAffixes.TryGetValue(affix, out int count))
                    {
                        doneAffixes[affix] = 1;
                    }
                    else
                    {
                        doneAffixes[affix] = count + 1;
                    }
                }
            }

            foreach (var kv in doneAffixes)
            {
                int affixId = kv.Key;
                var domain = SingletonConfig<SCTrialConfig>.instance.affixSet.GetFloorAffix(affixId);
                int mul = kv.Value;
                var prefab = domain.GetAffixRef(mul).loaded;
                if (prefab != null)
                {
                    AddBattleBuff(prefab, domain.type, mul);
                }
            }

            if (SingletonConfig<SCTrialConfig>.instance.affixSet.floorAffixes_Mon.Count > 0)
            {
                foreach (SCTrialAffixMon mon in SingletonConfig<SCTrialConfig>.instance.affixSet.floorAffixes_Mon)
                {
                    if (_nowFloor >= mon.startFloor && mon.affixes.Count > 0)
                    {
                        foreach (var item in mon.affixes)
                        {
                            if (item.loaded)
                            {
                                // Stack count is the number of floors since the start floor,
                                // inclusive: start 3 on floor 5 gives 3.
                                AddBattleBuff(item.loaded, SCompet.SCAffixBuffType.Mon, _nowFloor - mon.startFloor + 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores null prefabs and non-positive counts. Otherwise it adds buffMul to the prefab's
        /// total and appends the prefab to each flagged list without checking for an existing
        /// entry.
        /// </summary>
        private void AddBattleBuff(GameObject buff, SCompet.SCAffixBuffType buffType, int buffMul = 1)
        {
            if (buff == null || buffMul <= 0)
            {
                return;
            }

            if (_buffCountMap.ContainsKey(buff))
            {
                _buffCountMap[buff] = _buffCountMap[buff] + buffMul;
            }
            else
            {
                _buffCountMap[buff] = buffMul;
            }
            if (buffType.HasFlag(SCompet.SCAffixBuffType.Mon))
            {
                _monBuffs.Add(buff);
            }
            if (buffType.HasFlag(SCompet.SCAffixBuffType.Friend))
            {
                _friendBuffs.Add(buff);
            }
            if (buffType.HasFlag(SCompet.SCAffixBuffType.Player))
            {
                _playerBuffs.Add(buff);
            }
        }

        /// <summary>
        /// Drops the prefab's whole count and one occurrence from each list (List.Remove removes
        /// only the first match), whatever buffType says. Roles keep the effect until
        /// RemoveSkillOrBuff runs.
        /// </summary>
        private void RemoveBattleBuff(GameObject buff, SCompet.SCAffixBuffType buffType)
        {
            if (buff == null)
            {
                return;
            }
            _buffCountMap.Remove(buff);
            _monBuffs.Remove(buff);
            _friendBuffs.Remove(buff);
            _playerBuffs.Remove(buff);
        }

        /// <summary>
        /// Registers an outside prefab as a player effect with one more stack and grants it to the
        /// living player at the resulting total.
        /// </summary>
        public void AddExternalPlayerBattleBuff(GameObject buff, int buffMul = 1)
        {
            AddBattleBuff(buff, SCAffixBuffType.Player);
            if (Game_Level.rwInst.rPlayer != null && Game_Level.rwInst.rPlayer.rIsAlive)
            {
                AddSkillOrBuff(Game_Level.rwInst.rPlayer, buff);
            }
        }

        /// <summary>
        /// Undoes AddSkillOrBuff for one role: buff prefabs are deleted by name, and other prefabs
        /// by clearing the prefixed skill key.
        /// </summary>
        private void RemoveSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            if (buffObj == null || role == null)
            {
                return;
            }
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                role.delBuff(buffObj.name);
            }
            else
            {
                string skill_name = buffObj.name;
                var key = SKILL_KEY_PRE + skill_name;
                role.SetPassiveOrSPSkill(key, null, null, 0);
            }
        }

        /// <summary>
        /// Granting replaces rather than stacks. A same-named buff is deleted before it is added
        /// with buffMul, and a skill key is cleared before it is set at level buffMul - 1, so count
        /// 1 gives level 0.
        /// </summary>
        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj, int buffMul)
        {
            if (buffObj == null || role == null)
            {
                return null;
            }
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                role.delBuff(buffObj.name);
                return role.addBuff(buffObj, role, null, 0, 0f, true, false, buffMul);
            }
            else
            {
                //技能的话，由于技能的级数没有区分，会追加，所以插在第一个
                string skill_name = buffObj.name;
                var key = SKILL_KEY_PRE + skill_name;
                role.SetPassiveOrSPSkill(key, null, null, 0);
                return role.SetPassiveOrSPSkill(key, skill_name, null, buffMul - 1);
            }
        }
        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            // A prefab never registered yields 0, which becomes buff strength 0 or skill level -1.
            _buffCountMap.TryGetValue(buffObj, out int buffMul);
            return AddSkillOrBuff(role, buffObj, buffMul);
        }


        public void AddPlayerBuffs()
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                foreach (var item in _playerBuffs)
                {
                    AddSkillOrBuff(player, item);
                }
                player.DelayRefeshProperty();
            }
        }

        /// <summary>
        /// role must be non-null, since it is dereferenced for the property refresh.
        /// </summary>
        public void AddFiendBuff(Game_Role role)
        {
            foreach (var item in _friendBuffs)
            {
                AddSkillOrBuff(role, item);
            }
            role.DelayRefeshProperty();
        }

        public void AddMonBuff(Game_Role mon)
        {
            foreach (var item in _monBuffs)
            {
                AddSkillOrBuff(mon, item);
            }
            mon.DelayRefeshProperty();
        }

        private void OnDestroy()
        {
            ClearPlayerBuffs();
        }

        /// <summary>
        /// Teammates are cleared first, then the player; the level check lets this run during
        /// teardown when no level exists.
        /// </summary>
        public void ClearPlayerBuffs()
        {
            ClearFriendsBuffs();
            if (Game_Level.rwInst != null)
            {
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    // Buffs are removed by prefab name, so a same-named buff from elsewhere goes
                    // too.
                    foreach (var item in _playerBuffs)
                    {
                        if (item != null)
                        {
                            player.delBuff(item.name);
                        }
                    }

                    //清除技能
                    _tempList.Clear();
                    // Keys are gathered into _tempList and the setters run afterwards, outside the
                    // enumeration of the key collection. Every prefixed skill is cleared, whether
                    // or not it is listed in _playerBuffs.
                    if (player.rRtSpSkills != null)
                    {
                        foreach (var item in player.rRtSpSkills.Keys)
                        {
                            if (item.StartsWith(SKILL_KEY_PRE))
                            {
                                _tempList.Add(item);
                            }
                        }

                        foreach (var item in _tempList)
                        {
                            player.setSpSkill(item, null, null, 0);
                        }
                        _tempList.Clear();
                    }

                    if (player.rRtPassiveSkills != null)
                    {
                        foreach (var item in player.rRtPassiveSkills.Keys)
                        {
                            if (item.StartsWith(SKILL_KEY_PRE))
                            {
                                _tempList.Add(item);
                            }
                        }
                        foreach (var item in _tempList)
                        {
                            player.setPassiveSkill(item, null, null, 0);
                        }
                        _tempList.Clear();
                    }
                    player.DelayRefeshProperty();
                }
            }
        }


        /// <summary>
        /// Strips friend buffs and prefixed skills from living teammates other than the player,
        /// whom ClearPlayerBuffs handles; dead teammates are left unchanged.
        /// </summary>
        private void ClearFriendsBuffs()
        {
            if (Game_Level.rwInst == null)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            var team = Game_Role.rTeam_0;
            foreach (var mate in team)
            {
                if (mate == null || !mate.rIsAlive || mate == player)
                {
                    continue;
                }
                foreach (var item in _friendBuffs)
                {
                    if (item != null)
                    {
                        mate.delBuff(item.name);
                    }
                }

                //清除技能
                _tempList.Clear();
                if (mate.rRtSpSkills != null)
                {
                    foreach (var item in mate.rRtSpSkills.Keys)
                    {
                        if (item.StartsWith(SKILL_KEY_PRE))
                        {
                            _tempList.Add(item);
                        }
                    }

                    foreach (var item in _tempList)
                    {
                        mate.setSpSkill(item, null, null, 0);
                    }
                    _tempList.Clear();
                }

                if (mate.rRtPassiveSkills != null)
                {
                    foreach (var item in mate.rRtPassiveSkills.Keys)
                    {
                        if (item.StartsWith(SKILL_KEY_PRE))
                        {
                            _tempList.Add(item);
                        }
                    }
                    foreach (var item in _tempList)
                    {
                        mate.setPassiveSkill(item, null, null, 0);
                    }
                    _tempList.Clear();
                }
                mate.DelayRefeshProperty();
            }
        }
    }
}
