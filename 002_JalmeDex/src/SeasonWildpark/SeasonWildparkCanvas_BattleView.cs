/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using CommonCode;
using Spine.Unity;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Spine;

namespace SeasonWildpark
{
    public class SeasonWildparkCanvas_BattleView : MonoBehaviour
    {
        
    }
}
