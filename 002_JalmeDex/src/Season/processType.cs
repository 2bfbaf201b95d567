namespace Season
{
    /// <summary>
    /// none is 0, so an uninitialized field means no process; the rest count up from 1 in the order
    /// listed.
    /// </summary>
    public enum processType
    {
        none = 0,
        trans,//转世
        develop,//发展
        real,//现实
        young,//青年
        old,//老年
        show,//演技
        antidote,//解毒


    }
}
