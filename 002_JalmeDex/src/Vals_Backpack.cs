/*
 * Supplies backpack settings for each item group from a lazily loaded asset: gold and gem purchase
 * cost arrays and a free line count. The first read of Inst loads the asset and immediately
 * applies HotFixBackpackCfg. From then on, GetgroupCfg searches whichever array is current.
 */
using System;
using UnityEngine;
using JalmeDex;
using CommonCode;

/// <summary>
/// 背包相关配置
/// </summary>
public class Vals_Backpack : MonoBehaviour
{
    private static Vals_Backpack _buf ;
    [SerializeField]
    private BackPackData[] _groupCfgs;

    /// <summary>
    /// 获得背包配置文件
    /// </summary>
    public static Vals_Backpack Inst
    {
        get
        {
            if ( _buf == null )
            {
                _buf = CommonCode.ResLoader.Load<Vals_Backpack>( "Vals_Backpack" );

                //热更新
                _buf.HotFixBackpackCfg( );
            }
            return _buf;
        }
    }

    //获取背包类型配置信息
    public BackPackData GetgroupCfg(ItemGroup group)
    {
        return _groupCfgs.find( val => val._group == group );
    }

    //热更新
    public void HotFixBackpackCfg()
    {
        string readText = SingletonUnity<SG_HotFix>.Instance.SynRead( "backpack.txt" );
        if ( readText.isNotNull( ) )
        {
            // Replaces the whole array only when the file parses; otherwise the built-in group
            // configs stay.
            BackPackData[] parsed = JsonRW.loadStr<BackPackData[]>( readText ,false);
            if ( parsed != null )
                _groupCfgs = parsed;
        }
    }

    [System.Serializable]
    public class BackPackData
    {
        public ItemGroup _group ;
        public int[] _goldBuyCosts;
        public int[] _gemBuyCosts;
        /// <summary>
        /// The initializer gives 4 free lines to any newly constructed entry that does not set its
        /// own value.
        /// </summary>
        public int _freeLines = 4;
    }
}
