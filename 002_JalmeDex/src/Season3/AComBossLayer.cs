/*
 * Generic boss layer that gathers its child boxes of type T. It binds normal boxes to this layer's
 * normal bosses in config order, and hidden boxes to its hidden bosses sorted by order. Box clicks
 * are routed to the boss info panel, selection, the select light and tree scrolling. Each Init
 * call rebuilds both box lists, which the lookup and challenge-result methods then read.
 */
using DG.Tweening;
using Season2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{
    public abstract class AComBossLayer<T> : ABossLayer where T : ABossLayerBox
    {
        public LayerSelectLight selectLight;
        public GameObject enEffect;


        /// <summary>
        /// Found once in Awake among the children. When it is absent it stays null and fog calls
        /// are skipped.
        /// </summary>
        BossLayerFogEffect _fogEffect;
        protected List<T> _nowBoxList = new List<T>();
        protected List<T> _hideBoxList = new List<T>();

        public List<T> hideBoxList
        {
            get
            {
                return _hideBoxList;
            }
        }
        /// <summary>
        /// Init picks config bosses by this index, so subclasses override it to bind their own
        /// layer's bosses.
        /// </summary>
        public override int LayerIndex
        {
            get
            {
                return 0;
            }
        }
        public List<T> nowBoxList
        {
            get
            {
                return _nowBoxList;
            }
        }

        private void Awake()
        {
            _fogEffect = GetComponentInChildren<BossLayerFogEffect>();
        }

        void Start()
        {
            if (selectLight != null)
                selectLight.Hide();
        }

        public override void ShowFirstAt(int index)
        {
            // The entry effect is active only on the layer whose index matches the given one.
            if (enEffect != null)
                enEffect.SetActive(index == LayerIndex);
            if (_fogEffect != null)
                _fogEffect.ShowLayerAt(index);
        }

        /// <summary>
        /// Linear search over the boxes gathered by the last Init. It returns the first match, or
        /// null.
        /// </summary>
        public override ABossLayerBox GetBoxByBossName(string bossName)
        {
            foreach (var i in _nowBoxList)
            {
                if (i.bossName == bossName)
                {
                    return i;
                }
            }
            return null;
        }

        public override void OnFinishChallengeBoss(string bossName)
        {
            foreach (var i in _nowBoxList)
            {
                if (i.bossName == bossName)
                {
                    i.OnFinishChallengeBoss();
                    return;
                }
            }
        }

        public override void OnFinishChallengeSubBoss(string subBossName)
        {
            // The finished boss must have config data. Only the first box whose boss appears in
            // its link list is notified.
            var data = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(subBossName);
            foreach (var i in _nowBoxList)
            {
                if (data._linkBosses.Contains(i.bossName))
                {
                    i.OnFinishChallengeSubBoss(subBossName);
                    return;
                }
            }
        }

        public override void Init()
        {
            _nowBoxList.Clear();
            _hideBoxList.Clear();
            // Inactive children are included, so boxes turned off by an earlier Init are found and
            // reconsidered.
            var boxes = GetComponentsInChildren<T>(true);
            // 下来的box是按顺序的
            _nowBoxList.AddRange(boxes);
            int boxSize = boxes.Length;
            // Normal bosses are indexed by the count of normal boxes seen so far, so interleaved
            // hidden boxes leave no gaps in the normal boss order.
            List<S3BossDataLevel> lightBosses = new List<S3BossDataLevel>();
            foreach (var i in SingletonConfig<Season3BattleConfig>.instance.bosses)
            {
                if (i._layer == LayerIndex && !i._isHideBoss)
                {
                    lightBosses.Add(i);
                }
            }
            // Example: boxes normal, hidden, normal, normal with two normal bosses a and b. The
            // first box gets a, the second joins the hidden list, the third gets b and the fourth
            // is deactivated.
            int lightIndex = 0;
            for (int i = 0; i < boxSize; i++)
            {
                var box = _nowBoxList[i];
                box.gameObject.SetActive(true);
                box.onClickEvent = OnBoxClick;
                if (box.isHideBossBox)
                {
                    _hideBoxList.Add(box);
                }
                else
                {
                    if (lightIndex < lightBosses.Count)
                    {
                        box.Init(this, lightBosses[lightIndex]._bossName);
                        lightIndex++;
                    }
                    else
                    {
                        box.gameObject.SetActive(false);
                    }
                }
            }

            // Insertion sort by _order. A boss goes before the first entry with a strictly greater
            // order, so ties keep config order; orders 3, 1, 3, 2 become 1, 2, 3, 3.
            List<S3BossDataLevel> hideBosses = new List<S3BossDataLevel>();
            foreach (var i in SingletonConfig<Season3BattleConfig>.instance.bosses)
            {
                if (i._layer == LayerIndex && i._isHideBoss)
                {
                    bool isInsert = false;
                    for (int j = 0; j < hideBosses.Count; j++)
                    {
                        if (hideBosses[j]._order > i._order)
                        {
                            hideBosses.Insert(j, i);
                            isInsert = true;
                            break;
                        }
                    }
                    if (!isInsert)
                    {
                        hideBosses.Add(i);
                    }
                }
            }
            // The i-th hidden box in child order shows the i-th hidden boss, and surplus hidden
            // boxes are deactivated.
            for (int i = 0; i < _hideBoxList.Count; i++)
            {
                if (i < hideBosses.Count)
                {
                    int count = Season3Dao.GetHideBossBattleTicketCount(hideBosses[i]._bossName);
                    _hideBoxList[i].gameObject.SetActive(true);
                    _hideBoxList[i].Init(this, hideBosses[i]._bossName);
                }
                else
                {
                    _hideBoxList[i].gameObject.SetActive(false);
                }
            }
        }
        public override void HideSelectLight()
        {
            if (selectLight != null)
            {
                selectLight.Hide();
            }
        }

        protected virtual void ShowSelectLight(T box)
        {
            if (selectLight != null)
            {
                // The light is shown in the box's lock state and moved onto the boss visual.
                selectLight.Show(box.IsLocked);
                selectLight.transform.position = box.bossRoot.position;
            }
        }

        // 这里是boss层的盒子点击事件, 分发, 跳转
        protected virtual void OnBoxClick(ABossLayerBox box)
        {
            // A click on the box that is already selected closes the boss panel instead of
            // selecting it again.
            if (box == ABossLayerBox.nowSelectBox)
            {
                (AComCanvas<BossInfoCanvas>.instance).ui_btnCloseBossPanel();
                return;
            }
            AComCanvas<BossInfoCanvas>.instance.Show(box.bossName);
            // Select runs before the light is shown because deselecting the previous box hides
            // that box's layer light, which may be this layer's.
            box.Select(true);
            ShowSelectLight((T)box);
            // Scrolls the tree to the clicked box using this layer's index.
            BossTreeDragController.instance.ScrollMoveToBox(box, LayerIndex);
        }
    }
}
