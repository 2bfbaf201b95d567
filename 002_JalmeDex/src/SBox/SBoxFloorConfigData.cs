using System;
using System.Collections.Generic;
using JalmeDex;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
#if CODE
using Season2;
#endif

namespace SBox
{
    [Serializable]

    public class SBoxFloorConfigData
    {
        public int floor;

        [Header("触发时，刷的小怪数量")]
        public int monCount = 20;

        public DInt boxMaxCount;

        public float boxRate;
        public float[] boxWeights = new float[3] { 1, 1, 1 };

        public List<RefGameObject> eliteBuffs = new List<RefGameObject>();

        public List<RefGameObject> normalMonBuffs = new List<RefGameObject>();

        public Vector2Int box1RewardCount = new Vector2Int(1, 3);

        public Vector2Int box2RewardCount = new Vector2Int(1, 3);

        public Vector2Int box3RewardCount = new Vector2Int(1, 3);

        public List<SBoxRewardDomain> box1Rewards = new List<SBoxRewardDomain>();
        public List<SBoxRewardDomain> box2Rewards = new List<SBoxRewardDomain>();
        public List<SBoxRewardDomain> box3Rewards = new List<SBoxRewardDomain>();

        public Vector2Int GetBoxRewardCount(int boxIndex)
        {
            if (boxIndex == 0)
            {
                return box1RewardCount;
            }
            else if (boxIndex == 1)
            {
                return box2RewardCount;
            }
            else
            {
                return box3RewardCount;
            }
        }

        public List<SBoxRewardDomain> GetBoxRewardPool(int boxIndex)
        {
            if (boxIndex == 0)
            {
                return box1Rewards;
            }
            else if (boxIndex == 1)
            {
                return box2Rewards;
            }
            else
            {
                return box3Rewards;
            }

        }

        public int RandBox()
        {
            float weightCount = 0;
            for (int i = 0; i < boxWeights.Length; i++)
            {
                weightCount += boxWeights[i];
            }
            float rand = UnityEngine.Random.Range(0, weightCount);
            float weighCache = 0;
            for (int i = 0; i < boxWeights.Length; i++)
            {
                weighCache += boxWeights[i];
                if (rand < weighCache)
                {
                    return i;
                }
            }
            return 0;
        }
    }

    [Serializable]
    public class SBoxRewardDomain
    {
        public SBoxRewardType type;
        public DInt count;
        public RefGameObject itemRef;
        public JalmeDex.eItemQuality quality;
        public int lv;
        public float weight;
    }

    [Serializable]
    public class JsonSBoxRewardDomain
    {
        public string type;
        public string item;
        public string quality;
        public int lv;
        public int count;
        public float weight;

        public SBoxRewardDomain Parse()
        {
            var ret = new SBoxRewardDomain();
            if (string.IsNullOrEmpty(type))
            {
                ret.type = SBoxRewardType.Item;
            }
            else
            {
                ret.type = (SBoxRewardType)Enum.Parse(typeof(SBoxRewardType), type);
            }

            if (ret.type == SBoxRewardType.Item)
            {
                var assetPath = string.Format("pfb/item/{0}", item);
                var trans = ResLoader.Load<GameObject>(assetPath);
                if (trans == null)
                {
                    Debug.LogError("未找到奖励物品:" + item);
                }
                var refGo = new RefGameObject();
                refGo.rwAssetPath = assetPath;
                ret.itemRef = refGo;
                ret.quality = (eItemQuality)Enum.Parse(typeof(eItemQuality), quality);
            }

            ret.lv = lv;
            ret.count = count;
            ret.weight = weight;

            return ret;
        }
    }

    [Serializable]
    public class JsonSBoxFloorConfigData
    {
        public int floor;
        public int monCount = 20;

        public List<string> eliteBuffs = new List<string>();

        public List<string> normalMonBuffs = new List<string>();

        public int boxMaxCount;
        public float boxRate;
        public string boxWeights;

        public List<JsonSBoxRewardDomain> box1Rewards = new List<JsonSBoxRewardDomain>();
        public List<JsonSBoxRewardDomain> box2Rewards = new List<JsonSBoxRewardDomain>();
        public List<JsonSBoxRewardDomain> box3Rewards = new List<JsonSBoxRewardDomain>();

        public string box1RewardCount;
        public string box2RewardCount;
        public string box3RewardCount;

        private Vector2Int ParseVector2Int(string str)
        {
            var p = str.Split(new char[] { ',' });
            int pari_x = int.Parse(p[0]);
            int pari_y = int.Parse(p[1]);
            return new Vector2Int(pari_x, pari_y);
        }

        public SBoxFloorConfigData Parse()
        {
            var ret = new SBoxFloorConfigData();

            ret.floor = floor;
            ret.boxMaxCount = boxMaxCount;
            ret.boxRate = boxRate;
            ret.monCount = monCount;
            var wlist = boxWeights.Split(new char[] { ',' });
            ret.boxWeights = new float[wlist.Length];
            for (int i = 0; i < wlist.Length; i++)
            {
                ret.boxWeights[i] = float.Parse(wlist[i], System.Globalization.CultureInfo.InvariantCulture);
            }

            foreach (var r in box1Rewards)
            {
                ret.box1Rewards.Add(r.Parse());
            }

            foreach (var r in box2Rewards)
            {
                ret.box2Rewards.Add(r.Parse());
            }

            foreach (var r in box3Rewards)
            {
                ret.box3Rewards.Add(r.Parse());
            }

            //1,3
            ret.box1RewardCount = ParseVector2Int(box1RewardCount);
            ret.box2RewardCount = ParseVector2Int(box2RewardCount);
            ret.box3RewardCount = ParseVector2Int(box3RewardCount);

            foreach (var eb in eliteBuffs)
            {
                var assetPath = string.Format("pfb/skill/{0}", eb);
                var trans = ResLoader.Load<GameObject>(assetPath);
                if (trans == null)
                {
                    assetPath = string.Format("pfb/buff/{0}", eb);
                    trans = ResLoader.Load<GameObject>(assetPath);
                    if (trans == null)
                    {
                        Debug.LogError("未找到精英怪buff:" + eb);
                        continue;
                    }
                }
                var refWeapon = new RefGameObject();
                refWeapon.rwAssetPath = assetPath;
                ret.eliteBuffs.Add(refWeapon);
            }

            foreach (var eb in normalMonBuffs)
            {
                var assetPath = string.Format("pfb/skill/{0}", eb);
                var trans = ResLoader.Load<GameObject>(assetPath);
                if (trans == null)
                {
                    assetPath = string.Format("pfb/buff/{0}", eb);
                    trans = ResLoader.Load<GameObject>(assetPath);
                    if (trans == null)
                    {
                        Debug.LogError("未找到普通怪buff:" + eb);
                        continue;
                    }
                }
                var refWeapon = new RefGameObject();
                refWeapon.rwAssetPath = assetPath;
                ret.normalMonBuffs.Add(refWeapon);
            }


            return ret;
        }
    }

    [Serializable]
    public class JsonSBoxConfigData
    {
        public float hurtHPRate = 0.2f;
        public float baseFineRate = 0.1f;
        public string fineRateUps;
        public List<JsonSBoxFloorConfigData> floors = new List<JsonSBoxFloorConfigData>();

        public SBoxConfigData Parse()
        {
            var ret = new SBoxConfigData();

            ret.baseFineRate = baseFineRate;
            ret.hurtHPRate = hurtHPRate;

            var wlist = fineRateUps.Split(new char[] { ',' });
            ret.fineRateUps = new float[wlist.Length];
            for (int i = 0; i < wlist.Length; i++)
            {
                ret.fineRateUps[i] = float.Parse(wlist[i], System.Globalization.CultureInfo.InvariantCulture);
            }

            for (int i = 0; i < floors.Count; i++)
            {
                ret.floors.Add(floors[i].Parse());
            }

            return ret;
        }
    }

}
