/*
 * Turns craft recipes read from JSON into runtime formulas. For each recipe,
 * S6JsonCraftFormula.Parse builds a prefab reference under pfb/item/ for the crafted item. It then
 * decodes every "type,count" need string into an S6CraftFormulaNeed: ore1 to ore4 and gold become
 * their own need types, and any other name becomes an Item need with its own prefab reference.
 * S6CraftSet.LoadJsonFormulas replaces its whole list with the parsed results, keeping input
 * order.
 */
using CommonCode;
using System;
using System.Collections.Generic;

namespace Season6
{
    [Serializable]
    public class S6CraftSet
    {
        public List<S6CraftFormula> formulas = new List<S6CraftFormula>();

        public void LoadJsonFormulas(S6JsonCraftFormula[] list)
        {
            // Clearing first makes a reload replace the formulas instead of appending to them.
            formulas.Clear();
            for (int i =0;i< list.Length;++i)
            {
                formulas.Add(list[i].Parse());
            }
        }
    }

    [Serializable]
    public class S6CraftFormula
    {
        public RefGameObject item;
        public DInt unlockDepth;
        public S6CraftFormulaNeed[] needs;
    }

    [Serializable]
    public class S6CraftFormulaNeed
    {
        public S6CraftNeedType type;
        public RefGameObject item;
        public DInt count;

        /// <summary>
        /// Ore1, Ore2 and Ore3 map to slots 0, 1 and 2; every other type, including Ore4, Gold and
        /// Item, falls to slot 3.
        /// </summary>
        public int GetOreIndex()
        {
           switch(type)
            {
                case S6CraftNeedType.Ore1:
                    return 0;
                case S6CraftNeedType.Ore2:
                    return 1;
                case S6CraftNeedType.Ore3:
                    return 2;
                default:
                    return 3;
            }
        }
    }

    [Serializable]
    public class S6JsonCraftFormula
    {
        public string item;
        public int unlockDepth;
        public string[] needs;

        public S6CraftFormula Parse()
        {
            S6CraftFormula newFormula = new S6CraftFormula();

            // Only the prefab path is set here; this method does not load the referenced object.
            var path = $"pfb/item/{item}";
            var assetRef = new RefGameObject();
            assetRef.rwAssetPath = path;
            newFormula.item = assetRef;

            newFormula.unlockDepth = unlockDepth;
            newFormula.needs = new S6CraftFormulaNeed[needs.Length];
            for (int i = 0; i < needs.Length; ++i)
            {
                // Each need reads as "type,count": "ore2,15" gives an Ore2 need of 15, and
                // "sword,1" gives an Item need of 1 that references pfb/item/sword.
                var strs = needs[i].Split(',');
                var need = new S6CraftFormulaNeed();
                need.count = int.Parse(strs[1]);
                var typeStr = strs[0];
                if (typeStr == "ore1")
                {
                    need.type = S6CraftNeedType.Ore1;
                }
                else if (typeStr == "ore2")
                {
                    need.type = S6CraftNeedType.Ore2;
                }
                else if (typeStr == "ore3")
                {
                    need.type = S6CraftNeedType.Ore3;
                }
                else if (typeStr == "ore4")
                {
                    need.type = S6CraftNeedType.Ore4;
                }
                else if (typeStr == "gold")
                {
                    need.type = S6CraftNeedType.Gold;
                }
                else
                {
                    need.type = S6CraftNeedType.Item;
                    var itemPath = $"pfb/item/{typeStr}";
                    var itemAssetRef = new RefGameObject();
                    itemAssetRef.rwAssetPath = itemPath;
                    need.item = itemAssetRef;
                }

                newFormula.needs[i] = need;
            }

            return newFormula;
        }
    }
}
