/*
 * Abstract condition on a Game_Cell: subclasses must implement isRt and isOk, while init is an
 * optional hook that does nothing by default.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public abstract class IGame_Condition : Game_Cell
    {
        public virtual void init(params System.Object[] data)
		{}
		public abstract bool isRt();
		public abstract bool isOk(params System.Object[] data);
	}
}
