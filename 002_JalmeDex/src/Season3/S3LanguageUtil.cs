/*
 * Builds localization keys for a boss's numbered description entries and looks them up, returning
 * null when no such entry exists.
 */
using System.Diagnostics;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Season3
{
    public class S3LanguageUtil
    {
        public const string NO_ENOUGH_TICKET = "s3_no_enough_ticket";

        public const string LOW_BOSS = "s3_lowBoss";

        public const string MID_BOSS = "s3_midBoss";

        public const string HIGH_BOSS = "s3_highBoss";

        public const string LAST_BOSS = "s3_lastBoss";


        public static string GetBossDes(int index,string bossName,out string desTitle)
        {
            desTitle = null;
            // The index is zero-based but the keys are one-based: bossName "b" and index 0 give
            // "b_desc_title1" and "b_desc1".
            string title = $"{bossName}_desc_title{index+1}";
            string titleDes = CommonCode.Ex.local(title);
            // A lookup that returns its own key is treated as a missing entry, so desTitle stays
            // null.
            if (titleDes == title)
            {
                return null;
            }

            desTitle = titleDes;
            return CommonCode.Ex.local($"{bossName}_desc{index+1}");
        }
    }
}
