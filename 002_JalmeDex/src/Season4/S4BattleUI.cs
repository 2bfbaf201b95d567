/*
 * Drives the season battle HUD, a canvas singleton from AComCanvas that attaches under the battle
 * UI when created. It switches between a common-level layout, with level info and a ghost icon,
 * and a boss layout with an optional elite button; both start with the progress bar at zero. It
 * tweens its widget colors between a normal and a temple palette, animates the progress bar at
 * barSpeed per second, and runs a buff tip with a filling timer mask. It also spawns short-lived
 * fly-to-boom effects, and Exit asks for confirmation with the game nearly paused before handing
 * off to the battle manager.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Season2;
using Season4;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season4
{
    [Path("Canvas_S4/S4BattleUI", true, true)]
    public class S4BattleUI : AComCanvas<S4BattleUI>
    {
        public Image exitBttBg;
        public Text exitTxt;
        public Text floorLabelTxt;
        public Text floorDesTxt;
        public Image barBg1;
        public Image barBg2;
        public Image bar;
        public float barSpeed = 1f;
        public RectTransform barPoint;
        public Canvas canvas;
        public S4BattleUIColorSet normalColor;
        public S4BattleUIColorSet templeColor;
        public GameObject lvInfoRoot;
        public GameObject eliteBtt;
        public Image ghostIconImg;
        public Image progressBar;
        public Text progressValueTxt;
        public Text buffCountTxt;
        public Image buffMask;
        public GameObject buffTipRoot;
        public GameObject flyToBoomEffectPre;

        private int _lastBuffEffectFrame = 0;

        /// <summary>
        /// The running buff timer, kept so that a new ShowBuff can stop it before starting another.
        /// </summary>
        private Coroutine _waitBuffCo;

        /// <summary>
        /// Live fly-to-boom effect clones; they are destroyed on enable so none survive from an
        /// earlier showing.
        /// </summary>
        private List<GameObject> _flyBoomEffects = new List<GameObject>();

        void Start()
        {
            flyToBoomEffectPre.SetActive(false);
            buffTipRoot.SetActive(false);
        }

        private void OnEnable()
        {
            foreach (var fx in _flyBoomEffects)
            {
                if (fx != null)
                {
                    Destroy(fx);
                }
            }

            _flyBoomEffects.Clear();
            buffTipRoot.SetActive(false);
        }

        public void PlayFlyToBoomEffect()
        {
            // Each effect is a clone of the hidden template, removed from the list and destroyed
            // after a delay of 2 through delayCall.
            var effect = Instantiate(flyToBoomEffectPre, flyToBoomEffectPre.transform.parent);
            effect.SetActive(true);
            _flyBoomEffects.Add(effect);
            CommonCode.Ex.delayCall(this, 2, () =>
            {
                _flyBoomEffects.Remove(effect);
                Destroy(effect);
            });
        }

        /// <summary>
        /// Destroys the current instance if one exists and sets the singleton field to null.
        /// </summary>
        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        protected override void onInit()
        {
            // Without a battle UI, the canvas keeps its default parent and layout.
            if(Glb<Ui_Battle>.Inst == null)
            {
                return;
            }
            transform.SetParent(Glb<Ui_Battle>.Inst.transform);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            // After the local transform is reset, anchors of 0 to 1 stretch the canvas over the
            // whole battle UI.
            var rt = transform as RectTransform;
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
        }

        public void Exit()
        {
            // Slows time almost to a stop while the dialog is open; both the confirm and cancel
            // callbacks restore it to 1.
            Time.timeScale = 0.0001f;
            var msg = CommonCode.Ex.local("s4_exitBattle_sure");
            // Multiplayer battles use a different confirmation text.
            if (S4BattleManager.IsInMulBattle())
            {
                msg = CommonCode.Ex.local("s4_exitMulBattle_sure");
            }
            Game_ExFunc.popMsgBox("hint", msg, "ok",false,()=>
            {
                Time.timeScale = 1f;
                // The HUD is destroyed and the singleton cleared before the manager's exit runs.
                Hide();
                S4BattleManager.instance.ManualExit();
            },
            () =>
            {
                Time.timeScale = 1f;
            }, alignment: TextAnchor.UpperLeft);
        }

        /// <summary>
        /// Editor context-menu helper that copies the widgets' current colors into the normal
        /// palette; ReadColorTemple does the same for the temple palette.
        /// </summary>
        [ContextMenu("ReadColorNormal")]
        private void ReadColorNormal()
        {
            this.normalColor.exitBttBg = exitBttBg.color;
            this.normalColor.exitTxt = exitTxt.color;
            this.normalColor.floorLabelTxt = floorLabelTxt.color;
            this.normalColor.floorDesTxt = floorDesTxt.color;
            this.normalColor.barBg1 = barBg1.color;
            this.normalColor.barBg2 = barBg2.color;
            this.normalColor.bar = bar.color;
        }

        [ContextMenu("ReadColorTemple")]
        private void ReadColorTemple()
        {
            this.templeColor.exitBttBg = exitBttBg.color;
            this.templeColor.exitTxt = exitTxt.color;
            this.templeColor.floorLabelTxt = floorLabelTxt.color;
            this.templeColor.floorDesTxt = floorDesTxt.color;
            this.templeColor.barBg1 = barBg1.color;
            this.templeColor.barBg2 = barBg2.color;
            this.templeColor.bar = bar.color;
        }

        private void OnDestroy()
        {
            // Kills any running color tweens on the widgets as the HUD is destroyed.
            exitBttBg.DOKill(false);
            exitTxt.DOKill(false);
            floorLabelTxt.DOKill(false);
            floorDesTxt.DOKill(false);
            barBg1.DOKill(false);
            barBg2.DOKill(false);
            bar.DOKill(false);
        }

        private void SetColor(S4BattleUIColorSet colorSet, bool smooth)
        {
            // Uses Unity's destroyed-object null check, so a destroyed panel ignores the call.
            if(this == null)
            {
                return;
            }
            // Stops running color tweens without completing them, so an earlier tween cannot
            // overwrite the new colors.
            exitBttBg.DOKill(false);
            exitTxt.DOKill(false);
            floorLabelTxt.DOKill(false);
            floorDesTxt.DOKill(false);
            barBg1.DOKill(false);
            barBg2.DOKill(false);
            bar.DOKill(false);
            if (smooth)
            {
                // A smooth change tweens over 0.15 seconds; otherwise the colors are set at once.
                var time = 0.15f;
                exitBttBg.DOColor(colorSet.exitBttBg, time);
                exitTxt.DOColor(colorSet.exitTxt, time);
                floorLabelTxt.DOColor(colorSet.floorLabelTxt, time);
                floorDesTxt.DOColor(colorSet.floorDesTxt, time);
                barBg1.DOColor(colorSet.barBg1, time);
                barBg2.DOColor(colorSet.barBg2, time);
                bar.DOColor(colorSet.bar, time);
            }
            else
            {
                exitBttBg.color = colorSet.exitBttBg;
                exitTxt.color = colorSet.exitTxt;
                floorLabelTxt.color = colorSet.floorLabelTxt;
                floorDesTxt.color = colorSet.floorDesTxt;
                barBg1.color = colorSet.barBg1;
                barBg2.color = colorSet.barBg2;
                bar.color = colorSet.bar;
            }
        }

        public void ShowAsNormalColor(bool smooth = false)
        {
            this.SetColor(this.normalColor, smooth);
        }

        public void ShowAsTempleColor(bool smooth = false)
        {
            this.SetColor(this.templeColor, smooth);
        }

        public void ShowAsComLv()
        {
            this.gameObject.SetActive(true);
            eliteBtt.SetActive(false);
            lvInfoRoot.SetActive(true);
            SetBarProgress(0, true);

            // The ghost icon comes from the S4Ghost on the battle manager's ghost prefab.
            var gt = S4BattleManager.instance.ghostPre.GetComponent<S4Ghost>();
            ghostIconImg.sprite = gt.icon;
            ghostIconImg.SetNativeSize();

            ShowAsNormalColor();
        }

        public void ShowAsBoss(bool hasElit)
        {
            this.gameObject.SetActive(true);
            eliteBtt.SetActive(hasElit);
            lvInfoRoot.SetActive(false);
            SetBarProgress(0, true);
            ShowAsNormalColor();
        }

        public void Hide()
        {
            // Clears the singleton before destroying the object, so later lookups don't get the
            // dying instance.
            _instance = null;
            GameObject.Destroy(this.gameObject);
        }

        void SetPValue(float value)
        {
            progressBar.fillAmount = value;
            // Rounds up, so 0.421 shows 43% and any value above 0 shows at least 1%.
            int tValue = Mathf.CeilToInt(value * 100);
            progressValueTxt.text = tValue.ToString() + "%";
        }

        public void SetBarProgress(float value, bool direct = false)
        {
            // Stops any running smooth animation by name, so two animations never fight over the
            // bar.
            StopCoroutine("SmoothSetBar");
            // Coroutines cannot start on an inactive object, so in that case the value is applied
            // directly.
            if(direct || !gameObject.activeInHierarchy)
            {
                SetPValue(value);
            }
            else
            {
                StartCoroutine("SmoothSetBar", value);
            }
        }

        private IEnumerator SmoothSetBar(float value)
        {
            // Duration is the distance divided by barSpeed; for example, going from 0.2 to 0.7 at
            // barSpeed 1 takes 0.5 seconds. A distance of zero skips the loop.
            var delta = value - progressBar.fillAmount;
            float time = Mathf.Abs(delta / barSpeed);
            var fromV = progressBar.fillAmount;
            if (time > 0)
            {
                float beginTime = Time.time;
                while ((beginTime + time) > Time.time)
                {
                    var timeF = (Time.time - beginTime) / time;
                    timeF = Mathf.Clamp01(timeF);
                    float curV = Mathf.Lerp(fromV, value, timeF);
                    this.SetPValue(curV);
                    yield return null;
                }
            }
            // Waits one frame and then sets the exact target, because the loop can stop before
            // timeF reaches 1.
            yield return null;
            this.SetPValue(value);
        }

        public void OnLvInfoBttClick()
        {
            S4LvInfoCanvas.instance.Show();
        }

        public void OnElitBossBttClick()
        {
            S4ElitInfoCanvas.instance.Show();
        }

        void PlayBuffEffect()
        {
            if(_lastBuffEffectFrame == Time.frameCount)
            {
                return;
            }
            _lastBuffEffectFrame = Time.frameCount;
        }

        public void ShowBuff(int count, float totalTime)
        {
            // Shows one less than the given count.
            buffCountTxt.text = ((count - 1).ToString());
            // Turning the root off and on again restarts whatever reacts to its enabling, each
            // time a buff is shown.
            buffTipRoot.SetActive(false);
            buffTipRoot.SetActive(true);
            // The timer runs only when the HUD is active; otherwise the tip stays up without a
            // countdown.
            if (gameObject.activeInHierarchy)
            {
                if(_waitBuffCo != null)
                {
                    StopCoroutine(_waitBuffCo);
                }
                _waitBuffCo = StartCoroutine(DoWaitBuff(totalTime));
            }
        }

        private IEnumerator DoWaitBuff(float totalTime)
        {
            // Fills the mask from 0 toward 1 over totalTime using scaled time, then hides the tip;
            // a totalTime of 0 or less hides the tip on the first frame.
            float t = 0;
            buffMask.fillAmount = 0;
            while (true)
            {
                t += Time.deltaTime;
                if(t >= totalTime)
                {
                    break;
                }
                buffMask.fillAmount = t / totalTime;
                yield return null;
            }
            this.HideBuff();
            _waitBuffCo = null;
        }

        public void HideBuff()
        {
            buffTipRoot.SetActive(false);
        }
    }
}
