/*
 * Plays start, loop and end animations around the buff. The first activation plays _clipStart once
 * and switches to _clipLoop when the start track ends, or plays the loop at once if there is no
 * start clip. Destruction clears the role's tracks and plays _clipEnd if the role is still alive.
 */
using UnityEngine;
using CommonCode;
using Spine;

namespace JalmeDex
{
	public class Game_RoleBuff_SpPlayAni : Game_RoleBuff_Sp
	{
		//==
		[SerializeField]
		string _clipStart = default;
		[SerializeField]
		string _clipLoop = default;
		[SerializeField]
		string _clipEnd = default;
		//--
		Game_RoleBuff _baseBuff;
		Game_Role _role;
		bool _hasActived;

		public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{
			if (bActive)
			{
				// _hasActived keeps later activations from replaying the clips, and deactivation
				// does nothing.
				if (_hasActived)
				{
					return;
				}
				_hasActived = true;
				
				if (_baseBuff == null)
				{
					_baseBuff = baseBuff;
					_role = _baseBuff.rRole;

					TrackEntry _te = null;
					if (_clipStart.isNotNull())
					{
						_te = _role.changeAni(_clipStart, false, true);
					}
					if (_clipLoop.isNotNull())
					{
						if (_te != null)
						{
							_te.End += (TrackEntry e) =>
							{
								_role.changeAni(_clipLoop, true, true);
							};
						}
						else
						{
							_role.changeAni(_clipLoop, true, true);
						}
					}
				}
			}
		}

		void OnDestroy()
		{
			_hasActived = false;
			
			if (_role && _role.rIsAlive)
			{
				_role.rAni.state.ClearTracks();
				if (_clipEnd.isNotNull())
				{
					_role.changeAni(_clipEnd, false, true);
				}
			}
		}
	}
}
