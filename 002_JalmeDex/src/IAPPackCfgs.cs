using System;
using JalmeDex;
using UnityEngine;

/// <summary>
/// Equipment pack settings, one entry per pack (pack1 to pack3), copied from the ex-vals file.
/// </summary>
[Serializable]
public class IAPPackCfgs
{
    /// <summary>
    /// Quality weights of one pack, listed from the pack's top quality downward, and the power
    /// ranges its equipment is rolled with (null: the equipment's own).
    /// </summary>
    [Serializable]
    public class EquipQualityCfg
    {
        public float[] _rateCfg = new float[0];
        public Vector3[] _powerCfg;
    }

    public int[] _unlockPackLevel = new int[0];
    public float[] _eqlevelCoefficient = new float[0];
    public int[] _addEqlevel = new int[0];
    public float[] _exclusiveEqRate = new float[0];
    public int[] _equipQualityCount_pack = new int[0];
    public string[] _equipItemIDs = new string[0];
    public EquipQualityCfg[] _equipQuality_cfgs = new EquipQualityCfg[0];

    public void editor_loadCfgs(ValsFromFile cfg)
    {
        _unlockPackLevel = cfg._unlockPackLevel;
        _eqlevelCoefficient = cfg._eqlevelCoefficient;
        _addEqlevel = cfg._addEqlevel;
        _exclusiveEqRate = cfg._exclusiveEqRate;
        _equipQualityCount_pack = cfg._equipQualityCount_pack ?? new int[0];
        _equipItemIDs = new string[] { cfg._equipItemID_pack1, cfg._equipItemID_pack2, cfg._equipItemID_pack3 };

        float[][] rates = { cfg._equipQualityRate_pack1, cfg._equipQualityRate_pack2, cfg._equipQualityRate_pack3 };
        _equipQuality_cfgs = new EquipQualityCfg[rates.Length];
        for (int i = 0; i < rates.Length; i++)
        {
            string powStr = cfg._equipPowercfgs != null && i < cfg._equipPowercfgs.Length ? cfg._equipPowercfgs[i] : null;
            _equipQuality_cfgs[i] = new EquipQualityCfg
            {
                _rateCfg = rates[i] ?? new float[0],
                _powerCfg = string.IsNullOrEmpty(powStr) ? null : Game_ExFunc.phaseEquipPowerCfg(powStr),
            };
        }
    }
}
