/*
 * Title state with no behaviour beyond IGameState; its factory loads the "GameState_Title" prefab,
 * throws if it is missing, instantiates it under the prefab's name and returns the component.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex {
  public class GameState_Title : IGameState {
    // 工厂函数（为IProduct工厂用）
    private static IProduct create(object[] msg) {
      // 获取并实例化游戏状态：标题
      GameObject o = ResLoader.Load<GameObject>("GameState_Title");
      if (o == null) {
        throw new UnityException("no pfb : " + typeof(GameState_Title));
      }
      var ret = Instantiate(o);
      ret.name = o.name;

      return ret.GetComponent<GameState_Title>();
    }
  }
}
