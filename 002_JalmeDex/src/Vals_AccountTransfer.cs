/*
 * Holds account-transfer settings (an enable flag and a download link) in a lazily loaded asset,
 * and offers a call that opens the transfer UI on its home page. The first read of Inst loads the
 * asset and runs HotFixUpCfg straight away, so rData returns the hot-update values whenever that
 * text parsed.
 */
using UnityEngine;
using JalmeDex;
using CommonCode;

/// <summary>
/// 账号迁移总体介绍
/// </summary>
public class Vals_AccountTransfer : MonoBehaviour
{
    private static Vals_AccountTransfer _inst;
    [SerializeField]
    private AccountTransferData _data;
    [SerializeField]
    private RefGameObject _refUi;

    /// <summary>
    /// 获得账号迁移配置文件
    /// </summary>
    public static Vals_AccountTransfer Inst
    {
        get
        {
            if ( _inst == null )
            {
                _inst = ResLoader.Load<Vals_AccountTransfer>( "Vals_AccountTransfer" );

                //热更新
                _inst.HotFixUpCfg( );
            }
            return _inst;
        }
    }

    public AccountTransferData rData
    {
        get { return _data; }
    }

    //打开界面
    public void ShowUi( )
    {
        Glb.glbInst( _refUi.loaded ).GetComponent<Ui_AccountTransfer>( ).ShowHomePage( );
    }

    //热更新
    public void HotFixUpCfg( )
    {
        string readText = SingletonUnity<SG_HotFix>.Instance.SynRead( "accountTransfer.txt" );
        if ( readText.isNotNull( ) )
        {
            // A null parse result keeps the asset's values. A non-null one replaces the whole
            // block, so a field absent from the file does not keep the asset's value.
            AccountTransferData data = JsonRW.loadStr<AccountTransferData>( readText ,false );
            if ( data != null )
            {
                _data = data;
            }
        }
    }

    #region 结构
    /// <summary>
    /// json数据体
    /// </summary>
    [System.Serializable]
    public class AccountTransferData
    {
        public bool _enable;
        public string _downloadLink;
    }
    #endregion
}
