/*
 * Drives the status panel that floats above a role in the 3D world. Each msg_setRoleStaus call
 * eases the health, shield, mana, anger, golden anger, thunder power and HP-shield bars toward new
 * fill values, shows or hides each bar by its value, then fades buff icons that are close to
 * expiry. showBuff keeps an ordered buff list and hands updateBuffIcons to _updateBuffOnce.
 * updateBuffIcons lays the icons out in a grid and keeps previously shown buffs in their earlier
 * slots. When the role is the level's player, the panel is collapsed to zero scale and the buff
 * state and fade alphas are sent through NotifyManager. Bubble and timer text are shown
 * separately, animated with a coroutine and DOTween scaling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;
using Shimmer;

//模型自己的头顶文字
namespace JalmeDex
{
    public class Ui_3dWorld_RoleStatus : Ui_3dWorld_Cell
    {
        /// <summary>
        /// Horizontal step between buff icons, added per column to the grid origin's x; column 3
        /// sits 1.5 to the right.
        /// </summary>
        private const float _iconInvX = 0.5f;
        /// <summary>
        /// Vertical step per row, added to y; row 1 sits 0.6 above row 0.
        /// </summary>
        private const float _iconInvY = 0.6f;
        /// <summary>
        /// Grid width; icon index 7 lands at row 1, column 2.
        /// </summary>
        private const int _iconPerRow = 5;

        //buff 消失
        //彩虹色消失时间
        private const float _iconBreathOnTimeLeft = 3f;
        //彩虹色逐渐闪现转变时间
        private const float _iconBreathInv = 0.5f;
        //彩虹色间隔 _iconBreathOnTimeLeft / _iconBreathDiv
        private const float _iconBreathDiv = 2f;

        /// <summary>
        /// Scene-assigned parts. Each bar pair eases at two rates: the plain bar at 4% of the gap
        /// per call, the "Inst" bar at 20%, and the "Inst" bar snaps down on loss.
        /// </summary>
        [Header("------")]
        [SerializeField] private Image _hpShieldFrame;
        [SerializeField] private Image _hp;
        [SerializeField] private Image _hpInst;
        [SerializeField] private Image _shield;
        [SerializeField] private Image _shieldInst;
        [SerializeField] private Image _manaFrame;
        [SerializeField] private Image _mana;
        [SerializeField] private Image _manaShield;
        [SerializeField] private Image _angryFrame;
        [SerializeField] private Image _angry;
        [SerializeField] private Image _goldenAngry;
        [SerializeField] private Image _thunderPowerFrame;
        [SerializeField] private Image _thunderPower;
        [SerializeField] private Image _hpShield;
        [SerializeField] private Text _bubbleText;
        [SerializeField] private Text _timeText;
        [SerializeField] private Text _exMsgText; //额外信息
        /// <summary>
        /// Template for buff icons. It is hidden in Start, cloned by getBuffIcon, and its anchored
        /// position (shifted 1 left) is the grid origin.
        /// </summary>
        [SerializeField] private SpriteRenderer _buffProto;
        /// <summary>
        /// Effect spawned under _goldenAngry each time that bar goes from hidden to shown.
        /// </summary>
        [SerializeField] private CommonCode.RefGameObject _goSpAngryFxPfb;
        [SerializeField] private Ui_3dworld_RoleStatusSprCfg[] _repImg;
        /// <summary>
        /// Overlap levels in the same order as _showIconBuffs, rebuilt by updateBuffIcons and sent
        /// with PlayerBuffState.
        /// </summary>
        private List<int> _lsBuffNum = new List<int>();
        /// <summary>
        /// Set only when msg_setRoleStaus receives the level's player. A non-null value changes how
        /// stack text is shown and turns on both notifications.
        /// </summary>
        private Game_Role _player = null;//玩家的总血条+seat上的静态血条
        /// <summary>
        /// Ordered by the time each buff was last shown, most recent last, and capped at 64
        /// entries.
        /// </summary>
        private List<Game_RoleBuff> _buffList = null;  //buff
        /// <summary>
        /// Pool of cloned icon renderers indexed by grid slot; it grows through getBuffIcon and is
        /// never trimmed.
        /// </summary>
        private List<SpriteRenderer> _buffIconList = null;
        /// <summary>
        /// Sprites in display order, parallel to _showIconBuffs; a buff with several icons appears
        /// once per icon.
        /// </summary>
        private List<Sprite> _showIconList = null;
        private List<Sprite> _tempIconList;
        private List<Game_RoleBuff> _showIconBuffs;
        /// <summary>
        /// Display order from the previous rebuild, used to keep icons that are still present in
        /// their old positions.
        /// </summary>
        private List<Game_RoleBuff> _lastIconBuffs;
        private List<Game_RoleBuff> _tempIconBuffs;
        /// <summary>
        /// The running bubble coroutine, stopped before a new one starts.
        /// </summary>
        private IEnumerator coShow;

        /// <summary>
        /// Buffs and their fade alphas sent with PlayerBuffDisapear; the two lists are kept
        /// parallel with one entry per buff.
        /// </summary>
        List<Game_RoleBuff> _lsDisapearBuff = new List<Game_RoleBuff>();
        List<float> _lsDisapearBuffAlpha = new List<float>();

        /// <summary>
        /// Hides the template so only the cloned icons ever show.
        /// </summary>
        void Start()
        {
            CommonCode.Ex_GameObject.to(_buffProto.gameObject, false);
        }

        /// <summary>
        /// Stops running tweens on the icon transforms and on the bubble's RectTransform as the
        /// object is destroyed.
        /// </summary>
        void OnDestroy()
        {
            CommonCode.Glb.gcRemove(gameObject);

            if (_buffIconList != null)
            {
                foreach (var c in _buffIconList)
                {
                    c.transform.DOKill(false);
                }
            }

            if (_bubbleText != null)
            {
                RectTransform rect = _bubbleText.transform.parent.GetComponent<RectTransform>();
                if (rect != null)
                {
                    rect.DOKill(false);

                }
            }
        }

        public override object onMsg(params object[] rawData)
        {
            // The role sends its transform at init; the panel follows it from then on.
            if (rawData.getVal<string>(0, "").Equals("msg_initRoleStatus"))
            {
                // Index 1 is read as a Transform (null if absent). Any other message is ignored,
                // and null is always returned.
                rwBaseTrans = rawData.getVal<Transform>(1, null);
            }
            return null;
        }

        /// <summary>
        /// Values are fill fractions, and any value below -1 hides its bar. Each call closes only
        /// part of the gap, so repeated calls are needed to settle. Example: hp falls from 1 to
        /// 0.5; _hp moves to 0.98 on the first call while _hpInst snaps to 0.5.
        /// </summary>
        public void msg_setRoleStaus(float hpVal, float shieldVal, float manaVal, float angryVal, float manaShieldVal, float goldenAngryVal, float thunderPowerVal, float hpShieldVal, Game_Role role)
        {
            //玩家总血条
            _hp.fillAmount += (hpVal - _hp.fillAmount) * 0.04f;
            // On a rise the fast bar eases instead of snapping; from 0.5 toward 0.9 it reaches
            // 0.58 after one call.
            if (_hpInst.fillAmount > hpVal)
            {
                _hpInst.fillAmount = hpVal;
            }
            else
            {
                _hpInst.fillAmount += (hpVal - _hpInst.fillAmount) * 0.2f;
            }

            Game_Level rw = Game_Level.rwInst;
            // Only the level's player is recorded, and its panel is collapsed to zero scale. The
            // scale check avoids reassigning the scale on every call.
            if (rw != null && role == rw.rPlayer)
            {
                this._player = role;
                if (gameObject.transform.localScale.x != 0)
                {
                    gameObject.transform.localScale = Vector3.zero;
                }
            }

            if (role)
            {
                // This runs after the easing, so roles with perk_switchHp have both health bars
                // zeroed on every call.
                if (role.hasSpSkill("perk_switchHp"))//互换生命
                {
                    _hp.fillAmount = 0;
                    _hpInst.fillAmount = 0;
                }

                // The HP frame hides while the role ignores damage, unless the role is flagged to
                // still show HP.
                if (role.rwIgnoreDamage && !role.rwInIgnoreDamageShowHp)
                {
                    _hpShieldFrame.gameObject.to(false);
                }
                else
                {
                    _hpShieldFrame.gameObject.to(true);
                }
            }


            // The threshold is strict: -2 hides both shield images, but -1 keeps them shown. The
            // isActiveAndEnabled checks toggle an image only when its state actually changes.
            if (shieldVal < -1f)
            {
                if (_shield.isActiveAndEnabled)
                    _shield.to(false);
                if (_shieldInst.isActiveAndEnabled)
                    _shieldInst.to(false);
            }
            else
            {
                if (!_shield.isActiveAndEnabled)
                    _shield.to(true);
                if (!_shieldInst.isActiveAndEnabled)
                    _shieldInst.to(true);

                _shield.fillAmount += (shieldVal - _shield.fillAmount) * 0.04f;
                if (_shieldInst.fillAmount > shieldVal)
                {
                    _shieldInst.fillAmount = shieldVal;
                }
                else
                {
                    _shieldInst.fillAmount += (shieldVal - _shieldInst.fillAmount) * 0.2f;
                }
            }

            // Mana has no fast bar; only _mana eases, at the slow 4% rate.
            if (manaVal < -1f)
            {
                if (_manaFrame.isActiveAndEnabled)
                    _manaFrame.to(false);
                if (_mana.isActiveAndEnabled)
                    _mana.to(false);
            }
            else
            {
                if (!_manaFrame.isActiveAndEnabled)
                    _manaFrame.to(true);
                if (!_mana.isActiveAndEnabled)
                    _mana.to(true);
                _mana.fillAmount += (manaVal - _mana.fillAmount) * 0.04f;
            }

            if (angryVal < -1f)
            {
                if (_angryFrame.isActiveAndEnabled)
                    _angryFrame.to(false);
                if (_angry.isActiveAndEnabled)
                    _angry.to(false);
            }
            else
            {
                if (!_angryFrame.isActiveAndEnabled)
                    _angryFrame.to(true);
                if (!_angry.isActiveAndEnabled)
                    _angry.to(true);
                _angry.fillAmount += (angryVal - _angry.fillAmount) * 0.04f;
            }

            // The mana shield uses the faster 20% rate.
            if (manaShieldVal < -1f)
            {
                if (_manaShield.isActiveAndEnabled)
                    _manaShield.to(false);
            }
            else
            {
                if (!_manaShield.isActiveAndEnabled)
                    _manaShield.to(true);
                _manaShield.fillAmount += (manaShieldVal - _manaShield.fillAmount) * 0.2f;
            }

            // The golden anger, HP shield and thunder power references are optional; each block is
            // skipped when its reference is unassigned.
            if (_goldenAngry)
            {
                if (goldenAngryVal < -1f)
                {
                    if (_goldenAngry.isActiveAndEnabled)
                        _goldenAngry.to(false);
                }
                else
                {
                    // The effect is spawned only on the hidden-to-shown transition, then pinned to
                    // the bar's origin with no rotation.
                    if (!_goldenAngry.isActiveAndEnabled)
                    {
                        _goldenAngry.to(true);
                        if (_goSpAngryFxPfb.loaded)
                        {
                            GameObject fx = Game_ExFunc.instFx(_goSpAngryFxPfb.loaded, Vector3.zero, 1f, _goldenAngry.transform);
                            fx.transform.localPosition = Vector3.zero;
                            fx.transform.localRotation = Quaternion.identity;
                        }
                    }
                    _goldenAngry.fillAmount += (goldenAngryVal - _goldenAngry.fillAmount) * 0.2f;
                }
            }


            if (_hpShield)
            {
                if (hpShieldVal < -1f)
                {
                    if (_hpShield.isActiveAndEnabled)
                    {
                        _hpShield.to(false);
                    }
                }
                else
                {
                    if (!_hpShield.isActiveAndEnabled)
                    {
                        _hpShield.to(true);
                    }

                    _hpShield.fillAmount += (hpShieldVal - _hpShield.fillAmount) * 0.2f;
                }
            }

            if (_thunderPowerFrame && _thunderPower)
            {
                if (thunderPowerVal < -1f)
                {
                    if (_thunderPowerFrame.isActiveAndEnabled)
                        _thunderPowerFrame.to(false);
                    if (_thunderPower.isActiveAndEnabled)
                        _thunderPower.to(false);
                }
                else
                {
                    if (!_thunderPowerFrame.isActiveAndEnabled)
                        _thunderPowerFrame.to(true);
                    if (!_thunderPower.isActiveAndEnabled)
                        _thunderPower.to(true);

                    _thunderPower.fillAmount += (thunderPowerVal - _thunderPower.fillAmount) * 0.04f;
                }
            }

            // Fading runs on every status update, whether or not the icons were rebuilt.
            updateBuffDisapear();
        }

        /// <summary>
        /// Showing a buff already in the list moves it to the end; a new buff is appended, dropping
        /// index 0 first when 64 are held. Hiding a buff removes it. Example: [A,B,C] with A shown
        /// again becomes [B,C,A]. The lists are created lazily here, so updateBuffDisapear returns
        /// early until this has run.
        /// </summary>
        private void showBuff(Game_RoleBuff buff, bool bShow)
        {
            //buff的添加
            if (_buffList == null)
            {
                _buffList = new List<Game_RoleBuff>();
                _buffIconList = new List<SpriteRenderer>();
                _showIconList = new List<Sprite>();
                _tempIconList = new List<Sprite>() ;
                _showIconBuffs = new List<Game_RoleBuff>();
                _lastIconBuffs = new List<Game_RoleBuff>();
                _tempIconBuffs = new List<Game_RoleBuff>();
            }

            if (bShow)
            {
                if (_buffList.Remove(buff))
                {
                    _buffList.Add(buff);
                }
                else
                {
                    if (_buffList.Count == 64)
                    {
                        _buffList.RemoveAt(0);
                    }

                    _buffList.Add(buff);
                }
            }
            else
            {
                _buffList.Remove(buff);
            }

            // The rebuild is not done here. updateBuffIcons is assigned to _updateBuffOnce, and
            // repeated calls just assign the same method again.
            _updateBuffOnce = updateBuffIcons;
        }

        /// <summary>
        /// 每帧最多调一次
        /// </summary>
        private void updateBuffIcons()
        {
            //关掉多余的
            foreach (var c in _buffIconList)
            {
                // Every pooled icon is hidden first; only the slots filled below are turned back
                // on.
                c.gameObject.to(false);
            }

            _showIconList.Clear();
            _showIconBuffs.Clear();
            _tempIconList.Clear();
            _tempIconBuffs.Clear();

            // Flattens the buffs into one temporary entry per icon sprite, so two sprites give two
            // entries that share the same buff.
            foreach (var c in _buffList)
            {
                foreach (var d in c.rIcon)
                {
                    _tempIconList.Add(d);
                    _tempIconBuffs.Add(c);
                }
            }

            // Moves temporary entry i to the end of both show lists, keeping sprites and buffs
            // aligned.
            Action<int> addShowIndex = (int i) =>
            {
                _showIconBuffs.Add(_tempIconBuffs[i]);
                _tempIconBuffs.RemoveAt(i);

                _showIconList.Add(_tempIconList[i]);
                _tempIconList.RemoveAt(i);
            };

            // For each buff shown last time, matching entries are pulled out first, so existing
            // icons keep their positions. A match is the same object, or a buff with the same
            // rGameName and rCastSkill, so a reapplied buff takes the old slot.
            foreach (var c in _lastIconBuffs)//cur buff
            {
                if (c == null)
                    continue;

                //在保小的情况下，相当于有序
                for (int i = _tempIconBuffs.Count - 1; i >= 0; i--)
                {
                    // The loop runs backwards so RemoveAt does not shift entries still to be
                    // visited. Several matches in one pass are therefore appended in descending
                    // index order.
                    Game_RoleBuff buff = _tempIconBuffs[i];
                    if (c == buff)
                    {
                        addShowIndex(i);
                        continue;
                    }

                    if (c.rGameName == buff.rGameName && c.rCastSkill == buff.rCastSkill)
                    {
                        addShowIndex(i);
                        continue;
                    }
                }
            }

            //新增部分，无序
            while (_tempIconBuffs.Count > 0)
            {
                // Whatever remains is new, and it is appended in buff-list order.
                addShowIndex(0);
            }

            // Saves this order as the reference for the next rebuild.
            _lastIconBuffs.Clear();
            foreach (var c in _showIconBuffs)
            {
                _lastIconBuffs.Add(c);
            }

            //显示小于0层
            _lsBuffNum.Clear();
            // Icon i goes to row i/5 and column i%5. For i = 6 that is row 1, column 1, offset by
            // (0.5, 0.6) from the template shifted 1 left.
            int num = _showIconBuffs.Count;
            if (num > 0)
            {
                Vector3 pos = _buffProto.GetComponent<RectTransform>().anchoredPosition3D;
                pos.x -= 1f;
                for (int i = 0; i < num; i++)
                {
                    Game_RoleBuff buff = _showIconBuffs[i];
                    int overlayLv = buff.rOverlapLv;
                    _lsBuffNum.Add(overlayLv);
                    int r = i / _iconPerRow;
                    int c = i - r * _iconPerRow;
                    Sprite icon = _showIconList[i];
                    SpriteRenderer rend = getBuffIcon(i);
                    rend.gameObject.to(true);
                    rend.sprite = icon;
                    var orientTrans = rend.GetComponent<RectTransform>();
                    Vector3 newPos = pos;
                    newPos.x += _iconInvX * c;
                    newPos.y += _iconInvY * r;

                    orientTrans.anchoredPosition3D = newPos;

                    // The default tint is white; a buff color with alpha above 0.1 replaces it.
                    rend.color = Color.white;
                    if (buff.rIconColor.a > 0.1f)
                    {
                        rend.color = buff.rIconColor;
                    }

                    Text val = null;

                    // The stack text comes from Ui_role_buff when the component is present,
                    // otherwise from Ex.uiText with key "val".
                    Ui_role_buff uiBuff = rend.GetComponent<Ui_role_buff>();
                    if (uiBuff != null)
                    {
                        val = uiBuff.rVal;
                    }
                    else
                    {
                        val = Ex.uiText(rend, "val");
                    }

                    // With a Ui_role_buff, counts above 1 show only on the player's panel and only
                    // when the buff has an rIconTextAttackTrans; otherwise the text hides.
                    if (uiBuff != null)
                    {
                        uiBuff.rwChaseTarget = buff.rIconTextAttackTrans;

                        if (uiBuff.rwChaseTarget != null && _player != null)
                        {
                            if (overlayLv > 1)
                            {
                                Ex.textSet(val, overlayLv.ToString());

                                // Counts of 10 and up use size 24, others use 30, and any
                                // rIconTextAttackTrans forces size 50. The text color is replaced
                                // only when rIconTextColor's alpha exceeds 0.5.
                                if (overlayLv > 9)
                                    val.fontSize = 24;
                                else
                                    val.fontSize = 30;
                                if (buff.rIconTextAttackTrans != null)
                                {
                                    val.fontSize = 50;
                                }
                                if (buff.rIconTextColor.a > 0.5f)
                                {
                                    val.color = buff.rIconTextColor;
                                }

                                val.gameObject.to(true);
                            }
                            else
                            {
                                val.gameObject.to(false);
                            }
                        }
                        else
                        {
                            val.gameObject.to(false);
                        }
                    }

                    // On non-player panels, counts above 1 show whether or not Ui_role_buff
                    // exists. At level 1 this block leaves the text as it was.
                    if (_player == null)//！这样写有问题，ui是在角色时候已经销毁了。没关系，ui上有角色的指针
                    {
                        if (overlayLv > 1)
                        {
                            Ex.textSet(val, overlayLv.ToString());

                            if (overlayLv > 9)
                                val.fontSize = 24;
                            else
                                val.fontSize = 30;
                            if (buff.rIconTextAttackTrans != null)
                            {
                                val.fontSize = 50;
                            }
                            if (buff.rIconTextColor.a > 0.5f)
                            {
                                val.color = buff.rIconTextColor;
                            }

                            val.gameObject.to(true);
                        }
                    }

                    // A level of zero or below hides the text, overriding both branches above.
                    if (overlayLv <= 0)
                    {
                        val.gameObject.to(false);
                    }
                }
            }

            // These are the same list instances that the next rebuild clears and refills.
            if (_player != null)
            {
                //S R U 的buff全部显示
                NotifyManager.I.Call(ENotify.PlayerBuffState, _showIconBuffs, _lsBuffNum, _showIconList);
            }
        }

        /// <summary>
        /// Activates the timer's parent and writes the time as mm:ss.
        /// </summary>
        public void ShowTimeText(int time)
        {
            _timeText.transform.parent.gameObject.SetActive(true);
            _timeText.text = GetTimeStr(time);
        }

        public void ShowExMsgText(string msg)
        {
            // Does nothing when no extra-message Text is assigned.
            if (_exMsgText != null)
            {
                _exMsgText.text = msg;
            };
        }

        private string GetTimeStr(int time)
        {
            // 125 gives "02:05". Minutes are not capped, so 3600 gives "60:00".
            var min = time / 60;
            var sec = time % 60;

            return string.Format("{0:#00}:{1:#00}", min, sec);
        }

        /// <summary>
        /// A new message is dropped while the bubble's parent is active. Otherwise, if the
        /// component still exists, the previous bubble coroutine is stopped and a new one is
        /// started.
        /// </summary>
        public void ShowBubbleText(string msg, float showTime)
        {
            if (_bubbleText.transform.parent.gameObject.activeSelf)
            {
                return;
            }
            if (this)
            {
                if (coShow != null)//中断上一句
                {
                    StopCoroutine(coShow);
                }
                coShow = coShowBubbleText(msg, showTime);
                StartCoroutine(coShow);
            }
        }

        /// <summary>
        /// If visible: shrink over 0.2s, wait 0.6s, swap the text, then grow elastically over 0.5s.
        /// If hidden: activate, set the text and grow. Then hold for showTime, shrink, and
        /// deactivate after 0.3s. Realtime waits ignore Time.timeScale.
        /// </summary>
        private IEnumerator coShowBubbleText(string msg, float showTime)
        {
            var rect = _bubbleText.transform.parent.GetComponent<RectTransform>();
            if (rect.gameObject.activeSelf)
            {
                rect.DOKill(false);
                yield return null;
                rect.DOScale(Vector3.zero, 0.2f);
                yield return new WaitForSecondsRealtime(0.6f);
                _bubbleText.textSetLocal(msg, LangPack.rFontS);
                rect.DOScale(Vector3.one, 0.5f).SetEase(Ease.InOutElastic);
            }
            else
            {
                rect.gameObject.SetActive(true);
                _bubbleText.textSetLocal(msg, LangPack.rFontS);

                rect.DOScale(Vector3.one, 0.5f).SetEase(Ease.InOutElastic);
            }

            yield return new WaitForSecondsRealtime(showTime);
            // The component may be destroyed during the wait; the shrink and deactivate steps are
            // then skipped.
            if (this)
            {
                rect.DOScale(Vector3.zero, 0.2f);
                yield return new WaitForSecondsRealtime(0.3f);
                _bubbleText.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the pooled renderer at index, or clones the template when index reaches the pool
        /// size. Clones are appended, and updateBuffIcons asks for 0, 1, 2 in order, so each clone
        /// lands at the requested slot. Clones share the template's parent, have no local rotation
        /// and use scale 0.0125.
        /// </summary>
        private SpriteRenderer getBuffIcon(int index)
        {
            if (index >= _buffIconList.Count)
            {
                SpriteRenderer c = GameObject.Instantiate(_buffProto);
                var tf = c.transform;
                tf.SetParent(_buffProto.transform.parent);
                tf.localRotation = Quaternion.identity;
                tf.localScale = Vector3.one * 0.0125f;

                _buffIconList.Add(c);
                return c;
            }

            return _buffIconList[index];
        }

        /// <summary>
        /// Below 3s remaining, alpha comes from _buffIconEndCurve at rTimeLeft × 2; with 1.5s left
        /// the curve is read at 3. Otherwise alpha is 1. For the player, each buff is collected
        /// once, with the alpha of its first icon.
        /// </summary>
        private void updateBuffDisapear()
        {
            if (_showIconList == null)
                return;

            int num = _showIconList.Count;
            if (num > 0)
            {
                // Cleared only for the player; other panels never fill or send these lists.
                if (_player != null)
                {
                    _lsDisapearBuff.Clear();
                    _lsDisapearBuffAlpha.Clear();
                }
                for (int i = 0; i < num; i++)
                {
                    Game_RoleBuff buff = _showIconBuffs[i];
                    SpriteRenderer rend = getBuffIcon(i);
                    if (buff.rTimeLeft < _iconBreathOnTimeLeft)
                    {
                        float jump = buff.rTimeLeft * _iconBreathDiv;

                        float alpha = Vals.Inst._curves._buffIconEndCurve.Evaluate(jump);

                        Color color = rend.color;
                        color.a = alpha;
                        rend.color = color;

                        if(_player != null)
                        {
                            if (!_lsDisapearBuff.Contains(buff))
                            {
                                _lsDisapearBuff.Add(buff);
                                _lsDisapearBuffAlpha.Add(alpha);
                            }
                        }
                    }
                    else
                    {
                        Color color = rend.color;
                        color.a = 1;
                        rend.color = color;

                        if (_player != null)
                        {
                            if (!_lsDisapearBuff.Contains(buff))
                            {
                                _lsDisapearBuff.Add(buff);
                                _lsDisapearBuffAlpha.Add(1);
                            }
                        }
                    }
                }
            }

            // Sent every status update for the player, even when no icons are shown.
            if (_player != null)
            {
                //S R U 的buff消失时间
                NotifyManager.I.Call(ENotify.PlayerBuffDisapear, _lsDisapearBuff, _lsDisapearBuffAlpha);
            }
        }

    }
}
