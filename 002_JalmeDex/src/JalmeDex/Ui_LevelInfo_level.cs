/*
 * Drives one item in a horizontal level strip. SetLock or one of the initLevel overloads places it
 * at _startPosX + _index * 190 and gives it a locked, unlocked, boss or mode-name look. refresh
 * then takes the selected position and scales, tints, shifts and turns the item by its distance
 * from that position. Items farther away than _maxOffset are hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using System;

namespace JalmeDex
{
    public class Ui_LevelInfo_level : MonoBehaviour
    {
        /// <summary>
        /// Maps a mode string to the localization key that initLevel(string) shows.
        /// </summary>
        [SerializeField]
        private LevelModName[] _modeNames;

        [SerializeField]
        private int _startPosX = 450;
        [SerializeField]
        private float _maxOffset = 3.5f;
        [SerializeField]
        private int _maxPosX = 300;
        [SerializeField]
        private float _maxRotY = 90;

        public Text _levelName;

        public int _index;

        [SerializeField]
        private RectTransform _rect, _rectBg;
        [SerializeField]
        private Image _img_bg;
        [SerializeField]
        private Image _img_boss_lock;
        [SerializeField]
        private Image _img_boss_active;
        [SerializeField]
        private Image _img_lock;

        /// <summary>
        /// Locked items keep their lock colour and scale in refresh and are only moved and turned.
        /// </summary>
        private bool isLock = false;

        [SerializeField]
        private Color _color_stand;
        [SerializeField]
        private Color _color_wait;
        [SerializeField]
        private Color _color_lock;
        /// <summary>
        /// The scale and colour curves are read for offsets below 1. The position curve is read
        /// past 1 and the rotation curve past 2, each over an offset scaled to 0..1.
        /// </summary>
        [SerializeField]
        private AnimationCurve _curve_scale;
        [SerializeField]
        private AnimationCurve _curve_color;
        [SerializeField]
        private AnimationCurve _curve_posx;
        [SerializeField]
        private AnimationCurve _curve_roty;


        /// <summary>
        /// 锁定状态
        /// </summary>
        public void SetLock(int index)
        {
            isLock = true;
            this._index = (index);
            // With the default start of 450, index 2 sits at x = 450 + 2 * 190 = 830.
            _rect.anchoredPosition = Vector2.right * (_startPosX + _index * 190);
            transform.localScale = Vector2.one;
            _rectBg.localScale = Vector2.one * 0.7f;
            _img_bg.color = _color_lock;


            Ex_GameObject.to(_img_boss_active.gameObject, false);
            Ex_GameObject.to(_levelName.gameObject, false);


            Ex_GameObject.to(_img_lock.gameObject, true);
            Ex_GameObject.to(_img_boss_lock.gameObject, false);
        }

        /// <summary>
        /// 初始化关卡
        /// </summary>
        public void initLevel(int index, int levelID,int curLevel)
        {
            this._index = index;
            _rect.anchoredPosition = Vector2.right * (_startPosX + _index * 190);
            // levelID is zero-based, so the number shown is levelID + 1.
            int _myLevel = levelID + 1;

            // This is the last digit of the level number. Levels ending in 0, 3 or 6, such as 13,
            // 16 and 20, get the boss icons.
            int myLevelRef = _myLevel % 10;//整除到10
            // A level is locked when it is more than one past curLevel. With curLevel 12, level 13
            // is open and level 14 is locked.
            if (_myLevel > curLevel + 1)
            {
                isLock = true;
                transform.localScale = Vector2.one;
                _rectBg.localScale = Vector2.one * 0.7f;
                _img_bg.color = _color_lock;


                Ex_GameObject.to(_img_boss_active.gameObject, false);
                Ex_GameObject.to(_levelName.gameObject, false);
                if(myLevelRef == 0 || myLevelRef == 3 || myLevelRef == 6)
                { 
                    Ex_GameObject.to(_img_lock.gameObject, false);
                    Ex_GameObject.to(_img_boss_lock.gameObject, true);
                }
                else
                {
                    Ex_GameObject.to(_img_lock.gameObject, true);
                    Ex_GameObject.to(_img_boss_lock.gameObject, false);
                }
            }
            else
            {
                isLock = false;
                Ex_GameObject.to(_levelName.gameObject, true);
                Ex.textSet(_levelName, _myLevel.ToString());
                _rectBg.localScale = Vector2.one;
                _img_bg.color = _color_wait;

                Ex_GameObject.to(_img_lock.gameObject, false);
                Ex_GameObject.to(_img_boss_lock.gameObject, false);
                bool bossActive = false;
                // The active boss icon shows only on the level right after curLevel, only when
                // that level's last digit is 0, 3 or 6, and only while the cleared level is below
                // the last level index.
                if (_myLevel == curLevel + 1)
                {
                    if (myLevelRef == 0 || myLevelRef == 3 || myLevelRef == 6)
                    {
                        if (Game_SaveLoad.rwClearLevel < (Vals.Inst.getTotalLevelCount() - 1))//不是最后1关
                        {
                            bossActive = true;
                        }
                    }
                }
                Ex_GameObject.to(_img_boss_active.gameObject, bossActive);
            }

        }

        /// <summary>
        /// This overload always builds an unlocked item and takes the boss flag straight from the
        /// caller.
        /// </summary>
        public void initLevel(int index,int levelID,bool _isBoss)
        {
            this._index = index;
            _rect.anchoredPosition = Vector2.right * (_startPosX + _index * 190);
            int _myLevel = levelID + 1;

            isLock = false;
            Ex_GameObject.to(_levelName.gameObject, true);
            Ex.textSet(_levelName, _myLevel.ToString());
            _rectBg.localScale = Vector2.one;
            _img_bg.color = _color_wait;

            Ex_GameObject.to(_img_lock.gameObject, false);
            Ex_GameObject.to(_img_boss_lock.gameObject,false);
            Ex_GameObject.to(_img_boss_active.gameObject, _isBoss);
        }

        /// <summary>
        /// 初始化内容
        /// </summary>
        /// <param name="mode">Mode.</param>
        public void initLevel(string mode)
        {
            _index = 0;
            _rect.anchoredPosition = Vector2.right * _startPosX;
            Ex.textSetLocal(_levelName, Ex.find(_modeNames, val => val._mode == mode)._modeName);

            // The boss icon is shown only for the "Game_Level_Normal" mode.
            Ex_GameObject.to(_img_boss_active.gameObject, mode == "Game_Level_Normal");

            Ex_GameObject.to(_img_lock.gameObject, false);
            Ex_GameObject.to(_img_boss_lock.gameObject, false);
        }

        //standId : 当前选择了第几个item
        public void refresh(float standId)
        {
            // offset becomes the absolute distance from the selected position, and left records
            // which side the item is on.
            float offset = _index - standId;
            bool left = offset < 0;
            offset = left ? -offset : offset;
            if (offset > _maxOffset)
            {
                Ex_GameObject.to(gameObject, false);
                return;
            }
            Ex_GameObject.to(gameObject, true);
            if (!isLock)
            {
                float scale = 1f;
                // Scale and colour follow the curves only within one step of the selection.
                // Farther items use scale 1 and the wait colour.
                if (offset < 1)
                {
                    scale = _curve_scale.Evaluate(offset);
                }
                transform.localScale = Vector2.one * scale;
                Color _color = _color_wait;
                if (offset < 1)
                {
                    _color = Color.Lerp(_color_stand, _color_wait,
                        _curve_color.Evaluate(offset));
                }
                else if (offset > 2)
                {
                    // Darkens linearly from factor 1 at offset 2 to 0.5 at _maxOffset, so 2.75
                    // gives 0.75 with the default 3.5. Alpha is reset because the multiply also
                    // scales it.
                    _color *= 1 - 0.5f * (offset - 2) / (_maxOffset - 2);
                    _color.a = 1;
                }
                _img_bg.color = _color;
            }

            float posx = 0;
            if (offset > 1)
            {
                // The shift is 0 at offset 1 and reaches _maxPosX * curve(1) at _maxOffset. The
                // sign below depends on the item's side.
                posx = _curve_posx.Evaluate((offset - 1) / (_maxOffset - 1)) * _maxPosX;
            }
            _rectBg.anchoredPosition = Vector2.right * posx * (left ? 1 : -1);
            float roty = 0f;
            if (offset > 2)
            {
                // Rotation starts at offset 2 and reaches _maxRotY * curve(1) at _maxOffset. Its
                // sign also depends on the side.
                roty = _curve_roty.Evaluate((offset - 2) / (_maxOffset - 2)) * _maxRotY;
            }
            _rectBg.localRotation = Quaternion.Euler(0, roty * (left ? 1 : -1), 0);
        }
    }

    [Serializable]
    public class LevelModName
    {
        public string _mode;
        public string _modeName;
    }
}
