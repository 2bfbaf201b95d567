/*
 * Starts a trial run and handles the player's death in it. Begin resumes or starts the run from
 * the save, records the starting floor, builds a level description from the floor's config and
 * switches to the trial level, starting battle once it has loaded. ShowDieReviveCanvas allows one
 * paid or free revive per run; otherwise it shows the result canvas and leaves the battle through
 * SCBattleManager.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using Season2;
using SCompet;
using FENNERA;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using static JalmeDex.Game_Role;
using Ex = CommonCode.Ex;

namespace SCTrial
{
    public class SCTrialBHandler : MonoBehaviour
    {
        private static SCTrialBHandler _instance;

        /// <summary>
        /// Created on first access by attaching the component to the SCBattleManager's GameObject.
        /// </summary>
        public static SCTrialBHandler instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ASingleton<SCBattleManager>.instance.gameObject.AddComponent<SCTrialBHandler>();
                }
                return _instance;
            }
        }
        public static int beginFloor { get; private set; }

        public static int beginMaxFloorRecord { get; private set; }

        public static int nowFloor { get; private set; }
        public void OnGoToNextFloor(int nextFloor)
        {
            nowFloor = nextFloor;
        }

        public void Begin()
        {
            string to_name = "Game_Level_SC_Trial";
            // Random.Range excludes its int maximum, so the new seed lies in 1 to int.MaxValue - 1
            // and is never 0 again.
            if (SCData.Data.trialData.seed == 0)
            {
                SCData.Data.trialData.seed = UnityEngine.Random.Range(1, int.MaxValue);
            }

            float shieldProgress = 1f;
            var trialFloor = SCData.Data.trialData.floor;
            // A positive saved floor resumes with its saved shield progress, raised to at least
            // 0.01; otherwise the save is reset to floor 1 with a full shield.
            if ((int)trialFloor > 0)
            {
                shieldProgress = SCData.Data.trialData.shieldProgress;
                shieldProgress = Mathf.Max(shieldProgress, 0.01f);
            }
            else
            {
                SCData.Data.trialData.shieldProgress = 1f;
                SCData.Data.trialData.floor = (DInt)1;
            }
            int floor = (int)trialFloor;
            // A fresh run reads 0 from trialFloor and is raised to 1 here.
            floor = Mathf.Max(floor, 1);

            beginFloor = floor;
            nowFloor = floor;
            beginMaxFloorRecord = SCData.Data.trialData.maxFloorRecord;
            SCTrialFloorSetDomain setDomain = SingletonConfig<SCTrialConfig>.instance.data.GetFloorSet(floor);
            Data_Level _data = new Data_Level();
            _data._light = new KeyValStr[] { new KeyValStr { _key = "normal", _val = setDomain.light } };
            _data._fog = new KeyValStr[] { new KeyValStr { _key = "normal", _val = setDomain.fog } };
            _data._weather = new KeyValStr[] { new KeyValStr { _key = "normal", _val = SingletonConfig<SCTrialConfig>.instance.data.weather } };
            Hashtable ht = new Hashtable();
            ht["floor"] = floor;
            ht["shieldP"] = shieldProgress;

            Game_Level.changeToLevel(_data, false, eGame_Level_Change.teleport, to_name, ht, () =>
            {
                // Runs after the level has loaded: re-enables player AI, shows the battle UI and
                // starts the battle.
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player != null && player.rAi != null)
                {
                    player.rAi.to(true);
                }

                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                ((ASCGame_Level)Game_Level.rwInst).BeginBattle();
            }
            , true);
        }

        public void ShowDieReviveCanvas(Game_Role caster, Game_Role target, float oriDamage = 0f, eDamageType damageType = eDamageType.anyType, System.Action<bool> cbFun = null)
        {
            // Only the first death of a run can be revived; later deaths go straight to the result
            // screen.
            if (SCData.Data.trialData.dieCount > 0)
            {
                target.isCanRevive = false;
            }
            SCData.Data.trialData.dieCount++;
            // Saving right after counting the death keeps dieCount even if the game ends at the
            // revive prompt.
            Game_SaveLoad.save(false);
            CodeStage.AntiCheat.ObscuredTypes.ObscuredInt cost = Vals.Inst._exVals._reviveConsumeGem;
            Ui_Revive ui = null;
            // ui is assigned after this lambda is created; the closure reads the variable when it
            // runs, by which time the revive UI exists.
            System.Action buyRevive = () =>
            {
                // Fails only when gems are short and no free revive is left; the shop opens on tab
                // 1 and the revive UI waits through WaitShop.
                if (cost > Game_SaveLoad.rwGem && Game_SaveLoad.rwFreeRevive <= 0)
                {
                    Game_ExFunc.popMsgBox("ui_msgBox_title_gemPurchase", "ui_msgBox_msg_lackGem", "ok", true, () =>
                    {
                        Ui_Shop tmp = Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).GetComponent<Ui_Shop>();
                        Glb<Ui_Shop>.Inst = tmp;
                        tmp.gameObject.SendMessage("changeTab", 1, SendMessageOptions.DontRequireReceiver);
                        if (Glb<Ui_Battle>.hasInst)
                        {
                            Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
                        }
                        ui.StartCoroutine(ui.WaitShop());
                    }
                    , null, 0, TextAnchor.UpperLeft, 1, null, false
                );
                }
                else
                {
                    // Free revives are spent before gems.
                    if (Game_SaveLoad.rwFreeRevive <= 0)
                    {
                        Game_SaveLoad.rwGem -= cost;
                        Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, cost, GA_itemType.gamePlay, "revive");
                    }
                    else
                    {
                        Game_SaveLoad.rwFreeRevive -= Ex.max(1, 0);
                    }

                    Game_SaveLoad.save(true);
                    if (Glb<Ui_TopNavBar>.hasInst)
                    {
                        Ui_TopNavBar.Inst.showGemGold();
                    }

                    // Clearing isCanRevive after reviving keeps a later death from offering
                    // another revive.
                    SCBattleManager.ReviveRole(target);
                    target.rwWaitRevive = false;
                    target.isCanRevive = false;
                    Destroy(ui.gameObject);
                    ((ASCGame_Level)Game_Level.rwInst).AfterPlayerRevive();
                    if (cbFun != null)
                    {
                        cbFun(true);
                    }
                }
            };
            System.Action cancelRevive = () =>
            {
                if (ui != null)
                {
                    Destroy(ui.gameObject);
                }
                target.rwWaitRevive = false;
                target.isCanRevive = true;
                if (cbFun != null)
                {
                    cbFun(false);
                }
                SCBattleManager r = ASingleton<SCBattleManager>.instance;
                r.PlayerDieExit();
                Game_SaveLoad.save(false);
            };
            Game_Level_SC_Trial scLv = (Game_Level_SC_Trial)Game_Level.rwInst;
            if (target.isCanRevive)
            {
                target.rwWaitRevive = true;
                ui = Glb.glbInst(Vals.Inst._ui_refs._uiRevive.loaded).GetComponent<Ui_Revive>();
                // Declining shows the result canvas for the current floor, and closing it ends the
                // run through cancelRevive.
                ui.Show(buyRevive, () =>
                {
                    AComCanvas<SCTrialResultCanvas>.instance.Show(scLv.floor, () =>
                    {

                        cancelRevive();
                    });
                });
            }
            else
            {
                // Without a revive, all monsters are killed before the result screen; ui stays
                // null on this path, which cancelRevive's null check allows for.
                GameRolesManager.killAllMon();
                AComCanvas<SCTrialResultCanvas>.instance.Show(scLv.floor, () =>
                {
                        cancelRevive();
                });
            }
        }
    }
}
