using UnityEngine;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuff_LeaveMainLevelDestroy : MonoBehaviour 
	{
		public enum CheckLevelType
		{
			Main,
			SeasonLevel,
		}
		[SerializeField]
		public CheckLevelType _type;
		/// <summary>
		/// This only subscribes if the buff exists while a level is loaded. OnDestroy always
		/// unsubscribes.
		/// </summary>
		void Start()
		{
			if(Game_Level.rIsInLevel)
			{
				Game_Level.onAfterLoadLevelEvent += CheckMainLevel;
			}
		}

		/// <summary>
		/// Runs after each level load and destroys the buff once the new level no longer matches
		/// the chosen type.
		/// </summary>
		public void CheckMainLevel(Data_Level dataLevel)
		{
			if (_type == CheckLevelType.Main)
			{
				if (!Check.isMainLevel)
				{
					Ex_GameObject.safeDestory(gameObject);
				}
			}
			else if (_type == CheckLevelType.SeasonLevel)
			{
				if (!Check.isInEndlessLevel)
				{
					Ex_GameObject.safeDestory(gameObject);
				}
			}
		}
		void OnDestroy()
		{
            // The unsubscribe does not check rIsInLevel: the level may be gone by now, and
            // removing a handler that was never added does nothing.
            Game_Level.onAfterLoadLevelEvent -= CheckMainLevel;
        }
    }

}
