/*
 * Declares the external perk config in two forms. Json_Perk is the raw row, with the bound skill
 * and upgrade state as plain strings. Data_Perk is the stored form, where the bound skill becomes
 * a RefGameObject and the upgrade state becomes a string array.
 */
using System;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    #region Json ---------------------------------------------------- |
    //外部天赋配置
    [Serializable]
	public class Json_Perk
	{
        public string _id = "";//[ID] [服务器端]里标示此花的名字
        public string _category = "";//[花的类型] [表里无用]
        public int _cost;//[花费天赋石数目]
        public string _bindSkill = "";//[绑定角色的组件名] ["CpAtkFire";"CpAbnCrit"]
        public string _gameName = "";//[花的名字]  [不是很重要，此属性不用，这类型的名字用一张图hard设]
        public string _desc = "";//[花的描述]
        public string _icon = "";//
        public string _frame = "";//
        public string _upgrade = "";//[升级树的状态]
    }
    #endregion
    #region DB_Dan ---------------------------------------------------- | ---------------------------

    //外部天赋数据[完全动态读取，不做补间逻辑，只做数据存储和完全映射]
    [Serializable]
    public class Data_Perk
    {
        public string _id = "";
        public string _category = "";
        public RefGameObject _bindSkill = new RefGameObject();    //数据存储层为伪TIMER，流程层做转换
        public string _gameName = "none";                         //名字不需要取了，直接写到地图就行了
        public string _desc = "";
        public string _icon;
        public string _frame;
        public int _cost;
        /// <summary>
        /// Starts as an empty array, so it can be iterated before it is filled.
        /// </summary>
        public string[] _upgrade = new string[0];
    }
    #endregion

}
