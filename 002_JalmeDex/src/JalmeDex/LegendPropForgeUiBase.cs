using System;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Serializable lets Unity keep _systemType on a subclass that is stored in a field of a
    /// component.
    /// </summary>
    [Serializable]
    public abstract class LegendPropForgeUiBase
    {
        /// <summary>
        /// This field tells which of the four forging screens a subclass serves.
        /// </summary>
        public eSystemType _systemType;

        /// <summary>
        /// 系统类型
        /// </summary>
        public enum eSystemType
        {
            forge,      // 锻造
            refine,     // 精炼
            mintmark,   // 铭记
            intensify,  // 强化
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="ui"></param>
        public abstract void Show(Ui_LegendPropForge ui);

        /// <summary>
        /// 隐藏
        /// </summary>
        public abstract void Hide();

        /// <summary>
        /// 确认按钮
        /// </summary>
        public abstract void BtnOk();

        /// <summary>
        /// 设置装备槽数据
        /// </summary>
        /// <param name="itemStr"></param>
        public abstract void SetEquipSlotData(string itemStr);
    }
}
