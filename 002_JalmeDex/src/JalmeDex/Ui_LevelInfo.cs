/*
 * Shows a stage-info panel that nearly freezes game time and lists the current stage's content
 * cells and monster rows, above a horizontal strip of nearby stages the player can drag. show()
 * fills the panel for the running stage: dungeon shard descriptions when Game_Level has a mode,
 * otherwise its content keys, then monster rows, frame sizing and the stage strip. Every frame
 * Update turns the strip's scroll offset into a centred index; when that index changes,
 * refreshLevelInfo rebuilds the panel from the chosen stage's data, and onBtnOk teleports the
 * player there. _showLevels, _curLevelId and _lastStandId are shared state that initLevels sets
 * before Update and the drag handlers read them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using CommonCode;
using System;
using System.Linq;
using DG.Tweening;

namespace JalmeDex
{
    public class Ui_LevelInfo : Ui_Generic_ex
    {

        //============================================
        [SerializeField] GameObject _labelDungeon;
        [SerializeField] GameObject _labelContent;
        [SerializeField] GameObject _labelLevel;
        [SerializeField] GameObject _labelBoss;

        [SerializeField] GameObject[] _cellDungeon;//[0->10] [1->20] [2->30]
        [SerializeField] GameObject[] _cellContent;//指令
        [SerializeField] GameObject _cellLevel;
        [SerializeField] GameObject _celBossSkill;
        /// <summary>
        /// Runtime monster rows cloned from _cellLevel; SetCellLevelText destroys and rebuilds them
        /// for each stage shown.
        /// </summary>
        [SerializeField] List<GameObject> _cellLevels;
        [SerializeField] RectTransform _frame;
        /// <summary>
        /// Extra height added at the bottom of the frame by reCalSize.
        /// </summary>
        [SerializeField] float _exHeight = 16f;
        [SerializeField] Ui_MonType ui_monType;

        [SerializeField] RectTransform[] _sizeCountList;
        [SerializeField] GameObject _btnOk;

        //===============================================
        [Header("———关卡切换———")]
        [SerializeField] GameObject _levelProto;
        [SerializeField] ScrollRect _scrollRect;
        [SerializeField] RectTransform _contents;

        /// <summary>
        /// Pixel spacing between stages on the strip; scroll offset divided by this gives the strip
        /// position in stage units.
        /// </summary>
        int _distance = 190;
        /// <summary>
        /// One-based milestone stage numbers; initLevels subtracts 1 to turn them into stage
        /// indexes.
        /// </summary>
        int[] showNormalLevels = new int[]{10,30,60,90,120,160,200};

        /// <summary>
        /// Pool of strip entries created by getLevel and reused; _activeLevels holds the ones in
        /// use for the current strip.
        /// </summary>
        List<Ui_LevelInfo_level> _levels = new List<Ui_LevelInfo_level>();
        List<Ui_LevelInfo_level> _activeLevels = new List<Ui_LevelInfo_level>();
        /// <summary>
        /// Zero-based stage indexes on the strip, sorted ascending.
        /// </summary>
        List<int> _showLevels = new List<int>();

        /// <summary>
        /// Fractional strip position in stage units, updated by UpdateInfos from the scroll offset.
        /// </summary>
        float _standId = 0;
        /// <summary>
        /// Index into _showLevels of the centred stage.
        /// </summary>
        int _curLevelId = 0;
        /// <summary>
        /// Highest strip index the strip snaps to, so stages after the reached stage can be seen
        /// but not selected.
        /// </summary>
        int _lastStandId = 0;
        
        bool isDungeonLevel = false;

        //===============================================

        protected override void onInit()
        {
            // Time scale set near zero so gameplay nearly stops while the panel is open;
            // ui_destroy sets it back to 1.
            Game_ExFunc.cancelTimeCtrl();
            Time.timeScale = 0.0001f;

            Ex_GameObject.to(_labelDungeon, false);
            Ex_GameObject.to(_labelContent, false);
            Ex_GameObject.to(_labelLevel, false);
            Ex_GameObject.to(_labelBoss, false);

            foreach (var obj in _cellDungeon)
            {
                Ex_GameObject.to(obj, false);
            }

            foreach (var obj in _cellContent)
            {
                Ex_GameObject.to(obj, false);
            }
            Ex_GameObject.to(_cellLevel, false);

            if(_cellLevels == null)
            {
                _cellLevels = new List<GameObject>();
            }

            for (int i = 0; i < _cellLevels.Count; i++)
            {
                // i is stepped back after RemoveAt so the element that shifted into slot i is
                // checked too.
                if (_cellLevels[i] == null)
                {
                    _cellLevels.RemoveAt(i);
                    i--;
                    continue;   //for中判断空对象
                }
            }

            for (int i = 0; i < _cellLevels.Count; i++)
            {
                if (_cellLevels[i] == null)
                {
                    continue;
                }
                Ex_GameObject.to(_cellLevels[i], false);
            }

            //------------------------------------------

            Ex_GameObject.to(_levelProto, false);

            show();

            // Registered as the global instance; OnDestroy clears it only if it still points at
            // this panel.
            Glb<Ui_LevelInfo>.Inst = this;

        }
        private void OnDestroy()
        {
            if (Glb<Ui_LevelInfo>.Inst == this)
            {
                Glb<Ui_LevelInfo>.Inst = null;
            }
        }

        //-------------------------------------------
        void show()
        {
            // Fills the panel for the stage being played.
            Game_Level level = Game_Level.rwInst;

            // The travel button appears only outside dungeon mode and on non-flow stages.
            Ex_GameObject.to(_btnOk, level.rMode.isNull() && !level.rData._isFlowLevel);

            if (level.rMode.isNotNull())
            {
                Ex_GameObject.to(_labelDungeon, true);
                var dungeons = Game_Level.getDungeonInfo();
                // Every dungeon entry except the last fills content cell i with the descriptions
                // of its comma-separated shard ids; the last entry is handled below.
                for (int i = 0;  i < dungeons.Length - 1; i++)
                {
                    GameObject cell = _cellContent[i];
                    Ex_GameObject.to(cell, true);
                    var shardInfo = dungeons[i].Split(',');
                    string str = "";
                    foreach(var s in shardInfo)
                    {
                        Data_DungeonShard dungeon = Vals.Inst.getDungeonShard(s);
                        str += Ex.local(dungeon._desc) + "\n\n";
                    }
                    Ex.textSetLocal(cell.uiText("msg"), str, LangPack.rFontS);
                    cell.uiText("msg").uiUpdateGeometry();
                    // Dungeon cells show a dot marker instead of an icon.
                    Ex_GameObject.to(cell.uiImage("dot").gameObject, true);
                    Ex_GameObject.to(cell.uiImage("ic").gameObject, false);
                }

                // The last entry's shard descriptions are placed in front of the text content cell
                // 2 already holds.
                if(dungeons[dungeons.Length - 1].isNotNull())
                {
                    GameObject cell = _cellContent[2];
                    var s = Ex.uiText(cell, "msg").text;
                    string str = "";
                    foreach(var t in dungeons[dungeons.Length - 1].Split(','))
                    {
                        Data_DungeonShard dungeon = Vals.Inst.getDungeonShard(t);
                        str += Ex.local(dungeon._desc) + "\n\n";
                    }
                    str += s;

                    Ex.textSetLocal(cell.uiText("msg"), str, LangPack.rFontS);
                    cell.uiText("msg").uiUpdateGeometry();

                }

            }
            else
            {
                List<string> contentKeys = level.rContentInfoKeys;
                if (contentKeys != null)
                {
                    Ex_GameObject.to(_labelContent, true);
                    // Each content key is matched to its config by _key to get the cell's icon and
                    // description.
                    LevelContentCfg[] allContentCfg = Glb<Ui_Battle>.Inst.rLevelContentCfgs;
                    for (int i = 0; i < contentKeys.Count; i++)
                    {
                        GameObject cell = _cellContent[i];
                        Ex_GameObject.to(cell, true);
                        var info = allContentCfg.find((val) => val._key == contentKeys[i]);
                        cell.uiImage("ic").sprite = info._icon;
                        cell.uiImage("ic").SetNativeSize();
                        Ex.textSetLocal(cell.uiText("msg"), info._desc, LangPack.rFontS);
                        cell.uiText("msg").uiUpdateGeometry();
                        Ex_GameObject.to(cell.uiImage("dot").gameObject, false);
                    }
                }

            }

            Ex_GameObject.to(_labelLevel, true);

            Ex_GameObject.to(_cellLevel, false);
            // Monster rows are built before reCalSize so the frame height counts them, and
            // initLevels then builds the strip from the current mode.
            SetCellLevelText(level.rData);

            // ---------
            reCalSize(_frame);

            //-----------------------
            initLevels(level.rMode);
        }

        void SetCellLevelText(Data_Level _data)
        {
            // All earlier rows are destroyed and the list cleared, so CreateCellLevel adds exactly
            // one new row per monster.
            for (int i = 0; i < _cellLevels.Count; i++)
            {
                Ex_GameObject.safeDestory(_cellLevels[i]);
            }
            _cellLevels.Clear();

            var info = Data_Level.GetMonRoleProperty(_data);

            for (int i = 0; i < info.Length; i++)
            {
                Data_Level_MonCfg item = info[i];
                // A temporary monster instance is created only to read its levelled properties,
                // name, description and season drop; it is destroyed below once those are read.
                GameObject obj = GameObject.Instantiate(item._monRef.loaded);
                Game_Role mon = obj.GetComponent<Game_Role>();
                mon.setLv(item._lv, item._quality, item._exPower, item._equipPower);
                Game_Role_Property[] roleProperties = mon.getFData();
                string name = mon.rGameName;
                string desc = Ex.local(mon.rGameDesc);

                //==============
                CreateCellLevel(i);
                GameObject cell = _cellLevels[i];
                var text_name = cell.uiText("name");
                // The row text is the localized name followed by the description in Ex.rich
                // formatting.
                var _text = Ex.local(name) + Ex.rich(Ex.local(desc), "A5A294", 0);
                cell.SetActive(true);
                // Row height then follows the text: its preferred height plus 20.
                Ex.textSet(text_name, _text, LangPack.rFontS);

                (cell.transform as RectTransform).sizeDelta = new Vector2((cell.transform as RectTransform).sizeDelta.x, Ex.uiText(cell, "name").preferredHeight + 20);

                var button = cell.transform.Find("button").Find("button");
                var trigger = button.GetComponent<EventTrigger>();

                var ac = new Action(() => {
                    ui_monType.SetPropertiesShow(roleProperties, name, button.transform.position, 1);
                    ui_monType.Show();
                });

                // Pressing and holding the row's button shows ui_monType with this monster's
                // properties at the button, and releasing hides it.
                Ex_GameObject.AddListener(button, EventTriggerType.PointerDown, ac);
                Ex_GameObject.AddListener(button, EventTriggerType.PointerUp, () => {
                    ui_monType.Hide();
                });

                bool isS1Mon = false;
                // The s1Item marker is shown only when the season drop id resolves to S1 item
                // data.
                if (mon.rwSeasonDrop.isNotNull())
                {
                    var s1Item = Vals_Season.Inst.getS1ItemData(mon.rwSeasonDrop);
                    if(s1Item != null)
                    {
                        isS1Mon = true;
                    }
                }
                Ex_GameObject.safeDestory(obj);
                cell.transform.Find("s1Item").gameObject.SetActive(isS1Mon);
            }

            // Forces the layout to rebuild now so the sizes reCalSize reads are current.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_frame.parent as RectTransform);

        }

        //-----------------

        void CreateCellLevel(int index)
        {
            // Adds a clone of _cellLevel under the same parent only when no row exists yet at this
            // index.
            if (_cellLevels.Count <= index)
            {
                _cellLevels.Add(Instantiate(_cellLevel, _cellLevel.transform.parent));
            }
        }

        /// <summary>
        /// Rebuilds the panel for the stage at levelId when the centred strip entry changes: every
        /// label and cell is hidden, then content and monster rows are refilled.
        /// </summary>
        void refreshLevelInfo(int levelId)
        {
            Ex_GameObject.to(_labelDungeon, false);
            Ex_GameObject.to(_labelContent, false);
            Ex_GameObject.to(_labelLevel, false);
            Ex_GameObject.to(_labelBoss, false);
            foreach (var obj in _cellDungeon)
            {
                Ex_GameObject.to(obj, false);
            }

            foreach (var obj in _cellContent)
            {
                Ex_GameObject.to(obj, false);
            }
            Ex_GameObject.to(_cellLevel, false);

            for (int i = 0; i < _cellLevels.Count; i++)
            {
                if (_cellLevels[i] == null)
                {
                    continue;
                }
                Ex_GameObject.to(_cellLevels[i], false);
            }
            Ex_GameObject.to(_levelProto, false);

            Data_Level _data = Vals.Inst.getLevelByIndex(levelId);
            var str = _data._presetContent;
            List<string[]> contents = new List<string[]>(5);

            if (str != null && str.Length > 0)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    // Preset contents already ended for this stage are left out.
                    if (!Game_SaveLoad.isPresetContentEnd(_data._id, str[i])) //判断预设关卡是否关卡结束
                    {
                        contents.Add(Vals.wrap(new string[] { "preset", str[i] }));
                    }
                }
            }

            if (_data._randomContentNum > 0 && _data._randomContent != null && _data._randomContent.Length > 0)
            {
                if(contents == null)
                {
                    contents = new List<string[]>();
                }
                List<KeyValuePair<int, string>> randomContents = new List<KeyValuePair<int, string>>(_data._randomContent.Length);

                for (int i = 0; i < _data._randomContent.Length; i++)
                {
                    // Each random entry is expected as weight/content; a weight that fails to
                    // parse becomes 0, which getRandomContent counts as 1.
                    var _content = _data._randomContent[i];
                    var index = _content.IndexOf('/');
                    int weight = -1;
                    int.TryParse(_content.Substring(0, index), out weight);
                    string _contentInfo = _content.Substring(++index);
                    if (!Game_SaveLoad.isRandomContentEnd(_data._id, _contentInfo)) // 判断随机关卡是否通关
                    {
                        randomContents.Add(new KeyValuePair<int, string>(weight, _contentInfo));
                    }
                }
                    
                // Up to _randomContentNum draws without replacement; once the pool is empty, draws
                // return null and add nothing. The draw is random, so the listed random contents
                // can differ each time this stage is centred again.
                for (int i = 0; i < _data._randomContentNum; i++)
                {
                    string _contentInfo = getRandomContent(randomContents);
                    if (_contentInfo != null)
                    {
                        contents.Add(Vals.wrap(new string[] { "random", _contentInfo }));
                    }
                }
            }

            if (contents.Count > 0)
            {
                List<string> _contentInfoKeys = new List<string>();
                var allContentCfg = Glb<Ui_Battle>.Inst.rLevelContentCfgs;
                for (int i = 0; i < contents.Count; i++)
                {
                    // The content key is the second space-separated token of the content string,
                    // or empty if there is none.
                    var c = contents[i][1].Split(' ');
                    _contentInfoKeys.Add(c.getVal<string>(1, ""));
                }

                if (_contentInfoKeys.Count > 0)
                {
                    Ex_GameObject.to(_labelContent, true);
                    for (int i = 0; i < _contentInfoKeys.Count; i++)
                    {
                        GameObject cell = _cellContent[i];
                        Ex_GameObject.to(cell, true);
                        var info = allContentCfg.find((val) => val._key == _contentInfoKeys[i]);
                        cell.uiImage("ic").sprite = info._icon;
                        cell.uiImage("ic").SetNativeSize();
                        Ex.textSetLocal(cell.uiText("msg"), info._desc, LangPack.rFontS);
                        cell.uiText("msg").uiUpdateGeometry();
                        Ex_GameObject.to(cell.uiImage("dot").gameObject, false);
                    }
                }

            }

            Ex_GameObject.to(_labelLevel, true);

            SetCellLevelText(_data);

            // ---------
            reCalSize(_frame);
        }

        //--------------------------------

        /// <summary>
        ///  按每个成员的Key设定权重(小于1则视为1)按权重随机返回list中一个成员的Value，并将其移除list
        /// </summary>
        string getRandomContent(List<KeyValuePair<int,string>> list, bool removeRes = true)
        {
            // Builds cumulative weights: keys 3, 0, 2 give weights 3, 1, 2 and totals 3, 4, 6; a
            // roll of 3 from [0, 6) picks index 1. An empty list gives a total of 0, a roll of 0
            // and a null return.
            int totalWeight = 0;
            List<int> weightArray = new List<int>( list.Count);

            foreach(var item in list)
            {
                totalWeight += Ex.max( item.Key, 1 );
                weightArray.Add(totalWeight);
            }

            int rnd = UnityEngine.Random.Range(0, totalWeight);
            var count = weightArray.Count;
            for (int i = 0; i < count; i++)
            {
                if (rnd < weightArray[i])
                {
                    string ret = list[i].Value;
                    list.RemoveAt(i);
                    return ret;
                }
            }
            return null;
        }

        //--------------------------------------------
        public override void ui_destroy()
        {
            // Restores normal game speed after the pause set in onInit.
            base.ui_destroy();

            Game_ExFunc.timeScaleSet( 1f );
        }

        void reCalSize(RectTransform frame)
        {
            // Frame height = sum of active children's heights, plus layout spacing once per active
            // child, plus _exHeight; active children of 100 and 60 with spacing 10 give 100 + 60 +
            // 20 + 16 = 196.
            VerticalLayoutGroup layout = frame.GetComponent<VerticalLayoutGroup>();
            Vector2 frameSize = frame.sizeDelta;
            frameSize.y = 0;
            for (int i = 0; i < frame.transform.childCount; i++)
            {
                RectTransform cellRt = frame.transform.GetChild(i).GetComponent<RectTransform>();
                if (cellRt.gameObject.activeSelf)
                {
                    // Runs any LateUpdate on the child's components first, so sizes they set there
                    // are in place before sizeDelta is read.
                    cellRt.SendMessage("LateUpdate", SendMessageOptions.DontRequireReceiver);
                    frameSize.y += cellRt.sizeDelta.y;
                    frameSize.y += layout.spacing;
                }
            }
            frameSize.y += _exHeight;
            frame.sizeDelta = frameSize;
        }

        //===========================================

        void initLevels(string mode)
        {
            // Pooled strip entries are hidden and the active list rebuilt for the given mode.
            foreach (var item in _levels)
            {
                Ex_GameObject.to(item.gameObject, false);
            }
            _activeLevels.Clear();

            if (mode.isNotNull())
            {
                // In dungeon mode the strip holds a single entry for the mode, and Update skips
                // strip handling.
                isDungeonLevel = true;
                getLevel(0).initLevel(mode);
                _activeLevels.Add(_levels[0]);
                _lastStandId = 0;
                foreach (var item in _activeLevels)
                {
                    item.refresh(0);
                }
            }
            else
            {
                isDungeonLevel = false;
                // The reached stage index is capped at the last normal stage.
                int level = Ex.min(Game_SaveLoad.rwReachLevel, Vals.Inst.getTotalNormalLevelCount() - 1);
                
                Ex.log(msg:level, color:Color.red);

                int i = level;
                // Adds up to ten stages counting down from the reached one, leaving i one below
                // the lowest stage added.
                for (int count = 0; count < 10; count++)
                {
                    if (i < 0) break;

                    _showLevels.Add(i);
                    i--;
                }
                
                // Then adds milestone stages lying below that range, stopping at the first
                // milestone that does not.
                foreach(var lvl in showNormalLevels )
                {
                    if(lvl - 1 < i)
                        _showLevels.Add(lvl - 1);
                    else
                        break;
                }

                // start is taken before the two stages after the reached one are added, so the
                // content width covers only stages up to the reached one.
                var start = _showLevels.Count - 1;
                i = level;
                // Then adds at most two stages after the reached one, stopping at the last normal
                // stage; with reached index 35 the list becomes 9, 26 to 35, 36, 37 after sorting.
                for (int count = 0; count < 2; count++)
                {
                    i++;
                    if (i >= Vals.Inst.getTotalNormalLevelCount()) break;

                    _showLevels.Add(i);
                }
                
                _showLevels.Sort();

                for (i = 0; i < _showLevels.Count; i++)
                {
                    int _level = _showLevels[i] + 1;

                    // Stage ids are one-based strings, so index + 1 is compared to find the stage
                    // being played.
                    if (_level.ToString() == Game_Level.rwInst.rData._id)
                    {
                        _curLevelId = i;
                    }

                    // _lastStandId ends at the reached stage's position, 10 in the example above,
                    // so 36 and 37 show but cannot be selected.
                    if (i == _showLevels.Count - 1) //最后一个
                    {
                        _lastStandId = i;
                    }
                    else if (_showLevels[i] == level)
                    {
                        _lastStandId = i;
                        break;
                    }
                    else if (_showLevels[i] < level && _showLevels[i + 1] > level)
                    {
                        _lastStandId = i;
                        break;//以后的level不是继承的关卡，是boss关，或者是新的一章，不做显示
                    }
                }

                // ------------------
                var count2 = _showLevels.Count;
                // Width = start * 190 + 920; in the example start is 10, giving 2820. The strip is
                // then scrolled left so the current stage is centred.
                _contents.sizeDelta = new Vector2((start) * _distance + 920, 100);
                _contents.anchoredPosition = Vector2.left * _curLevelId * _distance;

                // ------------------

                for (i = 0; i < count2; i++)
                {
                    // Each entry is told its strip index, its stage index and the reached stage.
                    getLevel(i).initLevel(i, _showLevels[i], level);
                    _activeLevels.Add(getLevel(i));
                }
            }
        }

        Ui_LevelInfo_level getLevel(int index)
        {

            // Creates hidden clones of _levelProto under _contents until the index exists.
            while (index > _levels.Count - 1)
            {
                var item = GameObject.Instantiate(_levelProto, _contents).GetComponent<Ui_LevelInfo_level>();
                Ex_GameObject.to(item.gameObject, false);
                _levels.Add(item);
            }

            return _levels[index];
        }

        void Update()
        {
            if (isDungeonLevel)
            {
                return;
            }

            // The travel button shows only when the centred stage is not the one being played
            // and is not a flow stage.
            if (_showLevels[_curLevelId] != Game_SaveLoad.rwPlayLevel && !Vals.Inst.getLevelByIndex(_showLevels[_curLevelId])._isFlowLevel)
            {
                _btnOk.SetActive(true);
            }
            else
            {
                _btnOk.SetActive(false);
            }

            UpdateInfos();
        }

        void UpdateInfos(bool _isForce = false)
        {
            // A content x of -570 gives _standId 3.0; rounding and clamping to 0 to _lastStandId
            // give the centred index.
            _standId = -_contents.anchoredPosition.x / _distance;

            if ((_curLevelId != Ex.max(Ex.min(Mathf.RoundToInt(_standId), _lastStandId), 0)) || _isForce)
            {
                _curLevelId = Ex.max(Ex.min(Mathf.RoundToInt(_standId), _lastStandId), 0);

                // Only when the centred index changes: a gear sound plays, the panel is rebuilt
                // and the travel button follows the target's flow flag.
                Ex.fmod_play("", Vals_Audio.Inst["onUiDungeonGear"]);

                refreshLevelInfo(_showLevels[_curLevelId]);

                var targetLv = Vals.Inst.getLevelByIndex(_showLevels[_curLevelId]);
                Ex_GameObject.to(_btnOk, !targetLv._isFlowLevel);
            }

            foreach (var item in _activeLevels)
            {
                // Every active entry is refreshed with the fractional position each frame, not
                // just when the centred index changes.
                item.refresh(_standId);
            }
        }

        public void onBtnOk()
        {
            // Travels only when the centred stage differs from the one being played.
            var newLevel = _showLevels[_curLevelId];
            if (newLevel != Game_SaveLoad.rwPlayLevel)
            {
                Ex.log(msg: Game_Level.isInLoading(), color: Color.red);
                // Leaves without doing anything while a level is loading or there is no player.
                if (Game_Level.isInLoading())
                {
                    return;
                }

                var player = Game_Level.rwInst.rPlayer;
                if (player == null)
                {
                    return;
                }

                // Monsters are cleared, the player stopped and its AI and the battle UI turned off
                // before time speed is restored and the level change starts.
                GameRolesManager.killAllMon();

                player.actionStop();
                if (player.rAi != null)
                {
                    player.rAi.to(false);
                }
                
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
                Game_ExFunc.timeScaleSet(1f);
                Game_SaveLoad.rwPlayLevel = newLevel;
                // The second argument is true when the target index is at or below the cleared
                // stage. The callback turns the player's AI and the battle UI back on after the
                // change.
                Game_Level.changeToLevel(Vals.Inst.getLevelByIndex(newLevel), newLevel <= Game_SaveLoad.rwClearLevel, eGame_Level_Change.teleport, null, null, () => {
                    if (player.rAi != null)
                    {
                        player.rAi.to(true);
                    }
                    
                    Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                    Glb<Ui_Battle>.Inst.wCanTouch = true;
                });
                // The panel removes itself right after starting the change.
                Ex_GameObject.safeDestory(gameObject);
            }
        }

        public void onDragStart()
        {
            Ex.log(msg: "onDragStart", color: default(Color));
            // Stops any running snap tween so dragging is not fought by it.
            _contents.DOKill();
        }

        public void onDragEnd()
        {
            Ex.log(msg: "onDragEnd", color: default(Color));
            // Inertia is stopped and the strip snaps to the rounded, clamped position over 0.2
            // seconds using the scroll stop curve.
            _scrollRect.StopMovement();

            float _toLevel = Ex.max(Ex.min(Mathf.RoundToInt(_standId), _lastStandId), 0);

            CommonCode.Ex.fromTo(_contents.anchoredPosition.x, -_toLevel * _distance, (val) => {
                // Skipped when the scroll view or its content is gone, since the tween can outlive
                // the panel.
                if (_scrollRect == null || _scrollRect.content == null) return;
                _scrollRect.content.anchoredPosition = new Vector2(val, 0);
            }, 0.2f, Vals.Inst._curves._scrollStopCurve);
        }
    }
}
