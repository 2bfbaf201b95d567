using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 坚禁 
    /// </summary>
    public class S4JianJinAffix : AS4NodeAffix
    {
        
    }
}
