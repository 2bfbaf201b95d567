/*
 * Brings up the boss tree each time the canvas is enabled and plays whatever the last battle
 * earned. BeforeCheck first sets a starting layer from the saved new-ticket flags. One frame later
 * all four layers initialise, the selection is cleared and the bounds are measured. CheckNewTicket
 * then scrolls to the affected box and calls the matching layer handlers before clearing the flags
 * and saving. A freshly added ticket takes precedence over a new boss ticket; with neither, the
 * tree starts at layer 0.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season2;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Season3
{
    public class BossTreeCanvas : ASingleton<BossTreeCanvas>
    {
        private BossLayer1 _layer1;
        private BossLayer2 _layer2;
        private BossLayer3 _layer3;
        private BossLayer4 _layer4;

        void Awake()
        {
            // Points the canvas at the main camera and caches the four layers once; the rest of
            // this class uses them without null checks.
            GetComponent<Canvas>().worldCamera = Camera.main;
            _layer1 = GetComponentInChildren<BossLayer1>();
            _layer2 = GetComponentInChildren<BossLayer2>();
            _layer3 = GetComponentInChildren<BossLayer3>();
            _layer4 = GetComponentInChildren<BossLayer4>();
        }
        
        void OnEnable()
        {
            // Runs again on every enable, so returning to the tree replays the ticket checks.
            StartCoroutine(DoInit());
        }

        private IEnumerator DoInit()
        {
            BeforeCheck();
            // One frame passes between choosing the starting layer and initialising the layers.
            // CheckNewTicket runs last so its handlers see initialised boxes, including a new
            // hidden-boss ticket that BossLayer3HideBox.Init may have just recorded.
            yield return null;

            _layer1.Init();
            _layer2.Init();
            _layer3.Init();
            _layer4.Init();
            
            ABossLayerBox.CancelNowSelectBox();
            BossTreeDragController.instance.CalBoundSize();
            
            CheckNewTicket();
        }

        void BeforeCheck()
        {
            if (Season3Data.Data.newAddTicket)
            {
                BossTreeDragController.instance.Init(0);
            }
            else if(Season3Data.Data.newBossTicket != null)
            {
                var info = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(Season3Data.Data.newBossTicket);
                if (info != null)
                {
                    // Starts one layer past the boss's own, clamped to 0..3: a layer 1 boss starts
                    // the tree at 2, and a layer 3 boss gives 4, which is clamped to 3. A name
                    // with no config entry leaves the tree uninitialised here.
                    var layer = info._layer + 1;
                    if (layer < 0)
                    {
                        layer = 0;
                    }else if (layer > 3)
                    {
                        layer = 3;
                    }
                    BossTreeDragController.instance.Init(layer);
                }
            }
        }

        void CheckNewTicket()
        {
            if (Season3Data.Data.newAddTicket)
            {
                BossTreeDragController.instance.Init(0);
                _layer1.OnNewAddTicket();
                Season3Dao.ClearNewTickFlag();
                Season3Dao.Save(false);
            }else if(Season3Data.Data.newBossTicket != null)
            {
                var info = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(Season3Data.Data.newBossTicket);
                if (info != null)
                {
                    // Hidden bosses go to their layer's hidden-ticket handler, except layer 3,
                    // which reuses OnFinishChallengeBoss. A hidden boss with _layer 0 matches no
                    // branch, yet the flags are still cleared and saved.
                    if (info._isHideBoss)
                    {
                        if (info._layer == 1)
                        {
                            var box = _layer2.GetBoxByBossName(Season3Data.Data.newBossTicket);
                            if (box != null)
                            {
                                BossTreeDragController.instance.InitToBox(box, 1);
                            }
                            _layer2.OnGetHideBossTicket(Season3Data.Data.newBossTicket);
                        }else if (info._layer == 2)
                        {
                            var box = _layer3.GetBoxByBossName(Season3Data.Data.newBossTicket);
                            if (box != null)
                            {
                                BossTreeDragController.instance.InitToBox(box, 2);
                            }
                            _layer3.OnGetHideBossTicket(Season3Data.Data.newBossTicket);
                        }
                        else if (info._layer == 3)
                        {
                            var box = _layer4.GetBoxByBossName(Season3Data.Data.newBossTicket);
                            if (box != null)
                            {
                                BossTreeDragController.instance.InitToBox(box, 3);
                            }
                            _layer4.OnFinishChallengeBoss(Season3Data.Data.newBossTicket);
                        }
                        Season3Dao.ClearNewTickFlag();
                        Season3Dao.Save(false);
                        return;
                    }
                    
                    // Regular bosses update their own box and then notify the next layer up. For
                    // example, a boss with _layer 0 calls _layer1.OnFinishChallengeBoss and then
                    // _layer2.OnFinishChallengeSubBoss, which may unlock second-layer boxes.
                    if (info._layer == 0)
                    {
                        var box = _layer1.GetBoxByBossName(info._bossName);
                        if (box != null)
                        {
                            BossTreeDragController.instance.InitToBox(box, 0);
                        }
                        _layer1.OnFinishChallengeBoss(info._bossName);
                        _layer2.OnFinishChallengeSubBoss(info._bossName);
                    }else if (info._layer == 1)
                    {
                        var box = _layer2.GetBoxByBossName(info._bossName);
                        if (box != null)
                        {
                            BossTreeDragController.instance.InitToBox(box, 1);
                        }
                        _layer2.OnFinishChallengeBoss(info._bossName);
                        _layer3.OnFinishChallengeSubBoss(info._bossName);
                    }
                    else if (info._layer == 2)
                    {
                        var box = _layer3.GetBoxByBossName(info._bossName);
                        if (box != null)
                        {
                            BossTreeDragController.instance.InitToBox(box, 2);
                        }
                        _layer3.OnFinishChallengeBoss(info._bossName);
                        _layer4.OnFinishChallengeSubBoss(info._bossName);
                    }
                    else
                    {
                        // Any _layer of 3 or more ends up here; without a matching box the tree
                        // still starts at layer 3.
                        var box = _layer4.GetBoxByBossName(info._bossName);
                        if (box != null)
                        {
                            BossTreeDragController.instance.InitToBox(box, 3);
                        }
                        else
                        {
                            BossTreeDragController.instance.Init(3);
                        }
                        _layer4.OnFinishChallengeBoss(info._bossName);
                    }
                    // Flags are cleared only when the config knows the boss. An unknown name keeps
                    // its flag, is not saved, and gets no Init call.
                    Season3Dao.ClearNewTickFlag();
                    Season3Dao.Save(false);
                }
            }
            else
            {
                BossTreeDragController.instance.Init(0);
            }
        }
    }
}
