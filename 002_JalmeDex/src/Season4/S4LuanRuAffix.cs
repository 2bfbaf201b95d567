using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 乱入  y%模糊化路线，最后一个区域除外
    /// </summary>
    public class S4LuanRuAffix : AS4NodeAffix
    {
        /// <summary>
        /// Read elsewhere; 0.5 means half.
        /// </summary>
        public float rate = 0.5f;
    }
}
