/*
 * Provides the ghost pack settings as a singleton MonoBehaviour loaded from the Vals_GhostPack
 * resource. Inst reruns HotFixUpdateCfg on every access, not just on the first load. Each access
 * therefore does a synchronous read of ghostPack.txt and, when that text parses to a non-null
 * config, replaces _cfg. GhostPackCfg holds the draw costs and the unlock level, and picks a level
 * by weighted random from its rate table.
 */
using CommonCode;
using FENNERA;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Vals_GhostPack : MonoBehaviour
{
    private static Vals_GhostPack _inst;

    public static Vals_GhostPack Inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = ResLoader.Load<Vals_GhostPack>("Vals_GhostPack");
            }
            // Because this runs on every access, a GhostPackCfg read from rCfg earlier may not be
            // the one returned after a later Inst call.
            _inst.HotFixUpdateCfg();
            return _inst;
        }
    }

    public GhostPackCfg rCfg => _cfg;

    /// <summary>
    /// 概率
    /// </summary>
    [SerializeField]
    private GhostPackCfg _cfg;

    public void HotFixUpdateCfg()
    {
        string jsonText = SingletonUnity<SG_HotFix>.Instance.SynRead("ghostPack.txt");
        if (jsonText.isNotNull())
        {
            var cfgRes = JsonRW.loadStr<GhostPackCfg>(jsonText, false);
            if (cfgRes != null)
            {
                _cfg = cfgRes;
            }
        }
    }

    [Serializable]
    public class GhostPackRate
    {
        public int _rate;
        public int _lv = 2;
    }

    [Serializable]
    public class GhostPackCfg
    {
        public GhostPackRate[] _ghostRate;
        /// <summary>
        /// Builds running totals of the nonzero weights as keys, then returns the level of the
        /// first key above a random int in [0, total). With rates 2 (lv 2), 0 (lv 3) and 3 (lv 4),
        /// the keys are 2 and 5: draws 0 to 1 give 2, and draws 2 to 4 give 4.
        /// </summary>
        public int randLv()
        {
            int rateMax = 0;
            Dictionary<int, int> ratePool = new Dictionary<int, int>();
            for (int i = 0; i < _ghostRate.Length; i++)
            {
                // Zero weights are skipped because they would repeat the previous running total,
                // and Dictionary.Add throws on a duplicate key.
                if (_ghostRate[i]._rate == 0)
                {
                    continue;
                }

                rateMax += _ghostRate[i]._rate;
                ratePool.Add(rateMax, _ghostRate[i]._lv);
            }

            int randNode = UnityEngine.Random.Range(0, rateMax);
            foreach (var node in ratePool)
            {
                if (randNode < node.Key)
                {
                    return node.Value;
                }
            }
            // Reached when the table is empty or every weight is zero: rateMax stays 0, the pool
            // is empty, and level 1 is returned.
            return 1;
        }

        /// <summary>
        /// 解锁等级
        /// </summary>
        public int _unlockLevel = 1;

        /// <summary>
        /// 单抽消耗
        /// </summary>
        public int _oneCost = 300;

        /// <summary>
        /// 十连消耗
        /// </summary>
        public int _tenCost = 2250;


        public int _minGhostCost = 50;

        /// <summary>
        /// 单抽额外的最低消耗
        /// </summary>
        public int _oneAddMinOptionalCost = 1;

        /// <summary>
        /// 十连额外的最低消耗
        /// </summary>
        public int _tenAddMinOptionalCost = 11;
    }
}
