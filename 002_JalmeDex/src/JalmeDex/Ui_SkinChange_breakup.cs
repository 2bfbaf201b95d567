/*
 * The breakup panel. It tracks selected skin save strings, previews the score they would add and
 * turns broken skins into progress toward reward keys. Scores per normal skin, per other-quality
 * skin and the per-key threshold come from Vals_Skins in Awake. DoHandleBreakUp adds the
 * selection's score to the saved carry-over, grants whole keys and stores the remainder. It then
 * plays flying effects and, when keys were earned, runs a coroutine that locks the screen and pops
 * the gift box. Button handlers hand selection and the breakup itself to the parent Ui_SkinChange,
 * then refresh the counters.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CommonCode;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SkinChange_breakup : MonoBehaviour
    {
        /// <summary>
        /// Parent panel; selection changes, pack refresh and the breakup itself are delegated to
        /// it.
        /// </summary>
        public Ui_SkinChange _ui; //上级目录
        public Ui_SkinChange_explainBox m_explainBox;
        RectTransform _rectTrans;
        /// <summary>
        /// Selected skin save strings, exposed as sellList so the explain box can drop an entry
        /// after toggling its lock.
        /// </summary>
        List<string> _selItems = new List<string>();
        /// <summary>
        /// Scratch list so that locked entries can be removed after iterating _selItems; it is
        /// cleared on each refreshCoinAdd.
        /// </summary>
        List<string> _removeItems = new List<string>();


        [SerializeField] public Color _hintColor;
        public GameObject mSelectNumberObj;
        public Text _textSelectNumber;
        public GameObject mCoinAddNumberObj;
        public Text _textCoinAddNumber;
        public Text _textCancel;
        public Image _Scoreprocess;
        public Text _textProcess;

        /// <summary>
        /// Fallback values; Awake overwrites all three with configured values, cast to int so
        /// fractions are truncated.
        /// </summary>
        int _normalScore = 10;
        int _SuitScore = 20;
        int _maxSocre = 100;

        [Header("——特效——")]
        [SerializeField] RefGameObject _fxOnSlot;

        [Header("——特效——")]
        [SerializeField] RefGameObject _fxToKeys;

        [Header("——特效——")]
        [SerializeField] RefGameObject _fxToCoin;

        public GameObject mFxFlyObj;

        /// <summary>
        /// Goods id listed in the reward popup.
        /// </summary>
        const string _GetKeysprefabName = "voucher_skin_normal";
        void Awake()
        {
            _rectTrans = transform as RectTransform;
            _normalScore = (int)Vals_Skins.Inst._BreakSkin_Socre_Nornal;
            _SuitScore = (int)Vals_Skins.Inst._BreakSkin_Socre_Suit;
            _maxSocre = (int)Vals_Skins.Inst._BreakSkin_Socre_Max;

            HideExplainBox();
        }

        public List<string> sellList
        {
            get { return _selItems; }
        }


        public RectTransform rRectTrans
        {
            get { return _rectTrans; }
        }

        /// <summary>
        /// The selection is cleared before refreshing, so the panel opens with counters hidden and
        /// progress read from the saved score.
        /// </summary>
        public void Show()
        {
            this.gameObject.to(true);
            _selItems.Clear();
            refreshCoinAdd();
            refreshSocres();
        }

        public void Hide()
        {
            this.gameObject.to(false);
            _ui.HandleBreakUp_hidePanel();
        }

        public void ClearAllSell()
        {
            _selItems.Clear();
        }

        /// <summary>
        /// Each slot's _userData is split with toItemData, and element 0 looks up the skin prefab.
        /// Normal quality counts as normal and any other quality as suit. Example with scores 10
        /// and 20, threshold 100 and a saved 70: three normal and one suit give 50. The total of
        /// 120 yields 1 key, and 20 is saved.
        /// </summary>
        public void DoHandleBreakUp(List<Ui_Skinpack_Slot> _Selects)
        {
            int normalNum = 0;
            int suitNum = 0;

            foreach (Ui_Skinpack_Slot item in _Selects)
            {
                var skinData = (item._userData as string).toItemData();
                Game_ItemSkin_Save save = Game_ItemSkin_Save.loadStr(skinData[1]);
                if (Ui_SkinChange.getSkinPfb(skinData[0]).Quality == eSkinQuality.normal)
                    normalNum += 1;
                else
                    suitNum += 1;
            }
            int getscore = normalNum * _normalScore + _SuitScore * suitNum;
            // When there are no slots, nothing is saved, animated or rewarded.
            if (normalNum + suitNum > 0)
            {
                int offset = Game_SaveLoad.GetSkinRewardScores();
                int allScores = getscore + offset;
                int gettokenNum = allScores / _maxSocre;
                Game_SaveLoad.SetSkinRewardScores(allScores % _maxSocre);

                if (gettokenNum > 0)
                    Game_SaveLoad.AddSkinRewardKeys(gettokenNum);
                // Fly effects run whether or not a key was earned; only slots whose data is still
                // in _selItems get them.
                DoHandleBreakUpAnimaiton(_Selects);
                if (gettokenNum > 0)
                {
                    // Stops an earlier key sequence so only one popup sequence runs at a time.
                    StopAllCoroutines();
                    StartCoroutine(doBreakUpGetKeys(gettokenNum));
                    Game_ExFunc.sendGa("ExResource", gettokenNum, "SkinbreakReward", "skinvoucher", ""+Game_SaveLoad.rwRoleId+"_lv"+ Game_SaveLoad.rwRoleLv +"_"+ Ex_DataNetOp.getServerName() );
                }
            }
        }

        public void refreshAll()
        {
            refreshCoinAdd();
            refreshSocres();
        }

        /// <summary>
        /// Locks the screen, waits 0.6 s real time, spawns the key fly effect at mFxFlyObj and
        /// plays a sound. After another 0.6 s it unlocks and pops the gift box listing _keys
        /// vouchers.
        /// </summary>
        IEnumerator doBreakUpGetKeys(int _keys)
        {
            Game_GlbFunc.screenLock("", true, eScreenLock.none);
            yield return new WaitForSecondsRealtime(0.6f);
            //飞行特效
            if (_fxToKeys.loaded != null)
            {
                GameObject fySlot = GameObject.Instantiate(_fxToKeys.loaded, mFxFlyObj.transform.position, Quaternion.identity);
            }
            Ex.fmod_play("breakReward", Vals_Audio.Inst["onBreakUpReward"], Vector3.zero, null);

            yield return new WaitForSecondsRealtime(0.6f);
            List<string[]> rewardLis = new List<string[]>();
            rewardLis.Add(new string[] { "goods", _GetKeysprefabName, _keys.ToString() });
            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
            Game_ExFunc.popGiftBox("ui_title_breakupSkinGift", "ok", rewardLis);
        }

        /// <summary>
        /// For each selected slot, spawns a burst at the slot and an effect that flies to
        /// mFxFlyObj. The flight follows a three-point Catmull-Rom path over 0.6 to 0.9 s and uses
        /// unscaled time.
        /// </summary>
        void DoHandleBreakUpAnimaiton(List<Ui_Skinpack_Slot> _Selects)
        {
            string slotValue = "";
            Vector3[] path = new Vector3[3];

            float offset = 0.5f;
            DOTween.timeScale = 1;
            foreach (Ui_Skinpack_Slot item in _Selects)
            {
                if (item._userData == null) continue;
                slotValue = item._userData as string;
                if (_selItems.Contains(slotValue))
                {
                    if (_fxOnSlot.loaded != null)
                    {
                        GameObject fySlot = GameObject.Instantiate(_fxOnSlot.loaded, item.transform.position, Quaternion.identity);
                    }

                    //飞行特效
                    if (_fxToCoin.loaded != null)
                    {
                        GameObject fxfly = GameObject.Instantiate(_fxToCoin.loaded, item.transform.position, Quaternion.identity);
                        Transform fly = fxfly.transform;
                        path[0] = item.transform.position;
                        path[2] = mFxFlyObj.transform.position;
                        offset = UnityEngine.Random.Range(0.5f, 0.8f);
                        // The middle point weights the start by offset (0.5 to 0.8), so it sits
                        // nearer the start. Example: from (0,0,0) to (10,0,0) with offset 0.6 it
                        // lies at x 4. A vertical nudge of 0.1 to 0.3 is added, times either -0.55
                        // or 0.45 because the integer Range returns 0 or 1.
                        path[1] = path[0] * offset + path[2] * (1.0f - offset) + Vector3.up * UnityEngine.Random.Range(0.1f, 0.3f) * (UnityEngine.Random.Range(0, 2) - 0.55f);
                        float duration = CommonCode.Ex.rand(0.6f, 0.9f);
                        fly.DOPath(path, duration, PathType.CatmullRom, PathMode.Full3D, 10).SetUpdate(true).SetEase(Ease.InQuad);
                    }
                }
            }

            Ex.fmod_play("", Vals_Audio.Inst["onBreakUpFly"], Vector3.zero, null);
        }

        public void refreshSocres()
        {
            // Saved score over the threshold: 20 of 100 gives fill 0.2 and the label 20%, and the
            // int cast truncates the percentage.
            float process = Game_SaveLoad.GetSkinRewardScores() / (float)_maxSocre;
            _Scoreprocess.fillAmount = process;

            float processv = process * 100;
            CommonCode.Ex.textSet(_textProcess, ((int)processv).ToString() + "%");
        }

        /// <summary>
        /// Locked skins are dropped from the selection first, then the rest are counted. The count
        /// and addScores followed by a percent sign are shown only when something remains.
        /// </summary>
        public void refreshCoinAdd()
        {
            if (_selItems.Count > 0)
            {
                int normalNum = 0;
                int suitNum = 0;
                _removeItems.Clear();
                foreach (string item in _selItems)
                {

                    var skinData = item.toItemData();
                    Game_ItemSkin_Save save = Game_ItemSkin_Save.loadStr(skinData[1]);
                    if (save._isLocked)
                        _removeItems.Add(item);
                    else if (Ui_SkinChange.getSkinPfb(skinData[0]).Quality == eSkinQuality.normal)
                        normalNum += 1;
                    else
                        suitNum += 1;
                }
                foreach (string item in _removeItems)
                {
                    _selItems.Remove(item);
                }
                int addScores = normalNum * _normalScore + _SuitScore * suitNum;

                var allNum = normalNum + suitNum;
                if (allNum > 0)
                {
                    mSelectNumberObj.SetActive(true);
                    CommonCode.Ex.textSet(_textSelectNumber, string.Format("+{0}", allNum),LangPack.rFontS);
                    mCoinAddNumberObj.SetActive(true);
                    CommonCode.Ex.textSet(_textCoinAddNumber, string.Format("+{0}%", addScores));
                }



                // When there was a selection on entry, the toggle button reads cancel; otherwise
                // it reads select all. This matches the branch in ui_btnBreakupSel.
                CommonCode.Ex.textSetLocal(_textCancel, "ui_breakup_cancel");

            }
            else
            {
                mSelectNumberObj.SetActive(false);
                mCoinAddNumberObj.SetActive(false);
                CommonCode.Ex.textSetLocal(_textCancel, "ui_breakup_selAll");
            }
        }

        /// <summary>
        /// With a selection, the handler clears it and refreshes the pack; without one, it selects
        /// every pack slot. The counters are refreshed in both cases.
        /// </summary>
        public void ui_btnBreakupSel()
        {
            HideExplainBox();
            if (_selItems.Count > 0)
            {
                _ui.HandleBreakUp_CancelAllSelect();
                _ui.SkinPackrefresh();
            }
            else
            {
                _ui.HandleBreakUp_PackSlot_AllSelect();
            }
            refreshCoinAdd();
            refreshSocres();
        }

        public void ui_btnBreakup_DoBreak()
        {
            HideExplainBox();
            // Debounced through Ex.isLocked with the key BtnDoBreak and 1.0; when that reports
            // locked, the breakup is skipped.
            if (CommonCode.Ex.isLocked("BtnDoBreak", 1.0f)) return;
            _ui.DoBreakupSelectSkins();
        }

        public void HideExplainBox()
        {
            m_explainBox.Hide();
        }
    }
}
