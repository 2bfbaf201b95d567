/*
 * Tracks the endless-mode affixes active for the current floor and turns them into effects. Stat
 * bonuses are summed into public rate fields, hidden traps and ground objects are spawned on each
 * new map, and buff or skill prefabs are pushed onto the player, summons, monsters and bosses.
 * InitEndlessFloor starts a floor and calls RefreshEndlessAffixes, which rebuilds every cache from
 * the saved per-floor affix indices; AddAffix and RemoveAffix then change that state during play
 * and apply the change to living roles at once. Buff prefabs recorded by AddBattleBuff reach roles
 * only later, through AddPlayerBuffs, InitFiendBuff, AddFiendBuff, AddMonBuff and AddBossBuff, as
 * those roles appear. A shared count map gives each prefab its stack level, and ClearPlayerBuffs,
 * also run from OnDestroy, strips affix buffs and prefixed skills off the player and summons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Spine;
using Spine.Unity;
using Event = Spine.Event;

namespace SCompet
{
    /// <summary>
    /// One shared instance, provided through the Season2 singleton base class.
    /// </summary>
    public class SCAffixController:Season2.ASingleton<SCAffixController>
    {
        /// <summary>
        /// Prefix put in front of a buff prefab's name to form the skill key when the prefab has no
        /// Game_RoleBuff component; the clearing methods treat every skill key starting with this
        /// prefix as affix-owned and remove it.
        /// </summary>
        public const string SKILL_KEY_PRE = "sc_skill_";
        
        #region 怪物/boss/玩家/好友 buffs
        /// <summary>
        /// Buff prefabs waiting to be applied, one list per target group, filled from the buff type
        /// flags; a prefab flagged for several groups sits in several lists, and AddAffix can put
        /// the same prefab into a list more than once.
        /// </summary>
        private List<GameObject> _playerBuffs = new List<GameObject>();
        private List<GameObject> _friendBuffs = new List<GameObject>();
        private List<GameObject> _monBuffs = new List<GameObject>();
        private List<GameObject> _bossBuffs= new List<GameObject>();
        #endregion

        // 词坠部分
        #region 隐藏陷阱
        private List<SCHideTrapAffix> _hideTrapAffixes = new List<SCHideTrapAffix>();
        /// <summary>
        /// Ground object affix components among the active affixes; OnCreateMap asks each one to
        /// place its objects on a new map.
        /// </summary>
        private List<SCGroundObjAffix> _groudObjAffixes = new List<SCGroundObjAffix>();

        public List<SCHideTrapAffix> hideTrapAffixes => _hideTrapAffixes;
        public List<SCGroundObjAffix> groundObjAffixes => _groudObjAffixes;

        /// <summary>
        /// Traps and ground objects spawned on the current map, registered through OnCreateTrap and
        /// OnCreateGroundObj; entries can become destroyed Unity objects, which is why loops test
        /// for null and OnCreateMap prunes them first.
        /// </summary>
        private List<SCHideTrap> _hideTraps = new List<SCHideTrap>();
        private List<SCGroundObjLink> _groundObjs = new List<SCGroundObjLink>();

        public List<SCHideTrap> hideTraps => _hideTraps;
        public List<SCGroundObjLink> groundObjs => _groundObjs;
        
        #endregion

        /// <summary>
        /// Stack count per buff prefab, summed over every add and its multiplier; it is the level
        /// handed to AddSkillOrBuff and the amount RemoveAffix counts down. Example: adding a new
        /// prefab with multiplier 2 and then once more with 1 gives 3.
        /// </summary>
        private Dictionary<GameObject, int> _buffCountMap = new Dictionary<GameObject, int>();
        /// <summary>
        /// Scratch list of skill keys reused by both clearing methods; it is emptied before and
        /// after each use.
        /// </summary>
        private List<string> _tempList = new List<string>();
        
        /// <summary>
        /// Set by ClearAllAffixes and reset to false by InitEndlessFloor.
        /// </summary>
        public bool hasClearAll { get; private set; }
        /// <summary>
        /// Shop items and item buffs in use; emptied on the run's starting floor, on revive and on
        /// Exit, but not by RefreshEndlessAffixes. ClearPlayerBuffs removes each nowItemBuffs value
        /// from the player by its name.
        /// </summary>
        public HashSet<ASCShopItem> nowUseItems { get; private set; } = new HashSet<ASCShopItem>();
        public Dictionary<string,MonoBehaviour> nowItemBuffs { get; private set; } = new Dictionary<string, MonoBehaviour>();

        
        /// <summary>
        /// These two drop bonuses survive ClearCaches; they return to 0 only on the run's starting
        /// floor and on player revive.
        /// </summary>
        public float bossMoneyDropAddRate;
        public float moneyDropAddRate;
        /// <summary>
        /// The affix-made rates here are rebuilt rather than kept: ClearCaches zeroes them, then
        /// RefreshEndlessAffixes and AddAffix add each affix's rateAdd.
        /// </summary>
        public float moneyAddRate; //词坠加成

        public float shopMoneyAddRate; //商店词坠加成
        public float eliteRateAdd;
        
        /// <summary>
        /// Read only when a trap spawns to choose its visibility, so changing it does not affect
        /// traps already on the map; InitEndlessFloor sets it back to false.
        /// </summary>
        public bool showHideTrap;
        /// <summary>
        /// Once ClearAllTraps sets this, OnCreateMap spawns no traps or ground objects until
        /// InitEndlessFloor resets it.
        /// </summary>
        public bool isClearAllTraps;

        /// <summary>
        /// Floor given to InitEndlessFloor; RefreshEndlessAffixes applies the affixes of the floors
        /// below this number.
        /// </summary>
        private int _nowFloor;
        /// <summary>
        /// Parents itself under the battle manager so it lives in that hierarchy and is destroyed
        /// with it, which runs OnDestroy's buff cleanup; SCBattleManager.instance must already
        /// exist when this component wakes.
        /// </summary>
        private void Awake()
        {
            transform.SetParent(SCBattleManager.instance.transform);
        }

        #region 清理陷阱/关卡物品
        /// <summary>
        /// Destroys every spawned trap and ground object and drops the hidden trap affixes, then
        /// sets isClearAllTraps so later maps on this floor get none; ground object affixes stay
        /// listed, but the flag still keeps them from spawning.
        /// </summary>
        public void ClearAllTraps()
        {
            foreach (var hideTrap in hideTraps)
            {
                if (hideTrap != null)
                {
                    Destroy(hideTrap.gameObject);
                }
            }
            hideTraps.Clear();
            foreach (var groundObj in groundObjs)
            {
                if (groundObj!=null)
                {
                    Destroy(groundObj.gameObject);
                }
            }
            groundObjs.Clear();
            _hideTrapAffixes.Clear();
            isClearAllTraps = true;
        }

        /// <summary>
        /// Destroys all spawned objects and drops the ground object affixes; it leaves the hidden
        /// trap affix list and isClearAllTraps untouched.
        /// </summary>
        public void ClearAllTrapsAndGroundObjs()
        {
            foreach (var groundObj in _groundObjs)
            {
               if( groundObj != null)
               {
                   Destroy(groundObj.gameObject);
               }
            }
            _groundObjs.Clear();
            foreach (var trap in _hideTraps)
            {
                if(trap != null)
                {
                    Destroy(trap.gameObject);
                }
            }
            _hideTraps.Clear();

            _groudObjAffixes.Clear();
        }

        #endregion
        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be checked; the == null test
        /// is also true for Unity objects that were destroyed.
        /// </summary>
        private void ClearNullTraps()
        {
           for (int i =  _hideTraps.Count - 1; i >= 0; i--) { if (_hideTraps[i] == null) {_hideTraps.RemoveAt(i);} }
        }

        private void ClearNullGroundObjs()
        {
           for (int i = _groundObjs.Count - 1; i >= 0; i--) { if (_groundObjs[i] == null) { _groundObjs.RemoveAt(i); } }
        }

        /// <summary>
        /// Call when a new map is built: prunes destroyed entries, then, unless traps were cleared,
        /// lets each trap and ground object affix place its objects, handing every created object
        /// back through the callbacks below so it is tracked.
        /// </summary>
        public void OnCreateMap(Game_TileMap map)
        {
            ClearNullTraps();
            ClearNullGroundObjs();
            if (!isClearAllTraps)
            {
                foreach (var hideTrapAffix in _hideTrapAffixes) { hideTrapAffix.OnCreateMap(map,OnCreateTrap); }
                foreach (var groundObjAffix in _groudObjAffixes) { groundObjAffix.OnCreateMap(map, OnCreateGroundObj); }
            }
        }

        /// <summary>
        /// Tracks a new trap, sets its visibility from showHideTrap and hooks its destroy event so
        /// the trap drops out of _hideTraps by itself.
        /// </summary>
        private void OnCreateTrap(SCHideTrap trap)
        {
            _hideTraps.Add(trap);
            if (showHideTrap)
            {
                trap.ShowTrap(true);
            }
            else
            {
                trap.ShowTrap(false);
            }
            trap.onDestroyEvent = OnTrapDestroy;
        }
        
        private void OnCreateGroundObj(SCGroundObjLink link)
        {
            _groundObjs.Add(link);
        }

        /// <summary>
        /// The this check uses Unity's destroyed-object test, so a trap destroyed after this
        /// controller does not touch a dead component; the handler is unhooked so it runs once per
        /// trap.
        /// </summary>
        private void OnTrapDestroy(SCHideTrap trap)
        {
            if (this)
            {
                _hideTraps.Remove(trap);
                trap.onDestroyEvent = null;
            }
        }

        /// <summary>
        /// Ends the mode: empties all caches and item sets and unsubscribes the revive handler
        /// added in InitEndlessFloor; it neither destroys spawned objects nor takes buffs off
        /// roles.
        /// </summary>
        public void Exit()
        {
            ClearCaches();
            nowUseItems.Clear();
            nowItemBuffs.Clear();
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
        }

        /// <summary>
        /// Runs on every revive whatever the result flag: drop bonuses and item state go back to
        /// their starting-floor values, while affix bonuses stay.
        /// </summary>
        private void onPlayerReviveCallBack(bool result)
        {
            moneyDropAddRate = 0;
            bossMoneyDropAddRate = 0;
            nowUseItems.Clear();
            nowItemBuffs.Clear();
        }
        
        /// <summary>
        /// Forgets every affix, buff list, stack count and spawned-object reference and zeroes the
        /// affix-made rates; it destroys nothing and removes nothing from roles, and the drop rates
        /// and item sets are left as they are.
        /// </summary>
        private void ClearCaches()
        {
            _bossBuffs.Clear();
            _monBuffs.Clear();
            _playerBuffs.Clear();
            _friendBuffs.Clear();
            _buffCountMap.Clear();
            
            _hideTrapAffixes.Clear();
            _groudObjAffixes.Clear();
            _groundObjs.Clear();
            _hideTraps.Clear();
            
            eliteRateAdd = 0;
            moneyAddRate = 0;

            shopMoneyAddRate = 0;
        }

        /// <summary>
        /// Fully undoes each distinct affix on the floors below SCEndlessBHandler.nowFloor, using
        /// RemoveAffix's default count of -1 so the whole stack goes, then destroys all remaining
        /// traps and ground objects. Negative entries are empty floor slots; the set keeps an index
        /// that appears on several floors from being removed twice.
        /// </summary>
        public void ClearAllAffixes()
        {
            SCEndlessDifModeEntity difModeEntity =
                SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            int floor = SCEndlessBHandler.nowFloor;
            HashSet<int> affixSet = new HashSet<int>();
            for (int i = 0; i < floor; i++)
            {
                int index = difModeEntity.floorAffixes[i];
                if (index < 0)
                    continue;
                if (!affixSet.Contains(index))
                {
                    affixSet.Add(index);
                    RemoveAffix(index);
                }
            }
            hasClearAll = true;
            
            _hideTrapAffixes.Clear();
            _groudObjAffixes.Clear();
            ClearAllTrapsAndGroundObjs();
        }

        /// <summary>
        /// 无尽词缀初始化
        /// </summary>
        public void InitEndlessFloor(int floor)
        {
            // Per-floor entry point: flags reset every floor, while drop bonuses and item state
            // are cleared only on the run's starting floor, so they carry across the floors after
            // it.
            hasClearAll = false;
            showHideTrap = false;
            isClearAllTraps = false;
            _nowFloor = floor;
            if (_nowFloor == SCEndlessBHandler.beginFloor)
            {
                moneyDropAddRate = 0;
                bossMoneyDropAddRate = 0;
                nowUseItems.Clear();
                nowItemBuffs.Clear();
            }
            // Rebuilds all affix state for the new floor before the revive handler is attached.
            RefreshEndlessAffixes();
            // Removing before adding keeps the handler subscribed only once even though this runs
            // on every floor.
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
            Game_Event.onPlayerReviveCallBack += onPlayerReviveCallBack;
        }

        /// <summary>
        /// Rebuilds everything from saved data: wipes the caches, rebuilds the tag list, lets
        /// missing floor affixes be generated and saved, then applies each distinct affix of the
        /// floors below _nowFloor.
        /// </summary>
        public void RefreshEndlessAffixes()
        {
            ClearCaches();
            SCEndlessDifModeEntity difModeEntity =
                SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            // The tag list is rebuilt from every slot in floorAffixes, including floors not
            // reached yet, with each non-empty tag stored once.
            difModeEntity.floorAffixTags.Clear();
            for (int i = 0; i < difModeEntity.floorAffixes.Count; i++)
            {
                var entity =
                    SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode)
                        .FindAffixByGlobalIndex(difModeEntity.floorAffixes[i]);
                if (entity!=null && entity.tag.isNotNull() && !difModeEntity.floorAffixTags.Contains(entity.tag))
                {
                    difModeEntity.floorAffixTags.Add(entity.tag);
                }
            }

            // Asks for affixes to be generated for the floors up to _nowFloor; the game is saved
            // only when that call returns true.
            if (SCEndlessDao.CreateAffixesToFloor(SCBattleManager.difficultyMode,_nowFloor))
            {
                Game_SaveLoad.save();
            }
            
            // Example: floorAffixes [4, -1, 4, 7] with _nowFloor 3 applies index 4 once, with the
            // multiplier from GetAffixMul(4, 3); the -1 slot is empty, the second 4 is skipped by
            // the set, and slot 3 lies beyond the loop. Banned indices are skipped before being
            // added to the set.
            HashSet<int> affixSet = new HashSet<int>();
            for (int i = 0; i < _nowFloor; i++)
            {
                // Every slot below _nowFloor is read, so floorAffixes must hold at least that many
                // entries by this point.
                int index = difModeEntity.floorAffixes[i];
                if (index < 0)
                    continue;
                if (!affixSet.Contains(index))
                {
                    if (SingletonConfig<SCEndlessConfig>.instance.affixBan.IsBan(index,SCBattleManager.difficultyMode))
                    {
                        continue;
                    }
                    affixSet.Add(index);
                    // Each stat bonus below is rateAdd times this multiplier, and a buff prefab
                    // starts with it as its stack count.
                    int affixMul = difModeEntity.GetAffixMul(index,_nowFloor);
                    var entity =
                        SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(
                                SCBattleManager.difficultyMode)
                            .FindAffixByGlobalIndex(index);
                    if (entity != null)
                    {
                        // An entry whose prefab is not loaded contributes nothing.
                        var buff = entity.affix.loaded;
                        if (buff != null)
                        {
                            // A prefab carrying an ASCAffix is a map or stat affix handled by the
                            // switch, and kinds not listed there are ignored; any other prefab is
                            // a battle buff that is only recorded here and reaches roles as they
                            // appear.
                            if (buff.GetComponent<ASCAffix>() is { } sCAffix)
                            {
                                switch (sCAffix)
                                {
                                    case SCHideTrapAffix hideTrap:
                                        _hideTrapAffixes.Add(hideTrap);
                                        break;
                                    case SCGroundObjAffix groundObjAffix:
                                        _groudObjAffixes.Add(groundObjAffix);
                                        break;
                                    case SCEliteRateAddAffix eliteRateAddAffix:
                                        eliteRateAdd += eliteRateAddAffix.rateAdd * affixMul;
                                        break;
                                    case SCMoneyAddRate moneyAddRate:
                                        this.moneyAddRate += moneyAddRate.rateAdd * affixMul;
                                        break;
                                    case SCShopMoneyAddRate shopMoneyAddRate:
                                        this.shopMoneyAddRate += shopMoneyAddRate.rateAdd * affixMul;
                                        break;
                                   
                                }
                            }
                            else
                            {   
                                AddBattleBuff(buff,entity.buffType,affixMul); 
                            }
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Applies one newly gained affix during play with multiplier 1. It applies no ban check
        /// and no deduplication, and a battle buff goes through NowAddBattleBuff so living roles
        /// get it at once; trap and ground affixes only spawn on the next OnCreateMap.
        /// </summary>
        public void AddAffix(int globalIndex)
        {
            SCEndlessDifModeEntity difModeEntity =
                SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            var entity =
                SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode)
                    .FindAffixByGlobalIndex(globalIndex);
            if (entity != null)
            {
                var buff = entity.affix.loaded;
                if (buff != null)
                {
                    if (buff.GetComponent<ASCAffix>() is { } sCAffix)
                    {
                            switch (sCAffix)
                            {
                                case SCHideTrapAffix hideTrap:
                                        _hideTrapAffixes.Add(hideTrap);
                                        return;
                                case SCGroundObjAffix groundObjAffix:
                                        _groudObjAffixes.Add(groundObjAffix);
                                        return;
                                case SCEliteRateAddAffix eliteRateAddAffix:
                                        eliteRateAdd += eliteRateAddAffix.rateAdd;
                                        return;
                                case SCMoneyAddRate moneyAddRate:
                                        this.moneyAddRate += moneyAddRate.rateAdd;
                                        return;
                                case SCShopMoneyAddRate shopMoneyAddRate:
                                        this.shopMoneyAddRate += shopMoneyAddRate.rateAdd;
                                        return;
                            }
                    }
                    else
                    {
                        NowAddBattleBuff(buff,entity.buffType,1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Undoes an affix: a negative count, the default, removes it entirely, and a positive
        /// count removes that many stacks. Trap and ground object affixes are removed together with
        /// every spawned object linked to them, whatever the count.
        /// </summary>
        public void RemoveAffix(int globalIndex,int count = -1)
        {
            SCEndlessDifModeEntity difModeEntity =
                SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            var entity =
                SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode)
                    .FindAffixByGlobalIndex(globalIndex);
            if (entity != null)
            {
                var buff = entity.affix.loaded;
                if (buff != null)
                {
                    if (buff.GetComponent<ASCAffix>() is { } sCAffix)
                    {
                        switch (sCAffix)
                        {
                            case SCHideTrapAffix hideTrap:
                                _hideTrapAffixes.Remove(hideTrap);
                                // Backwards iteration keeps RemoveAt from skipping entries while
                                // linked traps are destroyed.
                                for (int i = _hideTraps.Count-1; i >= 0; i--)
                                {
                                    var trap = _hideTraps[i];
                                    if (trap != null && trap.linkAffix == hideTrap)
                                    {
                                        Destroy(trap.gameObject);
                                        _hideTraps.RemoveAt(i);
                                    }
                                }
                                return;
                            case SCGroundObjAffix groundObjAffix:
                                _groudObjAffixes.Remove(groundObjAffix);
                                for (int i = _groundObjs.Count-1; i >= 0; i--)
                                {
                                    var obj = _groundObjs[i];
                                    if (obj != null && obj.linkAffix == groundObjAffix)
                                    {
                                        Destroy(obj.gameObject);
                                        _groundObjs.RemoveAt(i);
                                    }
                                }
                                return;
                            case SCEliteRateAddAffix eliteRateAddAffix:
                                    // Example: rateAdd 0.1 and count 2 lower eliteRateAdd by 0.2;
                                    // count -1 sets the total to 0, which also drops the bonus
                                    // added by any other affix of this kind.
                                    if (count < 0)
                                    {
                                        eliteRateAdd = 0;
                                    }
                                    else
                                    {
                                        eliteRateAdd -= eliteRateAddAffix.rateAdd*count;
                                    }
                                    break;
                            case SCMoneyAddRate moneyAddRate:
                                if (count < 0)
                                {
                                    this.moneyAddRate = 0;
                                }
                                else
                                {
                                    this.moneyAddRate -= moneyAddRate.rateAdd*count;
                                }
                                break;
                            case SCShopMoneyAddRate shopMoneyAddRate:
                                if (count < 0)
                                {
                                    this.shopMoneyAddRate = 0;
                                }
                                else
                                {
                                    this.shopMoneyAddRate -= shopMoneyAddRate.rateAdd*count;
                                }
                                break;
                        }
                        // Only the stat cases reach this point; the trap and ground object cases
                        // return before their tag is dropped.
                        if (entity.tag.isNotNull() && difModeEntity.floorAffixTags.Contains(entity.tag))
                        {
                            difModeEntity.floorAffixTags.Remove(entity.tag);
                        }
                    }
                    else
                    {
                        SCAffixBuffType buffType = entity.buffType;
                        // A prefab with no entry in the count map was never added, so nothing
                        // happens.
                        if (_buffCountMap.TryGetValue(buff,out int num))
                        {
                            // Example: a stack of 3 with count 1 leaves 2 and re-applies the buff
                            // at level 2 to living roles; a count of 3 or more, or -1, takes the
                            // buff off them entirely.
                            if (count < 0 || num - count <= 0)
                            {
                                _buffCountMap.Remove(buff);
                                // This goes over every living rTeam_1 role, bosses included, while
                                // the Boss branch below targets only roles whose type is boss.
                                if (buffType.HasFlag(SCAffixBuffType.Mon))
                                {
                                    // AddBattleBuff adds one occurrence per call, so every
                                    // occurrence is removed here.
                                    _monBuffs.RemoveAll(b => b == buff);
                                    foreach (var mon in Game_Role.rTeam_1)
                                    {
                                        if (mon != null && mon.rIsAlive)
                                        {
                                            RemoveSkillOrBuff(mon,buff);
                                        }
                                    }
                                }

                                if (buffType.HasFlag(SCAffixBuffType.Friend))
                                {
                                    _friendBuffs.RemoveAll(b => b == buff);
                                    foreach (var friend in Game_Role.rTeam_0)
                                    {
                                        if (friend != null && friend.rIsAlive)
                                        {
                                            RemoveSkillOrBuff(friend,buff);
                                        }
                                    }
                                }

                                // The player gets no alive check here, only a null check.
                                if (buffType.HasFlag(SCAffixBuffType.Player))
                                {
                                    _playerBuffs.RemoveAll(b => b == buff);
                                    var player = Game_Level.rwInst.rPlayer;
                                    if (player != null)
                                    {
                                        RemoveSkillOrBuff(player,buff);
                                    }
                                }

                                if (buffType.HasFlag(SCAffixBuffType.Boss))
                                {
                                    _bossBuffs.RemoveAll(b => b == buff);
                                    foreach (var boss in Game_Role.rTeam_1)
                                    {
                                        if (boss != null && boss.rIsAlive && boss.rMisc._roleType == eRoleType.boss)
                                        {
                                            RemoveSkillOrBuff(boss,buff);
                                        }
                                    }
                                }
                                
                                // Tag is dropped only once the buff's whole stack is gone.
                                if (entity.tag.isNotNull() && difModeEntity.floorAffixTags.Contains(entity.tag))
                                {
                                    difModeEntity.floorAffixTags.Remove(entity.tag);
                                }
                            }
                            else
                            {
                                // The smaller stack is pushed by re-applying at the new level
                                // instead of removing, because AddSkillOrBuff sets a role buff's
                                // overlap level or replaces the skill level outright.
                                int newNum = num - count;
                                _buffCountMap[buff] = newNum;
                                if (buffType.HasFlag(SCAffixBuffType.Mon))
                                {
                                    foreach (var mon in Game_Role.rTeam_1)
                                    {
                                        if (mon != null && mon.rIsAlive)
                                        {
                                            AddSkillOrBuff(mon,buff,newNum);
                                        }
                                    }
                                }
                                if (buffType.HasFlag(SCAffixBuffType.Friend))
                                {
                                    // The player is skipped here because the Player flag covers it
                                    // separately.
                                    var player = Game_Level.rwInst.rPlayer;
                                    foreach (var friend in Game_Role.rTeam_0)
                                    {
                                        if (player!=null && player==friend)
                                        {
                                            continue;
                                        }
                                        if (friend != null && friend.rIsAlive)
                                        {
                                            AddSkillOrBuff(friend,buff,newNum);
                                        }
                                    }
                                }
                                if (buffType.HasFlag(SCAffixBuffType.Player))
                                {
                                    var player = Game_Level.rwInst.rPlayer;
                                    if (player!=null)
                                    {
                                        AddSkillOrBuff(player,buff,newNum);
                                    }
                                }
                                if (buffType.HasFlag(SCAffixBuffType.Boss))
                                {
                                    foreach (var boss in Game_Role.rTeam_1)
                                    {
                                        if (boss != null && boss.rIsAlive && boss.rMisc._roleType == eRoleType.boss)
                                        {
                                            AddSkillOrBuff(boss,buff,newNum);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// 战场buff加载
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="buffType"></param>
        /// <param name="buffMul"></param>
        public void AddBattleBuff(GameObject buff, SCAffixBuffType buffType,int buffMul = 1)
        {
            // Records a buff for later without touching roles; a null prefab or a multiplier of 0
            // or less is ignored. Example: a new prefab flagged Mon and Boss with multiplier 2
            // gets count 2 and one entry in each of those two lists.
            if (buff == null || buffMul <= 0)
            {
                return;
            }
            if (_buffCountMap.ContainsKey(buff))
            {
                _buffCountMap[buff] += buffMul;
            }
            else
            {
                _buffCountMap[buff] = buffMul;
            }
            if (buffType.HasFlag(SCAffixBuffType.Mon))
            {
                _monBuffs.Add(buff);
            }
            if (buffType.HasFlag(SCAffixBuffType.Friend))
            {
                _friendBuffs.Add(buff);
            }   
            if (buffType.HasFlag(SCAffixBuffType.Player))
            {
                _playerBuffs.Add(buff);
            }
            if (buffType.HasFlag(SCAffixBuffType.Boss))
            {
                _bossBuffs.Add(buff);
            }
            
        }
        /// <summary>
        /// 无尽战斗中新领取的词坠buff加载
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="buffType"></param>
        /// <param name="buffMul"></param>
        public void NowAddBattleBuff(GameObject buff, SCAffixBuffType buffType,int buffMul = 1)
        {
            // Same bookkeeping as AddBattleBuff, then pushes the buff at its new total onto every
            // living role of the flagged groups. Example: a prefab already at 2 gaining 1 gives
            // num 3, so each target ends at level 3, not 1.
            if (buff == null || buffMul <= 0)
            {
                return;
            }

            int num = buffMul;
            if (_buffCountMap.ContainsKey(buff))
            {
                num = _buffCountMap[buff] + buffMul;
                _buffCountMap[buff] = num;
            }
            else
            {
                _buffCountMap[buff] = buffMul;
            }
            
            if (buffType.HasFlag(SCAffixBuffType.Mon))
            {
                _monBuffs.Add(buff);
                foreach (var mon in Game_Role.rTeam_1)
                {
                    if (mon != null && mon.rIsAlive)
                    {
                        AddSkillOrBuff(mon,buff,num);
                    }
                }
            }
            if (buffType.HasFlag(SCAffixBuffType.Friend))
            {
                _friendBuffs.Add(buff);
                var player = Game_Level.rwInst.rPlayer;
                foreach (var friend in Game_Role.rTeam_0)
                {
                    // The player is left to the Player branch below.
                    if (player!=null && player==friend)
                    {
                        continue;
                    }
                    if (friend != null && friend.rIsAlive)
                    {
                        AddSkillOrBuff(friend,buff,num);
                    }
                }
            }   
            if (buffType.HasFlag(SCAffixBuffType.Player))
            {
                _playerBuffs.Add(buff);
                var player = Game_Level.rwInst.rPlayer;
                if (player!=null)
                {
                    AddSkillOrBuff(player,buff,num);
                }
            }
            if (buffType.HasFlag(SCAffixBuffType.Boss))
            {
                _bossBuffs.Add(buff);
                foreach (var boss in Game_Role.rTeam_1)
                {
                    if (boss != null && boss.rIsAlive && boss.rMisc._roleType == eRoleType.boss)
                    {
                        AddSkillOrBuff(boss,buff,num);
                    }
                }
            }
            
        }
        
        #region 角色身上词坠buff管理
        /// <summary>
        /// A prefab with Game_RoleBuff is removed by name as a buff; otherwise its prefixed skill
        /// key is cleared by setting null, and the property refresh is deferred.
        /// </summary>
        private void  RemoveSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            if (buffObj.GetComponent<Game_RoleBuff>() !=null)
            {
                 role.delBuff(buffObj.name);
            }
            else
            {
                string  n = buffObj.name;
                string skillKey = SKILL_KEY_PRE + n;
                // 设置为空，即可清除
                role.SetPassiveOrSPSkill(skillKey, null);
                role.DelayRefeshProperty();
            }
        }
        
        /// <summary>
        /// Brings a role to exactly buffMul stacks rather than adding to what it has. An existing
        /// buff of that name gets its overlap level set and its remaining time reset to rTime;
        /// otherwise a new buff is added with buffMul as overlap. A skill prefab is cleared, then
        /// set again under the prefixed key with level buffMul - 1, so a count of 1 gives level 0.
        /// </summary>
        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj,int buffMul)
        {
            if (buffObj.GetComponent<Game_RoleBuff>() !=null)
            {
                var roleBuff = role.hasBuff(buffObj.name);
                if (roleBuff)
                {
                    roleBuff.wOverlapLv = buffMul;
                    roleBuff.wTimeLeft = roleBuff.rTime;
                }
                else
                {
                    roleBuff = role.addBuff(buffObj, role, null, 0, 0f, true, false, buffMul, false, null);
                }
                return roleBuff;
            }
            else
            {
                string n = buffObj.name;
                string skillKey = SKILL_KEY_PRE + n;
                role.SetPassiveOrSPSkill(skillKey, null);
                return role.SetPassiveOrSPSkill(skillKey, n,null,buffMul-1);
            }
        }

        /// <summary>
        /// Takes the level from the prefab's entry in _buffCountMap, so a role appearing later gets
        /// the current total stack.
        /// </summary>
        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            int num = 1;
            _buffCountMap.TryGetValue(buffObj, out num);
            return AddSkillOrBuff(role, buffObj,num);
        }
        
        /// <summary>
        /// 将战场玩家buff 增加
        /// </summary>
        public void AddPlayerBuffs()
        {
            // Applies every recorded player buff to the current player, then schedules one
            // property refresh; nothing happens when there is no player.
            var player = Game_Level.rwInst.rPlayer;
            if (player!=null)
            {
                foreach (var playerBuff in _playerBuffs)
                {
                    AddSkillOrBuff(player,playerBuff);
                }
                player.DelayRefeshProperty();
            }
        }
        /// <summary>
        /// 关卡初始化时增加战场好友buff
        /// </summary>
        public void InitFiendBuff()
        {
            // At level start only roles summoned by the current player get friend buffs; the
            // player itself and other team members are skipped.
            HashSet<Game_Role> friends = GameRolesManager.rTeam_0;
            var player = Game_Level.rwInst.rPlayer;
            if (player==null)
            {
                return;
            }
            foreach (var friend in friends)
            {
                if (friend == player)
                {
                    continue;
                }
                if (player != friend.rwSummoner)
                {
                    continue;
                }
                AddFiendBuff(friend);
            }
        }
        
        /// <summary>
        /// 添加召唤物
        /// </summary>
        /// <param name="role"></param>
        public void AddFiendBuff(Game_Role role)
        {
            // Applies all recorded friend buffs to one role, such as a summon created after
            // InitFiendBuff ran, then schedules a property refresh.
            foreach (var friendBuff in _friendBuffs)
            {
                AddSkillOrBuff(role,friendBuff);
            }
            role.DelayRefeshProperty();
        }
        /// <summary>
        /// 刷出怪物时调用
        /// </summary>
        /// <param name="mon"></param>
        public void AddMonBuff(Game_Role mon)
        {
            // Applies every recorded monster buff at its current stack count, followed by one
            // deferred property refresh.
            foreach (var monBuff in _monBuffs)
            {
                AddSkillOrBuff(mon,monBuff);
            }
            mon.DelayRefeshProperty();
        }
        /// <summary>
        /// Same as AddMonBuff but for the boss list; a prefab flagged for both groups reaches a
        /// boss only through the calls for each list.
        /// </summary>
        public void AddBossBuff(Game_Role boss)
        {
            foreach (var bossBuff in _bossBuffs)
            {
                AddSkillOrBuff(boss,bossBuff);
            }
            boss.DelayRefeshProperty();
        }
        #endregion

        /// <summary>
        /// Takes affix effects off the player and summons when this controller is destroyed, for
        /// example together with its battle manager parent.
        /// </summary>
        private void OnDestroy()
        {
            ClearPlayerBuffs();
        }

        /// <summary>
        /// Friends are cleared first; then the player loses item buffs, recorded player buffs and
        /// every skill whose key starts with SKILL_KEY_PRE.
        /// </summary>
        public void ClearPlayerBuffs()
        {
            ClearFriendsBuffs();
            // With no level instance nothing is removed from the player.
            if (Game_Level.rwInst != null)
            {
                var player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    foreach (var buffKv in nowItemBuffs)
                    {
                        if (buffKv.Value != null)
                        {
                            player.delBuff(buffKv.Value.name);
                        }
                    }
                    foreach (var playerBuff in _playerBuffs)
                    {
                        if (playerBuff != null)
                        {
                            player.delBuff(playerBuff.name);
                        }
                    }

                    // Keys are collected first and cleared afterwards so the skill dictionaries
                    // are not changed while their keys are being enumerated.
                    _tempList.Clear();
                    if (player.rRtSpSkills != null)
                    {
                        foreach (var key in player.rRtSpSkills.Keys)
                        {
                            if (key.StartsWith(SKILL_KEY_PRE))
                                _tempList.Add(key);
                        }

                        foreach (var key in _tempList)
                        {
                            player.setSpSkill(key, null);
                        }

                        _tempList.Clear();
                    }

                    if (player.rRtPassiveSkills != null)
                    {
                        foreach (var key in player.rRtPassiveSkills.Keys)
                        {
                            if (key.StartsWith(SKILL_KEY_PRE))
                                _tempList.Add(key);
                        }

                        foreach (var key in _tempList)
                        {
                            player.setPassiveSkill(key, null);
                        }

                        _tempList.Clear();
                    }
                    player.DelayRefeshProperty();
                }
            }
        }
        /// <summary>
        /// 清楚召唤物身上buff，战斗结束时调用
        /// </summary>
        private void ClearFriendsBuffs()
        {
            // Strips recorded friend buffs and all prefixed skills from each living team-0 role
            // except the player; unlike InitFiendBuff it does not check who summoned the role.
            if (Game_Level.rwInst == null)
            {
                return;
            }
            var player = Game_Level.rwInst.rPlayer;
            foreach (var friend in Game_Role.rTeam_0)
            {
                if (friend == null || !friend.rIsAlive || friend == player)
                {
                    continue;
                }
                foreach (var friendBuff in _friendBuffs)
                {
                    if (friendBuff != null)
                    {
                        friend.delBuff(friendBuff.name);
                    }
                }

                // Same collect-then-clear pattern as for the player, repeated per role with the
                // shared scratch list.
                _tempList.Clear();
                if (friend.rRtSpSkills!=null)
                {
                    foreach (var key in friend.rRtSpSkills.Keys)
                    {
                        if (key.StartsWith(SKILL_KEY_PRE))
                            _tempList.Add(key);
                    }
                    foreach (var key in _tempList)
                    {
                        friend.setSpSkill(key, null);
                    }
                    _tempList.Clear();
                }
                if (friend.rRtPassiveSkills != null)
                {
                    foreach (var key in friend.rRtPassiveSkills.Keys)
                    {
                        if (key.StartsWith(SKILL_KEY_PRE))
                            _tempList.Add(key);
                    }
                    foreach (var key in _tempList)
                    {
                        friend.setPassiveSkill(key, null);
                    }
                    _tempList.Clear();
                }
                
                // One deferred refresh per role after all its buffs and skills are gone.
                friend.DelayRefeshProperty();

            }

        }
    }
}
