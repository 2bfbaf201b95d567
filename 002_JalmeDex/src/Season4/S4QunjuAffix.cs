using UnityEngine;
using JalmeDex;
namespace Season4
{
     /// <summary>
    /// 群聚
    /// </summary>
    public class S4QunjuAffix : AS4NodeAffix
    {
    }
}
