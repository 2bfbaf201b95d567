/*
 * A config asset located through its ConfigPath and reached as a singleton, bundling tower
 * references, trial data, affix, task and floor reward settings, and an elite effect prefab. On
 * initialisation it reads two hot-update text files. Each file that is non-empty is parsed into
 * the existing data or taskSet object in place, so its values replace the asset's own.
 */
using CommonCode;
using UnityEngine;

namespace SCTrial
{
    [ConfigPath("Config_SCTrial/SCTrialConfig")]
    [CreateAssetMenu(fileName = "SCTrialConfig", menuName = "SeasonCompet/SCTrialConfig")]
    public class SCTrialConfig : SingletonConfig<SCTrialConfig>
    {
        public RefGameObject[] towers = new RefGameObject[4];
        public SCTrialData data = new SCTrialData();
        public SCTrialAffixSetting affixSet = new SCTrialAffixSetting();
        public SCTrialTaskSetting taskSet = new SCTrialTaskSetting();
        public SCTrialFloorRewardSetting rewardSet = new SCTrialFloorRewardSetting();
        public GameObject specialMonEffect;     //精英怪表现特效

        protected override void OnInit()
        {
            //读取服务器下发的数据，覆盖本地配置
            HotReadData();
        }

        private void HotReadData()
        {
            var jsonStr = SG_HotFix.Instance.SynRead("scompet_trial.txt");
            if (!string.IsNullOrEmpty(jsonStr))
            {
                var json = JsonRW.loadStr<JsonSCTrialData>(jsonStr, false);
                json.Parse(data);
            }
            jsonStr = SG_HotFix.Instance.SynRead("scompet_trialTask.txt");
            if (!string.IsNullOrEmpty(jsonStr))
            {
                var json = JsonRW.loadStr<JsonSCTrialTaskSetting>(jsonStr, false);
                json.Parse(taskSet);
            }
        }
    }
}
