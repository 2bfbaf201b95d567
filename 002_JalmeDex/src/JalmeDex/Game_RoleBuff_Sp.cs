using UnityEngine;
using Sirenix.OdinInspector;
using CommonCode;
#if RUNETOOL
using UnityEditor;
#endif
namespace JalmeDex
{
	public abstract class Game_RoleBuff_Sp:Game_Cell
	{
		public abstract void onAffect(Game_RoleBuff baseBuff, bool bActive);

		public virtual void init(Game_RoleBuff baseBuff, params object[] exData)
		{

		}

		public virtual void reInit(Game_RoleBuff baseBuff, params object[] exData)
		{

		}
        public virtual void onRtMod(Game_RoleBuff baseBuff)
        {
        }

        public virtual void onBeTimeRemoved(Game_RoleBuff buff)
		{

		}
	}
}
