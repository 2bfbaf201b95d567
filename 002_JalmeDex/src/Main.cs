/*
 * Bootstraps the game from its first scene. On Awake it copies the inspector test settings into
 * static properties that other code reads, clears the auto-save and quitting flags, resets the
 * game and starts an async change to the state named after the assigned GameObject. It then
 * destroys its own GameObject. The static copies outlive this object, so they carry the test
 * values into later states.
 */
using CommonCode;
using Shimmer;
using JalmeDex;
using UnityEngine;

public class Main : MonoBehaviour
{
    [SerializeField]
    private GameObject _startGameState;

    [Header("———测试———")]
    [SerializeField]
    private eItemQuality _itemQuality;

    [SerializeField]
    private GameObject[] _addItemList;

    [SerializeField]
    private string _testLevelId;

    [SerializeField]
    private int _itemLevel = 1;
    
    [SerializeField]
    private Vector3[] _itemPowerCfg = new[] { new Vector3(1.0f, 0.5f, 0.5f) };
    [SerializeField]
    private int _testPerkPoint;

    [SerializeField]
    private string[] _addDungeonShards;
    public static GameObject[] rwAddItemList { get; set; }

    public static eItemQuality rwItemQuality { get; set; }

    public static Vector3[] rwItemPowerCfg { get; set; }

    public static int rwItemLevel { get; set; }

    public static string[] rwDungeonShards { get; set; }

    public static int rwTestRoleLv { get; set; }

    public static int rwTestPerkPoint { get; set; }

    private static string _startStateId;

    private static bool _inited;
    /// <summary>
    /// The static _inited flag lets the body run at most once per process.
    /// </summary>
    public static void InitGame()
    {
        if (_inited) return;
        _inited = true;

    }
    private void Awake()
    {
        if (Vals_Version.Inst._versionType._curVersion == versionType.CoolBoyStore)
        {
            Cursor.SetCursor(ResLoader.Load<Texture2D>("Cursor/ui_hud_mouse"), Vector2.zero, CursorMode.ForceSoftware);
        }

        _startStateId = _startGameState.name;

        SaveLoad._allowAutoSave = false;
        Glb._isQuiting = false;

        Game_SaveLoad.keepSyncTime();

        // Assigning the property to itself runs its setter with the current value.
        LangPack.rwLang = LangPack.rwLang;

        rwAddItemList = _addItemList;
        rwItemPowerCfg = _itemPowerCfg;
        rwDungeonShards = _addDungeonShards;
        rwTestPerkPoint = _testPerkPoint;
        rwItemQuality = _itemQuality;
        rwItemLevel = _itemLevel;
        Debug.Log("app start");
        // The value is discarded; the read happens only for what the Glb.Obj getter does.
        var dummy = Glb.Obj;
        Game_GlbFunc.resetGame();

        // A false return aborts startup with an exception that names the assigned start
        // GameObject.
        if (!GameState.changeAsync(_startGameState.name, _testLevelId))
        {
            throw new UnityException("no start state : " + _startGameState);
        }

        JoystickHandler.instance.Show();

        // Unity defers Destroy to the end of the frame, so PlayerInput.I.Init on the next line
        // still runs.
        Destroy(gameObject);
        PlayerInput.I.Init();
    }

    void Start()
    {
    }
}
