/*
 * Declares an empty component with no fields or logic.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season
{
    public class SeasonAchievementProto : MonoBehaviour
    {
    }
}
