/*
 * One reward row: activates itself and shows the point's configured localized name, its localized
 * type label followed by a colon, and the reward amount.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season4 {
public class OcqRewardItem : MonoBehaviour {

    public Text typeTxt;
    public Text nameTxt;
    public Text rewardTxt;

	public void Show(int gpIndex, int reward) {
        gameObject.SetActive(true);
        var point = Season4Data.Data.global.mapData.GetPos(gpIndex);
		var key   = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, point.type);
        nameTxt.text = key.local();
        typeTxt.text = S4LanguageUtil.GetPointTypeLocal(point.type) + ":";
        rewardTxt.text = reward.ToString();
	}
}
}
