using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 疏通 体力上限加#
    /// </summary>
    public class S4SuTongAffix : AS4NodeAffix
    {
    }
}
