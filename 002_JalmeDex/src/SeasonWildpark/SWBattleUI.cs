/*
 * Battle HUD for this mode. onInit attaches it under the Ui_Battle instance and stretches it to
 * fill that parent, or destroys it when Glb<Ui_Battle>.hasInst is false. Battle code feeds it the
 * remaining time, the current and record levels and a preview skill. The timer switches its
 * animator to "flash" once when ten seconds or less remain. Show also runs a one-time guide that
 * nearly stops time until the highlighted score area is tapped.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    [Season2.Path("ui/SWBattleUI", true, true)]
    public class SWBattleUI : Season2.AComCanvas<SWBattleUI>
    {
        /// <summary>
        /// Save key that marks the guide as done, so coGuideFirst plays only once.
        /// </summary>
        const string _GUIDE_KEY = "_guide_sw_battle";

        [SerializeField]
        Text _textTime;
        [SerializeField]
        Text _textRecordScore;
        [SerializeField]
        Text _textCurScore;
        [SerializeField]
        GameObject _previewSkill;
        [SerializeField]
        Text _textSkillDesc;

        [SerializeField]
        Animator _timeAni;
        [SerializeField] CustomUiState _previewSkillState;
        [SerializeField] CustomTween _previewSkillTween;

        /// <summary>
        /// Reset in onInit and OnEnable so the flash animation plays once per showing.
        /// </summary>
        bool _timeHasFlash = false;
        /// <summary>
        /// Tracks whether the preview panel is open for the BtnPreviewSkill toggle; it starts as
        /// open.
        /// </summary>
        bool _isBtnPreviewSkillShow = true;

        [SerializeField] Transform _curScoreGuidePos;

        /// <summary>
        /// After reparenting, scale, position and rotation are reset, then anchors 0..1 stretch the
        /// rect over the battle UI.
        /// </summary>
        protected override void onInit()
        {
            if (!Glb<Ui_Battle>.hasInst)
            {
                ui_destroy();
                return;
            }
            var battleUI = Glb<Ui_Battle>.Inst;
            transform.SetParent(battleUI.transform);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            RectTransform rect = transform as RectTransform;
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            _timeHasFlash = false;
            _timeAni.Play("idle");
        }

        void OnEnable()
        {
            _timeHasFlash = false;
        }

        /// <summary>
        /// A null skill switches the state to "None"; any other skill shows its localised
        /// description.
        /// </summary>
        public void ShowPreviewSkillDesc(Game_RoleSkill skill)
        {
            if (skill == null)
            {
                _previewSkillState.Change("None");
                return;
            }
            _previewSkillState.Change("Show");
            Ex.textSetLocal(_textSkillDesc, skill.rDesc, LangPack.rFontS);
            _textSkillDesc.MyBestFit();
        }

        /// <summary>
        /// Truncates to whole seconds; for example, 125.7 becomes 125 and shows "02:05". The flash
        /// test uses the untruncated float, so 10.4 does not trigger it and 10.0 does.
        /// </summary>
        public void ShowTime(float leftTime)
        {
            int intTime = (int)leftTime;
            int minute = intTime / 60;
            int seconds = intTime % 60;
            string format = "{0:00}:{1:00}";
            _textTime.text = string.Format(format, minute, seconds);
            if (_timeHasFlash == false && leftTime <= 10)
            {
                _timeHasFlash = true;
                _timeAni.Play("flash");
            }
        }

        public void ShowDamage(long bossLv)
        {
            // Shows the value exactly as passed, with no +1 offset.
            Ex.textSet(_textCurScore, $"Lv.{bossLv}");
        }

        public void ShowRecordDamage(long bossLv)
        {
            Ex.textSet(_textRecordScore, $"Lv.{bossLv}");
        }

        public void Show()
        {
            gameObject.SetActive(true);
            CheckGuide();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Static helper that destroys the current instance's GameObject and clears _instance; it
        /// does nothing when no instance exists.
        /// </summary>
        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                GameObject.Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        /// <summary>
        /// Ignored unless a level exists with a living player; it then freezes time before
        /// OtherExit, and this class does not set the scale back.
        /// </summary>
        public void BtnQuit()
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || Game_Level.rwInst.rPlayer.rIsAlive == false)
            {
                return;
            }
            Game_ExFunc.timeScaleSet(0.00001f);
            SingletonUnity<SWBattleManager>.Instance.OtherExit();
        }

        public void BtnPreviewSkill()
        {
            // Plays "hide" when the panel is open and "show" when it is closed, then flips the
            // flag.
            _previewSkillTween.Play(_isBtnPreviewSkillShow ? "hide" : "show");
            //让可预览技能的按钮闪动
            _previewSkillState.Change(_isBtnPreviewSkillShow ? "btnHideColor" : "btnShowColor");
            _isBtnPreviewSkillShow = !_isBtnPreviewSkillShow;
        }

        #region 新手引导
        void CheckGuide()
        {
            if (Game_SaveLoad.isGuideComplete(_GUIDE_KEY))
            {
                return;
            }

            StartCoroutine(coGuideFirst());
        }

        /// <summary>
        /// Nearly stops time and waits with per-frame yields, because a scaled-time wait would
        /// stall. After the tap it stores the guide key, and restores time scale 1 only if IsLastUI
        /// reports this object.
        /// </summary>
        IEnumerator coGuideFirst()
        {
            Game_ExFunc.timeScaleSet(0.000001f);

            bool isOk = false;
            Vector3 opPos = _curScoreGuidePos.transform.position;
            //期望点击的区域不准，仅代表期望点击的
            Vector3 opSize = new Vector3(100, 30);
            Ui_Guide.showGuide(new GuideInfos(
                "ui_guide_sw_battle1")
                {
                    opType = GuideOpType.OpArea,
                    posType = GuidePos.LeftDown,
                    opArea = new Vector3[] {
                        opPos, opSize
                    },
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
                });

            while (!isOk) yield return null;
            Game_SaveLoad.setGuideComplete(_GUIDE_KEY);
            if (Game_SaveLoad.IsLastUI(gameObject))
            {
                Game_ExFunc.timeScaleSet(1);
            }
        }
        #endregion
    }
}
