using System.Collections;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// One state of a role AI (idle, move, action...), a component on the role: Enter starts its
    /// stateAction coroutine, Exit stops it. The AI switches states with changeState.
    /// </summary>
    public abstract class AI_State : MonoBehaviour
    {
        protected IGame_RoleAi _roleAi;

        public abstract AI_State_Type _StateType { get; }

        protected Game_Role _role { get { return _roleAi != null ? _roleAi._role : null; } }
        protected Game_Role _target { get { return _roleAi != null ? _roleAi.rwTarget : null; } }

        // param[0] is the role AI, or an AI_Data_Move for a move
        public abstract void Enter(params object[] param);

        public virtual void Exit()
        {
            StopAllCoroutines();
        }

        public abstract IEnumerator stateAction();

        // forgets what the state remembered between its runs
        public virtual void clearCache()
        {
        }

        protected bool IsBlocked(Ai_Node node)
        {
            return Game_TileMap_Grid.isBlocked(node);
        }

        protected bool IsBlocked_withObj(Ai_Node node)
        {
            return Game_TileMap_Grid.isBlocked_withObj(node);
        }
    }

    /// <summary>
    /// What a move state is entered with.
    /// </summary>
    public class AI_Data_Move
    {
        public IGame_RoleAi _roleAi;
        public Vector3 _pos;
        public bool _needRetarget;
        public bool _endStay;
    }
}
