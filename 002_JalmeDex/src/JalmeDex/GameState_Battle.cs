/*
 * The factory builds this state by loading its prefab by name and instantiating it. asyncLoad then
 * runs two coroutines that create UI panels and leave them hidden. After that it preloads the
 * level data and hands the level to Game_Level.load. GameState.coLoading calls onStateChangeEnd
 * after the switch, and that sets the save system's auto-save flag.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex {
  /// <summary>
  /// Battle state; its asyncLoad override loads its panels and HUD itself instead of the base
  /// _preload list, so the base progress bar is never shown for it, then enters the save's
  /// current main-line level (a new player's first-play guide level first).
  /// </summary>
  public class GameState_Battle : IGameState {
    /// <summary>
    /// Prefab reference for the battle UI; coExLoad instantiates its loaded asset.
    /// </summary>
    [SerializeField]
    private RefGameObject _uiBattle;
    

    public static event Action onCompleteEnterGameEvent = null;


    // 工厂函数（为IProduct工厂用）
    private static IProduct create(object[] msg) {
      // 获取并实例化游戏状态：战局
      GameObject o = ResLoader.Load<GameObject>("GameState_Battle");
      // A missing prefab throws instead of returning null, so the factory never yields a state
      // without its component.
      if(o == null) {
        throw new UnityException("no pfb : " + typeof(GameState_Battle));
      }
      var ret = Instantiate(o);
      // Instantiate names the copy with a "(Clone)" suffix; the prefab's own name is restored
      // here.
      ret.name = o.name;

      return ret.GetComponent<GameState_Battle>();
    }

    // 开始
    public override void start (params object[] data) {
      base.start(data);
    }

    // 结束
    public override void end() {
      // Uses Unity's overloaded equality, so base.end, which destroys the GameObject, is skipped
      // when the object is already destroyed.
      if(this != null) {
        base.end();
      }
    }

    public override IEnumerator asyncLoad(float from, float to, params object[] data) {
      yield return coFirstLoad();
      yield return coExLoad();
      // rwPlayLevel is the index used to fetch the level data. It is also compared with
      // rwClearLevel for load's second argument, which is true when the played level is at or
      // below the cleared one: play 3 with clear 5 gives true, and play 6 with clear 5 gives
      // false.
      var levelData = Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel);
      // The preload always uses the real level data, even when the guide level is the one actually
      // loaded below.
      yield return Game_Level.preload(levelData, null, from, to);
      bool firstPlay = !Game_SaveLoad.isGuideComplete("_guide_firstPlay");
      // On a first play, Data_Level._null and the name "Game_Level_Guide" are passed; otherwise
      // the real level data is passed with null as the name.
      Game_Level.load(firstPlay ? Data_Level._null : levelData, Game_SaveLoad.rwPlayLevel <= Game_SaveLoad.rwClearLevel, null, firstPlay ? "Game_Level_Guide" : null);
    }

    // 协程：第一次加载界面
    private IEnumerator coFirstLoad() {

      // The perks and shop panels are created and hidden before the perks preload is awaited.
      // ui_destroy is then called on the shop, so of these three panels only the perks and arena
      // stay alive.
      var uiPerks = Glb.glbInst(Vals.Inst._ui_refs._uiPerks.loaded  ).GetComponent<Ui_Perks>();
      Ex_GameObject.to(uiPerks.gameObject, false);

      var uiShop = Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded  ).GetComponent<Ui_Shop>();

      Ex_GameObject.to(uiShop.gameObject, false);

      yield return uiPerks.preload();

      uiShop.ui_destroy();

      var uiArena = Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded).GetComponent<Ui_Arena>();
      Ex_GameObject.to(uiArena.gameObject, false);

      // 【临时】测试
      test();
    }

    // 测试
    private void test() {
      // The test grant runs only while the save holds no item in the Equip group, so once any
      // equipment exists it no longer adds anything.
      if(Game_SaveLoad.getGroupItems(ItemGroup.Equip).Length == 0) {
        Game_SaveLoad.rwExPerkPoint = Main.rwTestPerkPoint;
        var list = Main.rwAddItemList;
        foreach(var pfb in list) {
          if(pfb == null) {
            continue;
          }

          Game_Item item = pfb.GetComponent<Game_Item>();
          // Equipment and runes are generated as new instances at rwItemLevel, raised to at least
          // 1 by max(1), and added one at a time. Every other item type is added by name with a
          // count of 10.
          switch(item.rType) {
            case eItemType.equip: {
                var target = Game_ItemEquip.genNewEquip(item.name, Main.rwItemLevel.max(1), Main.rwItemQuality, (item as Game_ItemEquip).rSubType, Main.rwItemPowerCfg);
                Game_SaveLoad.addItem(target, 1, true);
              }
              break;
            case eItemType.rune: {
                var target = Game_ItemRune.genNewRune(item.name, Main.rwItemLevel.max(1));
                Game_SaveLoad.addItem(target, 1, true);
              }
              break;
            default:
              Game_SaveLoad.addItem(item.name, 10, true);
              break;
          }
        }

        foreach(var shardStr in Main.rwDungeonShards) {
          // Each shard entry is a space-separated "name count" pair, with getVal supplying "" and
          // 1 as defaults; so "abc 3" adds 3 of abc and "abc" alone adds 1.
          var shardArr = shardStr.Split(' ');
          var name = shardArr.getVal(0, "");
          Game_SaveLoad.addDungeonShard(name,shardArr.getVal(1, 1));
        }
      }
    }

    // 协程：额外的加载界面
    private IEnumerator coExLoad() {
      // 加载UI功能和UI面板
      Glb.glbInst(_uiBattle.loaded);

      GameObject uiBackpackObj = Glb.glbInst(Vals.Inst._ui_refs._uiBackpack.loaded);
      yield return null;
      // The backpack is kept at zero scale through its first frame, then hidden, and only then put
      // back to full scale, so it never appears at full size before being hidden.
      uiBackpackObj.transform.localScale = Vector3.zero;
      Ex_GameObject.to(uiBackpackObj, false);
      uiBackpackObj.transform.localScale = Vector3.one;
      // 加载顶端导航栏
      var topBar = Glb.glbInst(Vals.Inst._ui_refs._uiTopNavBar.loaded);
      Ex_GameObject.to(topBar, false);
      CommonCode.Ex.log("ui load end");
    }

    // 状态加载完成
    public override void onStateChangeEnd() {
      // Startup is over (Main keeps auto save off until here): auto save is on from now.
      SaveLoad._allowAutoSave = true;
    }
  }
}
