/*
 * Drives the battle HUD strip for level progress, elite markers and the next-round button. It also
 * holds references to wave, arena, disguise and progress-slider widgets that the methods here
 * never touch. Elite markers come from a lazily created pool of clones of the `_eliteIcon`
 * template. `showEliteIcon` grows the pool one clone at a time and places each marker along the
 * elite frame's width. `hideAllEliteIcon` hides the template and every pooled clone. The other
 * methods set the bar fill, show or hide the bar's background and "frame" child, and switch the
 * next-round button between its enabled and disabled looks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JalmeDex;
using CommonCode;
namespace JalmeDex
{
    public class Ui_Battle_LevelInfo : MonoBehaviour
    {
        /// <summary>
        /// 关卡标题
        /// </summary>
        public Text _levelName;
        /// <summary>
        /// 进度条
        /// </summary>
        public Image _levelBar;
        /// <summary>
        /// 进度条边框
        /// </summary>
        public Image _levelBarFrame;
        /// <summary>
        /// 精英标志框
        /// </summary>
        public Image _eliteFrame;
        /// <summary>
        /// 精英标志
        /// </summary>
        public Image _eliteIcon;
        /// <summary>
        /// Boss标志
        /// </summary>
        public Image _bossIcon;
        /// <summary>
        /// 精英剩余数量
        /// </summary>
        public Text _killCountLeft;
        /// <summary>
        /// 波数
        /// </summary>
        public Text _wave;
        /// <summary>
        /// 波数怪物剩余数量
        /// </summary>
        public Text _waveMonLeft;
        /// <summary>
        /// 识破标志
        /// </summary>
        public Image _vipIcon;
        /// <summary>
        /// 识破时间
        /// </summary>
        public Text _vipAlive;
        /// <summary>
        /// 斗技场等级图标
        /// </summary>
        public Image _arenaLvIcon;
        /// <summary>
        /// 斗技场等级名称
        /// </summary>
        public Text _arenaLvName;
        /// <summary>
        /// 斗技场时间计数
        /// </summary>
        public Text _arenaTimeCount;
        /// <summary>
        /// 进度条
        /// </summary>
        public Slider _playerProgress;
        public Slider _enemyProgress;
        public Text _playerName;
        public Text _vsRoleName;
        /// <summary>
        /// 精英标志List
        /// </summary>
        private List<Image> _eliteIconList = null;

        public Image _targetHp;
        /// <summary>
        /// 下一波按钮
        /// </summary>
        public Button _btnNextRound;
        /// <summary>
        /// 下一波icon
        /// </summary>
        public Image _spNextRoundIcon;

        public Season2.GlobalSkyColorAni _skyColorAni;

        /// <summary>
        /// 显示或隐藏进度条背景与边框
        /// </summary>
        /// <param name="value"></param>
        public void ShowBar(bool value)
        {
            // `_levelBar` acts as the guard even though only this object's Image and its "frame"
            // child are touched, so with no bar assigned the call changes nothing.
            if (_levelBar == null)
            {
                return;
            }
            // This assumes an Image on the same GameObject; without one, `GetComponent` returns
            // null and this line throws.
            gameObject.GetComponent<Image>().enabled = value;
            // `Find` looks for a direct child named "frame"; if it is missing, only the background
            // Image is toggled.
            Transform transform = base.transform.Find("frame");
            if (transform != null)
            {
                transform.gameObject.SetActive(value);
            }
        }
        /// <summary>
        /// 隐藏所有精英怪物标志
        /// </summary>
        public void hideAllEliteIcon()
        {
            if (_eliteIconList == null)
            {
                // Creating the list here lets a hide run before any show. The 8 is only the
                // starting capacity, and the list grows past it.
                _eliteIconList = new List<Image>(8);
            }
            // The template sits under its own parent and is hidden along with the clones, so only
            // pooled clones are ever visible as markers.
            _eliteIcon.gameObject.to(false);
            foreach (Image eliteIcon in _eliteIconList)
            {
                eliteIcon.gameObject.to(false);
            }
        }

        public void SetLevelBarFilAmount(float value)
        {
            if (_levelBar == null)
            {
                return;
            }
            _levelBar.fillAmount = value;
        }
        /// <summary>
        /// 显示精英标志
        /// </summary>
        /// <param name="index">索引顺序</param>
        /// <param name="rate">位置</param>
        public void showEliteIcon(int index, float rate)
        {
            if (_eliteIconList == null){
                _eliteIconList = new List<Image>(8);
            }
            // Each call adds at most one clone, so indexes must be shown in order 0, 1, 2… For
            // example, with an empty pool and index 1, one clone is added at 0 and the lookup of
            // [1] below throws.
            if (index > _eliteIconList.Count - 1){
                Image instance = Image.Instantiate(_eliteIcon);
                instance.gameObject.to(true);
                // The clone is created without a parent and then moved under the elite frame.
                // `anchoredPosition3D` below is therefore relative to that frame.
                instance.rectTransform.SetParent(_eliteFrame.rectTransform);
                // The Y scale of -1 flips each clone vertically, and the rotation is reset so the
                // clone does not keep the template's angles.
                instance.rectTransform.localScale = new Vector3(1, -1, 1);
                instance.rectTransform.localEulerAngles = Vector3.zero;
                _eliteIconList.Add(instance);
            }

            Image img = _eliteIconList[index];
            img.gameObject.to(true);
            Vector2 size = _eliteFrame.rectTransform.sizeDelta;
            // `rate` is a fraction of the frame width. For example, a width of 400 and a rate of
            // 0.25 put the marker 100 units along x from its anchor, with y at 0.
            img.rectTransform.anchoredPosition3D = new Vector3(size.x * rate, 0);
        }

        /// <summary>
        /// Sets the button background colour, the icon tint and `interactable` together, so the
        /// look always matches whether the button can be clicked.
        /// </summary>
        public void SetBtnNextRound(bool isEnable){
            if (isEnable) {
                _btnNextRound.GetComponent<Image>().color = CommonCode.Ex.strColor("#856606ff");
                _spNextRoundIcon.color = CommonCode.Ex.strColor("#000000ff");
                _btnNextRound.interactable = true;
            } else {
                _btnNextRound.GetComponent<Image>().color = CommonCode.Ex.strColor("#1f1820ff");
                _spNextRoundIcon.color = CommonCode.Ex.strColor("#4a4a4aff");
                _btnNextRound.interactable = false;
            }
        }
    }
}
