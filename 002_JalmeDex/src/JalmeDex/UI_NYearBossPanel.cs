/*
 * Shows details for one boss and launches its battle. Show fills the icon, name, remaining battle
 * count, best score and the score still needed for the next damage tier from config and saved
 * data. It also remembers the boss index that the reward, info and battle buttons use. The battle
 * button checks the remaining count and whether another mode may be entered, then destroys the
 * activity UI and hands the index to the battle manager.
 */
using CommonCode;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_NYearBossPanel : MonoBehaviour
    {
        public UI_NYearBossSkillsPanel skillsPanel;
        public UI_NYearBossRewardPanel rewardPanel;

        public Image bossIconImg;
        public Text leftBattleCountTxt;
        public Text bossNameTxt;
        public Text bestRecordValueTxt;
        public Text nextLvLeftValueTxt;
        public GameObject nextLvLeftRoot;

        int _bossIndex;
        int _leftBattleCount;

        /// <summary>
        /// Sets the rect pivot to the sprite's own pivot in 0 to 1 terms, so the icon lines up as
        /// authored. A 200×100 sprite with pivot (100, 20) gives (0.5, 0.2).
        /// </summary>
        void SetBossIconPivot()
        {
            if (bossIconImg.sprite != null)
            {
                bossIconImg.SetNativeSize();
                var size = (Vector3)bossIconImg.sprite.rect.size;
                var nPivot = bossIconImg.sprite.pivot / (Vector2)size;
                bossIconImg.rectTransform.pivot = nPivot;
            }
        }
        public void Show(int bossIndex)
        {
            skillsPanel.Hide();
            rewardPanel.Hide();

            gameObject.SetActive(true);
            _bossIndex = bossIndex;
            var cfg = Vals_GameActivity.Inst.newYearCfg._bosses[bossIndex];
            bossIconImg.sprite = cfg._icon;
            bossIconImg.SetNativeSize();
            SetBossIconPivot();

            // The displayed name comes from the first monster reference in the boss level's data,
            // so that list must not be empty.
            var rRoleRef = cfg._levelData._boss._refList[0]._monRef;
            var rRole = rRoleRef.loaded.GetComponent<Game_Role>();

            bossNameTxt.text = CommonCode.Ex.local(rRole.rGameName);

            var data = Vals_GameActivity.Inst.newYearCfg.GetData();
            var count = data.GetBossRewardCount(_bossIndex);
            // Remaining battles are the configured count minus claimed rewards, floored at zero,
            // so 3 allowed and 5 claimed gives 0.
            _leftBattleCount = Vals_GameActivity.Inst.newYearCfg._battleCount - count;
            _leftBattleCount = Mathf.Max(_leftBattleCount, 0);

            string str = CommonCode.Ex.local("ui_newYear_leftBattleCount");
            str = string.Format(str, _leftBattleCount);
            leftBattleCountTxt.text = str;

            long bestRecord = data.GetBossBestScore(bossIndex);
            bestRecordValueTxt.text = Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(bestRecord);

            // Finds the last tier the best score meets; the entry after it is the target. With
            // thresholds 1000 and 5000 and a best of 2000, the index is 0 and 3000 is shown as
            // still needed. Once the last tier is met, the row is hidden.
            int nextLvIndex = -1;
            for (int i = 0; i < Vals_GameActivity.Inst.newYearCfg._damageCfg.Length; i++)
            {
                var lvCfg = Vals_GameActivity.Inst.newYearCfg._damageCfg[i];
                if (bestRecord >= lvCfg._damageCondition)
                {
                    nextLvIndex = i;
                }
            }
            if (nextLvIndex + 1 < Vals_GameActivity.Inst.newYearCfg._damageCfg.Length)
            {
                nextLvLeftRoot.SetActive(true);
                var nextLvCfg = Vals_GameActivity.Inst.newYearCfg._damageCfg[nextLvIndex + 1];
                var nextLvLeft = nextLvCfg._damageCondition - bestRecord;
                nextLvLeftValueTxt.text = Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(nextLvLeft);
            }
            else
            {
                nextLvLeftRoot.SetActive(false);
            }
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }
        public void UI_OnRewardBtnClick()
        {
            rewardPanel.Show(_bossIndex);
        }
        public void UI_OnInfoBtnClick()
        {
            skillsPanel.Show(_bossIndex);
        }
        //挑战
        public void UI_OnBattleBtnClick()
        {
            // Uses the count cached by Show, so it reflects the saved data as of when the panel
            // was opened.
            if (_leftBattleCount <= 0)
            {
                return;
            }
            if (!Check.isCanEnterOtherGameplay())
            {
                Ex.showTip(CommonCode.Ex.local("hint_InSpecialNotEnter"), Color.red, true, false);
                return;
            }
            if (Check.isCanEnterOtherGameplay())
            {
                Glb<Ui_GameActivity>.Inst.ui_destroy();
            }
            ASingleton<NewYearBattleManager>.instance.EnterBattle(_bossIndex);
        }
    }
}
