/*
 * Slides the role's animation body toward _offsetPos while the buff exists and eases it back to
 * the origin afterwards. The first activation stores the buff, role and body and kills tweens on
 * the role transform. Update moves the body by a fraction rGameDTime/_duration of the remaining
 * gap each frame, e.g. 0.02/0.2 = 10%. OnDestroy tweens from the last position to zero over
 * _duration.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuff_SpBodyOffset : Game_RoleBuff_Sp
	{
		[SerializeField]
		Vector3 _offsetPos;
		[SerializeField]
		float _duration;

		Game_RoleBuff _baseBuff;
		Game_Role _role;
		Transform _body;
		public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{
			if(bActive)
			{
				if (_baseBuff == null)
				{
					_baseBuff = baseBuff;
					_role = _baseBuff.rRole;
                    _body = _role.rAni.transform;
                    _role.rTrans.DOKill();
				}
			}
		}

        void Update()
        {
			_body.localPosition = Vector3.Lerp(_body.localPosition, _offsetPos, Glb.rGameDTime / _duration);
        }
		void OnDestroy()
		{
			Vector3 curPos = _body.localPosition;
			DOTween.To(delegate { return 0; }, val => {
				if (_role != null)
				{
					_body.localPosition = Vector3.Lerp(curPos, Vector3.zero, val);
				}
			}, 1, _duration);
		}
	}
}
