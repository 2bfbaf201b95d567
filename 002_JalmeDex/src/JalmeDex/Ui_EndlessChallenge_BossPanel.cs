/*
 * Detail popup for one boss level, opened through Show. It repeats the node's portrait, name and
 * card-row logic, adds an owned/needed counter, and colors the Go button by unlock state. It then
 * builds the exclusive-drop list with full item previews: equipment is generated at the level's
 * configured quality and item level with random properties and suit stripped, runes are generated
 * at the level's item level, and other items are referenced by object name. BtnGo rechecks the
 * record level and the card count before asking the parent screen to start the fight. A tapped
 * drop cell is remembered so that OnDisable can destroy it when the panel closes.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_EndlessChallenge_BossPanel : MonoBehaviour {
        [SerializeField] private Ui_EndlessChallenge _root;
        [SerializeField] private Image _icon;
        [SerializeField] private Text _textBossName;       
        [SerializeField] private Ui_SeasonRaceView_DataItem _item;
        [SerializeField] private Image _cardItem;
        [SerializeField] private Image _btnGo;
        [SerializeField] private Text _textGo;
        [SerializeField] private Text _textCount;


        /// <summary>
        /// Index 0 is used when unlocked and index 1 when locked, so this array and textGoColor
        /// each need two entries.
        /// </summary>
        [SerializeField] private Color[] _btnGoColor;
        [SerializeField] private Color[] textGoColor;
        [SerializeField] private Color _cardGrayColor;
        [SerializeField] private BossNodeSprite[] _bossSpriteData;

        private int _bossLevel;
        private List<Image> _cardList = new List<Image>();
        private List<Ui_SeasonRaceView_DataItem> _exclusiveList = new List<Ui_SeasonRaceView_DataItem>();

        /// <summary>
        /// Last cell reported through ItemClickOnBack; destroyed in OnDisable so it does not
        /// outlive the panel.
        /// </summary>
        private Game_Cell _curPopItem;

        private void OnDisable() {
            if(_curPopItem) {
                Ex_GameObject.safeDestory(_curPopItem.gameObject);
            }
        }
        public void Show(int bossLevel) {
            _bossLevel = bossLevel;
            var findBossData = _bossSpriteData.find(val => val._level == bossLevel);
            if(findBossData == null) {
                Debug.LogError("boss图标未找到！");
            } else {
                var spt = findBossData._icon;
                _icon.sprite = spt;
            }
            var role = Vals.Inst._levels_endLessBoss.getBossLevel(bossLevel)._levelData._rBoss.randChoose().
                _monRef.loaded.GetComponent<Game_Role>();
            _textBossName.textSetLocal(role.rGameName);

            Sprite cardIcon = Vals.Inst._levels_endLessBoss.getIcon(bossLevel);
            int needCard = Vals.Inst._levels_endLessBoss.getNeeds(bossLevel);
            int maxCard = Game_SaveLoad.getEndlessBossCardNum(bossLevel);
            // Same gray-slot count as the boss node. Example: needs 4 and owns 1 gives 3 gray
            // slots followed by 1 white one.
            int cardCount = (needCard - maxCard).max(0);
            // Same unlock rule as the boss node: the record level has reached this boss and the
            // owned cards cover the requirement.
            bool isUnlock = Game_SaveLoad.rwEndlessRecordLevel >= bossLevel;
            isUnlock = isUnlock && maxCard >= needCard;
            _btnGo.color = isUnlock ? _btnGoColor[0] : _btnGoColor[1];
            _textGo.color = isUnlock ? textGoColor[0] : textGoColor[1];

            // Hide the template and all pooled slots before re-showing only the first needCard
            // slots.
            _cardItem.gameObject.SetActive(false);
            foreach(var item in _cardList) {
                item.gameObject.SetActive(false);
            }            
            for(int i = 0; i < needCard; i++) {
                if(i >= _cardList.Count) {
                    var addObj = Instantiate(_cardItem, _cardItem.transform.parent);
                    _cardList.Add(addObj);
                }                
                _cardList[i].gameObject.SetActive(true);
                _cardList[i].sprite = cardIcon;                
                if(cardCount > 0) {
                    _cardList[i].color = _cardGrayColor;
                    cardCount--;
                } else {
                    _cardList[i].color = Color.white;
                }
            }

            // The owned count is capped at the requirement, so owning 7 of 5 shows "5/5" while
            // owning 2 of 5 shows "2/5".
            _textCount.textSet(string.Format("{0}/{1}",maxCard.min(needCard),needCard));

            // This call also makes the panel itself visible.
            RefreshExclusiveList(bossLevel);
        }

        /// <summary>
        /// Hides every pooled drop cell, then fills one per non-null loot entry, cloning _item when
        /// the pool is short. A null loot array returns early with every cell hidden.
        /// </summary>
        public void RefreshExclusiveList(int bossLevel) {
            _item.gameObject.SetActive(false);
            // Activating the panel here is what makes Show open it.
            gameObject.SetActive(true);            
            foreach(var item in _exclusiveList) {
                item.gameObject.SetActive(false);
            }
            var drop = Vals.Inst._levels_endLessBoss.getExclusiveDrop(bossLevel);
            if(drop.isNotNull()) {
                var dropArr = Vals.Inst.GetLootItem(drop);
                if(dropArr == null) {
                    return;
                }
                int count = 0;
                for(int j = 0; j < dropArr.Length; j++) {
                    var it = dropArr[j];
                    if(it != null) {
                        Ui_SeasonRaceView_DataItem obj;
                        if(count >= _exclusiveList.Count) {
                            var addObj = Instantiate(_item, _item.transform.parent);
                            _exclusiveList.Add(addObj);
                        }
                        obj = _exclusiveList[count];
                        count++;

                        // An exception while building one entry hides only that cell and logs it,
                        // so the remaining drops still appear.
                        try {
                            var levelData = Vals.Inst._levels_endLessBoss.getLevel(bossLevel - 1);
                            // Equipment is rebuilt as a preview at the level's configured drop
                            // quality and item level.
                            if(it.rType == eItemType.equip) { //装备被特别处理                                                               
                                var drite = levelData._rBossItemCfg._dropItemQuality;
                                var ditem = levelData._rBossItemCfg._dropItemLv;

                                // The title color is indexed by the configured drop quality.
                                obj._title.color = Vals.Inst._itemQuaColorBright[(int)drite];
                                var addet = Game_ItemEquip.genNewEquip(it.gameObject.name, ditem, drite);
                                // toItemData is indexed at 0 and 1: part 1 is the save string that
                                // is loaded and edited, and part 0 is passed back into
                                // updateSaveData with the edited save.
                                var splet = addet.toItemData();

                                var svdet = Game_ItemEquip_Save.loadStr(splet[1]);
                                // Random properties and the suit are cleared, so the preview shows
                                // the base item at the given quality and level.
                                svdet._randProps = new Dictionary<string, object[]>();
                                svdet._suitName = string.Empty;
                                addet = Game_ItemEquip.updateSaveData(splet[0], svdet);

                                // _itemData takes whatever the branch produced: the rebuilt
                                // equipment, the generated rune, or the plain object name.
                                obj._itemData = addet;                                
                            } else if(it.rType == eItemType.rune) {
                                var ditem = levelData._rBossItemCfg._dropItemLv;
                                // Runes and all other item types use quality color 0 for the
                                // title.
                                obj._title.color = Vals.Inst._itemQuaColorBright[0];
                                var addet = Game_ItemRune.genNewRune(it.gameObject.name, ditem);
                                obj._itemData = addet;
                            } else {
                                obj._title.color = Vals.Inst._itemQuaColorBright[0];
                                obj._itemData = it.gameObject.name;
                            }

                            obj._item.sprite = it.rIcon;
                            obj._item.SetNativeSize();
                            obj._title.textSetLocal(it.rGameName, LangPack.rFontS);
                            obj._title.MyBestFit();
                            // Clicking reports the cell back, so the panel can track it for
                            // cleanup.
                            obj._onClick = ItemClickOnBack;
                            obj.gameObject.SetActive(true);
                        } catch {
                            obj.gameObject.SetActive(false);
                            Debug.LogError("异常");
                        }                     
                    }
                }
            }
        }

        public void btnClose() {
            gameObject.SetActive(false);
        }

        public void ItemClickOnBack(Game_Cell item) {
            _curPopItem = item;
        }

        /// <summary>
        /// Rechecks both unlock conditions at click time, record level first and then card count,
        /// showing a yellow tip and stopping at the first one that fails.
        /// </summary>
        public void BtnGo() {
            if(_bossLevel > Game_SaveLoad.rwEndlessRecordLevel) {
                Ex.showTip(CommonCode.Ex.local("ui_tip_endlessLevelLocked"), Color.yellow);
                return;
            }
            int needCard = Vals.Inst._levels_endLessBoss.getNeeds(_bossLevel);
            int cardCount = Game_SaveLoad.getEndlessBossCardNum(_bossLevel);
            if(cardCount < needCard) {
                Ex.showTip(CommonCode.Ex.local("ui_btn_bossCardNoEnough"), Color.yellow);
                return;
            }
            _root.ChallengeBoss(_bossLevel);
        }
    }
}
