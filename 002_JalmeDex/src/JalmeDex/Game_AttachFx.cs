/*
 * Pins an effect object to a bone of the Game_Role two parents up, optionally copying the role's Y
 * rotation. Start resolves the bone only if the role has it, and Update moves and rotates the
 * object, on one frame only when _runOnce is set. When the role is missing or dead, child Game_Fx
 * effects are unparented and ended, then this component removes itself.
 */
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
	public class Game_AttachFx : MonoBehaviour
	{
		private static IEnumerable _boneList = Const._boneList;
		[SerializeField]
		private string _attachBone;
		[SerializeField]
		private bool _attachRotY;
		[SerializeField]
		private bool _fixedToY;
		[SerializeField]
		private bool _runOnce = true;
		private Game_Role _role;
		private Transform _trans;
		private string _resAttachId;
		private Vector3 _angles;

		private void Awake()
		{
			this._trans = base.transform;
		}

		private void Start()
		{
			// This needs a grandparent transform, because without one the parent is null and this
			// line throws.
			this._role = this._trans.parent.parent.GetComponent<Game_Role>();
			if ((this._role && this._role.hasBone(this._attachBone)))
			{
				this._resAttachId = this._attachBone;
			}
		}

		private void Update()
		{
			if (((this._role == null) || (false == this._role.rIsAlive)))
			{
				Game_Fx[] fxes = base.GetComponentsInChildren<Game_Fx>();
				for (int i = 0, len = fxes.Length; (i < len); ++i)
				{
					Game_Fx fx = fxes[i];
					fx.rTrans.parent = null;
					fx.end();
				}
				Destroy(this);
				return;
			}


			if (CommonCode.Ex.isNotNull(this._resAttachId))
			{
				Vector3 pos = this._role.getBonePos(this._resAttachId, 0f);
				this._trans.position = pos;
			}
			if (this._attachRotY)
			{
				this._angles.y = this._role.rSkTrans.localEulerAngles.y;
				if (this._fixedToY)
				{
					this._trans.eulerAngles = this._angles;
				}
				else
				{
					this._trans.localEulerAngles = this._angles;
				}
			}
			else
			{
				// On this path _angles is never set, so it stays zero and the world rotation is
				// reset to zero.
				if (this._fixedToY)
				{
					this._trans.eulerAngles = this._angles;
				}
			}
			if (this._runOnce)
			{
				Destroy(this);
				return;
			}
		}
	}
}
