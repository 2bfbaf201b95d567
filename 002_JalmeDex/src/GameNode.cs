/*
 * Persistent root object that drives the game's singleton lifecycle. Awake sets up type lookup and
 * the singleton factory, and after that Unity's Update, LateUpdate and FixedUpdate are forwarded
 * to SingletonFactory. The factory is torn down only when the registered instance is destroyed.
 * When a second GameNode awakes, the older instance is destroyed and the newer one is kept.
 */
using CommonCode;
using UnityEngine;

using Shimmer;
using JalmeDex;
using Debug = UnityEngine.Debug;

public class GameNode : MonoBehaviour
{
    private static GameNode _instance;
    private void Awake()
    {
        //若重复进入则删除
        if (null != _instance)
            Destroy(_instance.gameObject);
        _instance = this;
        DontDestroyOnLoad(gameObject);
        Helper.InitAssembliesTypes();
        SingletonFactory.Awake();
        // Only the STClient_Native build, which other code here treats as PC, swaps in a
        // software-rendered custom cursor.
        if (Vals_Version.Inst._versionType._curVersion == versionType.STClient_Native)
        {
            Cursor.SetCursor(ResLoader.Load<Texture2D>("Cursor/ui_hud_mouse"),Vector2.zero, CursorMode.ForceSoftware);
        }
        
        if (GetComponent<DOTweenSafetyGuard>()==null)
            gameObject.AddComponent<DOTweenSafetyGuard>();
    }

    private void Start()
    {
    }

    private void Update()
    {
        // The frame start is recorded before any singleton runs its update for this frame.
        FrameHelper.RecordFrameStartTime();
        SingletonFactory.Update(Time.deltaTime);

        KeyBoard();
    }

    private void KeyBoard()
    {
        if(Input.GetKeyDown(KeyCode.A))
        {
            Debug.Log("按下了A");
        }
    }

    private void LateUpdate()
    {
        SingletonFactory.LateUpdate();
    }

    private void FixedUpdate()
    {
        SingletonFactory.FixedUpdate();
    }

    private void OnDestroy()
    {
        // The older instance that Awake destroys reaches this point after _instance already points
        // at its replacement, so it skips teardown and the shared singletons stay alive.
        if (_instance == this)
        {
            _instance = null;
            SingletonFactory.Destroy();
        }
    }

    private void OnApplicationQuit()
    {
        SingletonFactory.OnApplicationQuit();
    }
}
