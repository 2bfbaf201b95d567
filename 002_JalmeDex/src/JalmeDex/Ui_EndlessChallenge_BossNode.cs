/*
 * Renders one boss entry in the endless-challenge list: its portrait, a row of card slots marking
 * how many boss cards are still missing, the boss's exclusive drop icons, and a locked or unlocked
 * look. Init is the entry point. It works out the unlock state from the saved endless record level
 * and the owned card count, fills the card row and the drop icons, and then passes control to
 * CheckPlayUnlockState. That method either applies the final look at once or plays a one-time
 * unlock effect that switches from locked to unlocked after a short delay. Card and drop slots are
 * pooled clones of template objects, so repeated Init calls reuse them, and a click forwards the
 * level to the parent screen.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_EndlessChallenge_BossNode : MonoBehaviour {
        [SerializeField] private Ui_EndlessChallenge _root;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _bossTag;
        [SerializeField] private Text _textBossName;
        [SerializeField] private GameObject _textClick;
        [SerializeField] private GameObject _textClickLock;        
        [SerializeField] private Image _cardItem;
        [SerializeField] private GameObject _exclusiveItem;
        /// <summary>
        /// RefreshUi uses index 0 when unlocked and index 1 when locked, so this array and the
        /// outline array each need at least two entries.
        /// </summary>
        [SerializeField] private Color[] _bossNameColor;
        [SerializeField] private Color[] _bossNameOutlineColor;
        [SerializeField] private Color _cardGrayColor;
        [SerializeField] private Material _materialGray;
        [SerializeField] private RefGameObject _fxUnlock;
        /// <summary>
        /// Searched by _level for the portrait; a level with no entry logs an error and keeps
        /// whatever sprite _icon already had.
        /// </summary>
        [SerializeField] private BossNodeSprite[] _bossSpriteData;

        /// <summary>
        /// Set by Init and read by RefreshUi, CheckPlayUnlockState and BtnClick, so Init must run
        /// before any of them.
        /// </summary>
        private int _bossLevel;
        /// <summary>
        /// Clones of _cardItem. The template itself stays hidden, and the list only grows.
        /// </summary>
        private List<Image> _cardList = new List<Image>();
        private List<GameObject> _exclusiveList = new List<GameObject>();

        /// <summary>
        /// Handle to the pending delayed switch to the unlocked look, kept so a later Init can stop
        /// it.
        /// </summary>
        private System.Collections.IEnumerator _onUnlock;
        public void Init(int bossLevel) {
            _bossLevel = bossLevel;
            // The node counts as unlocked only when the recorded endless level has reached this
            // boss and, as checked further down, enough cards are owned.
            bool isUnlock = Game_SaveLoad.rwEndlessRecordLevel >= bossLevel;
            Sprite cardIcon = Vals.Inst._levels_endLessBoss.getIcon(bossLevel);
            int needCard = Vals.Inst._levels_endLessBoss.getNeeds(bossLevel);
            int maxCard = Game_SaveLoad.getEndlessBossCardNum(bossLevel);
            // Number of slots to gray out, i.e. the cards still missing. Example: needs 3 and owns
            // 1 gives 2 gray slots and 1 white one; owning 5 gives 0, so every slot is white.
            int cardCount = (needCard - maxCard).max(0);
            isUnlock = isUnlock && maxCard >= needCard;
            var findBossData = _bossSpriteData.find(val => val._level == bossLevel);
            if(findBossData == null) {
                Debug.LogError("boss图标未找到！");
            } else {
                var spt = findBossData._icon;
                _icon.sprite = spt;
            }
            // The template and every pooled slot are hidden first, so a boss that needs fewer
            // cards than the previous one leaves no stale slots showing.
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
                // Gray slots are assigned first, so the missing cards appear at the start of the
                // row.
                if(cardCount > 0) {
                    _cardList[i].color = _cardGrayColor;
                    cardCount--;
                } else {
                    _cardList[i].color = Color.white;
                }
            }
            RefreshExclusiveList(bossLevel);
            CheckPlayUnlockState(isUnlock);

        }

        /// <summary>
        /// Hides every pooled drop icon, then shows one per non-null entry in the boss's exclusive
        /// loot list, cloning the template when the pool is short. A drop key that fails isNotNull,
        /// or a null loot array, leaves all icons hidden.
        /// </summary>
        public void RefreshExclusiveList(int bossLevel) {
            _exclusiveItem.gameObject.SetActive(false);
            foreach(var item in _exclusiveList) {
                item.gameObject.SetActive(false);
            }
            var drop = Vals.Inst._levels_endLessBoss.getExclusiveDrop(bossLevel);
            if(drop.isNotNull()) {
                var dropArr = Vals.Inst.GetLootItem(drop);
                if(dropArr == null) {
                    return;
                }
                // count advances only for non-null items, so null loot entries leave no gaps among
                // the visible icons.
                int count = 0;
                for(int j = 0; j < dropArr.Length; j++) {
                    var it = dropArr[j];
                    if(it != null) {
                        if(count >= _exclusiveList.Count) {
                            var addObj = Instantiate(_exclusiveItem, _exclusiveItem.transform.parent);
                            _exclusiveList.Add(addObj);
                        }
                        var obj = _exclusiveList[count];
                        count++;
                        obj.uiImage("icon").sprite = it.rIcon;
                        obj.gameObject.SetActive(true);
                    }
                }
            }
        }

        public void RefreshUi(bool isUnlock) {
            if(isUnlock) {
                _icon.material = null;
            } else {
                _icon.material = _materialGray;
            }
            _textClick.gameObject.SetActive(isUnlock);
            _textClickLock.gameObject.SetActive(!isUnlock);

            // The name comes from a random pick among the level's boss entries, so a level with
            // several bosses may show a different name on each call.
            var role = Vals.Inst._levels_endLessBoss.getBossLevel(_bossLevel)._levelData._rBoss.randChoose().
                _monRef.loaded.GetComponent<Game_Role>();
            _textBossName.textSetLocal(role.rGameName);

            _textBossName.color = isUnlock ? _bossNameColor[0] : _bossNameColor[1];
            _textBossName.GetComponent<OutlineWx>().OutlineColor = isUnlock ? _bossNameOutlineColor[0] : _bossNameOutlineColor[1];
            _textBossName.MyBestFit();

            // The tag follows the same gray-when-locked rule as the portrait.
            _bossTag.material = isUnlock ? null : _materialGray;
        }


        /// <summary>
        /// When the node is unlocked and the save check returns true for this level, it shows the
        /// locked look, spawns the unlock effect, switches to the unlocked look after 0.35 seconds,
        /// and records the level through SetPlayEndlessBossUnlockState. In every other case it
        /// applies the state directly.
        /// </summary>
        private void CheckPlayUnlockState(bool isUnlock) {
            // Stops a switch still pending from an earlier call, so it cannot overwrite the state
            // set now.
            if(_onUnlock != null) {
                StopCoroutine(_onUnlock);
                _onUnlock = null;
            }
            if(isUnlock && Game_SaveLoad.IsPlayEndlessBossUnlockState(_bossLevel)) {
                RefreshUi(false);
                Instantiate(_fxUnlock.loaded, transform);
                _onUnlock = this.fixedDelayCall(0.35f, () => {
                    RefreshUi(true);
                });
                Game_SaveLoad.SetPlayEndlessBossUnlockState(_bossLevel);
            } else {
                RefreshUi(isUnlock);
            }
        }

        public void BtnClick() {
            _root.ShowBossPanel(_bossLevel);
        }
    }
}
