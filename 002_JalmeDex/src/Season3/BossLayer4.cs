/*
 * Fourth and last boss layer (index 3), with a smoke object that is visible only when the tree
 * shows this layer first. Its Init rebuilds the box list from all child boxes, including inactive
 * ones, and pairs them in order with the configured bosses whose _layer is 3.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace Season3
{
    public class BossLayer4 : AComBossLayer<BossLayer4Box>
    {
        public GameObject smoke;
        public override int LayerIndex
        {
            get { return 3; }
        }

        public override void ShowFirstAt(int index)
        {
            base.ShowFirstAt(index);
            smoke.SetActive(index == LayerIndex);
        }

        public override void Init()
        {
            _nowBoxList.Clear();
            _hideBoxList.Clear();

            var arr = GetComponentsInChildren<BossLayer4Box>(true);
            _nowBoxList.AddRange(arr);
            var boxCount = arr.Length;
            
            var list = new List<S3BossDataLevel>();
            foreach (var bossInfo in SingletonConfig<Season3BattleConfig>.instance.bosses)
            {
                if (bossInfo._layer == LayerIndex)
                {
                    list.Add(bossInfo);
                }
            }

            // Boxes are matched by position: with 2 boxes and 1 layer-3 boss, box 0 gets that boss
            // and box 1 is deactivated, while bosses beyond the box count get no box. Each box's
            // Init then sets its own active state from showLastBoss.
            for (var i = 0; i < boxCount; i++)
            {
                var box = _nowBoxList[i];
                box.gameObject.SetActive(true);
                box.onClickEvent = OnBoxClick;
                if (i < list.Count)
                {
                    box.Init(this, list[i]._bossName);
                }
                else
                {
                    box.gameObject.SetActive(false);
                }
            }
        }
    }
}
