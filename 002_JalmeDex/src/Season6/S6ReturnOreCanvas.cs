/*
 * Refunds the ore that goblins consumed in levelling. Show rebuilds one item per ore type from a
 * template, summing for each known goblin the needOres of every level below its current one. Hide
 * credits those totals, sets the compensation count, clears all goblin data, saves, destroys
 * itself and opens the compensation canvas. Hide reads the sums from Show, so Show must run first.
 */
using System.Collections.Generic;
using Season2;
using UnityEngine;

namespace Season6
{
    [Path("Canvas_S6/S6ReturnOreCanvas", true, true)]
    public class S6ReturnOreCanvas : AComCanvas<S6ReturnOreCanvas>
    {
        public S6ReturnOreCanvasItem itemPre;

        private int[] _oreCounts;

        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            foreach (var item in _nowItems)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }

            _nowItems.Clear();
            // Four slots, one per ore type index; each level's needOres must have no more than
            // four entries.
            _oreCounts = new int[4];
            foreach (var entity in S6Data.Data.goblinDatas)
            {
                var goblinConfig = SingletonConfig<S6Config>.instance.GetGoblin(entity.index);
                if (goblinConfig != null)
                {
                    var lv = entity.lv;
                    // The level is capped at the table length, and the loop sums lvs[0] to
                    // lvs[lv-2]. A level 3 goblin refunds lvs[0] plus lvs[1], and a level 1 goblin
                    // refunds nothing.
                    lv = Mathf.Min(goblinConfig.lvs.Length, lv);
                    for (var i = 0; i < lv - 1; i++)
                    {
                        var lvData = goblinConfig.lvs[i];
                        for (var j = 0; j < lvData.needOres.Length; j++)
                        {
                            ref var oreCount = ref _oreCounts[j];
                            oreCount += lvData.needOres[j];
                        }
                    }
                }
            }

            for (var i = 0; i < 4; i++)
            {
                var item = Instantiate(itemPre, itemPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Show((S6OreType) i, _oreCounts[i]);
                _nowItems.Add(item);
            }
        }

        public void Hide()
        {
            for (var i = 0; i < _oreCounts.Length; i++)
            {
                S6Dao.AddOre((S6OreType)i, _oreCounts[i]);
            }
            S6Dao.SetCompensateNum((int) SingletonConfig<S6Config>.instance.data.compensateNum);
            S6Data.Data.goblinDatas.Clear();
            S6Dao.Save(false);
            JalmeDex.Game_SaveLoad.save(true, null, null);

            Destroy(this.gameObject);
            AComCanvas<S6CompensateCanvas>.instance.Show();
        }

        List<S6ReturnOreCanvasItem> _nowItems = new List<S6ReturnOreCanvasItem>();
    }
}
