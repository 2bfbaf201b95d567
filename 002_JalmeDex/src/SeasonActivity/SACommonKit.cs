/*
 * Builds the season-activity config folder path under the configured root.
 */
using UnityEngine;
using JalmeDex;

namespace SeasonActivity
{
    public class SACommonKit
    {
        public static string rActivityCfgDir => Vals.rCfgRootDir + "/seasonActivity";
    }
}
