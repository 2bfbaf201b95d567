/*
 * Holds skin configuration loaded once as a singleton prefab: suit definitions, skin-break scores
 * and the skin shop setup. On first access, Inst loads the prefab, rewrites suit IAP product ids
 * for the China build, and then lets a hotfix JSON file replace the suit IAP list. randShopSales
 * picks the shop tier for a level, fills the saved sale list with encoded prices, and saves. The
 * serializable classes at the end describe per-suit display scales, event effects and audio.
 */
using DataNet;
using JalmeDex;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using FMODUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using CommonCode;
using Random = System.Random;

public class Vals_Skins : MonoBehaviour
{
    private static Vals_Skins _skins;

    //解决初始化问题
    public static Vals_Skins Inst
    {
        get
        {
            if (_skins == null)
            {
                _skins = ResLoader.Load<Vals_Skins>("Vals_Skins");
                // For the China version, each suit IAP product id gets the China segment inserted
                // after its common prefix. The Contains check stops the rewrite from being applied
                // twice.
                if (Vals.Inst._versionType._curVersion == versionType.China)
                {
                    foreach (var data in _skins.mSuitSkinShopIap)
                    {
                        if (!data._normalGift._iapId.Contains("com.shimmer.cn."))
                        {
                            data._normalGift._iapId = data._normalGift._iapId.Replace("com.shimmer.",
                                "com.shimmer.cn.");
                        }

                        if (!data._highGift._iapId.Contains("com.shimmer.cn."))
                        {
                            data._highGift._iapId =
                                data._highGift._iapId.Replace("com.shimmer.", "com.shimmer.cn.");
                        }
                    }
                }

                // Runs after the China rewrite, so entries loaded from the hotfix file are used
                // exactly as written there.
                _skins.HotFixUpdateCfg();
            }

            return _skins;
        }
    }


    [SerializeField] public bool isEnable = false;
    [SerializeField] public RefGameObject _uiSkinChange;
    [SerializeField] public RefGameObject[] _NormalSkins;
    [SerializeField] public SkinSuitsCfg[] _Suits;

    [Header("——皮肤分解——")]
    [SerializeField] public ObscuredInt _BreakSkin_Socre_Nornal = 10;  //普通皮肤分解得到
    [SerializeField] public ObscuredInt _BreakSkin_Socre_Suit = 20;  //套装皮肤分解得到
    [SerializeField] public ObscuredInt _BreakSkin_Socre_Max = 100;  //掉落最大值
    // 应用皮肤时描述的文字缩放值
    [SerializeField] public ObscuredFloat _skinGuideTalkScale = 80f;
    

    #region 商店部分

    [Header("——商店部分——")]
    [SerializeField]
    private JalmeDex.Data_Shop_Skin[] _ShopSkins;
    public ObscuredInt[] _lootRefreshSkinShopCost;
    public RefGameObject _uiDesc_ItemSkin;

    public Data_Shop_Skin getShopCfg(int levelIndex)
    {
        // Scans tiers from the last one back and returns the first whose 1-based _levelStart is
        // reached by the 0-based levelIndex. Example: with starts {1, 5, 10} and levelIndex 6,
        // tier 10 is skipped (6 < 9) and tier 5 is returned (6 >= 4). This returns the highest
        // qualifying tier only when tiers are in ascending _levelStart order.
        for (int i = _ShopSkins.Length - 1; i > -1; i--)
        {
            if (levelIndex >= _ShopSkins[i]._levelStart - 1)
                return _ShopSkins[i];
        }

        // Reached only when levelIndex is below every tier's start.
        return _ShopSkins[0];
    }

    public void randShopSales(int levelIndex, bool banFree = false)
    {
        //新生成列表前，清空商店列表
        Game_SaveLoad.rShopSkinSales.Clear();
        var temp = getShopCfg(levelIndex).randSales(banFree);
        // The sale list was cleared before generation, and it is saved after this block whether
        // the loop finishes or not.
        try
        {
            foreach (var data in temp)
            {
                var go = data._pfb.loaded;
                if (go == null)
                {
                    Debug.LogError("皮肤商店资源: " + data._pfb.rResName + " 为空.请刷新资源");
                    continue;
                }

                var item = go.GetComponent<Game_Item>();
                // Prefabs that aren't skin items are skipped silently, while missing prefabs log
                // an error first.
                if (item.rType != eItemType.skin)
                    continue;
                //名字前面加个S（Skin）
                var itemName = Game_ItemSkin.genNewSkin(item.name);
                // The key is the generated skin name, so two sales of the same item overwrite one
                // entry. The cost is stored encoded by Sec_Bit, together with the gem flag,
                // through Vals.wrap.
                var cost = Sec_Bit.encode((int)data._cost, 0b01110011_00111100_01010000_00010001);
                //商店出售的每个皮肤都加入商店列表
                Game_SaveLoad.rShopSkinSales[itemName] = Vals.wrap(cost, (bool)data._costGem);

            }
        }
        catch
        {
            // Any exception ends the loop with a log; entries added before it stay and are still
            // saved below.
            Debug.LogError("皮肤商店资源配置出现错误，请刷新资源!");
        }
        Game_SaveLoad.save();
        return;
    }

    [SerializeField]
    public JalmeDex.Data_Shop_SuitSkin mSuitSkinShop;
    public JalmeDex.Data_Shop_SuitSkin.Data_Shop_SuitSkinIap[] mSuitSkinShopIap;//收集Iap信息
    public RefGameObject _ui_Shop_SuitSkinBuy;
    public RefGameObject _ui_Shop_SuitSkinIapBuy;

    public void HotFixUpdateCfg()
    {
        // Reads the hotfix file synchronously. When isNotNull accepts the text, the parsed JSON
        // array replaces mSuitSkinShopIap entirely; otherwise the serialized list stays.
        var hotfixDataString = SG_HotFix.Instance.SynRead("suitSkinIap.txt");
        if (CommonCode.Ex.isNotNull(hotfixDataString))
        {
            var json = JsonRW.loadStr<Data_Shop_SuitSkin.Json_Shop_SuitSkinIap[]>(hotfixDataString, false);
            mSuitSkinShopIap = new Data_Shop_SuitSkin.Data_Shop_SuitSkinIap[json.Length];
            for (int i = 0; i < json.Length; i++)
            {
                mSuitSkinShopIap[i] = new JalmeDex.Data_Shop_SuitSkin.Data_Shop_SuitSkinIap(json[i]);
            }
        }
    }

    #endregion 商店部分



    /// <summary>
    /// 通过名字获取套装图标
    /// </summary>
    /// <param name="_name"></param>
    /// <returns></returns>
    public Sprite GetSuitIcon(string _name)
    {
        // Linear search by exact name; an empty or null list, or no match, returns null.
        if (_Suits == null || _Suits.Length == 0)
            return null;
        for (int k = 0; k < _Suits.Length; k++)
        {
            if (_name == _Suits[k]._SuitName)
            {
                return _Suits[k]._SuitIcon;
            }
        }
        return null;
    }

    /// <summary>
    /// 获取单个套装
    /// </summary>
    /// <param name="_name"></param>
    /// <returns></returns>
    public SkinSuitsCfg GetSuit(string _name)
    {
        // Uses the same exact-name match as GetSuitIcon, through the find extension.
        return _Suits.find(val => val._SuitName == _name);
    }
}



/// <summary>
/// Per-suit display data: scale and position values for each screen where the suit appears, plus
/// the effects and sounds keyed by animation event name.
/// </summary>
[Serializable]
public class SkinSuitsCfg
{
    public string _SuitName;
    public Sprite _SuitIcon;
    public RefGameObject _SkinSuitObj;
    public string _aniSpineName;//动画名字
    public float _SkinEqScale;
    public float _SkinShopScale;
    public float _SkinArenaReadyScale;
    public float _SkinArenaEndScale;
    public Vector3 _skinEqPos;
    public Vector3 _skinRoleHpPos;
    public SkinSuitEventAudio[] _eventAudio;//此套装事件音效
    public SkinSuitsEventFx[] _SuitsEventFx;
    public SkinSuitsEventFx _downstairsFx;//下楼梯特效
    public Sprite _icon; //皮肤icon（只用于食谱器皿以外的道具显示）

}
[Serializable]
public class SkinSuitsEventFx
{
    public string _eventName;
    public string _boneName;    //特效挂载的骨骼，事件附带的特效需要挂骨骼
    public RefGameObject _effectObject;
    public bool _isOffBone;    //是否偏移骨骼
    public bool _onlyPos;       //只受骨骼的位置影响，不旋转不放缩
}
[Serializable]
public class SkinSuitEventAudio
{
    public string _eventName;
    /// <summary>
    /// FMOD event paths chosen with the EventRef inspector picker.
    /// </summary>
    [EventRef] public string[] _audio; //多进程音效
}
/// <summary>
/// Holds two FMOD event references, an original and its replacement.
/// </summary>
[Serializable]
public class AuiodRepalcePair
{
    [EventRef] public string _Orgaudio;
    [EventRef] public string _Replaceaudio;
}
