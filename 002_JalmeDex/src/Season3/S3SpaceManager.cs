/*
 * Singleton that adds one normal-space and one boss-space component to its own GameObject, routes
 * entry and exit through them and sets Game_Event.isInS3Space. Whether a space is running, is the
 * boss space, or is switching is found by comparing Game_Level.SpecialEventProxy with the two
 * components and asking each about its switching state. A false revive callback sets a static
 * death flag that every entry resets and that the boss space polls. The class also hosts the
 * environment coroutine and camera helpers the spaces use.
 */
using System;
using System.Collections;
using JalmeDex;
using UnityEngine;
using CommonCode;
using Season2;
using Season3;
using Season7;

namespace Season3
{
    /// <summary> 季节3深渊管理器  </summary>
    public class S3SpaceManager : ASingleton<S3SpaceManager>
    {
        private S3SpaceNormal _normalSpace;
        private S3SpaceBoss _bossSpace;
        private string _bossName;

        /// <summary>
        /// Static so IsPlayerDead needs no instance; only the two Enter methods reset it.
        /// </summary>
        private static bool _playerDead = false;
        
        
        public string bossName
        {
            get { return _bossName; }
        }

        public S3BossDataLevel s3BossDataLevel
        {
            // Delegates to the boss component; it is null until a boss space has been entered.
            get { return _bossSpace.s3BossDataLevel; }
        }
        
        private void Awake()
        {
            gameObject.name = "S3SpaceManager";
            _normalSpace = gameObject.AddComponent<S3SpaceNormal>();
            _bossSpace = gameObject.AddComponent<S3SpaceBoss>();
            
            Game_Event.onPlayerReviveCallBack += onPlayerReviveCallBack;
        }

        private void OnDestroy()
        {
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
        }

        /// <summary>
        /// Only a false value sets the flag; true leaves it unchanged.
        /// </summary>
        private void onPlayerReviveCallBack(bool value)
        {
            if (!value)
            {
                _playerDead = true;
            }
        }

        /// <summary>
        /// Does nothing when no instance exists.
        /// </summary>
        public static void Exit()
        {
            if (!InstanceIsNull())
            {
                instance.ExitSpace();
            }
        }

        public static bool IsInRunning
        {
            get
            {
                if (!InstanceIsNull())
                {
                    // True only while one of this manager's two components is the active proxy.
                    if (Game_Level.SpecialEventProxy == instance._normalSpace || Game_Level.SpecialEventProxy == instance._bossSpace)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static bool IsBattleBoss
        {
            get
            {
                return !InstanceIsNull() && Game_Level.SpecialEventProxy == instance._bossSpace;
            }
        }

        public static bool IsSwithingSpace
        {
            get
            {
                if (!InstanceIsNull())
                {
                    if (instance._normalSpace.IsSwithingSpace() || instance._bossSpace.IsSwithingSpace())
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        
        public static bool IsPlayerDead()
        {
            return _playerDead;
        }

        /// <summary>
        /// Both components are asked to exit; each acts only if it is the current proxy.
        /// </summary>
        private void ExitSpace()
        {
            _normalSpace.ExitSpace();
            _bossSpace.ExitSpace();
            Game_Event.isInS3Space = false;
        }

        public void EnterNormalSpace(TransferDoor door)
        {
            _playerDead = false;
            AddAllLightAndFogStates();
            _normalSpace.EnterSpace(door);
            Game_Event.isInS3Space = true;
        }

        /// <summary>
        /// Resets the death flag and records the boss name before entering, then allows the player
        /// to revive.
        /// </summary>
        public void EnterBossSpace(string bossName)
        {
            _playerDead = false;
            this._bossName = bossName;
            AddAllLightAndFogStates();
            _bossSpace.EnterBossSpace(bossName);
            Game_Event.isInS3Space = true;
            // 是否能复活
            if (Game_Level.rwInst.rPlayer)
            {
                Game_Level.rwInst.rPlayer.isCanRevive = true;
            }
        }

        public static void RecordEnvrionmentSet(EnvironmentSetting set)
        {
            Season3BattleConfig.RecordEnvrionmentSet(set);
        }

        /// <summary>
        /// Registers the fog and light states of both door environments with the light manager.
        /// This runs on each entry, before SwitchEnvironment changes to them by tag.
        /// </summary>
        public static void AddAllLightAndFogStates()
        {
            var lightMgr = Glb<Game_LightMgr>.Inst;
            var setting = SingletonConfig<Season3BattleConfig>.instance.beforeEnterDoorEnv;
            lightMgr.AddFogState(setting.fog);
            lightMgr.AddLightState(setting.light);
            setting = SingletonConfig<Season3BattleConfig>.instance.afterEnterDoorEnv;
            lightMgr.AddFogState(setting.fog);
            lightMgr.AddLightState(setting.light);
        }

        /// <summary>
        /// Starts the fog and light transitions, waits their crossTime, then invokes onFinish;
        /// callers run it with StartCoroutine.
        /// </summary>
        public IEnumerator SwitchEnvironment(EnvironmentSetting envSet, Action onFinish = null)
        {
            var lightMgr = Glb<Game_LightMgr>.Inst;
            lightMgr.ChangeFogState(envSet.fog, envSet.fog._tag, envSet.crossTime);
            lightMgr.ChangeLightState(envSet.light, envSet.light._tag, true,  envSet.crossTime);
            yield return new WaitForSeconds(envSet.crossTime);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Aims the camera from this transform at the player; it is skipped when there is no level,
        /// player or camera manager.
        /// </summary>
        public void SetCameraState(string stateTag, float time)
        {
            if (Game_Level.rwInst != null)
            {
                Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player != null && camMgr != null)
                {
                    camMgr.SetLookTrans(transform, player.transform);
                    camMgr.changeCamState(stateTag, time);
                }
            }
        }

        /// <summary>
        /// Also unlocks the camera state. Unlike SetCameraState, it expects Game_Level.rwInst to be
        /// non-null.
        /// </summary>
        public void RestoreCamState(string oldCamTag, float time = -1)
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                Glb<Game_CamMgr>.Inst.SetLookTrans(transform, player.transform);
                Glb<Game_CamMgr>.Inst.changeCamState(oldCamTag, time);
                Glb<Game_CamMgr>.Inst.UnLockState();
            }
        }
    }
}
