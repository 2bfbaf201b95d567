/*
 * Works like the A test state in reverse. It logs on entry, starts a coroutine through Fsm that
 * switches back to StateTestA after three seconds, and stops it on exit. getTag reports the tag
 * test.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

public class StateTestB : IStateTest, IState
{
    IEnumerator _coUpdate;

    static IProduct create(object[] msg)
    {
        return new StateTestB();
    }

    public string getTag()
    {
        return "test";
    }

    public void start(params object[] data)
    {
        "state B start".log();
        Fsm<IStateTest>.startCo(_coUpdate = this.updateProc());
    }

    public void end()
    {
        Fsm<IStateTest>.endCo(_coUpdate);
        "state B end".log();
    }

    IEnumerator updateProc()
    {
        yield return new WaitForSeconds(3);
        Fsm<IStateTest>.change("StateTestA");
    }
}
