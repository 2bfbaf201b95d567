/*
 * A clickable tower in the trial level that offers one task. Init must run first: it resets the
 * tower to inactive and attaches the handler component that matches taskType. Active toggles the
 * visuals and, on activation, rolls which tower affix a success grants. Clicking an active, idle
 * tower frames the camera, pauses battle and asks for confirmation, then BeginTask shows the task
 * UI and runs the handler. The handler's callback deactivates the tower and, on success, applies
 * the affix. StopTask aborts a running task without that callback.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Spine.Unity;
using Season2;
using CommonCode;
using JalmeDex;
using SCompet;
using Action = System.Action;
using Ex = CommonCode.Ex;

namespace SCTrial
{
    public class SCTrialTower : MonoBehaviour, IPointerClickHandler
    {
        public Action<SCTrialTower> onClickEvent;

        [SerializeField] string _gameName;
        [SerializeField, Multiline] string _desc;

        public Transform openTowerLookPoint;
        public SkeletonAnimation skAni;
        public GameObject activeEffect;
        public GameObject inactiveEffect;
        public ParticleSystem loopEffect;
        public SCTrialTaskType taskType;

        private ASCTrialTaskHandler _handler;

        /// <summary>
        /// Falls back to the object name, and rDesc to the name plus "_des", when the serialized
        /// text is empty.
        /// </summary>
        public string rGameName { get { if (string.IsNullOrEmpty(_gameName)) return name; return _gameName; } }
        public string rDesc { get { if (string.IsNullOrEmpty(_desc)) return name + "_des"; return _desc; } }

        public int index { get; set; }
        public bool isActive { get; private set; }
        public bool waitingFinishTask { get; private set; }
        public int affixIndex { get; private set; }
        /// <summary>
        /// Formats the localized "_taskDes" template with the floor's target for this task type,
        /// with hurt shown through toKMBStr. Task types with no case return the template
        /// unformatted.
        /// </summary>
        public string GetTaskDesLocal(int floor)
        {
            string des = Ex.local(name + "_taskDes");
            switch (taskType)
            {
                case SCTrialTaskType.ContinueKill:
                    int killCount = SingletonConfig<SCTrialConfig>.instance.taskSet.continueKill.GetNeedKillCount(floor);
                    des = string.Format(des, killCount);
                    break;
                case SCTrialTaskType.Hurt:
                    long hurt = SingletonConfig<SCTrialConfig>.instance.taskSet.hurt.GetNeedHurtValue(floor);
                    des = string.Format(des, Ex.toKMBStr(hurt));
                    break;
                case SCTrialTaskType.TotalKill:
                    int totalKill = SingletonConfig<SCTrialConfig>.instance.taskSet.totalKill.GetNeedKillCount(floor);
                    des = string.Format(des, totalKill);
                    break;
                case SCTrialTaskType.KillBosss:
                    int bossCount = SingletonConfig<SCTrialConfig>.instance.taskSet.killBoss.GetNeedKillCount(floor);
                    des = string.Format(des, bossCount);
                    break;
            }
            return des;
        }

        /// <summary>
        /// Returns the unformatted localized description and hands the target back through
        /// valueStr, which stays empty for unlisted task types.
        /// </summary>
        public string GetTaskDes(int floor, out string valueStr)
        {
            string des = Ex.local(name + "_des");
            valueStr = "";
            switch (taskType)
            {
                case SCTrialTaskType.ContinueKill:
                    int killCount = SingletonConfig<SCTrialConfig>.instance.taskSet.continueKill.GetNeedKillCount(floor);
                    valueStr = killCount.ToString();
                    break;
                case SCTrialTaskType.Hurt:
                    long hurt = SingletonConfig<SCTrialConfig>.instance.taskSet.hurt.GetNeedHurtValue(floor);
                    valueStr = Ex.toKMBStr(hurt);
                    break;
                case SCTrialTaskType.TotalKill:
                    int totalKill = SingletonConfig<SCTrialConfig>.instance.taskSet.totalKill.GetNeedKillCount(floor);
                    valueStr = totalKill.ToString();
                    break;
                case SCTrialTaskType.KillBosss:
                    int bossCount = SingletonConfig<SCTrialConfig>.instance.taskSet.killBoss.GetNeedKillCount(floor);
                    valueStr = bossCount.ToString();
                    break;
            }
            return des;
        }
        private void Start()
        {

        }
        public void Init()
        {
            isActive = false;
            activeEffect.SetActive(false);
            inactiveEffect.SetActive(false);
            skAni.PlayAnimation("jihuo_n");

            // A task type with no case leaves _handler null, and BeginTask then does nothing.
            switch (taskType)
            {
                case SCTrialTaskType.ContinueKill:
                    _handler = gameObject.AddComponent<SCTrialContinueKillTaskHandler>();
                    break;
                case SCTrialTaskType.TotalKill:
                    _handler = gameObject.AddComponent<SCTrialTotalKillTaskHandler>();
                    break;
                case SCTrialTaskType.Hurt:
                    _handler = gameObject.AddComponent<SCTrialHurtTaskHandler>();
                    break;
                case SCTrialTaskType.KillBosss:
                    _handler = gameObject.AddComponent<SCTrialKillBossTaskHandler>();
                    break;
            }
            if (_handler != null)
            {
                _handler.Init(this);
            }
        }
        public void Active(bool value)
        {
            // Repeated calls with the current value are ignored, so the affix is not rerolled
            // while the tower stays active.
            if (value == isActive) return;

            if (value == true)
            {
                // The integer Range excludes Count, so the index is always a valid position in
                // towerAffixes.
                affixIndex = UnityEngine.Random.Range(0, SingletonConfig<SCTrialConfig>.instance.affixSet.towerAffixes.Count);
            }

            isActive = value;
            activeEffect.SetActive(value);
            inactiveEffect.SetActive(!value);
            if (value == true)
            {
                // On activation the entry animation plays once and then the loop; on deactivation
                // the exit animation plays and then the idle one.
                skAni.PlayAnimation("jihuo_rc", false, () => {
                    skAni.PlayAnimation("jihuo_xh");
                });
            }
            else
            {
                skAni.PlayAnimation("jihuo_tc", false, () => {
                    skAni.PlayAnimation("jihuo_n");
                });
            }
        }

        public void BeginTask()
        {
            if (_handler != null)
            {
                // The flag blocks further clicks and makes StopTask effective until the handler
                // reports back.
                waitingFinishTask = true;
                var sclv = Game_Level.rwInst as Game_Level_SC_Trial;
                AComCanvas<SCTTaskPop>.instance.Show(Ex.local(rGameName), GetTaskDesLocal(sclv.floor));
                AComCanvas<SCTrialBattleUI>.instance.taskUI.Show(this);
                // The callback clears the flag, deactivates the tower and shows the result, and
                // grants the affix only on success.
                _handler.BeginTask((result) =>
                {
                    waitingFinishTask = false;
                    Active(false);

                    AComCanvas<SCTrialBattleUI>.instance.taskUI.FinishTask(result);
                    if (result)
                    {
                        TriggerAffix();
                    }
                });
            }
        }

        public void OnPlayerRelive()
        {
            if (_handler != null && isActive)
            {
                _handler.OnPlayerRelive();
            }
        }

        private void TriggerAffix()
        {
            // If the affix prefab carries an ASCTAffix it is used directly; otherwise the prefab
            // goes to the level's affix controller as a player battle buff.
            var prefab = SingletonConfig<SCTrialConfig>.instance.affixSet.towerAffixes[affixIndex].loaded;
            ASCTAffix affix = prefab.GetComponent<ASCTAffix>();
            if (affix != null)
            {
                affix.Use();
            }
            else
            {
                (Game_Level.rwInst as Game_Level_SC_Trial).affixController.AddExternalPlayerBattleBuff(prefab);
            }
        }

        public void StopTask()
        {
            // Only acts while a task is running. The handler's callback is not invoked here, so
            // the tower stays active and no result is shown.
            if (!waitingFinishTask) return;
            waitingFinishTask = false;
            this.StopAllCoroutines();
            if (_handler != null)
            {
                _handler.StopTask();
            }
            AComCanvas<SCTrialBattleUI>.instance.taskUI.Hide();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (isActive && !waitingFinishTask)
            {
                // Listeners are notified before the checks below, so they fire even when the
                // confirmation dialog is not opened.
                onClickEvent?.Invoke(this);

                if (AComCanvas<SCTFloorAffixSelCanvas>.IsShowing())
                {
                    return;
                }
                var sclv = Game_Level.rwInst as Game_Level_SC_Trial;
                if (sclv == null || sclv.rPlayer == null || !sclv.rPlayer.rIsAlive)
                {
                    return;
                }
                if (sclv.HasBoss())
                {
                    JalmeDex.Ex.showTip(Ex.local("scTrial_bossBattleCantActiveTask"));
                    return;
                }
                if (sclv.rIsInBossFight)
                {
                    return;
                }
                // The camera stays locked on the tower and battle is disabled while the dialog is
                // open. The callback undoes both whatever the answer.
                Glb<Game_CamMgr>.Inst.SetLookTrans(this.transform, openTowerLookPoint);
                Glb<Game_CamMgr>.Inst.LockState(this.transform);
                ComBattleUtil.EnableBattle(false);
                AComCanvas<SCTTowerOpenSureCanvas>.instance.Show(sclv.floor, this, (result) => {
                    ComBattleUtil.EnableBattle(true);
                    RestoreCamState();
                    if (result)
                    {
                        OnSureBeginTask();
                    }
                });
            }
        }

        private void OnSureBeginTask()
        {
            // A boss fight may have begun while the dialog was open, so the check is repeated
            // before starting.
            if (Game_Level.rwInst.rIsInBossFight)
            {
                return;
            }
            BeginTask();
        }

        /// <summary>
        /// Unlocks the camera and points it back at the player when one exists.
        /// </summary>
        public void RestoreCamState()
        {
            Glb<Game_CamMgr>.Inst.UnLockState();
            var role = Game_Level.rwInst.rPlayer;
            if (role != null)
            {
                Glb<Game_CamMgr>.Inst.SetLookTrans(this.transform, role.transform);
            }
        }
    }
}
