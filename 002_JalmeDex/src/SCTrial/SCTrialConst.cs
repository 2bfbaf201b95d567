/*
 * Task and reward kinds for SCTrial, numbered from 0.
 */
namespace SCTrial 
{
    public enum SCTrialTaskType 
    {
        ContinueKill,
        KillBosss,
        Hurt,
        TotalKill
    }

    public enum SCTrialRewardType
    {
        Item,
        Gold,
    }
}
