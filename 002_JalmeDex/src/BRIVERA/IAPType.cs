namespace BRIVERA
{
    /// <summary>
    /// No explicit values, so each entry's number is its position, and putting a new store in the
    /// middle would renumber every store after it.
    /// </summary>
    public enum IAPType
    {
        /// <summary>
        /// 使用 Unity SDK 支付
        /// </summary>
        IAP_Unity,

        /// <summary>
        /// 使用 TapTap SDK 支付
        /// </summary>
        IAP_TapTap,

        /// <summary>
        /// 使用云部 SDK 支付
        /// </summary>
        IAP_Lorrofen,

        /// <summary>
        /// 使用华为 SDK 支付 (国内)
        /// </summary>
        IAP_HuaWeiGB,

        /// <summary>
        /// 使用one store
        /// </summary>
        IAP_OneStoreKR,

        /// <summary>
        /// 使用咪咕SDK支付
        /// </summary>
        IAP_Migu,

        /// <summary>
        /// GooglePlay支付
        /// </summary>
        IAP_Google,
        /// <summary>
        /// 苹果支付
        /// </summary>
        IAP_IOS,

        /// <summary>
        /// 使用Steam Sdk 支付
        /// </summary>
        IAP_Steam,

        /// <summary>
        /// 不使用内购 (no class of this name, so the purchaser falls back to noneIAP)
        /// </summary>
        NoneIAP,
    }
}
