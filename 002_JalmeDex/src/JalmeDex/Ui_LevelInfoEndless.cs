/*
 * Shows an endless-mode floor info panel that slows game time almost to a stop while it is open.
 * On init it fills the floor-progress labels and marker, the current drop level and quality, one
 * pooled entry per level content key and one entry per monster config. Three tab handlers then
 * choose which entries are visible and move the highlight to the pressed tab button, and each ends
 * with a layout rebuild. onBtnOk teleports the player to the last normal level and destroys the
 * panel. Time scale goes back to 1 in both onBtnOk and ui_destroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season;

namespace JalmeDex
{
    public class Ui_LevelInfoEndless : Ui_Generic_ex
    {
        /// <summary>
        /// Extra height that reCalSize adds after summing the heights of the active children.
        /// </summary>
        [SerializeField]
        private float _exHeight = 16;

        [SerializeField]
        private Text _textDropLv;
        [SerializeField]
        private Text _textDropQua;


        [SerializeField]
        private Text _textStart;
        [SerializeField]
        private Text _textNext;
        [SerializeField]
        private Text _textCurrent;

        [SerializeField]
        private Text _textSave;

        /// <summary>
        /// startX and endX are the x positions of the two ends of the progress bar. onInit
        /// overwrites barLength with endX - startX, so its 425 default only matches the default
        /// ends.
        /// </summary>
        [SerializeField]
        private int startX = 275;
        [SerializeField]
        private int endX = 700;
        private int barLength = 425;

        [SerializeField]
        private RectTransform _rect;
        [SerializeField]
        private RectTransform _frame;
        [SerializeField]
        private GameObject _cellLevel;
        /// <summary>
        /// Clones of the _cellLevel template, one per monster config. They are destroyed and
        /// rebuilt on each SetCellLevelText call.
        /// </summary>
        List<GameObject> _cellLevels = new List<GameObject>();

        [SerializeField]
        private Text _descTitle;
        [SerializeField]
        private Text _descMsg;

        [SerializeField]
        private Ui_MonType ui_monType;
        [SerializeField]
        private Button _strengthenMonSkillBtn;
        [SerializeField]
        private Button _eliteMonSkillBtn;

        [SerializeField]
        private Button _levelDescBtn;//层信息按钮
        [SerializeField]
        private Button _monDescBtn;//怪物详情按钮

        [SerializeField]
        private GameObject _contentTitle;
        [SerializeField]
        private GameObject _cellContent;
        /// <summary>
        /// Pooled clones of _cellContent, reused by index. They are hidden when not needed but
        /// never destroyed here.
        /// </summary>
        List<GameObject> _cellContents = new List<GameObject>();
        /// <summary>
        /// The tab button currently drawn as selected. Each tab handler restores this button's
        /// normal look before it selects another.
        /// </summary>
        private Button _curSelBtn = null;//选中按钮


        protected override void onInit()
        {
            // Game time is slowed to 0.0001 for as long as the panel lives. ui_destroy and onBtnOk
            // set it back to 1.
            Game_ExFunc.cancelTimeCtrl();
            Time.timeScale = 0.0001f;


            barLength = endX - startX;
            // Registers this panel in the static slot before show runs. OnDestroy clears the slot
            // again.
            Glb<Ui_LevelInfoEndless>.Inst = this;
            show();
        }

        private void OnDestroy()
        {
            // Clears the slot only if it still points at this panel, so a newer panel registered
            // later is left in place.
            if (CommonCode.Glb<Ui_LevelInfoEndless>.Inst == this)
                CommonCode.Glb<Ui_LevelInfoEndless>.Inst = null;
        }


        private void show()
        {
            // startLv is one past the cleared level. nextLv is the next level id plus 2, capped at
            // the total level count, and the "next" label is hidden when the cap is hit.
            int startLv = Game_SaveLoad.rwClearLevel + 1;
            int curLv = Vals.Inst.getTotalNormalLevelCount();
            int nextLv = CommonCode.Ex.min(Vals.Inst.getNextLevelId() + 2, Vals.Inst.getTotalLevelCount());
            if (nextLv == Vals.Inst.getTotalLevelCount())
            {
                Ex_GameObject.to(_textNext.gameObject, false);
            }
            else
            {
                Ex_GameObject.to(_textNext.gameObject, true);
            }
            int saveLv = Vals.Inst.getLastLevelId() + 1;

            Ex.textSet(_textSave, string.Format(Ex.local("ui_endless_floorSave"), saveLv));
            Ex.textSet(_textCurrent, string.Format(Ex.local("ui_endless_floorCur"), startLv));
            Ex.textSet(_textStart, string.Format(Ex.local("ui_endless_floorStart"), curLv));
            Ex.textSet(_textNext, string.Format(Ex.local("ui_endless_floorSave"), nextLv));

            Ex.log(string.Format("{0} : {1} : {2} @ {3}", curLv, saveLv, nextLv, startLv), Color.red);

            // Places the marker along the bar by how far startLv lies between saveLv and nextLv.
            // Example: saveLv 11, nextLv 21, startLv 16, startX 275, barLength 425 gives 425 *
            // 5/10 + 275 = 487.5.
            float barPosx = 1f * barLength * ((float)(startLv - saveLv) / (nextLv - saveLv)) + startX;
            // The x position never goes below 0.9 * startX (247.5 for the default 275), and y is
            // fixed at 122.
            _textCurrent.GetComponent<RectTransform>().anchoredPosition = new Vector2(Ex.max(barPosx, startX * 0.9f), 122);

            _contentTitle.gameObject.SetActive(false);
            _cellContent.gameObject.SetActive(false);

            Game_Level level = Game_Level.rwInst;
            Data_Level md = level.rData;
            // Uses the first normal drop config unless the level has bless boss configs, which
            // take priority. This read needs _dropItemCfgs to have at least one entry.
            Data_Level_DropItemCfg dropCfgInfo = md._dropItemCfgs[0];
            if (level.rData._bossItemCfgs_bless != null && level.rData._bossItemCfgs_bless.Length > 0)
            {
                dropCfgInfo = level.rData._bossItemCfgs_bless[0];
            }
            else
            {
                Ex.log("祝福掉落配置缺失"+level.rData._id, Color.red);
            }
            Ex.textSet(_textDropLv, string.Format(Ex.local("ui_endless_levelInfo_lv"), dropCfgInfo._dropItemLv));
            Ex.textSet(_textDropQua, string.Format(Ex.local("ui_endless_levelInfo_qua"), Ex.local(dropCfgInfo._dropItemQuality.ToString())));
            // The colour table is indexed by the quality enum's integer value.
            _textDropQua.color = Vals.Inst._itemQuaColorDark[(int)dropCfgInfo._dropItemQuality];



            // Opens on the level-description tab. The monster cells built afterwards are created
            // hidden to match that tab.
            onBtnShowLevel();
            SetCellLevelText(level.rData);

            StartCoroutine(RefreshMonView());

        }

        /// <summary>
        /// Rebuilds the layout, hides _rect for one frame, shows it again, waits another frame and
        /// rebuilds once more. yield return null waits by frame, so the near-zero time scale does
        /// not stall it.
        /// </summary>
        private IEnumerator RefreshMonView()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_frame);
            _rect.gameObject.SetActive(false);
            yield return null;
            _rect.gameObject.SetActive(true);
            yield return null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(_frame);
        }

        private void SetCellLevelText(Data_Level _data)
        {
            List<string> contentKeys = Game_Level.rwInst.rContentInfoKeys;
            if (contentKeys != null)
            {
                // Content configs come from the battle UI instance, so that instance must exist
                // when this runs.
                var arr = Glb<Ui_Battle>.Inst.rLevelContentCfgs;
                for (int i = 0; i < contentKeys.Count; i++)
                {
                    GameObject temp = null;
                    // The pool only grows when index i is past its current size. Otherwise the
                    // existing clone is reused.
                    if (_cellContents.Count <= i)
                    {
                        temp = GameObject.Instantiate(_cellContent, _cellContent.transform.parent);
                        _cellContents.Add(temp);
                    }
                    temp = _cellContents[i];
                    var tempName = Ex.find(arr, val => val._key == contentKeys[i]);

                    Image img = Ex.uiImage(temp, "icon");
                    img.sprite = tempName._icon;
                    img.SetNativeSize();
                    Text tempText = Ex.uiText(temp, "name");
                    Ex.textSetLocal(tempText, tempName._desc, LangPack.rFontS);
                    // The next line sets the cell's height to the text's preferred height plus 20.
                    // For example, 40 becomes 60.
                    Ex.uiUpdateGeometry(tempText);
                    (temp.transform as RectTransform).sizeDelta = new Vector2((temp.transform as RectTransform).sizeDelta.x, tempText.preferredHeight + 20);
                    // Each clone is moved to the template's sibling index, which pushes the
                    // template down. Clones therefore stay ahead of it, in key order.
                    temp.transform.SetSiblingIndex(_cellContent.transform.GetSiblingIndex());
                }
            }
            // Monster cells from earlier calls are destroyed before they are rebuilt.
            for (int i = 0; i < _cellLevels.Count; i++)
            {
                Ex_GameObject.safeDestory(_cellLevels[i]);
            }
            _cellLevels.Clear();
            var monCfgs = Data_Level.GetMonRoleProperty(_data);
            // All content cells are hidden here. onBtnShowMon turns them on again.
            foreach (var gm in _cellContents) { gm.gameObject.SetActive(false); }
            for (int i = 0; i < monCfgs.Length; i++)
            {
                Data_Level_MonCfg monCfg = monCfgs[i];
                string _name;

                // A temporary instance of the monster prefab is made at the configured level only
                // to read its name, description and properties. It is destroyed at the end of the
                // iteration.
                var monRef = GameObject.Instantiate(monCfg._monRef.loaded);
                Game_Role game_Role = monRef.GetComponent<Game_Role>();
                game_Role.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
                Game_Role_Property[] properites = game_Role.getFData(false);
                _name = game_Role.rGameName;
                string _desc = Ex.local(game_Role.rGameDesc);

                // The list is cleared above, so index i always equals its count here, and each
                // call appends exactly one clone.
                CreateCellLevel(i);
                GameObject cellLevel = _cellLevels[i];
                string s = Ex.local(_name) + Ex.rich(Ex.local(_desc),"A5A294");
                Text text = Ex.uiText(cellLevel, "name");
                // Created hidden because the level-description tab is the one showing. The next
                // line sizes the cell from the text's preferred height plus 20.
                cellLevel.SetActive(false);
                Ex.textSet(text, s, LangPack.rFontS);
                (cellLevel.transform as RectTransform).sizeDelta = new Vector2((cellLevel.transform as RectTransform).sizeDelta.x, Ex.uiText(cellLevel, "name").preferredHeight + 20);

                Transform monButton = cellLevel.transform.Find("button").Find("button");
                EventTrigger entClick = monButton.GetComponent<EventTrigger>();
                // Pressing the nested button shows the property popup at the button's position,
                // and releasing it hides the popup. The closure keeps the properties array, not
                // the destroyed role.
                System.Action ac = () =>
                {
                    ui_monType.SetPropertiesShow(properites, _name,
                    monButton.transform.position, 1);
                    ui_monType.Show();
                };
                Ex_GameObject.AddListener(monButton, EventTriggerType.PointerDown, ac);
                Ex_GameObject.AddListener(monButton, EventTriggerType.PointerUp, () =>
                {
                    ui_monType.Hide();
                });


                bool isS1Item= false;
                // The season-item marker is shown only when the role has a season drop key that
                // resolves to season item data.
                if (Ex.isNotNull(game_Role.rwSeasonDrop) && Vals_Season.Inst.getS1ItemData(game_Role.rwSeasonDrop) != null)
                {
                    isS1Item = true;
                }

                Ex_GameObject.safeDestory(monRef);
                cellLevel.transform.Find("s1Item").gameObject.SetActive(isS1Item);

                

            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(_frame.parent as RectTransform);
        }

        private void CreateCellLevel(int index)
        {
            if (_cellLevels.Count <= index)
            {
                _cellLevels.Add(GameObject.Instantiate(_cellLevel, _cellLevel.transform.parent));
            }
        }

        /// <summary>
        /// Puts game time back to normal speed when the panel is torn down.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();
            Game_ExFunc.timeScaleSet(1f);
        }


        /// <summary>
        /// Sets the frame's height to the sum of its active children's heights, plus spacing once
        /// per active child, plus _exHeight. Example: children 100 and 60, spacing 10 and _exHeight
        /// 16 give 196.
        /// </summary>
        private void reCalSize(RectTransform frame)
        {
            var vlg = frame.GetComponent<VerticalLayoutGroup>();
            Vector2 fsize = frame.sizeDelta;
            fsize.y = 0;
            for (int i = 0; i < frame.transform.childCount; i++)
            {
                RectTransform r0 = frame.transform.GetChild(i).GetComponent<RectTransform>();
                if (r0.gameObject.activeSelf)
                {
                    // Calls any LateUpdate method on the child first, so sizes set there are read
                    // afterwards.
                    r0.SendMessage("LateUpdate", SendMessageOptions.DontRequireReceiver);
                    fsize.y += r0.sizeDelta.y;
                    fsize.y += vlg.spacing;
                }
            }
            fsize.y += _exHeight;
            frame.sizeDelta = fsize;
        }

        #region 逻辑处理

        public void onBtnOk()
        {
            // toLevel is the index of the last normal level. Nothing happens if that level is
            // already being played, a level is loading, or there is no player.
            int toLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
            if (toLevel != Game_SaveLoad.rwPlayLevel)
            {
                Ex.log(Game_Level.isInLoading(), Color.red);
                if (Game_Level.isInLoading())
                {
                    return;
                }
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player == null) { return; }
                // Monsters, the player's action, the AI and the battle UI are all stopped or
                // hidden, and time is restored, before the level change starts.
                GameRolesManager.killAllMon();
                player.actionStop();
                if (player.rAi != null) { player.rAi.to(false); }
                Glb<Ui_Battle>.Inst.gameObject.to(false);
                Game_ExFunc.timeScaleSet(1f);

                Game_SaveLoad.rwPlayLevel = toLevel;
                var sel = Vals.Inst.getLevelByIndex(toLevel);
                SeasonDataOp.rwEndLessBlessRate =Vals_Season.Inst._blessRate;
                SeasonDataOp.rwIsNewEndlessRecord = false;
                // The second argument is true when toLevel is already cleared. The callback turns
                // the AI, battle UI and touch input back on once the change finishes.
                Game_Level.changeToLevel(sel, toLevel <= Game_SaveLoad.rwClearLevel, eGame_Level_Change.teleport, null, null, () =>
                {
                    if (player.rAi != null) { player.rAi.to(true); }
                    Glb<Ui_Battle>.Inst.gameObject.to(true);
                    Glb<Ui_Battle>.Inst.wCanTouch = true;
                });
                // The panel is destroyed at once, without waiting for that callback.
                Ex_GameObject.safeDestory(gameObject);
            }
        }

        /// <summary>
        /// 点击“战斗”按钮，显示关卡信息
        /// </summary>
        public void onBtnShowLevel()
        {
            Ex.textSetLocal(_descTitle, "ui_levelInfoEndless_titleDesc", LangPack.rFontS);
            Ex.textSetLocal(_descMsg, "ui_endless_levelInfo_desc", LangPack.rFontS);

            // Hides the monster cells, content cells and content title, and shows the description
            // text in their place.
            for (int i = 0; i < _cellLevels.Count; i++)
            {
                _cellLevels[i].gameObject.SetActive(false);
            }
            foreach (var gm in _cellContents) { gm.gameObject.SetActive(false); }
            _contentTitle.gameObject.SetActive(false);

            _descMsg.gameObject.SetActive(true);

            //按钮~选中按钮切换
            if (_curSelBtn)
            {
                // Restores the previous tab's normal look: background image and "Text" on,
                // "selText" off.
                _curSelBtn.GetComponent<Image>().enabled = true;
                Ex.uiText(_curSelBtn, "Text").enabled = true;
                Ex.uiText(_curSelBtn, "selText").enabled = false;
            }

            // The selected look hides the image and "Text", and copies the label into "selText".
            _levelDescBtn.GetComponent<Image>().enabled = false;
            Ex.uiText(_levelDescBtn, "Text").enabled = false;
            var myText = Ex.uiText(_levelDescBtn, "selText");
            myText.enabled = true;
            Ex.textSet(Ex.uiText(_levelDescBtn, "selText"), Ex.uiText(_levelDescBtn, "Text").text);

            _curSelBtn = _levelDescBtn;

            LayoutRebuilder.ForceRebuildLayoutImmediate(_frame.parent as RectTransform);
        }

        /// <summary>
        /// 点击“怪物详情”按钮，显示怪物详情
        /// </summary>
        public void onBtnShowMon()
        {
            Ex.textSetLocal(_descTitle, "ui_levelInfo_levelDesc", LangPack.rFontS);

            for (int i = 0; i < _cellLevels.Count; i++)
            {
                _cellLevels[i].gameObject.SetActive(true);
            }
            // The content cells and their title are shown only when the level has content keys.
            if (Game_Level.rwInst.rContentInfoKeys != null)
            {
                foreach (var gm in _cellContents) { gm.gameObject.SetActive(true); }
                _contentTitle.gameObject.SetActive(true);
            }
            _descMsg.gameObject.SetActive(false);

            //按钮~选中按钮切换
            if (_curSelBtn)
            {
                _curSelBtn.GetComponent<Image>().enabled = true;
                Ex.uiText(_curSelBtn, "Text").enabled = true;
                Ex.uiText(_curSelBtn, "selText").enabled = false;
            }

            _monDescBtn.GetComponent<Image>().enabled = false;
            Ex.uiText(_monDescBtn, "Text").enabled = false;
            Ex.uiText(_monDescBtn, "selText").enabled = true;
            Ex.textSet(Ex.uiText(_monDescBtn, "selText"), Ex.uiText(_monDescBtn, "Text").text);

            _curSelBtn = _monDescBtn;

            LayoutRebuilder.ForceRebuildLayoutImmediate(_frame.parent as RectTransform);
        }

        /// <summary>
        /// 显示精英技能/强化技能
        /// </summary>
        /// <param name="type"></param>
        public void onBtnShowMonSkill(string type)
        {
            // Any type string other than the Strengthen enum name is treated as elite, both for
            // the title and for the button.
            string strTitle = type == (MonType.Strengthen.ToString()) ?
                "ui_levelInfo_levelStrengthenMonSkills" : "ui_levelInfo_levelEliteMonSkills";
            Ex.textSetLocal(_descTitle, strTitle, LangPack.rFontS);

            for (int i = 0; i < _cellLevels.Count; i++)
            {
                _cellLevels[i].gameObject.SetActive(false);
            }
            foreach (var gm in _cellContents) { gm.gameObject.SetActive(false); }
            _contentTitle.gameObject.SetActive(false);

            //按钮~选中按钮切换
            Button btmMonSkillBtn = type == (MonType.Strengthen.ToString()) ?
                _strengthenMonSkillBtn : _eliteMonSkillBtn;

            string strSkillMsg = string.Empty;
            var skills = Vals.Inst.getMonSkills(Ex.toEnum<MonType>(type));
            List<string> skillKeys = new List<string>();
            for (int i = 0; i < skills.Length; i++)
            {
                var skill = skills[i];
                // Empty skill groups are skipped.
                if (skill == null) continue;
                foreach (var sk in skill)
                {
                    var tsk = sk.loaded.GetComponent<Game_RoleSkill>();
                    // Each skill becomes a localized "name:desc" entry. Entries are sorted as
                    // strings, and each one, including the last, is followed by a blank line.
                    skillKeys.Add(string.Format("{0}:{1}", Ex.local(tsk.rGameName), Ex.local(tsk.rDesc)));
                }
            }
            skillKeys.Sort();
            foreach (var sk in skillKeys)
            {
                strSkillMsg += sk + "\n\n";
            }
            Ex.textSet(_descMsg, strSkillMsg, LangPack.rFontS);
            _descMsg.gameObject.SetActive(true);


            if (_curSelBtn)
            {
                _curSelBtn.GetComponent<Image>().enabled = true;
                Ex.uiText(_curSelBtn, "Text").enabled = true;
                Ex.uiText(_curSelBtn, "selText").enabled = false;
            }

            btmMonSkillBtn.GetComponent<Image>().enabled = false;
            Ex.uiText(btmMonSkillBtn, "Text").enabled = false;
            Ex.uiText(btmMonSkillBtn, "selText").enabled = true;
            Ex.textSet(Ex.uiText(btmMonSkillBtn, "selText"), Ex.uiText(btmMonSkillBtn, "Text").text);

            _curSelBtn = btmMonSkillBtn;

            LayoutRebuilder.ForceRebuildLayoutImmediate(_frame.parent as RectTransform);
        }

        #endregion


    }
}
