/*
 * Builds cup icons for a list of competition entries, each read as a mode and a version separated
 * by a comma. An entry without a comma falls back to the first configured cup's mode and first
 * version. Each distinct icon from the config gets one prefab instance under the parent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    // 赛季奖杯
    public class UISCCup : MonoBehaviour
    {
        static UISCCup _cupPre;
        static UISCCup cupPre
        {
            get
            {
                if (_cupPre == null)
                {
                    _cupPre = CommonCode.ResLoader.Load<UISCCup>("Prefab_SCompet/UISCCup");
                }

                return _cupPre;
            }
        }

        public Image iconImg;

        public static List<UISCCup> CreateCups(List<string> competMode, Transform parent)
        {
            List<UISCCup> cups = new List<UISCCup>();
            List<Sprite> icons = new List<Sprite>();
            foreach (string competStr in competMode)
            {
                string[] strList = competStr.Split(',');
                if (strList.Length == 1)
                {
                    strList = new string[]
                    {
                        SingletonConfig<SCConfig>.instance.cups[0].mode,
                        SingletonConfig<SCConfig>.instance.cups[0].competVersion[0].ToString()
                    };
                }

                // int.Parse throws on a non-numeric version, and extra comma fields are ignored;
                // for example, "A,3" looks up mode A with version 3.
                Sprite icon = SingletonConfig<SCConfig>.instance.GetCupIcon(strList[0], int.Parse(strList[1]));
                // Duplicate icons are skipped, so two entries that map to the same icon produce
                // only one cup.
                if (!icons.Contains(icon))
                {
                    icons.Add(icon);
                }
            }

            foreach (var icon in icons)
            {
                var cup = Instantiate(cupPre, parent);
                // Resets scale after parenting so the cup shows at its own size, then
                // SetNativeSize sizes the image to its sprite.
                cup.transform.localScale = Vector3.one;
                cup.iconImg.sprite = icon;
                cup.iconImg.SetNativeSize();
                cups.Add(cup);
            }

            return cups;
        }
    }
}
