/*
 * Holds the per-level state of Game_Level (dungeon buffs and skills, map rows, spawned tile maps,
 * boss kill flags, player stay positions, the current dungeon strings) and the static coroutine
 * that moves the player from one level to the next. The coroutine runs in three stages: a
 * teleport-in that pulls the player and their summons into a gate effect and hides them, then a
 * teardown behind the loading screen that clears roles and tile maps, unloads the level and frees
 * unused assets. The last stage calls the five-argument load overload, drops everyone above the
 * new start position and scatters the summons around it. It ends by clearing _coLoad, invoking
 * onLoaded and setting the global mana and damage stop flags back to false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Season2;

using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// 游戏内的关卡信息单例（用于在游戏战斗功能中调用）
    /// 不要建立其他引用
    /// 用于：
    /// - 存储当前关卡信息（shortcuts）
    /// - 记录关卡`效果和逻辑`信息
    /// - 管理关卡载入中角色
    /// </summary>
    public abstract partial class Game_Level : Game_Cell, IProduct
    {
        #region ~~~~~~ 存储基本信息 ~~~~~~
        #region _private
        // buff_dungeon
        protected List<KeyValStr> _levelBuff_dungeon = new List<KeyValStr>();
        // skill_dungeon
        protected List<string> _levelSkill_dungeon = new List<string>();
        // 地图数据
        protected List<string[]> _contentData = new List<string[]>(5);
        // 已经生成的地图块
        protected List<Game_TileMap> _loadedMap = new List<Game_TileMap>(5);
        // 记录哪些tilemap已被链接
        private HashSet<string> _enterMapSet = new HashSet<string>();
        // 玩家当前所在地图块的ID
        protected int _mapId = -1;
        #endregion
        #region _protected
        // 不死物
        protected Dictionary<Game_Role, bool> _bossKillDic = new Dictionary<Game_Role, bool>();

        public Vector3 _stayMovePos = Vector3.zero;
        /// <summary>
        /// Keys are matched with Vector3.Equals, which compares components exactly, so only
        /// positions that are exactly the same share a count.
        /// </summary>
        public Dictionary<Vector3, int> _posStayMoveTimes = new Dictionary<Vector3, int>(5); // 玩家停留的位置

        // bossSkillTreasure
        protected List<string> _bossTreasureBuf = new List<string>(8);

        private List<Game_DropIcon> dropList = new List<Game_DropIcon>();

        #endregion
        protected Game_Level()
        {
        }

        private static readonly Vector3 _outScreenPos = new Vector3(0, 1000, 0);
        // 当前所在副本
        private static string _curDungeonId = "";
        // 当前所在副本类型
        private static string _curDungeonType = "";

        // 当前所在副本房间
        private static string _curDungeonRoom = "";
        // 当前所在副本特色
        private static string _curDungeonFeature = "";
        // 当前所在副本特殊特色
        private static string _curDungeonSpecialFeature = "";

        // 生成战场信息
        public static Action onNewLevelEvent = null;
        #endregion

        #region ~~~~~~ 切换战出来前载入 ~~~~~~
        /// <summary>
        /// Must be run as a coroutine; it reads rwInst.rPlayer at the start and keeps that same
        /// role through the whole transition, including the call that builds the new level.
        /// </summary>
        public static IEnumerator load(Data_Level levelData, bool isInfinite, string mode = null, Hashtable exData = null, Action onLoaded = null)
        {
            #region 传入关卡过场

            var player1 = rwInst.rPlayer;
            var camMgr = Glb<Game_CamMgr>.Inst;
            // Gate point sits 6 units up and 3 units along the camera's forward; e.g. player at
            // (0,0,0) with forward (0,0,1) gives (0,6,3).
            var telPos = player1.rTrans.position + new Vector3(0, 6, 0) + camMgr.rTrans.forward * 3;
            var telEffObj = UnityEngine.Object.Instantiate(Vals.Inst._fxTeleportGate.loaded, telPos, Quaternion.identity);
            Ex.fmod_play("", Vals_Audio.Inst["onLevelTeleportIn"]);

            //玩家是复活无敌状态
            player1.isCanRevive = true;

            // The summon list is taken once and reused to the end; later passes skip entries that
            // have become null, because roles are destroyed during the teardown.
            var summons = (bufferSummon(player1));
            foreach (var summon in summons)
            {
                // AI and current actions are stopped before the 1s wait, so summons stand still
                // while the gate effect plays.
                if (summon.rAi != null)
                    summon.rAi.to(false);

                summon.actionStop();
            }

            yield return new WaitForSeconds(1f);
            player1.changeAni("loading_xh", true);
            // Player and summons fly into the gate point over the same 1s, matching the wait
            // below.
            player1.rTrans.DOMove(telPos, 1f).SetEase(Ease.InCirc);

            foreach (var summon in summons)
            {
                if (summon == null)
                    continue;

                summon.changeAni(summon.rAniComp._hitFly, true);
                summon.rTrans.DOMove(telPos, 1f).SetEase(Ease.InCirc);
            }
            
            yield return new WaitForSeconds(1f);
            
            //关闭玩家的显示
            player1.rAniComp.SetSpinevisible(false);
            // Summons are faded to alpha 0 rather than hidden; the tween's OnStart sets the alpha
            // back to 1 when each one reappears.
            summons.ForEach(role =>
            {
                if (role != null)
                    role.rAniComp.SetSpineAlpha(0);
            });
            

            // 传送起点的特效
            UnityEngine.Object.Instantiate(Vals.Inst._fxTeleportEnter.loaded, telPos, Quaternion.identity);

            camMgr.changeCamState("teleport", 0.5f, false);

            yield return new WaitForSeconds(0.1f);   // 需要显示skybox过一段时间才能清空

            Ui_LevelLoading uiLoad = null;
            // The loading UI is created 0.2s later through a delayed call, so uiLoad stays null
            // until then; the 1s wait below gives it time to appear before the old level is torn
            // down.
            CommonCode.Ex.delayCallAbsLite(0.2f, () =>
            {
                uiLoad = UnityEngine.Object.Instantiate(Vals.Inst._ui_refs._uiLevelLoading.loaded).GetComponent<Ui_LevelLoading>();
                Glb.gcReg(uiLoad.gameObject);
                uiLoad.ui_init(1001, false);
                uiLoad.ui_show("rc_tongyong", false);
            });

            yield return new WaitForSeconds(1f);


            // Fires once the loading screen covers the view, before any roles, maps or level
            // objects are destroyed.
            onLoadLevelBlackEvent?.Invoke();
            Ex_GameObject.safeDestory(telEffObj);

            // Roles and tile maps are cleared before unload() so nothing from the old level is
            // still registered when it is unloaded.
            GameRolesManager.clearAll();
            Game_TileMap.clear();

            Glb.gcCollect();
            unload();

	        // The single-frame yields let the destroys issued above finish before unused assets
	        // are unloaded and the managed heap is collected.
	        yield return null;

            Ex_GameObject.gc();

	        yield return null;

	        yield return ResLoader.UnloadUnusedAssets();
	        Resources.UnloadUnusedAssets();
	        System.GC.Collect();

            yield return null;
            #endregion

            #region 状态切换（中场休息）
            // Builds the new level in one call without yielding; everything after this runs
            // against the new level.
            load(levelData, isInfinite, player1, mode, exData);
            
            // 以上表示载入完成，下面表示运行图内脚本 

            yield return new WaitForSeconds(0.5f);

            // 传送到初始位置的特效
            var newPos = rwInst.getPlayerStartPos();
            // Same offset as the gate used on the way in, measured this time from the new start
            // position.
            var outPos = newPos + new Vector3(0, 6, 0) + camMgr.rTrans.forward * 3;
            UnityEngine.Object.Instantiate(Vals.Inst._fxTeleportGate.loaded, outPos, Quaternion.identity);
            player1.rTrans.position = outPos;

            // 召唤物传送到初始位置 
            summons.ForEach(summon =>
            {
	            if (summon == null)
		            return;

	            summon.rTrans.position = outPos;
	            // A summon that came from a skill gets damage and visibility back, unless the
	            // prefab loaded from pfb/role/<its object name> itself ignores damage.
	            if (summon.rwSummonSkill != null && !ResLoader.Load<Game_Role>(string.Format("pfb/role/{0}", summon.name)).rwIgnoreDamage)
	            {
		            summon.rwIgnoreDamage = false;
		            summon.rwStealth = false;
	            }
            });

            // The camera snaps to the player straight away so the exit effect is framed without a
            // pan from the old position.
            camMgr.chaseInstant();
            camMgr.changeCamState("teleport_out", 0.5f, false);

            yield return new WaitForSeconds(0.25f);

            // The value returned by ui_show is used as the delay before the loading UI object is
            // destroyed.
            CommonCode.Ex.delayCallAbsLite(uiLoad.ui_show("tc_tongyong", false), () =>
            {
                if (uiLoad != null)
                    Ex_GameObject.safeDestory(uiLoad.gameObject);
            });

            yield return new WaitForSeconds(1f);

            player1.rAniComp.SetSpinevisible(true);

            UnityEngine.Object.Instantiate(Vals.Inst._fxTeleportEnter.loaded, outPos, Quaternion.identity);
            Ex.fmod_play("", Vals_Audio.Inst["onLevelTeleportOut"]);

            #region 巡礼

            // Clearing the animation name when the move completes takes the player out of the
            // loading loop.
            player1.rTrans.DOMove(newPos, 1f).SetEase(Ease.OutCirc).OnComplete(() => player1.changeAni("", true));
            foreach (var summon in summons)
            {
                var moveToPos = newPos;
                // Ten random points on a ring 2 to 6 units from the start are tried and the last
                // valid one wins; if none are valid the summon lands on newPos itself.
                for (var i = 0; i < 10; i++)
                {
                    var t2 = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * new Vector3(1, 0, 1);
                    var pos = newPos + t2.normalized * UnityEngine.Random.Range(2f, 6f);

                    pos = Game_ExFunc.fitOnTerrain(pos);
                    if (Game_ExFunc.checkStandPosValid(pos))
                    {
                        moveToPos = pos;
                    }
                }

                if (summon == null)
                    continue;
                
                var startPos = summon.rTrans.position;

                // Tweens a value from 0 to 1 over 0.3s after a random 0.5–2s delay and lerps the
                // summon from its drop point to moveToPos, so summons land one by one.
                DOTween.To(() =>
                    {
                        return 0;
                    },
                    val =>
                    {
                        if (summon != null)
                        {
                            var pos = Vector3.Lerp(startPos, moveToPos, val);
                            summon.rTrans.position = pos;
                        }
                    },
                    1f, 0.3f).SetEase(Ease.OutCirc).SetDelay(UnityEngine.Random.Range(0.5f, 2f)).OnStart(() => { summon.rAni.Skeleton.A = 1f; }).OnComplete(() =>
                 {
                     // Only summons with an AI play the rise animation and get their AI turned
                     // back on with a cleared cache.
                     if (summon != null && summon.rAi != null)
                     {
                         summon.changeAni(summon.rAniComp._rise, false, true);
                         summon.rAi.to(true);
                         summon.rAi.clearCache();
                     }
                 });
            }
            #endregion

            yield return new WaitForSeconds(1f);

            camMgr.changeCamState("normal", 0.5f, false);
            // _coLoad is cleared before onLoaded runs.
            _coLoad = null;
            onLoaded?.Invoke();


            // BGM starts only if nothing is already playing on the "bgm" channel, so music kept
            // from the last level carries on.
            if (!Ex.fmod_isPlaying("bgm"))
            {
                Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_normal"]);
            }

            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            #endregion
        }
        #endregion
    }
}
