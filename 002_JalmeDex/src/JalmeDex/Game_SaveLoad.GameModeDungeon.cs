/*
 * Stores per-mode "new" badge flags and per-mode ids. CheckCreateRoleSeasonNum is not involved
 * here; CheckGameModeOldDataConversion runs once, while its flag still reads the default true, and
 * sets each of five modes' badges to the opposite of whether that mode's guide or hint is
 * complete, then clears the flag. Badge flags default to true, and each mode stores at most one
 * id.
 */
using CommonCode;

namespace JalmeDex {
public static partial class Game_SaveLoad {
    /// <summary>
    /// 检测该数据是否为旧的数据引导
    /// </summary>
    public static void CheckGameModeOldDataConversion() {
        // Defaults to true, so the conversion runs on the first call and never again after the
        // flag is stored as false.
        if (Inst.getData(_key_gameModeIsOldDataConversion, true)) {
            //关数据引导
            SetGameModeNewUiState(eGameMode.Dungeon.ToString(), !isGuideComplete(_guide_dungeon));
            SetGameModeNewUiState( eGameMode.Arena.ToString()  , !isGuideComplete(_hint_unlockarena));
            SetGameModeNewUiState( eGameMode.S6.ToString()     , !isGuideComplete(_hint_unlockS6));
            SetGameModeNewUiState( eGameMode.S4.ToString()     , !isGuideComplete(_hint_unlockS4));
            SetGameModeNewUiState(eGameMode.S3.ToString()      , !isGuideComplete(_hint_unlockS3));
            Inst.setData(_key_gameModeIsOldDataConversion, false);
        }
    }

    /// <summary>
    /// 模式显示new的本地缓存
    /// </summary>
    /// <param name="mode"></param>
    /// <returns></returns>
    public static bool GetGameModeNewUiState(string mode) {
        return Inst.getData(_key_gameModeNewUiState, mode.ToString(), true);
    }
    /// <summary>
    /// 设置模式显示new的本地缓存
    /// </summary>
    public static void SetGameModeNewUiState(string mode,bool state)
    {
        Inst.setData(_key_gameModeNewUiState, mode, state);
    }


    /// <summary>
    /// 获取各个模式显示new的Id
    /// </summary>
    /// <param name="mode"></param>
    /// <returns></returns>
    public static int GetGameModeNewUiId(string mode, int id) {
        // The key is built from the mode alone, and the id argument is not used. Returns -1 when
        // no id is stored.
        return Inst.getData("_key_gameModeNewUiId_" + mode, -1);
    }
    /// <summary>
    /// 模式显示new的本地id缓存
    /// </summary>
    public static void SetGameModeNewUiId(string mode,int id,bool state) {
        // A state of false deletes the key instead of storing an id, so the getter returns -1
        // again afterwards.
        if (state)
            Inst.setData("_key_gameModeNewUiId_" + mode, id);
        else
            Inst.delData("_key_gameModeNewUiId_" + mode);
    }

}
}
