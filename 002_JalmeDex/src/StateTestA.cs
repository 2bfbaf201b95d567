/*
 * A test state that logs on entry and starts a coroutine through Fsm. After three seconds that
 * coroutine switches the machine to StateTestB. Leaving the state stops the coroutine and logs.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

public class StateTestA : IStateTest, IState
{
    IEnumerator _coUpdate;

    static IProduct create(object[] msg)
    {
        return new StateTestA();
    }

    public void start(params object[] data)
    {
        "state A start".log();
        Fsm<IStateTest>.startCo(_coUpdate = this.updateProc());
    }

    public void end()
    {
        Fsm<IStateTest>.endCo(_coUpdate);
        "state A end".log();
    }

    IEnumerator updateProc()
    {
        yield return new WaitForSeconds(3);
        Fsm<IStateTest>.change("StateTestB");
    }
}
