/*
 * Shop items for the season endless mode, each an ASCShopItem whose Use applies an effect and
 * reports success through onFinish. The items share state in the SCAffixController singleton:
 * items in use, item buffs keyed by item name, the money drop rate and hidden traps. Items that
 * change affixes also edit the per-difficulty floorAffixes array from SCData, where a floor holds
 * a global affix index, or -1 once cleared. They pick an affix at random or through the
 * SCEFloorAffixCanvas selection, clear or re-tier it in floorAffixes, mirror the change in the
 * controller, and show a localized tip built from the affix descriptions.
 */
namespace SCompet
{
    using CommonCode;
    using Season2;
    using JalmeDex;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Ex = CommonCode.Ex;

    /// <summary>
    /// Raises the controller's money drop rate for a fixed stretch of time, then sets it back to
    /// zero.
    /// </summary>
    public class SCMoneyDropAddSItem : ASCShopItem
    {
        public float dropAddRate = 0.1f;
        public float duration = 120f;
        /// <summary>
        /// Despite its name, _timeLeft counts elapsed time, rising from 0 toward duration.
        /// </summary>
        private float _timeLeft;
        private IEnumerator _coTime;

        private IEnumerator coTime()
        {
            this._timeLeft = 0f;
            while (this._timeLeft < this.duration)
            {
                yield return null;
                // Adds Glb.rGameDTime after each frame until the elapsed total reaches duration.
                this._timeLeft += Glb.rGameDTime;
            }
            // Sets the rate to 0 rather than to any earlier value, and clears the handle so the
            // next Use starts a fresh timer.
            ASingleton<SCAffixController>.instance.moneyDropAddRate = 0f;
            this._coTime = null;
        }

        public override bool IsAtiveNow(out float leftTimeP)
        {
            leftTimeP = 0f;
            // Active while registered and not yet expired. The fraction left is 1 - elapsed /
            // duration; for example, 30 of 120 seconds gives 0.75. The item stays in nowUseItems
            // after expiry, and the elapsed check makes it read as inactive.
            if (ASingleton<SCAffixController>.instance.nowUseItems.Contains(this) && (this._timeLeft < this.duration))
            {
                leftTimeP = 1f - (this._timeLeft / this.duration);
                return true;
            }
            return false;
        }

        public override void Use(Action<bool> onFinish)
        {
            // Keeps the item from being listed twice when it is used again.
            if (!ASingleton<SCAffixController>.instance.nowUseItems.Contains(this))
            {
                ASingleton<SCAffixController>.instance.nowUseItems.Add(this);
            }
            ASingleton<SCAffixController>.instance.moneyDropAddRate = this.dropAddRate;
            ShowUseTip();
            onFinish?.Invoke(true);
            // On reuse the running timer is stopped first, so only one coroutine counts and the
            // full duration starts over.
            if (this._coTime != null)
            {
                Glb.endCo(this._coTime);
            }
            Glb.startCo(this._coTime = this.coTime());
        }
    }

    /// <summary>
    /// Applies one linked buff or skill to the player and records it under this item's name for
    /// IsAtiveNow.
    /// </summary>
    public class SCPlayerBuffSItem : ASCShopItem
    {
        public RefGameObject buffRef;

        /// <summary>
        /// A prefab with a Game_RoleBuff component is added as a buff, with the player as its own
        /// source. Any other prefab is treated as a passive or SP skill named "sc_skill_" plus the
        /// prefab name; for example, a prefab named Haste maps to sc_skill_Haste.
        /// </summary>
        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                return role.addBuff(buffObj, role, null, 0, 0f, true, false, 0, false, null, new object[0]);
            }
            string buffName = buffObj.name;
            string targetSkillName = "sc_skill_" + buffName;
            role.SetPassiveOrSPSkill(targetSkillName);
            return role.SetPassiveOrSPSkill(targetSkillName, buffName, null, 0, null);
        }

        public override bool IsAtiveNow(out float leftTimeP)
        {
            leftTimeP = 0f;
            // Looks up by this object's name. The stored value is a MonoBehaviour, so Unity's null
            // check also treats a destroyed buff as not found.
            ASingleton<SCAffixController>.instance.nowItemBuffs.TryGetValue(base.name, out MonoBehaviour itemBuff);
            if (itemBuff != null)
            {
                if (itemBuff is Game_RoleBuff)
                {
                    Game_RoleBuff buff = (Game_RoleBuff) itemBuff;
                    // Reports the fraction of the buff's time left; for example, 5 of 20 seconds
                    // gives 0.25. Skills have no timer and report 0 while active.
                    leftTimeP = buff.rTimeLeft / buff.rTime;
                    return true;
                }
                else if (itemBuff is Game_RoleSkill)
                {
                    leftTimeP = 0f;
                    return true;
                }
            }
            return false;
        }

        public override void Use(Action<bool> onFinish)
        {
            Game_Role rPlayer = Game_Level.rwInst.rPlayer;
            // Fails with no effect when the player is missing or dead.
            if ((rPlayer == null) || !rPlayer.rIsAlive)
            {
                if (onFinish != null)
                {
                    onFinish(false);
                }
            }
            else if (this.buffRef.loaded == null)
            {
                Debug.LogError("未关联buff:" + base.name);
                if (onFinish != null)
                {
                    onFinish(false);
                }
            }
            else
            {
                // Only a non-null result is recorded, but the tip and a true result follow either
                // way.
                MonoBehaviour buff = this.AddSkillOrBuff(rPlayer, this.buffRef.loaded);
                if (buff != null)
                {
                    ASingleton<SCAffixController>.instance.nowItemBuffs[base.name] = buff;
                    ASingleton<SCAffixController>.instance.nowUseItems.Add(this);
                }
                this.ShowUseTip();
                if (onFinish != null)
                {
                    onFinish(true);
                }
            }
        }
    }

    /// <summary>
    /// Removes delNum affixes that are not Low tier, chosen at random from the first nowFloor
    /// floors.
    /// </summary>
    public class SCRandDelMidOrHighAffixSItem : ASCShopItem
    {
        [SerializeField]
        private int delNum = 1;

        public override void Use(Action<bool> onFinish)
        {
            string desStr = null;
            for (int count = 0; count < this.delNum; count++)
            {
                // Each pass starts its scan at a random floor and wraps around. With nowFloor 4
                // and startOffset 2 the order is 2, 3, 0, 1, and the first affix whose tier is not
                // Low is chosen.
                int startOffset = UnityEngine.Random.Range(0, SCEndlessBHandler.nowFloor);
                SCEndlessDifModeEntity difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
                int chosenIndex = -1;
                for (int step = 0; step < SCEndlessBHandler.nowFloor; step++)
                {
                    int index = (step + startOffset) % SCEndlessBHandler.nowFloor;
                    int globalIndex = difData.floorAffixes[index];
                    SCAffixUtil.ParseGlobalIndex(globalIndex, out SCEndlessAffixType type, out int localIndex);
                    // A cleared slot (-1) parses as Low, so this test skips it along with the
                    // Low type.
                    if (type != SCEndlessAffixType.Low)
                    {
                        chosenIndex = globalIndex;
                        break;
                    }
                }
                if (chosenIndex >= 0)
                {
                    // Clears every floor holding the same global index, so that slot reads as Low
                    // on the next pass and the same affix is not picked twice.
                    for (int floor = 0; floor < SCEndlessBHandler.nowFloor; floor++)
                    {
                        if (difData.floorAffixes[floor] == chosenIndex)
                        {
                            difData.floorAffixes[floor] = -1;
                        }
                    }
                    ASingleton<SCAffixController>.instance.RemoveAffix(chosenIndex, -1);
                    SCEAffixDomain domain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(chosenIndex);
                    if ((domain != null) && (domain.affix.loaded != null))
                    {
                        string tipStr = Ex.local(this.rUseDesc);
                        string affixDes = Ex.local(domain.GetDes());
                        tipStr = string.Format(tipStr, affixDes);
                        // Descriptions from several removals are joined with commas into one tip.
                        if (Ex.isNotNull(desStr))
                        {
                            desStr = desStr + ",";
                        }
                        desStr = desStr + tipStr;
                    }
                }
            }
            // Reports success only when at least one removed affix had a loaded description;
            // otherwise it shows the no-affix tip and onFinish gets false.
            if (Ex.isNotNull(desStr))
            {
                this.ShowUseTip(desStr, 2f);
                if (onFinish != null)
                {
                    onFinish(true);
                }
            }
            else
            {
                JalmeDex.Ex.showTip(Ex.local("sc_tip_noFindFixAffix"), new Color(), false, false, new Color());
                if (onFinish != null)
                {
                    onFinish(false);
                }
            }
        }
    }

    /// <summary>
    /// Grants random money and, when a floor holds an affix that is not High tier, also raises that
    /// affix one tier.
    /// </summary>
    public class SCRandomAddMoney : ASCShopItem
    {
        [SerializeField]
        private ValMinMax _randVal;

        public override void Use(Action<bool> onFinish)
        {
            SCEndlessDifModeEntity difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            // Wraps from a random floor like the removal item, but skips cleared (negative) slots
            // explicitly and takes the first affix that is not High.
            int startOffset = UnityEngine.Random.Range(0, SCEndlessBHandler.nowFloor);
            int index = -1;
            for (int i = 0; i < SCEndlessBHandler.nowFloor; i++)
            {
                int floor = (i + startOffset) % SCEndlessBHandler.nowFloor;
                int globalIndex = difData.floorAffixes[floor];
                if (globalIndex >= 0)
                {
                    SCAffixUtil.ParseGlobalIndex(globalIndex, out SCEndlessAffixType type, out int localIndex);
                    if (type != SCEndlessAffixType.High)
                    {
                        index = globalIndex;
                        break;
                    }
                }
            }
            var floorIndex = -1;
            if (index >= 0)
            {
                // floorIndex ends at the last floor that holds the chosen index, and that is where
                // the upgraded affix is created. This loop does not clear any slot.
                for (int j = 0; j < SCEndlessBHandler.nowFloor; j++)
                {
                    if (difData.floorAffixes[j] == index)
                        floorIndex = j;
                    
                }
                ASingleton<SCAffixController>.instance.RemoveAffix(index, 1);
                SCAffixUtil.ParseGlobalIndex(index, out var type, out var localIndex);
                // type + 1 moves one tier up. The new global index comes back in newGlobalIndex and
                // is then registered with the controller.
                SCEndlessDao.CreateAffixesToFloor(SCBattleManager.difficultyMode, floorIndex, type + 1, out var newGlobalIndex, 1);
                ASingleton<SCAffixController>.instance.AddAffix(newGlobalIndex);
                // Money is rolled from _randVal in both branches and added for the current
                // difficulty before the money display is refreshed.
                int moneyNum = this._randVal.RandValI;
                SCEndlessDao.AddMoney(SCBattleManager.difficultyMode, moneyNum);
                AComCanvas<SCEndlessBattleUI>.instance.RefreshMoney();
                
              
                var oldDomain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(index);
                var newDomain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(newGlobalIndex);
                // If either affix has no config entry, the tip falls back to a money-only text.
                if (newDomain == null || oldDomain == null)
                {
                    var str = string.Format(Ex.local("scItem_randAddMoney_afterUse3"), moneyNum);
                    ShowUseTip(str, 3f);
                    if (onFinish != null)
                        onFinish(true);

                    return;
                }

                string tipStr = Ex.local(this.rUseDesc);
                string newDes = Ex.local(newDomain.GetDes());
                string oldDes = Ex.local(oldDomain.GetDes());
                // The use text takes three arguments in this order: the money amount, the old
                // affix description and the new affix description.
                tipStr = string.Format(tipStr, moneyNum, oldDes, newDes);
                this.ShowUseTip(tipStr, 3f);
                if (onFinish != null)
                {
                    onFinish(true);
                }
            }
            else
            {
                int moneyNum = this._randVal.RandValI;
                SCEndlessDao.AddMoney(SCBattleManager.difficultyMode, moneyNum);
                AComCanvas<SCEndlessBattleUI>.instance.RefreshMoney();
                string str = string.Format(Ex.local("scItem_randAddMoney_afterUse3"), moneyNum);
                this.ShowUseTip(str, 3f);
                if (onFinish != null)
                {
                    onFinish(true);
                }
            }
        }
    }

    /// <summary>
    /// Either runs a random other shop item or applies a random buff or debuff from a pooled list.
    /// </summary>
    public class SCRandomOneItem : ASCShopItem
    {
        [SerializeField]
        private List<RefGameObject> _deBuffList;
        /// <summary>
        /// Built lazily on first use and then kept. It holds every shop item with a loaded prefab
        /// that is not itself an SCRandomOneItem, so a pick cannot land on this item type, plus the
        /// serialized debuff list.
        /// </summary>
        private List<RefGameObject> _randomList;

        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                // Unlike the plain buff item, this deletes any buff with the prefab's name before
                // adding the new one.
                role.delBuff(buffObj.name);
                return role.addBuff(buffObj, role, null, 0, 0f, true, false, 0, false, null, new object[0]);
            }
            string buffName = buffObj.name;
            string targetSkillName = "sc_skill_" + buffName;
            role.SetPassiveOrSPSkill(targetSkillName);
            return role.SetPassiveOrSPSkill(targetSkillName, buffName, null, 0, null);
        }

        public override bool IsAtiveNow(out float leftTimeP)
        {
            leftTimeP = 0f;
            ASingleton<SCAffixController>.instance.nowItemBuffs.TryGetValue(base.name, out MonoBehaviour itemBuff);
            if (itemBuff != null)
            {
                if (itemBuff is Game_RoleBuff)
                {
                    Game_RoleBuff buff = (Game_RoleBuff) itemBuff;
                    leftTimeP = buff.rTimeLeft / buff.rTime;
                    return true;
                }
                else if (itemBuff is Game_RoleSkill)
                {
                    leftTimeP = 0f;
                    return true;
                }
            }
            return false;
        }

        public override void Use(Action<bool> onFinish)
        {
            Game_Role rPlayer = Game_Level.rwInst.rPlayer;
            if ((rPlayer == null) || !rPlayer.rIsAlive)
            {
                if (onFinish != null)
                {
                    onFinish(false);
                }
            }
            else
            {
                if ((this._randomList == null) || (this._randomList.Count <= 0))
                {
                    this._randomList = new List<RefGameObject>();
                    foreach (SCShopItemDomain domain in SingletonConfig<SCEndlessConfig>.instance.shopSet.items)
                    {
                        if ((domain.item.loaded != null) && (domain.item.loaded.GetComponent<SCRandomOneItem>() == null))
                        {
                            this._randomList.Add(domain.item);
                        }
                    }
                    this._randomList.AddRange(this._deBuffList);
                }
                RefGameObject randomRef = this._randomList.randGet<RefGameObject>(null);
                ASCShopItem shopItem = randomRef.loaded.GetComponent<ASCShopItem>();
                if (shopItem)
                {
                    // A picked shop item runs its own Use and receives onFinish, so that item's
                    // result is the one reported.
                    shopItem.Use(onFinish);
                }
                else if (randomRef.loaded == null)
                {
                    Debug.LogError("未关联buff:" + base.name);
                    if (onFinish != null)
                    {
                        onFinish(false);
                    }
                }
                else
                {
                    MonoBehaviour buff = this.AddSkillOrBuff(rPlayer, randomRef.loaded);
                    if (buff != null)
                    {
                        // The buff is recorded under this item's name, so IsAtiveNow reports on
                        // the random item and not on the prefab it picked.
                        ASingleton<SCAffixController>.instance.nowItemBuffs[base.name] = buff;
                        ASingleton<SCAffixController>.instance.nowUseItems.Add(this);
                    }
                    // When a buff was applied, the use text is replaced with the buff's own
                    // description, and the tip shows that text.
                    if (buff is Game_RoleBuff roleBuff)
                    {
                        setUseDesc(Ex.local(roleBuff.rDesc));
                    }
                    this.ShowUseTip(Ex.local(this.rUseDesc), 3f);
                    if (onFinish != null)
                    {
                        onFinish(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets the player pick one floor affix and swaps it for an affix one tier lower.
    /// </summary>
    public class SCReduceAffixQuaSItem : ASCShopItem
    {
        public override void Use(Action<bool> onFinish)
        {
            SCEndlessDifModeEntity difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            string desStr = Ex.local("sc_floorAffix_selOneReduce");
            // Use returns at once. The selection canvas calls back later with the chosen global
            // index, and a negative index means nothing was chosen, which reports false.
            AComCanvas<SCEFloorAffixCanvas>.instance.ShowSelectOne(desStr, delegate (int selIndex) {
                int globalIndex = selIndex;
                int index = -1;
                // Sets play back to the near-stopped 0.0001 scale as soon as a choice arrives.
                Game_ExFunc.timeScaleSet(0.0001f);
                if (globalIndex >= 0)
                {
                    for (int i = 0; i < SCEndlessBHandler.nowFloor; i++)
                    {
                        // Clears every floor holding the chosen index; index ends at the last such
                        // floor, where the lower-tier affix is created.
                        if (difData.floorAffixes[i] == globalIndex)
                        {
                            difData.floorAffixes[i] = -1;
                            index = i;
                        }
                    }
                    ASingleton<SCAffixController>.instance.RemoveAffix(globalIndex, 1);
                    SCAffixUtil.ParseGlobalIndex(globalIndex, out SCEndlessAffixType type, out int localIndex);
                    SCEndlessDao.CreateAffixesToFloor(SCBattleManager.difficultyMode, index, type - 1, out int newGlobalIndex,-1);
                    ASingleton<SCAffixController>.instance.AddAffix(newGlobalIndex);
                    SCEAffixDomain oldDomain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(globalIndex);
                    SCEAffixDomain newDomain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(newGlobalIndex);
                    string tipStr = Ex.local(this.rUseDesc);
                    string oldDes = "";
                    string newDes = "";
                    if ((oldDomain != null) && (oldDomain.affix.loaded != null))
                    {
                        oldDes = Ex.local(oldDomain.GetDes());
                    }
                    if ((newDomain != null) && (newDomain.affix.loaded != null))
                    {
                        newDes = Ex.local(newDomain.GetDes());
                    }
                    // When the new affix has no loaded description, a separate text naming only
                    // the old affix is used.
                    if (Ex.isNotNull(newDes))
                    {
                        tipStr = string.Format(tipStr, oldDes, newDes);
                    }
                    else
                    {
                        tipStr = string.Format(Ex.local("scItem_reduceAffixQua_afterUse2"), oldDes);
                    }
                    this.ShowUseTip(tipStr, 2f);
                    if (onFinish != null)
                    {
                        onFinish(true);
                    }
                    // Sends an analytics event with the difficulty, this item's name and the
                    // removed affix's resource name.
                    Game_ExFunc.sendGa("SeasonRace", new string[] { "seasonEndless", ((int)SCBattleManager.difficultyMode).ToString(), base.name, oldDomain.affix.rResName });
                }
                else if (onFinish != null)
                {
                    onFinish(false);
                }
                
            }, false, true, true);
            
        }
    }

    /// <summary>
    /// Works like the reduce item but removes the chosen affix from every floor and adds no
    /// replacement.
    /// </summary>
    public class SCSelectDelMidOrHighAffixSItem : ASCShopItem
    {
        public override void Use(Action<bool> onFinish)
        {
            // startOffset is computed but never read.
            int startOffset = UnityEngine.Random.Range(0, SCEndlessBHandler.nowFloor);
            SCEndlessDifModeEntity difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            string desStr = Ex.local("sc_floorAffix_selOneDel");
            AComCanvas<SCEFloorAffixCanvas>.instance.ShowSelectOne(desStr, delegate (int selIndex) {
                int globalIndex = selIndex;
                Game_ExFunc.timeScaleSet(0.0001f);
                if (globalIndex >= 0)
                {
                    for (int i = 0; i < SCEndlessBHandler.nowFloor; i++)
                    {
                        if (difData.floorAffixes[i] == globalIndex)
                        {
                            difData.floorAffixes[i] = -1;
                        }
                    }
                    ASingleton<SCAffixController>.instance.RemoveAffix(globalIndex, -1);
                    SCEAffixDomain domain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(globalIndex);
                    if ((domain != null) && (domain.affix.loaded != null))
                    {
                        string tipStr = Ex.local(this.rUseDesc);
                        string affixDes = Ex.local(domain.GetDes());
                        tipStr = string.Format(tipStr, affixDes);
                        // The tip appears only when the affix has a loaded description, while
                        // onFinish reports true either way.
                        this.ShowUseTip(tipStr, 2f);
                    }
                    
                    if (onFinish != null)
                    {
                        onFinish(true);
                    }
                    Game_ExFunc.sendGa("SeasonRace", new string[] { "seasonEndless", ((int)SCBattleManager.difficultyMode).ToString(), base.name, domain.affix.rResName });
                }
                else if (onFinish != null)
                {
                    onFinish(false);
                }
                
            }, false, true, true);
        }
    }

    /// <summary>
    /// Reveals every registered hidden trap, skipping null entries, and sets showHideTrap on the
    /// controller.
    /// </summary>
    public class SCShowHideTrapSItem : ASCShopItem
    {
        public override void Use(Action<bool> onFinish)
        {
            foreach (SCHideTrap trap in ASingleton<SCAffixController>.instance.hideTraps)
            {
                if (trap != null)
                {
                    trap.ShowTrap(true);
                }
            }
            ASingleton<SCAffixController>.instance.showHideTrap = true;
            this.ShowUseTip();
            if (onFinish != null)
            {
                onFinish(true);
            }
        }
    }

    public class SCViewNextFloorAffixSItem : ASCShopItem
    {
        [Header("查看后面楼层词缀的数量")]
        public int nextFloorCount = 5;

        public override void Use(Action<bool> onFinish)
        {
            // The base Use runs first and receives onFinish; this override reports no result of
            // its own.
            base.Use(onFinish);
            int nowFloor = SCEndlessBHandler.nowFloor;
            // Generates affixes through floor nowFloor + nextFloorCount; for example, floor 4 with
            // the default 5 reaches floor 9.
            SCEndlessDao.CreateAffixesToFloor(SCBattleManager.difficultyMode, nowFloor + this.nextFloorCount);
            this.ShowUseTip();
            // The callback passed to the floor info canvas sets the time scale back to 0.0001 when
            // the canvas calls it.
            AComCanvas<SCEFloorInfoCanvas>.instance.Show(Game_Level.rwInst.rData, delegate {
                Game_ExFunc.timeScaleSet(0.0001f);
            });
        }
    }
}
