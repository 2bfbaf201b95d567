/*
 * Parses an "x,y" string such as "3,7" into Vector2Int(3, 7). Any fields after the second are
 * ignored, and a non-numeric part makes int.Parse throw.
 */
namespace SCompet
{
    using CommonCode;
    using JalmeDex;
    using System;
    using Season2;
    using UnityEngine;

    public static class StringExtend
    {
        public static Vector2Int ToVector2Int(this string str)
        {
            string[] strArray = str.Split(new char[] { ',' });
            int x = int.Parse(strArray[0]);
            int y = int.Parse(strArray[1]);
            return new Vector2Int(x, y);
        }
    }
}
