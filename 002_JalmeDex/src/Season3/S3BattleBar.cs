/*
 * Battle progress bar kept as a lazily created singleton canvas. ShowCount writes "now/total",
 * tweens the fill to that ratio, and switches the safe or danger tip and colours at dangerFactor.
 * Update hides the inner root whenever the battle UI is missing or inactive, while the outer
 * object stays active until Hide is called.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace Season3
{
    public class S3BattleBar : MonoBehaviour
    {
        private static S3BattleBar _instance;
        public Text countTxt;
        public GameObject root;
        public GameObject safeTip;
        public GameObject dangerTip;
        public Image bar;
        public Color safeBarColor;
        public Color safeCountColor;
        public Color dangerBarColor;
        public Color dangerCountColor;
        public float dangerFactor = 0.6f;

        public static S3BattleBar instance
        {
            get
            {
                if (_instance == null)
                {
                    // The first access loads the Canvas_S3/S3BattleBar prefab through ResLoader
                    // and instantiates it; later calls return that same instance.
                    _instance = Instantiate(
                    ResLoader.Load<S3BattleBar>("Canvas_S3/S3BattleBar")
                    );
                    _instance.gameObject.SetActive(true);
                }
                return _instance;
            }
        }
        void Awake()
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
            bar.fillAmount = 0;
        }

        public static void HideInstance()
        {
            if (_instance != null)
            {
                _instance.Hide();
            }
        }
        void OnDisable()
        {
            // Kills any running fill and colour tweens so they do not keep animating a hidden bar.
            ShortcutExtensions.DOKill(bar, false);
            ShortcutExtensions.DOKill(countTxt, false);
        }
        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public void ShowCount(int nowCount, int totalCount)
        {
            Show();
            this.countTxt.text = (nowCount).ToString() + "/" + totalCount.ToString();

            // Example: 3 of 5 gives 0.6, which is not below the default dangerFactor of 0.6, so
            // the danger state shows; 2 of 5 gives 0.4 and stays safe. A total of 0 yields
            // Infinity or NaN, and both fall through to the danger branch.
            float factor = nowCount / (float)(totalCount + 0f);
            // Killing the fill tween before starting a new one makes repeated calls retarget the
            // bar from its current amount.
            ShortcutExtensions.DOKill(bar, false);
            float duration = 0.3f;
            ShortcutExtensions46.DOFillAmount(bar, factor, duration).UseCustomTimeScale();

            if (factor < dangerFactor)
            {
                safeTip.SetActive(true);
                dangerTip.SetActive(false);
                ShortcutExtensions46.DOColor(bar, safeBarColor, duration);
                ShortcutExtensions46.DOColor(countTxt, safeCountColor, duration);
            }
            else
            {
                safeTip.SetActive(false);
                dangerTip.SetActive(true);
                ShortcutExtensions46.DOColor(bar, dangerBarColor, duration);
                ShortcutExtensions46.DOColor(countTxt, dangerCountColor, duration);
            }
        }

        void Update()
        {
            if (Ui_Battle.Inst == null
              || !Ui_Battle.Inst.gameObject.activeInHierarchy
            )
            {
                root.SetActive(false);
            }
            else
            {
                root.SetActive(true);
            }
        }
    }
}
