/*
 * Serializable record that pairs a localization key, an icon sprite and a display description for
 * one piece of level content.
 */
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 关卡内容配置
    /// </summary>
    [System.Serializable]
    public class LevelContentCfg
    {
        public string _key;           //Localcfg_ui里面的语言key
        public Sprite _icon;                       //道具Icon图片资源
        public string _desc;          //Ui显示的描述
    }
}
