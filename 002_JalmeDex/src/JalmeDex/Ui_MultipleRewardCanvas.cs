/*
 * Grants the rewards saved for the endless-multiple award, builds one row per reward, and shows
 * the rows after an opening animation. onInit runs Init first, so every reward is added to the
 * save and the stored award is cleared and saved before anything is shown. The animation's "bao"
 * event spawns the box-open effect. The animation's completion starts coShow, which reveals the
 * rows one by one and then shows the OK button. The OK button runs _onClose and destroys the
 * canvas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine;
using Spine.Unity;
using UnityEngine;
using CommonCode;
using Season;
using Season1;
using Season2;
using Season3;
using Season6;
using SBox;

namespace JalmeDex
{
    public class Ui_MultipleRewardCanvas : Ui_Generic
    {
        /// <summary>
        /// Skeleton that plays the box-opening animation; it is initialised on demand when it has
        /// no state yet.
        /// </summary>
        [SerializeField]
        private SkeletonAnimation _ani;
        [SerializeField]
        private GameObject _rewardPanel;
        /// <summary>
        /// Template row, kept hidden; every displayed row is a copy placed under the same parent.
        /// </summary>
        [SerializeField]
        private Ui_MultipleRewardCanvas_item _item;
        /// <summary>
        /// Rows created so far, filled in order by index during Init and revealed in the same order
        /// by coShow.
        /// </summary>
        private List<Ui_MultipleRewardCanvas_item> _itemList = new List<Ui_MultipleRewardCanvas_item>();
        [SerializeField]
        private GameObject _btnOk;
        [SerializeField]
        private RefGameObject _fxClockBomb;
        [SerializeField]
        private RefGameObject _boxOpenEffect;
        /// <summary>
        /// Called when the player presses OK, before the canvas is destroyed.
        /// </summary>
        public Action _onClose;

        protected override void onInit()
        {
            base.onInit();
            if (_ani.state == null)
            {
                _ani.Initialize(true);
            }

            // Rewards are granted here, before the panel, template and button are hidden and
            // before the animation starts.
            Init();
            _rewardPanel.gameObject.SetActive(false);
            _item.gameObject.SetActive(false);
            _btnOk.gameObject.SetActive(false);
            var trackEntry = _ani.state.SetAnimation(0, "rc_bao", false);
            // When the opening animation ends, the skeleton is hidden and the rows start to
            // appear.
            trackEntry.Complete+= delegate
            {
                _ani.gameObject.SetActive(false);
                StartCoroutine(coShow());
            };
            trackEntry.Event += (trackEnter, e) =>
            {
                if (e.Data.Name == "bao")
                {
                    GameObject.Instantiate(_boxOpenEffect.loaded, transform);
                }
            };
            
        }

        /// <summary>
        /// Goes through the award types in enum declaration order and skips types with no stored
        /// data. Each type's entries are a key and an integer count. For each entry, the reward is
        /// added to the save and a row is filled at the next index, reusing a row or copying the
        /// template. At the end the award count and stored award are cleared and saved, so each
        /// stored award is granted only once.
        /// </summary>
        public void Init() {
            var data = Game_SaveLoad.GetEndlessMultipleAward();
            int index = 0;
            foreach (var type in Enum.GetNames(typeof(Game_SaveLoad.eEndlessMultipleAwardType))) {
                if (!data.ContainsKey(type))
                    continue;
                var t = Ex.toEnum<Game_SaveLoad.eEndlessMultipleAwardType>(type);
                foreach (DictionaryEntry kv in Game_SaveLoad.GetEndlessMultipleAward(t)) {
                    switch (t) {
                        // Here the key is a level written as text and the value is how many ghosts
                        // of that level to create. Each ghost gets its own row with count 1.
                        case Game_SaveLoad.eEndlessMultipleAwardType.s2Ghost: {
                            int lv = int.Parse((string)kv.Key);
                            for (int i = 0; i < (int)kv.Value; i++) {
                                int bagSize = FreeListDao.GetFreeMemberBagSize();
                                // When the member bag is full, the break leaves only this level's
                                // loop, and the remaining ghosts of this level are not created.
                                // Because the award is cleared at the end, they are not kept for
                                // later.
                                if (Season2Data.Data.freeMembers.Count >= bagSize)
                                {
                                    break;
                                }
                                if (_itemList.Count <= index)
                                {
                                    var newItem = GameObject.Instantiate(_item, _item.transform.parent);
                                    _itemList.Add(newItem);
                                }

                                // Level 6 creates a special hero, and any other level creates a
                                // common hero of that level.
                                if (lv == 6) {
                                    var hero = CavalierUtil.CreateSpecail(true);
                                    FreeListDao.AddNewMember(hero);

                                    _itemList[index].Init(t, ((string)kv.Key), 1, hero);
                                    _itemList[index].gameObject.SetActive(true);
                                    index++;
                                }
                                else {
                                    var hero = CavalierUtil.CreateCommon(lv, true);
                                    FreeListDao.AddNewMember(hero);

                                    _itemList[index].Init(t, ((string)kv.Key), 1, hero);
                                    _itemList[index].gameObject.SetActive(true);
                                    index++;
                                }
                            }

                            break;
                        }
                        // Every non-ghost type adds its reward first and then gets one row showing
                        // the key and the full count.
                        default: {
                            if (Game_SaveLoad.eEndlessMultipleAwardType.item == t) {
                                Game_SaveLoad.addItem(((string)kv.Key), (int)kv.Value, true, false, ItemGroup.None);
                            }
                            else if (Game_SaveLoad.eEndlessMultipleAwardType.currency == t) {
                                // Currency keys are compared with the currency enum names. A key
                                // that matches none of them adds nothing but still gets a row.
                                if (((string)kv.Key) == Game_SaveLoad.eEndlessMultipleCurrencyType.gold.ToString())
                                    Game_SaveLoad.rwGold += (int)kv.Value;
                                else if (((string)kv.Key) == Game_SaveLoad.eEndlessMultipleCurrencyType.gem.ToString())
                                    Game_SaveLoad.rwGem += (int)kv.Value;
                                else if (((string)kv.Key) == Game_SaveLoad.eEndlessMultipleCurrencyType.coin.ToString())
                                    Game_SaveLoad.rwCoin += (int)kv.Value;
                            }
                            else if (Game_SaveLoad.eEndlessMultipleAwardType.dungeonShard == t) {
                                Game_SaveLoad.addDungeonShard(((string)kv.Key), (int)kv.Value);
                            }
                            else if (Game_SaveLoad.eEndlessMultipleAwardType.s3Ticket == t) {
                                // The boss config is looked up before the plain ticket key is
                                // checked. The plain key "s3_ticket" adds normal tickets. A hidden
                                // boss below layer 3 adds hidden-boss tickets under its key, and
                                // any other boss adds boss tickets.
                                var cfg = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel((string)kv.Key);
                                if ((string)kv.Key == "s3_ticket") {
                                    Season3Dao.AddTicket((int)kv.Value);
                                }
                                else if (cfg._isHideBoss && cfg._layer < 3) {
                                    Season3Dao.AddHideBossBattleTicket((string)kv.Key, (int)kv.Value);
                                }
                                else {
                                    Season3Dao.AddBossTicketCount((string)kv.Key, (int)kv.Value);
                                }
                            }
                            else if (Game_SaveLoad.eEndlessMultipleAwardType.s1Mat == t) {
                                // Season-one materials are added only when the key has item data.
                                // The row is added either way.
                                if (Vals_Season.Inst.getS1ItemData((string)kv.Key) != null) {
                                    SeasonDataOp.addItem((string)kv.Key, (int)kv.Value, needSave: true);
                                }
                            }
                            else if (Game_SaveLoad.eEndlessMultipleAwardType.s6Ore == t) {
                                // Ore keys are matched against the box reward names and mapped to
                                // the matching ore type. A key that matches none adds nothing.
                                if (((string)kv.Key) == SBoxRewardType.Ore1.ToString()) {
                                    S6Dao.AddOre(S6OreType.Ore1, (int)kv.Value);
                                }
                                else if (((string)kv.Key) == SBoxRewardType.Ore2.ToString()) {
                                    S6Dao.AddOre(S6OreType.Ore2, (int)kv.Value);
                                }
                                else if (((string)kv.Key) == SBoxRewardType.Ore3.ToString()) {
                                    S6Dao.AddOre(S6OreType.Ore3, (int)kv.Value);
                                }
                                else if (((string)kv.Key) == SBoxRewardType.Ore4.ToString()) {
                                    S6Dao.AddOre(S6OreType.Ore4, (int)kv.Value);
                                }
                            }

                            if (_itemList.Count <= index)
                            {
                                var newItem = GameObject.Instantiate(_item, _item.transform.parent);
                                _itemList.Add(newItem);
                            }
                            _itemList[index].Init(t, (string)kv.Key, (int)kv.Value);
                            _itemList[index].gameObject.SetActive(true);
                            index++;
                            break;
                        }
                    }
                }
            }
            Game_SaveLoad.rwEndlessMultipleNum = 0;
            Game_SaveLoad.ClearEndlessMultipleAward();
            Game_SaveLoad.save();
        }

        /// <summary>
        /// Uses real-time waits, so the reveal runs even when time scale is paused.
        /// </summary>
        IEnumerator coShow() {
            _rewardPanel.gameObject.SetActive(true);
            int index = 0;
            foreach (var pfb in _itemList) {
                pfb.Show();
                yield return new WaitForSecondsRealtime(0.05f);
                // With long lists, the OK button appears after the fifteenth row, so the player
                // does not have to wait for the rest. The later call covers shorter lists.
                if (++index >= 15)
                {
                    _btnOk.gameObject.SetActive(true);
                }
            }
            _btnOk.gameObject.SetActive(true);
        }

        public void ui_btnOk() {
            _onClose?.Invoke();
            gameObject.safeDestory();
        }
    }
}
