/*
 * Shows one row of the first task activity and handles its claim button. Init paints the row as
 * completed, claimable or in progress, choosing colors by index from the inspector arrays. A claim
 * grants the award, marks the task complete, saves and calls Init again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_TaskActivity_Item : MonoBehaviour {
        [SerializeField]
        private Text _msgText;

        [SerializeField]
        private GameObject _progressRoot;

        [SerializeField]
        private Image _progress;
        [SerializeField]
        private Text _progressText;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _num;

        [SerializeField]
        private GameObject _gou;

        [SerializeField]
        private GameObject _btn;

        [SerializeField]
        private Image _bg;

        /// <summary>
        /// Color tables indexed by state: 0 for in progress and 1 for claimable, with index 2 of
        /// _bgColor and _msgTextColor for completed. _numColor and _iconColor use only 0 and 1.
        /// </summary>
        [SerializeField]
        private Color[] _progressColor;
        [SerializeField]
        private Color[] _bgColor;
        [SerializeField]
        private Color[] _msgTextColor;

        [SerializeField]
        private Color[] _numColor;
        [SerializeField]
        private Color[] _iconColor;

        //数据
        private Game_ActivityTask.TaskDataCfg _cfg;

        /// <summary>
        /// When no item prefab matches the award id, the row hides itself and returns before _cfg
        /// is stored.
        /// </summary>
        public void Init(Game_ActivityTask.TaskDataCfg cfg) {
            Game_Item awardItem = Game_Item.getPfb(cfg._awardItem.itemID);
            if (awardItem == null) {
                this.gameObject.SetActive(false);
                return;
            }
            _cfg = cfg;
            var acCfg = Vals_GameActivity.Inst.rTaskActivitiesCfg;

            var local = CommonCode.Ex.local("ui_task_" + cfg._taskType.ToString());
            CommonCode.Ex.textSet(_msgText, string.Format(local, cfg._taskTarget), CommonCode.LangPack.rFontS);
            _msgText.MyBestFit();
            _icon.sprite = awardItem.rIcon;
            _icon.SetNativeSize();
            CommonCode.Ex.textSet(_num, $"x{cfg._awardItem.num.ToString()}");

            var isComplete = acCfg.GetTaskComplete(cfg._taskID);
            _progressRoot.SetActive(isComplete == false);
            _gou.SetActive(isComplete);
            // A completed row shows a full bar, "target/target" and the check mark, hides the
            // button and moves itself to the last sibling so that finished rows gather at the
            // bottom.
            if (isComplete) {
                //已完成状态
                _progress.fillAmount = 1;
                CommonCode.Ex.textSet(_progressText, $"{cfg._taskTarget}/{cfg._taskTarget}");

                this.transform.SetAsLastSibling();
                _btn.gameObject.SetActive(false);
                _bg.color = _bgColor[2];
                _msgText.color = _msgTextColor[2];
                _num.color = _numColor[1];
                _icon.color = _iconColor[1];

            } else {
                _num.color = _numColor[0];
                _icon.color = _iconColor[0];
                var activityTaskProgress = acCfg.GetActivityTaskProgress(cfg);
                // Progress at or above the target makes the row claimable: the button shows and
                // the index 1 colors apply.
                bool isProgressOver = activityTaskProgress >= cfg._taskTarget;
                // The fill uses the unclamped progress, and Unity clamps fillAmount to 0..1. The
                // text is clamped, so 15 of 10 shows "10/10".
                _progress.fillAmount = Vals_GameActivity.Inst.rTaskActivitiesCfg.GetActivityTaskProgress(cfg) / (float)cfg._taskTarget;
                CommonCode.Ex.textSet(_progressText, string.Format("{0}/{1}",
                    CommonCode.Ex.min(activityTaskProgress, cfg._taskTarget), cfg._taskTarget));
                _btn.gameObject.SetActive(isProgressOver);
                _progress.color = isProgressOver ? _progressColor[1] : _progressColor[0];
                _bg.color = isProgressOver ? _bgColor[1] : _bgColor[0];
                _msgText.color = isProgressOver ? _msgTextColor[1] : _msgTextColor[0];
            } 
        }

        /// <summary>
        /// Progress is checked again before granting. The award is added, the task is marked
        /// complete and saved, and then the row is repainted as completed.
        /// </summary>
        public void ui_btnOnClick() {
            var acCfg = Vals_GameActivity.Inst.rTaskActivitiesCfg;

            var activityTaskProgress = acCfg.GetActivityTaskProgress(_cfg);
            if (activityTaskProgress < _cfg._taskTarget)
                return;

            Game_CompositeItem.AddItem(_cfg._awardItem);
            acCfg.SetTaskComplete(_cfg._taskID);
            Game_SaveLoad.save();
            Init(_cfg);
        }
    }
}
