/*
 * Names the activity's difficulty levels and its three game modes plus None, with a separate
 * wave-kind enum for each mode.
 */
namespace SeasonActivity
{
    public enum eSADifficultyMode
    {
        Common,
        Medium,
        Hard,
    }

    /// <summary>
    /// None is 0, so an unset field of this type reads as no game mode.
    /// </summary>
    public enum eSAGameMode
    {
        None,
        Sumo,
        Marksman,
        ElemCharges,
    }

    public enum eSAWavesType_ElemCharges
    {
        Common,
        Crystal,
        Special,
        Boss,
        // The name the charge level uses for a common wave.
        Normal = Common,
    }

    public enum eSAWavesType_Marksman
    {
        Normal,
        Boss,
        HighSpeed,
    }

    public enum eSAWavesType_Sumo
    {
        Normal,
        Boss,
        DoubleCount,
        Deadly,
        Resistance,
        Trap,
    }
}
