/*
 * Shows the season coin count, refreshing it on enable and whenever Game_SaveLoad raises
 * rwOnActiveSeasonAchv.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

public class SeasonAchvInfoBar : MonoBehaviour
{
    [SerializeField] private Text _textSeasonCoin;

    private void Start()
    {
        Game_SaveLoad.rwOnActiveSeasonAchv += UpdateAchvInfo;
    }

    //同时做一个onenable刷新
    private void OnEnable()
    {
        UpdateAchvInfo();
    }

    #region function
    private void UpdateAchvInfo()
    {
        // Unity's overloaded == is true once the component is destroyed, so a call through the
        // still-subscribed event returns early.
        if (this == null)
            return;

        if (_textSeasonCoin == null)
            return;

        _textSeasonCoin.textSet(Game_SaveLoad.rwSeasonCoin.ToString());
    }
    #endregion
}
