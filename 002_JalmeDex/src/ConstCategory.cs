/*
 * Names of the Rewired map categories, plus the list that PlayerInput walks when it switches
 * between them.
 */
using System.Collections.Generic;

public class ConstCategory
{
    //Rewired上面设置
    public const string Default = "Default";
    public const string Menu = "Menu";
    public const string Exit = "Exit";

    /// <summary>
    /// EnableAndDisableOther visits categories in this order, and it never turns off a category
    /// that is missing from this list.
    /// </summary>
    public static readonly List<string> CategoryList = new List<string>()
    {
        Default, 
        Menu,
        Exit,
    };
}
