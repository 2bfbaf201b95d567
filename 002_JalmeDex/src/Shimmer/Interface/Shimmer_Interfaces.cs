/*
 * Declares lifecycle contracts: Awake and Initialize variants that take several typed arguments,
 * plus Start, Update, FixedUpdate, LateUpdate, Destroy and Dispose hooks. Every Initialize variant
 * extends IUnInitialize, so any type that implements one must also provide UnInitialize. The
 * interfaces fix no call order on their own.
 */
namespace Shimmer.Interface
{
    public interface IAwake
    {
        void Awake();
    }

    public interface IAwake<A>
    {
        void Awake(A _a);
    }

    public interface IAwake<A, B>
    {
        void Awake(A _a, B _b);
    }

    public interface IAwake<A, B, C>
    {
        void Awake(A _a, B _b, C _c);
    }

    public interface IAwake<A, B, C, D>
    {
        void Awake(A _a, B _b, C _c, D _d);
    }

    public interface IAwake<A, B, C, D, E>
    {
        void Awake(A _a, B _b, C _c, D _d, E _e);
    }

    public interface IDestroy
    {
        void Destroy();
    }

    public interface IDispose
    {
        void Dispose();
    }

    public interface IFixedUpdate
    {
        void FixedUpdate();
    }

    public interface IInitializable : IUnInitialize
    {
        void Initialize();
    }

    /// <summary>
    /// The in modifier makes the argument types contravariant, so an IInitializable&lt;object&gt;
    /// can be used where an IInitializable&lt;string&gt; is expected.
    /// </summary>
    public interface IInitializable<in T> : IUnInitialize
    {
        void Initialize(T p);
    }

    public interface IInitializable<in T1, in T2> : IUnInitialize
    {
        void Initialize(T1 p1, T2 p2);
    }

    public interface IInitializable<in T1, in T2, in T3> : IUnInitialize
    {
        void Initialize(T1 p1, T2 p2, T3 p3);
    }

    public interface IInitializable<in T1, in T2, in T3, in T4> : IUnInitialize
    {
        void Initialize(T1 p1, T2 p2, T3 p3, T4 p4);
    }

    public interface IInitializable<in T1, in T2, in T3, in T4, in T5> : IUnInitialize
    {
        void Initialize(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5);
    }

    public interface IInitializable<in T1, in T2, in T3, in T4, in T5, in T6> : IUnInitialize
    {
        void Initialize(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6);
    }

    public interface ILateUpdate
    {
        void LateUpdate();
    }

    public interface IStart
    {
        void Start();
    }

    public interface IUnInitialize
    {
        void UnInitialize();
    }

    public interface IUpdate
    {
        /// <summary>
        /// Unlike the other hooks, Update receives the elapsed time as an argument.
        /// </summary>
        void Update(float deltaTime);
    }
}
