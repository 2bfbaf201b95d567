/*
 * Exposes inspector references for one achievement node: its RectTransform, a completion object
 * and a reward-score text.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace Season
{
    public class SeasonAchievementNode : MonoBehaviour
    {
        public RectTransform _rect;
        public GameObject _comleteImg;
        public Text _rewardScore;
    }
}
