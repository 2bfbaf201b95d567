using CommonCode;

/// <summary>
/// Marks the states of the test state machine Fsm&lt;IStateTest&gt; (StateTestA and StateTestB).
/// </summary>
public interface IStateTest : IState
{
}
