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
    /// Timed shop item that raises the money drop rate for a fixed span of game time and then
    /// resets it to zero.
    /// </summary>
    public class SCMoneyDropAddSItem : ASCShopItem
    {
        public float dropAddRate = 0.1f;
        public float duration = 120f;
        private float _timeLeft;
        private IEnumerator _coTime;

        /// <summary>
        /// Counts elapsed game time rather than real time, so pausing or slowing the game stretches
        /// the buff; when it ends the rate is set to 0, not restored to any earlier value.
        /// </summary>
        private IEnumerator coTime()
        {
            this._timeLeft = 0f;
            while (this._timeLeft < this.duration)
            {
                yield return null;
                this._timeLeft += Glb.rGameDTime;
            }
            ASingleton<SCAffixController>.instance.moneyDropAddRate = 0f;
            this._coTime = null;
        }

        /// <summary>
        /// Reports the remaining fraction, from 1 down to 0, only while this item is registered in
        /// nowUseItems and its timer has not run out. With duration 120 and 30 seconds elapsed,
        /// leftTimeP is 0.75.
        /// </summary>
        public override bool IsAtiveNow(out float leftTimeP)
        {
            leftTimeP = 0f;
            if (ASingleton<SCAffixController>.instance.nowUseItems.Contains(this) && (this._timeLeft < this.duration))
            {
                leftTimeP = 1f - (this._timeLeft / this.duration);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Using the item again while active restarts the full duration instead of stacking the
        /// rate, because the old coroutine is stopped before a new one starts.
        /// </summary>
        public override void Use(Action<bool> onFinish)
        {
            // The contains check keeps nowUseItems free of duplicates when the item is re-used.
            if (!ASingleton<SCAffixController>.instance.nowUseItems.Contains(this))
            {
                ASingleton<SCAffixController>.instance.nowUseItems.Add(this);
            }
            ASingleton<SCAffixController>.instance.moneyDropAddRate = this.dropAddRate;
            ShowUseTip();
            // The callback fires before the timer starts, so listeners see success even though the
            // buff runs on afterwards.
            onFinish?.Invoke(true);
            if (this._coTime != null)
            {
                Glb.endCo(this._coTime);
            }
            Glb.startCo(this._coTime = this.coTime());
        }
    }

    /// <summary>
    /// Applies a configured buff or skill to the player and records it under this item's name so
    /// its remaining time can be shown.
    /// </summary>
    public class SCPlayerBuffSItem : ASCShopItem
    {
        public RefGameObject buffRef;

        /// <summary>
        /// A prefab carrying Game_RoleBuff is added as a buff; any other prefab is treated as a
        /// skill named "sc_skill_" plus the prefab name. The one-argument SetPassiveOrSPSkill call
        /// runs before the full one.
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

        /// <summary>
        /// Buffs report their remaining time fraction, and skills report 0 while still counting as
        /// active. Lookup is by this item's name, so items sharing a name share one entry.
        /// </summary>
        public override bool IsAtiveNow(out float leftTimeP)
        {
            leftTimeP = 0f;
            ASingleton<SCAffixController>.instance.nowItemBuffs.TryGetValue(base.name, out MonoBehaviour obj2);
            if (obj2 != null)
            {
                if (obj2 is Game_RoleBuff)
                {
                    Game_RoleBuff buff = (Game_RoleBuff) obj2;
                    leftTimeP = buff.rTimeLeft / buff.rTime;
                    return true;
                }
                else if (obj2 is Game_RoleSkill)
                {
                    leftTimeP = 0f;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fails without side effects when the player is missing or dead, or when no buff is
        /// linked.
        /// </summary>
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
                MonoBehaviour buff = this.AddSkillOrBuff(rPlayer, this.buffRef.loaded);
                // When the buff cannot be applied, the use still counts as a success and the tip
                // is still shown, but nothing is recorded.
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
    /// Removes delNum randomly chosen non-Low affixes from the floors reached so far, clearing
    /// every floor that holds the same affix.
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
                // A random start offset plus a wrapping scan picks the first matching floor from a
                // random point. With nowFloor 5 and offset 3, floors are scanned in the order
                // 3,4,0,1,2. When nowFloor is 0, Range returns 0 and the loop does not run.
                int num2 = UnityEngine.Random.Range(0, SCEndlessBHandler.nowFloor);
                SCEndlessDifModeEntity difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
                int num3 = -1;
                for (int num4 = 0; num4 < SCEndlessBHandler.nowFloor; num4++)
                {
                    int index = (num4 + num2) % SCEndlessBHandler.nowFloor;
                    int num6 = difData.floorAffixes[index];
                    SCAffixUtil.ParseGlobalIndex(num6, out SCEndlessAffixType type, out int num8);
                    // A cleared slot (-1) parses as Low, so this test skips it along with the
                    // Low type.
                    if (type != SCEndlessAffixType.Low)
                    {
                        num3 = num6;
                        break;
                    }
                }
                if (num3 >= 0)
                {
                    // Every floor holding the chosen global index is set to -1, so one removal can
                    // empty several floors.
                    for (int num9 = 0; num9 < SCEndlessBHandler.nowFloor; num9++)
                    {
                        if (difData.floorAffixes[num9] == num3)
                        {
                            difData.floorAffixes[num9] = -1;
                        }
                    }
                    ASingleton<SCAffixController>.instance.RemoveAffix(num3, -1);
                    SCEAffixDomain domain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(num3);
                    if ((domain != null) && (domain.affix.loaded != null))
                    {
                        string str2 = Ex.local(this.rUseDesc);
                        string str3 = Ex.local(domain.GetDes());
                        str2 = string.Format(str2, str3);
                        // Descriptions of several removals are joined with commas into a single
                        // tip.
                        if (Ex.isNotNull(desStr))
                        {
                            desStr = desStr + ",";
                        }
                        desStr = desStr + str2;
                    }
                }
            }
            // The item reports failure, and shows the no-affix tip, only when no description was
            // produced, which includes removals whose domain could not be found.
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
    /// Grants random money and, when possible, replaces one non-High floor affix with a new affix
    /// one tier higher on the same floor.
    /// </summary>
    public class SCRandomAddMoney : ASCShopItem
    {
        [SerializeField]
        private ValMinMax _randVal;

        public override void Use(Action<bool> onFinish)
        {
            SCEndlessDifModeEntity difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            int num = UnityEngine.Random.Range(0, SCEndlessBHandler.nowFloor);
            int index = -1;
            for (int i = 0; i < SCEndlessBHandler.nowFloor; i++)
            {
                int num3 = (i + num) % SCEndlessBHandler.nowFloor;
                int num4 = difData.floorAffixes[num3];
                // Negative entries mark cleared floors and are skipped.
                if (num4 >= 0)
                {
                    SCAffixUtil.ParseGlobalIndex(num4, out SCEndlessAffixType type, out int num6);
                    if (type != SCEndlessAffixType.High)
                    {
                        index = num4;
                        break;
                    }
                }
            }
            var floorIndex = -1;
            if (index >= 0)
            {
                // No break, so when the affix appears on several floors, the last matching floor
                // is the one that receives the replacement.
                for (int j = 0; j < SCEndlessBHandler.nowFloor; j++)
                {
                    if (difData.floorAffixes[j] == index)
                        floorIndex = j;
                    
                }
                ASingleton<SCAffixController>.instance.RemoveAffix(index, 1);
                SCAffixUtil.ParseGlobalIndex(index, out var type, out var num8);
                // type + 1 moves one tier up. The new global index comes back in num9 and is then
                // registered with the controller.
                SCEndlessDao.CreateAffixesToFloor(SCBattleManager.difficultyMode, floorIndex, type + 1, out var num9, 1);
                ASingleton<SCAffixController>.instance.AddAffix(num9);
                int moneyNum = this._randVal.RandValI;
                SCEndlessDao.AddMoney(SCBattleManager.difficultyMode, moneyNum);
                AComCanvas<SCEndlessBattleUI>.instance.RefreshMoney();
                
              
                var domain2 = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(index);
                var domain1 = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(num9);
                // When either affix description is missing, only the money tip is shown. The swap
                // itself has already been applied.
                if (domain1 == null || domain2 == null)
                {
                    var str = string.Format(Ex.local("scItem_randAddMoney_afterUse3"), moneyNum);
                    ShowUseTip(str, 3f);
                    if (onFinish != null)
                        onFinish(true);

                    return;
                }

                string str1 = Ex.local(this.rUseDesc);
                string d1 = Ex.local(domain1.GetDes());
                string d2 = Ex.local(domain2.GetDes());
                // The use text expects format slots in this order: money, old affix, new affix.
                str1 = string.Format(str1, moneyNum, d2, d1);
                this.ShowUseTip(str1, 3f);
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
    /// Uses a random shop item (other than this type) or a configured debuff. The candidate pool is
    /// built once and reused afterwards.
    /// </summary>
    public class SCRandomOneItem : ASCShopItem
    {
        [SerializeField]
        private List<RefGameObject> _deBuffList;
        private List<RefGameObject> _randomList;

        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                // The existing buff of the same name is removed first, so a re-roll replaces it
                // instead of stacking.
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
            ASingleton<SCAffixController>.instance.nowItemBuffs.TryGetValue(base.name, out MonoBehaviour obj2);
            if (obj2 != null)
            {
                if (obj2 is Game_RoleBuff)
                {
                    Game_RoleBuff buff = (Game_RoleBuff) obj2;
                    leftTimeP = buff.rTimeLeft / buff.rTime;
                    return true;
                }
                else if (obj2 is Game_RoleSkill)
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
                        // Other SCRandomOneItem entries are left out so the pick cannot recurse
                        // into itself.
                        if ((domain.item.loaded != null) && (domain.item.loaded.GetComponent<SCRandomOneItem>() == null))
                        {
                            this._randomList.Add(domain.item);
                        }
                    }
                    this._randomList.AddRange(this._deBuffList);
                }
                // .loaded is read before the null check below, so the null branch is reached only
                // when loaded is a destroyed Unity object rather than a true null.
                RefGameObject obj2 = this._randomList.randGet<RefGameObject>(null);
                ASCShopItem component = obj2.loaded.GetComponent<ASCShopItem>();
                if (component)
                {
                    component.Use(onFinish);
                }
                else if (obj2.loaded == null)
                {
                    Debug.LogError("未关联buff:" + base.name);
                    if (onFinish != null)
                    {
                        onFinish(false);
                    }
                }
                else
                {
                    MonoBehaviour buff = this.AddSkillOrBuff(rPlayer, obj2.loaded);
                    if (buff != null)
                    {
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
    /// The player picks a floor affix, and it is replaced with a new affix one tier lower on the
    /// same floor.
    /// </summary>
    public class SCReduceAffixQuaSItem : ASCShopItem
    {
        public override void Use(Action<bool> onFinish)
        {
            SCEndlessDifModeEntity difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            string desStr = Ex.local("sc_floorAffix_selOneReduce");
            // The result comes through the selection callback. A negative selIndex means cancel
            // and reports failure.
            AComCanvas<SCEFloorAffixCanvas>.instance.ShowSelectOne(desStr, delegate (int selIndex) {
                int num = selIndex;
                int index = -1;
                // The near-zero time scale is set again after the selection closes, so the game
                // stays paused.
                Game_ExFunc.timeScaleSet(0.0001f);
                if (num >= 0)
                {
                    // When the affix appears on several floors, all of them are cleared, and index
                    // ends up as the last one, which receives the replacement.
                    for (int i = 0; i < SCEndlessBHandler.nowFloor; i++)
                    {
                        if (difData.floorAffixes[i] == num)
                        {
                            difData.floorAffixes[i] = -1;
                            index = i;
                        }
                    }
                    ASingleton<SCAffixController>.instance.RemoveAffix(num, 1);
                    SCAffixUtil.ParseGlobalIndex(num, out SCEndlessAffixType type, out int num4);
                    SCEndlessDao.CreateAffixesToFloor(SCBattleManager.difficultyMode, index, type - 1, out int num5,-1);
                    ASingleton<SCAffixController>.instance.AddAffix(num5);
                    SCEAffixDomain domain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(num);
                    SCEAffixDomain domain2 = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(num5);
                    string str2 = Ex.local(this.rUseDesc);
                    string str3 = "";
                    string str4 = "";
                    if ((domain != null) && (domain.affix.loaded != null))
                    {
                        str3 = Ex.local(domain.GetDes());
                    }
                    if ((domain2 != null) && (domain2.affix.loaded != null))
                    {
                        str4 = Ex.local(domain2.GetDes());
                    }
                    // When the lower-tier affix has no description, a fallback text naming only
                    // the removed affix is used.
                    if (Ex.isNotNull(str4))
                    {
                        str2 = string.Format(str2, str3, str4);
                    }
                    else
                    {
                        str2 = string.Format(Ex.local("scItem_reduceAffixQua_afterUse2"), str3);
                    }
                    this.ShowUseTip(str2, 2f);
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
    /// The player picks one floor affix, and it is removed from every floor that holds it.
    /// </summary>
    public class SCSelectDelMidOrHighAffixSItem : ASCShopItem
    {
        public override void Use(Action<bool> onFinish)
        {
            // num2 is computed but never read.
            int num2 = UnityEngine.Random.Range(0, SCEndlessBHandler.nowFloor);
            SCEndlessDifModeEntity difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            string desStr = Ex.local("sc_floorAffix_selOneDel");
            AComCanvas<SCEFloorAffixCanvas>.instance.ShowSelectOne(desStr, delegate (int selIndex) {
                int num = selIndex;
                Game_ExFunc.timeScaleSet(0.0001f);
                if (num >= 0)
                {
                    for (int i = 0; i < SCEndlessBHandler.nowFloor; i++)
                    {
                        if (difData.floorAffixes[i] == num)
                        {
                            difData.floorAffixes[i] = -1;
                        }
                    }
                    ASingleton<SCAffixController>.instance.RemoveAffix(num, -1);
                    SCEAffixDomain domain = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(num);
                    if ((domain != null) && (domain.affix.loaded != null))
                    {
                        string str2 = Ex.local(this.rUseDesc);
                        string str3 = Ex.local(domain.GetDes());
                        str2 = string.Format(str2, str3);
                        // No tip appears when the affix domain cannot be found, though the use
                        // still reports success.
                        this.ShowUseTip(str2, 2f);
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
    /// Reveals hidden traps that already exist and sets a flag on the controller that other code
    /// can read.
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

    /// <summary>
    /// Generates affixes for the next nextFloorCount floors, then opens the floor info view. When
    /// that view is closed, the game is paused again.
    /// </summary>
    public class SCViewNextFloorAffixSItem : ASCShopItem
    {
        [Header("查看后面楼层词缀的数量")]
        public int nextFloorCount = 5;

        public override void Use(Action<bool> onFinish)
        {
            base.Use(onFinish);
            int nowFloor = SCEndlessBHandler.nowFloor;
            SCEndlessDao.CreateAffixesToFloor(SCBattleManager.difficultyMode, nowFloor + this.nextFloorCount);
            this.ShowUseTip();
            AComCanvas<SCEFloorInfoCanvas>.instance.Show(Game_Level.rwInst.rData, delegate {
                Game_ExFunc.timeScaleSet(0.0001f);
            });
        }
    }
}
