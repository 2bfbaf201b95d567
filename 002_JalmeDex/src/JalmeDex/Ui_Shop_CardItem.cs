/*
 * Shows one level's row in a season-card reward list, with a free box and a premium box. Init
 * checks that both configs share a level, places the row by its index and calls Refresh. Refresh
 * reads the player's recorded level and this season's saved claimed-level strings, colours the
 * row, then runs RefreshBox for the premium box and then the free box. RefreshBox sets each box's
 * visuals and the _canReceive flag, which the button handlers pass on to the owning season-card
 * panel. UpdateTrans shows or hides box effects by distance from a float index.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using System;
using System.Collections.Generic;

namespace JalmeDex
{
    /// <summary>
    /// 赛季卡UI配置
    /// </summary>
    public class Ui_Shop_CardItem : MonoBehaviour
    {
        /// <summary>
        /// 每一个格子的间隔(高度)
        /// </summary>
        public float Height
        {
            // Returns the vertical spacing that Init multiplies by the row index, so callers can
            // lay out or scroll the list in the same units.
            get { return _offPosY; }
        }

        [SerializeField]
        private GameObject _freeBoxRoot; //普通宝箱
        [SerializeField]
        private GameObject _payBoxRoot; //高级宝箱
        [SerializeField]
        private GameObject[] _freeBoxList; //普通宝箱id
        [SerializeField]
        private GameObject[] _payBoxList; //高级宝箱id
        [SerializeField]
        private GameObject _freeLock; //普通宝箱锁定存储
        [SerializeField]
        private GameObject _payLock; //高级宝箱锁定存储
        [SerializeField]
        private GameObject _freeOpenBox; //普通领取后
        [SerializeField]
        private GameObject _payOpenBox; //高级领取后
        [SerializeField]
        private GameObject[] _effObj; //特效
        [SerializeField]
        private GameObject[] _effRoot; //特效根节点
        [SerializeField]
        private Vector3 _effRootoLOcalPos;
        [SerializeField]
        private Image[] _itemBg; //Item背景图
        [SerializeField]
        private Color[] _curItemBgColor; //Item背景图（正在进行的）
        [SerializeField]
        private Color[] _itemBgColor;
        [SerializeField]
        private Image _levelImage; //楼层背景
        [SerializeField]
        private Text _textLevel; //楼层文字
        [SerializeField]
        private Text _textDesc; //楼层描述文字
        [SerializeField]
        private float _levelScale; //缩放值
        [SerializeField]
        private Color[] _levelSpColor; //楼层背景颜色
        [SerializeField]
        private Color[] _levelTextColor; //楼层文本颜色
        [SerializeField]
        private float _offPosY; //间距高度
        [SerializeField]
        private Image[] _boxFreeImage;
        [SerializeField]
        private Image[] _boxHighImage;
        [SerializeField]
        private Ui_ShopSeasonCard _ui_card;

        /// <summary>
        /// Box local positions captured in Awake. RefreshBox writes them back on every refresh, so
        /// offsets left by a box animation are cleared.
        /// </summary>
        private Vector3[] _freeBoxPos = new Vector3[2];
        private Vector3[] _payBoxPos = new Vector3[2];

        private string _highValue;//已经领取的高级宝箱
        private string _commValue;//已经领取的初级宝箱
        /// <summary>
        /// Claimed levels parsed from _highValue. RefreshBox treats an empty list as "premium tier
        /// not receivable".
        /// </summary>
        private List<int> _highValueList;//已经领取的高级宝箱
        private List<int> _commValueList;//已经领取的初级宝箱

        /// <summary>
        /// Only RefreshBox changes this, and only for the premium box. OpenPanle passes it as the
        /// receive flag for premium rewards.
        /// </summary>
        private bool _canReceive = true;//点击是否触发领取操作
        /// <summary>
        /// Effect instances by tier: entry 0 for free and entry 1 for premium. UpdateTrans
        /// re-centres them.
        /// </summary>
        private GameObject[] _eff = new GameObject[2];//特效物体

        private bool isHavefreeEff;
        private bool isHaveHighEff;
        eItemType _highType;
        eItemType _commType;
        RectTransform _rectTrans;

        private bool _isUnLock; //是否已经通关
        private int _level;
        SeasonCardCfg _highCard;//高级配置
        SeasonCardCfg _comCard;//普通配置
        private bool _isCommUnLock = true; //普通宝箱是否解锁
        private int _index;
        /// <summary>
        /// Exclusive upper bound of the record-level range in which Refresh highlights this row as
        /// the current one.
        /// </summary>
        DInt _nextLevel;

        private void Awake()
        {
            // Sets DOTween's global time scale, so every tween in the game is affected, not only
            // this row's.
            DG.Tweening.DOTween.timeScale = 1;
            _rectTrans = this.gameObject.GetComponent<RectTransform>();

            // Both box arrays must hold at least two entries, because indexes 0 and 1 are read
            // here and in RefreshBox.
            _freeBoxPos[0] = _freeBoxList[0].transform.localPosition;
            _freeBoxPos[1] = _freeBoxList[1].transform.localPosition;
            _payBoxPos[0] = _payBoxList[0].transform.localPosition;
            _payBoxPos[1] = _payBoxList[1].transform.localPosition;
        }

        public void Init(SeasonCardCfg highCard, SeasonCardCfg comCard, int index, Vector3 pos, DInt nextLevel, bool isCommUnLock = true)
        {
            // A mismatch logs an error and returns before any state is stored, so the row keeps
            // its previous data and position.
            if (highCard._level != comCard._level)
            {
                Debug.LogError($"赛季卡：item楼层信息不一致！ index：[{index}");
                return;
            }
            _highCard = highCard;
            _comCard = comCard;
            _level = highCard._level;
            _index = index;
            _nextLevel = nextLevel;
            // Rows stack downward. For example, index 3 with _offPosY 200 moves the row 600 units
            // below the given pos.y.
            pos.y -= index * _offPosY;
            _rectTrans.anchoredPosition = pos;
            _isCommUnLock = isCommUnLock;

            Refresh();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void Refresh()
        {
            // Current row: the record level lies in [_level, _nextLevel). For example, with _level
            // 5 and _nextLevel 8, records 5 to 7 land here. A record of 9 takes the passed branch,
            // and a record of 4 takes the last branch.
            if (Game_SaveLoad.rwEndlessRecordLevel >= _level && Game_SaveLoad.rwEndlessRecordLevel < _nextLevel)
            {
                _levelImage.transform.localScale = new Vector3(_levelScale, _levelScale, 0);
                _levelImage.color = _levelSpColor[1];
                _textLevel.color = _levelTextColor[1];
                _textDesc.color = _levelTextColor[1];
                _itemBg[0].color = _curItemBgColor[0];
                _itemBg[1].color = _curItemBgColor[1];
            }
            else if (Game_SaveLoad.rwEndlessRecordLevel > _level)
            {
                _levelImage.transform.localScale = new Vector3(0.9f, 0.9f, 0);
                _levelImage.color = _levelSpColor[0];
                _textLevel.color = _levelTextColor[0];
                _textDesc.color = _levelTextColor[0];
                _itemBg[0].color = _itemBgColor[0];
                _itemBg[1].color = _itemBgColor[1];
            }
            else
            {
                _levelImage.transform.localScale = new Vector3(0.9f, 0.9f, 0);
                _levelImage.color = _levelSpColor[2];
                _textLevel.color = _levelTextColor[2];
                _textDesc.color = _levelTextColor[2];
                _itemBg[0].color = _itemBgColor[0];
                _itemBg[1].color = _itemBgColor[1];
            }

            _isUnLock = Game_SaveLoad.rwEndlessRecordLevel >= _level; //3-1 大于赛季卡1-2 解锁
            // Each tier's claimed levels are stored per season as a comma-separated string. A
            // missing entry returns string.Empty.
            _highValue = Game_SaveLoad.getSeasonCardVal<string>("high", _ui_card.rSeasonId, string.Empty);
            _commValue = Game_SaveLoad.getSeasonCardVal<string>("comm", _ui_card.rSeasonId, string.Empty);
            _highValueList = new List<int>();
            _commValueList = new List<int>();
            if (Ex.isNotNull(_highValue))
            {
                string[] arry = _highValue.Split(',');
                // The premium list is filled only when the first entry is "0", and that "0" is
                // kept in the list. For example, "0,3,7" becomes [0,3,7], while "3,7" leaves the
                // list empty. int.Parse throws on any non-numeric entry.
                if (arry[0] == "0")
                {
                    for (int i = 0; i < arry.Length; i++)
                    {
                        _highValueList.Add(int.Parse(arry[i]));
                    }
                }
            }

            if (Ex.isNotNull(_commValue))
            {
                string[] arry = _commValue.Split(',');
                for (int i = 0; i < arry.Length; i++)
                {
                    _commValueList.Add(int.Parse(arry[i]));
                }
            }

            // When the free tier is not unlocked, this level is added to the free list. RefreshBox
            // then shows the free box as already opened instead of offering it.
            if(!_isCommUnLock && _commValueList.IndexOf(_level) == -1)
            {
                _commValueList.Add(_level);
            }

            Ex.textSet(_textLevel, _level.ToString());

            // Premium box first, with isHigh true, so _canReceive reflects the premium state. The
            // free call below never changes it.
            RefreshBox
            (
                _payBoxRoot,
                _payOpenBox,
                _payLock,
                _payBoxList,
                _highCard,
                _highValueList,
                _effRoot[1],
                _payBoxPos,
                ref isHaveHighEff,
                _isUnLock,
                true
            );
            RefreshBox
            (
                _freeBoxRoot,
                _freeOpenBox,
                _freeLock,
                _freeBoxList,
                _comCard,
                _commValueList,
                _effRoot[0],
                _freeBoxPos,
                ref isHavefreeEff,
                _isUnLock
            );
        }

        /// <summary>
        /// 刷新宝箱状态
        /// </summary>
        /// <param name="root"></param>
        /// <param name="openBox"></param>
        /// <param name="lockObj"></param>
        /// <param name="boxList"></param>
        /// <param name="card"></param>
        /// <param name="dotOpenLevels"></param>
        /// <param name="effRoot"></param>
        /// <param name="boxPosList"></param>
        /// <param name="haveEff"></param>
        /// <param name="isUnLock"></param>
        /// <param name="isHigh"></param>
        void RefreshBox(GameObject root, GameObject openBox, GameObject lockObj, GameObject[] boxList, SeasonCardCfg card, List<int> dotOpenLevels, GameObject effRoot, Vector3[] boxPosList, ref bool haveEff, bool isUnLock, bool isHigh = false)
        {
            // root must carry a Button. Its enabled state decides whether the box can be clicked.
            var btn = root.GetComponent<Button>();

            //宝箱偏移值
            for (int i = 0; i < 2; i++)
            {
                boxList[i].transform.localPosition = boxPosList[i];
            }

            // Box states: a level that is claimed (in dotOpenLevels) shows the open box. An
            // unlocked, unclaimed level shows a live box. Anything else shows a locked box.
            if (isUnLock || dotOpenLevels.IndexOf(_level) != -1)
            {
                // For the free box this also needs _isCommUnLock. Because Refresh has already
                // added the level to the free list when the free tier is locked, that case reaches
                // the opened-box branch.
                if (dotOpenLevels.IndexOf(_level) == -1 && (isHigh || (!isHigh && _isCommUnLock)))
                {
                    Ex_GameObject.to(root, true);
                    Ex_GameObject.to(openBox, false);
                    Ex_GameObject.to(lockObj, false);

                    Animation animation;
                    //普通
                    if (card._boxQuality == 0)
                    {
                        Ex_GameObject.to(boxList[0], true);
                        Ex_GameObject.to(boxList[1], false);

                        // The effect is reparented under the visible box's "body" child so that it
                        // follows that box. Its animation is disabled until the receivable branch
                        // enables it.
                        effRoot.transform.parent = boxList[0].transform.Find("body");
                        effRoot.transform.localPosition = _effRootoLOcalPos;

                        animation = boxList[0].GetComponent<Animation>();
                        animation.enabled = false;
                    }
                    else if (card._boxQuality == 1)
                    {
                        Ex_GameObject.to(boxList[0], false);
                        Ex_GameObject.to(boxList[1], true);

                        effRoot.transform.parent = boxList[1].transform.Find("body");
                        effRoot.transform.localPosition = _effRootoLOcalPos;

                        animation = boxList[1].GetComponent<Animation>();
                        animation.enabled = false;
                    }
                    else
                    {
                        Debug.LogError("宝箱品质异常！");
                        Ex_GameObject.to(boxList[0], false);
                        Ex_GameObject.to(boxList[1], false);
                        return;
                    }

                    // Only the premium box with no parsed claimed levels gets here. It is shown
                    // still and unanimated, cannot be received, and gets effect prefab 0.
                    if (dotOpenLevels.Count <= 0 & isHigh)//高级宝箱控制
                    {
                        if (isHigh)
                        {
                            _canReceive = false;
                        }
                        GameObject go;
                        // An effect is instantiated only when effRoot has no child yet. Later
                        // refreshes reuse that first child, so once created it is not swapped for
                        // the other prefab.
                        if (effRoot.transform.childCount <= 0)
                        {
                            go = GameObject.Instantiate(_effObj[0], effRoot.transform);
                        }
                        else
                        {
                            go = effRoot.transform.GetChild(0).gameObject;
                        }

                        if (isHigh)
                        {
                            _eff[1] = go;
                        }
                        else
                        {
                            _eff[0] = go;
                        }

                        go.transform.localPosition = Vector3.zero;
                    }
                    else
                    {
                        //动画播放
                        if (animation != null)
                        {
                            animation.enabled = true;
                            animation.Play();
                        }

                        if (isHigh)
                        {
                            _canReceive = true;
                        }

                        GameObject go;
                        if (effRoot.transform.childCount <= 0)
                        {
                            go = GameObject.Instantiate(_effObj[1], effRoot.transform);
                        }
                        else
                        {
                            go = effRoot.transform.GetChild(0).gameObject;
                        }

                        if (isHigh)
                        {
                            _eff[1] = go;
                        }
                        else
                        {
                            _eff[0] = go;
                        }

                        go.transform.localPosition = Vector3.zero;
                    }

                    // UpdateTrans reads this, through the ref to isHavefreeEff or isHaveHighEff,
                    // to decide whether to show the effect root.
                    haveEff = true;
                    btn.enabled = true;
                }
                else
                {
                    // Claimed: the closed box root is hidden, the opened box is shown and the
                    // button is disabled. _canReceive is left unchanged here.
                    haveEff = false;

                    //领取
                    Ex_GameObject.to(root, false);
                    Ex_GameObject.to(openBox, true);
                    btn.enabled = false;
                }
            }
            else
            {
                haveEff = false;
                //未开启
                Ex_GameObject.to(root, true);
                Ex_GameObject.to(openBox, false);
                // Locked: the box is shown under its lock icon, but the button stays enabled, so a
                // click still opens the reward panel with the receive flag false.
                Ex_GameObject.to(lockObj, true);

                if (card._boxQuality == 0)
                {
                    Ex_GameObject.to(boxList[0], true);
                    Ex_GameObject.to(boxList[1], false);
                }
                else if (card._boxQuality == 1)
                {
                    Ex_GameObject.to(boxList[0], false);
                    Ex_GameObject.to(boxList[1], true);
                }
                else
                {
                    Debug.LogError("宝箱品质异常！");
                    Ex_GameObject.to(boxList[0], false);
                    Ex_GameObject.to(boxList[1], false);
                    return;
                }

                if (isHigh)
                {
                    _canReceive = false;
                }

                btn.enabled = true;
            }
        }

        /// <summary>
        /// 更新一些表现控制
        /// </summary>
        public void UpdateTrans(float index)
        {
            // Distance from the given index to this row's index, without sign. For example, _index
            // 4 with index 2.2 gives 1.8, which is above 1.5, so both effects are hidden.
            float result = index - _index;
            result = result < 0 ? -result : result;

            if (result > 1.5f)
            {
                Ex_GameObject.to(_effRoot[0], false);
                Ex_GameObject.to(_effRoot[1], false);
                return;
            }

            // Rows within range show only the effects RefreshBox recorded. Each instance is
            // re-centred on its root.
            if (isHavefreeEff)
            {
                Ex_GameObject.to(_effRoot[0], true);

                if (_eff[0] != null)
                {
                    _eff[0].transform.localPosition = Vector3.zero;
                }
            }

            if (isHaveHighEff)
            {
                Ex_GameObject.to(_effRoot[1], true);

                if (_eff[1] != null)
                {
                    _eff[1].transform.localPosition = Vector3.zero;
                }
            }
        }

        public void ui_btn_High()
        {
            OpenPanle(_highCard, true);
        }

        public void ui_btn_free()
        {
            OpenPanle(_comCard, false);
        }

        /// <summary>
        /// The third argument tells the panel whether the reward can be received: _canReceive for
        /// premium and _isUnLock for free. Award types other than confirm and optional open
        /// nothing.
        /// </summary>
        private void OpenPanle(SeasonCardCfg cfg, bool isHigh)
        {
            if (cfg._awardType == eAwardType.confirm)
            {
                _ui_card.ShowPanelAward(cfg, isHigh, isHigh ? _canReceive : _isUnLock);
            }
            else if (cfg._awardType == eAwardType.optional)
            {
                _ui_card.ShowPanelOptional(cfg, isHigh, isHigh ? _canReceive : _isUnLock);
            }
        }

        public void OnFreeClickDown()
        {
            foreach (var image in _boxFreeImage)
            {
                // DOKill(true) completes any running colour tween first, so press and release
                // tints don't stack. SetUpdate(true) makes the 0.3-second tween ignore Unity's
                // time scale.
                image.DOKill(true);
                image.DOColor(Ex.strColor("#787878ff"), 0.3f).SetUpdate(true);
            }
        }

        public void OnFreeClickUp()
        {
            foreach (var image in _boxFreeImage)
            {
                // Release tweens the free box images back to white with the same kill-then-tween
                // pattern as the press handler.
                image.DOKill(true);
                image.DOColor(Color.white, 0.3f).SetUpdate(true);
            }
        }

        public void OnHighClickDown()
        {
            foreach (var image in _boxHighImage)
            {
                image.DOKill(true);
                // Same press tint as the free box, applied to the premium box images.
                image.DOColor(Ex.strColor("#787878ff"), 0.3f).SetUpdate(true);
            }
        }

        public void OnHighClickUp()
        {
            foreach (var image in _boxHighImage)
            {
                image.DOKill(true);
                // Release restores white on the premium box images over 0.3 seconds, also
                // independent of Unity's time scale.
                image.DOColor(Color.white, 0.3f).SetUpdate(true);
            }
        }

    }
}
