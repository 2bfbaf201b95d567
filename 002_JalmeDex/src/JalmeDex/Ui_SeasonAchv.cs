/*
 * Drives the season achievement panel. It pages through achievement groups, where index 0 is the
 * new-player group and each index n from 1 up is rGroupData[n-1]. Awake picks the start group from
 * the save's completion count. RefreshAchvGroup then updates the arrow buttons and redraws the
 * title and the task, reward and claim views, reusing pooled item copies. Child items call back
 * into RefreshAchvTask, RefreshCoin and FlySeasonCoin after a claim. The component registers
 * itself in Glb while alive, and it tracks its coin-flight effects so their tweens can be stopped
 * on destroy.
 */
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season;
using UnityEngine;
using UnityEngine.UI;


namespace JalmeDex {
    public class Ui_SeasonAchv : MonoBehaviour {
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Text _textCoin;
        [SerializeField]
        private Text _textAwardDesc;
        [SerializeField]
        private Ui_SeasonAchv_Item _achvItem;
        [SerializeField]
        private Ui_SeasonAchv_AwardItem _awardItem;
        [SerializeField]
        private CustomUiState _awardUiState;
        [SerializeField]
        private Button _leftBtn;
        [SerializeField]
        private Button _rightBtn;
        [SerializeField]
        private RefGameObject _fxFly;
        [SerializeField]
        private RefGameObject _fxFlyBomb;
        [SerializeField]
        private RefGameObject _fxAwardBomb;
        [SerializeField]
        private RectTransform _handBook;
        [SerializeField]
        private RectTransform _awardBombRoot;


        /// <summary>
        /// Starts at -1 so the first RefreshAchvGroup call, which always passes a value of 0 or
        /// more, never matches and always redraws.
        /// </summary>
        private int _curAchvGroup = -1;
        /// <summary>
        /// Lowest group the player may page to: 0 when the new-player group is available, otherwise
        /// 1.
        /// </summary>
        private int _minAchvGroup;
        private List<Ui_SeasonAchv_Item> _achvItemList = new List<Ui_SeasonAchv_Item>();
        private List<Ui_SeasonAchv_AwardItem> _achvAwardItemList = new List<Ui_SeasonAchv_AwardItem>();
        /// <summary>
        /// Flight effects still tweening, kept so OnDestroy can kill their tweens.
        /// </summary>
        private List<Transform> fxFlyList = new List<Transform>();

        private void Awake() {
            // The new-player group (0) is offered only when the role was created in the current
            // season number; everyone else starts paging at group 1.
            _minAchvGroup = Game_SaveLoad.rwCreateRoleSeasonNumber == (int) Vals.Inst._exVals._seasonNumber ? 0 : 1;
            // Both templates stay hidden; visible rows are clones made by the Refresh methods
            // under the same parent.
            _achvItem.gameObject.SetActive(false);
            _awardItem.gameObject.SetActive(false);
            int group = _minAchvGroup;
            // With completion 0 the start is just _minAchvGroup. Otherwise it is the next
            // unfinished group, capped at the last group and floored at the minimum. For example,
            // with completion 2 and 5 groups, min(5, 3) = 3, then max(_minAchvGroup, 3) = 3.
            if (Game_SaveLoad.rwCurAchvGroupCompletion == 0) //未完成第一组,默认展示第一组
            {
                group = group.max(0);
            }
            else { group = _minAchvGroup.max(Vals_SeasonAchv.Inst.rGroupData.Length.min(Game_SaveLoad.rwCurAchvGroupCompletion + 1)); }

            RefreshAchvGroup(group);
            RefreshCoin();
            // Registered only after the first refresh, so other code reaching
            // Glb<Ui_SeasonAchv>.Inst sees a populated panel.
            Glb<Ui_SeasonAchv>.Inst = this;
        }

        private void OnDestroy() {
            Glb<Ui_SeasonAchv>.Inst = null;
            // Flights still in progress would otherwise run their OnComplete against this
            // destroyed panel.
            foreach (var t in fxFlyList) {
                if (t) { DOTween.Kill(t); }
            }
        }

        private void OnDisable() {
            Game_ExFunc.closeAllDesc();
        }

        /// <summary>
        /// Redraws only on a real change. Indices at or below _minAchvGroup disable the left arrow,
        /// and indices at or above rGroupData.Length disable the right arrow, so the valid range is
        /// _minAchvGroup..Length.
        /// </summary>
        public void RefreshAchvGroup(int group) {
            
            if (group != _curAchvGroup)
            {
                _curAchvGroup = group;
                if (_curAchvGroup <= _minAchvGroup) {
                    _leftBtn.interactable = false;
                    _rightBtn.interactable = true;
                }
                else if (_curAchvGroup >= Vals_SeasonAchv.Inst.rGroupData.Length) {
                    _leftBtn.interactable = true;
                    _rightBtn.interactable = false;
                }
                else {
                    _leftBtn.interactable = true;
                    _rightBtn.interactable = true;
                }

                RefreshTitle();
                RefreshAchvTask();
            }
        }

        public void RefreshTitle() {
            var groupTitle = "";
            bool groupUnlock = GetCurGroupUnlock();
            // Group 0 uses its own title. Other groups format the group number into the title and,
            // when locked, add a suffix. Group 1 gets the level-lock text while the season itself
            // is still locked, and any other locked group gets the generic lock text.
            if (_curAchvGroup <= 0) { groupTitle = "ui_seasonAchv_newSeasonPlayerTitle".local(); }
            else                    {
                groupTitle = string.Format("ui_seasonAchv_title".local(), _curAchvGroup);
                if (!groupUnlock && _curAchvGroup == 1 && !Check.isSeasonUnlocked()) {
                    groupTitle = groupTitle + "(" + "ui_seasonAchv_levelLock".local() + ")";
                }
                else if(!groupUnlock) {
                    groupTitle = groupTitle + "(" + "ui_seasonAchv_lock".local() + ")";
                }
                
            }

            _textTitle.textSet(groupTitle);
            _textTitle.MyBestFit();
        }

        public void RefreshAchvTask() {
            SeasonAchvGroupData data = GetCurAchvData();
            RefreshAchvItem(data);
            RefreshAwardDesc(data);
            RefreshAwardItem(data);
            RefreshAwardState(data);
        }

        public SeasonAchvGroupData GetCurAchvData() {
            // Group 0 maps to the separate new-player data; group n maps to rGroupData[n-1], so
            // callers must keep n within 1..Length.
            if (_curAchvGroup <= 0) //新手成就
            {
                return Vals_SeasonAchv.Inst.rNewPlayerGroupData;
            }

            var id = _curAchvGroup - 1;
            return Vals_SeasonAchv.Inst.rGroupData[id];
        }

        public bool GetCurGroupUnlock() {
            // The new-player group is never locked. A season group needs the season unlocked and
            // its zero-based index at most the completion count. For example, completion 2 unlocks
            // groups 1 to 3.
            if (_curAchvGroup <= 0) {
                return true;
            }

            if (!Check.isSeasonUnlocked()) {
                return false;
            }

            return _curAchvGroup - 1 <= Game_SaveLoad.rwCurAchvGroupCompletion;
        }

        //刷新任务列表
        public void RefreshAchvItem(SeasonAchvGroupData data) {
            var groupUnlock = GetCurGroupUnlock();
            // Pooled rows: all are hidden first, then only the first data._data.Length are
            // re-initialised and shown. The pool grows as needed and never shrinks, so rows left
            // over from a longer group stay hidden.
            foreach (var item in _achvItemList) {
                item.gameObject.SetActive(false);
            }

            for (int i = 0; i < data._data.Length; i++) {
                if (i >= _achvItemList.Count) {
                    // The clone copies the inactive template, so it stays hidden until
                    // SetActive(true) below, after Init has given it data.
                    var newItem = Instantiate(_achvItem, _achvItem.transform.parent);
                    _achvItemList.Add(newItem);
                }

                _achvItemList[i].Init(data._data[i], groupUnlock);
                _achvItemList[i].gameObject.SetActive(true);
            }
        }

        //刷新任务描述
        public void RefreshAwardDesc(SeasonAchvGroupData data) {
            string descString = "ui_seasonAchv_awardDesc".local();
            int totalCount = data._data.Length;
            int c = 0;
            foreach (var i in data._data) {
                if (Game_SaveLoad.GetAchvCompletion(i._id))
                    c++;
            }


            // The completed count is clamped to the total before display, giving e.g. "(3/5)".
            _textAwardDesc.textSetLocal(string.Format("{0}({1}/{2})", descString, c.min(totalCount), totalCount));
            _textAwardDesc.MyBestFit();
        }

        //刷新奖品
        public void RefreshAwardItem(SeasonAchvGroupData data) {
            // Same grow-only pooling as RefreshAchvItem, applied to the reward icons.
            foreach (var item in _achvAwardItemList) {
                item.gameObject.SetActive(false);
            }

            for (int i = 0; i < data._awarditems.Length; i++) {
                CompositeItemData d = data._awarditems[i];
                if (i >= _achvAwardItemList.Count) {
                    var newItem = Instantiate(_awardItem, _awardItem.transform.parent);
                    _achvAwardItemList.Add(newItem);
                }

                _achvAwardItemList[i].Init(d);
                _achvAwardItemList[i].gameObject.SetActive(true);
            }
        }

        //刷新领取状态
        public void RefreshAwardState(SeasonAchvGroupData data) {
            // A false award state is treated as already claimed, matching BtnAward, which sets the
            // new-player flag to false after granting. Otherwise the claim button is offered only
            // when every task in the group is complete.
            bool achvState = true;
            if (_curAchvGroup <= 0) {
                achvState = Game_SaveLoad.GetAchvNewPlayerGroupAwardState();
            }
            else {
                achvState = Game_SaveLoad.GetAchvGroupAwardState(_curAchvGroup - 1);
            }

            if (!achvState) {
                _awardUiState.Change("completed");
                return;
            }

            bool state = true;
            foreach (var achv in data._data) {
                if (!Game_SaveLoad.GetAchvCompletion(achv._id)) {
                    state = false;
                    break;
                }
            }

            if (state) {
                _awardUiState.Change("award");
            }
            else {
                _awardUiState.Change("unfinished");
            }
        }


        //领取
        public void BtnAward() {
            // Repeats the claim checks from RefreshAwardState against saved data, so a stale
            // button press only redraws the state instead of granting again.
            bool achvState = true;
            if (_curAchvGroup <= 0) {
                achvState = Game_SaveLoad.GetAchvNewPlayerGroupAwardState();
            }
            else {
                achvState = Game_SaveLoad.GetAchvGroupAwardState(_curAchvGroup - 1);
            }

            var data = GetCurAchvData();
            if (!achvState) {
                RefreshAwardState(data);
                return;
            }

            bool state = true;
            foreach (var achv in data._data) {
                if (!Game_SaveLoad.GetAchvCompletion(achv._id)) {
                    state = false;
                    break;
                }
            }

            if (!state) {
                RefreshAwardState(data);
                return;
            }

            //发奖
            foreach (var item in data._awarditems) {
                Game_CompositeItem.AddItem(item);
            }

            if (_curAchvGroup <= 0) {
                Game_SaveLoad.SetAchvNewPlayerGroupAwardState(false);
            }
            else {
                Game_SaveLoad.SetAchvGroupAwardState(_curAchvGroup - 1);
            }

            "hint_seasonAchv_successReward".local().showTip(Color.green, true);
            RefreshAwardState(data);
            Instantiate(_fxAwardBomb.loaded, _awardBombRoot);
            Game_SaveLoad.save();
        }

        public void RefreshCoin() {
            _textCoin.textSet(Game_SaveLoad.rwSeasonCoin.toKMBStr());
        }

        public void BtnNext() {
            // Steps to the lower group index, floored at 0.
            RefreshAchvGroup(0.max(_curAchvGroup - 1));
        }

        public void BtnLast() {
            // Steps to the higher group index, capped at rGroupData.Length, the last valid index.
            RefreshAchvGroup(Vals_SeasonAchv.Inst.rGroupData.Length.min(_curAchvGroup + 1));
        }

        public void BtnSkipHandBook() {
            Glb.glbInst(Vals.Inst._ui_refs._uiHandbook.loaded);
            // RefreshAchvTask is passed as the handbook's callback so this panel's task list can
            // be redrawn from it.
            Glb<Ui_HandBook>.Inst.showHandnook(HandbookType.Season, -1, -1, RefreshAchvTask);
        }

        /// <summary>
        /// Flies a coin effect from beginPos to the handbook icon along a three-point Catmull-Rom
        /// path, then spawns a burst effect at the handbook.
        /// </summary>
        public void FlySeasonCoin(Vector3 beginPos) {
            var fxFly = Instantiate(_fxFly.loaded, transform).transform;
            fxFlyList.Add(fxFly);
            fxFly.position = beginPos;
            Vector3[] paths = new Vector3[3];
            paths[0] = beginPos;
            paths[2] = _handBook.position;
            // The midpoint is t of the start plus 1-t of the end, with t in 0.5–0.8, so it sits
            // nearer the start. For example, t = 0.6 from (0,0,0) to (10,0,0) gives (4,0,0).
            // Random.Range(0, 2) yields 0 or 1, so the vertical nudge is either -0.55 or +0.45
            // times a factor of 0.1–0.3.
            var t = Random.Range(0.5f, 0.8f);
            paths[1] = paths[0] * (t) + paths[2] * (1 - t) + Vector3.up * Random.Range(0.1f, 0.3f) * (Random.Range(0, 2) - 0.55f);
            // SetUpdate(true) makes the tween ignore Time.timeScale, so the flight still plays
            // while the game is paused.
            fxFly.DOPath(paths, CommonCode.Ex.rand(0.6f, 0.9f), PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.InOutQuad).SetUpdate(true).OnComplete(() =>
            {
                CommonCode.Ex_GameObject.safeDestory(fxFly.gameObject);
                fxFlyList.Remove(fxFly);
                Instantiate(_fxFlyBomb.loaded, transform).transform.position = _handBook.position;
            });
        }
    }
}
