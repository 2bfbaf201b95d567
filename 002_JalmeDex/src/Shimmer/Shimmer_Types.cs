/*
 * Declares notification ids, busy levels, and contracts for per-second updates, singletons and
 * state machine nodes.
 */
namespace Shimmer
{
    public enum EBusyLevel
    {
        /// <summary>
        /// Numbering starts at 1, so default(EBusyLevel), which is 0, matches no named level.
        /// </summary>
        High = 1,
        Middle = 2,
        Low = 3,
    }

    public enum ENotify
    {
        None,
        LangChange,
        AddBuff,
        PlayerDie,
        MonsterHpState,
        PlayerHpState,
        PlayerBuffState,
        PlayerBuffDisapear,
        ChangeEquip,
        KeyBoard,
        DeleteCavalierItem,
        RemoveAllBuffDes,
    }

    public interface ISecondUpdate
    {
        void SecondUpdate();
    }

    public interface ISingleton
    {
        void Awake();
        void Start();
        void Update();
        void LateUpdate();
        void Dispose();
    }

    public interface IStateNode
    {
        void OnCreate(FsmState machine);
        /// <summary>
        /// Entry data arrives as a params object array, so each node has to cast the values it
        /// expects.
        /// </summary>
        void OnEnter(params object[] val);
        void OnTick(float deltaTime);
        void OnExit();
        void Pause(bool isPause);
    }
}
