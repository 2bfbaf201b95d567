using CommonCode;
using UnityEngine;



namespace JalmeDex
{
    /// <summary>
    /// Holds the buff settings for this condition; -1 is the default for _buffOverlap.
    /// </summary>
    public class ReciveMsgCondition_Buff : ReciveMsgCondition
    {
        [SerializeField] private RefGameObject _casterHasBuff;
        [SerializeField] private RefGameObject _targetHasBuff;
        [SerializeField] private string _checkCasterBuffTag;
        [SerializeField] private string _checkTargetBuffTag;
        [SerializeField] private string _checkExDataBuffTag;
        [SerializeField] private bool _buffMaxOverlap;
        [SerializeField] private int _buffOverlap = -1;
    }
}
