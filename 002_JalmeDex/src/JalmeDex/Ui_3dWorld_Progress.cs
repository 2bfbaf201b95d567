/*
 * Moves a particle marker around the cell on a circle to show a progress rate. On "ok" it plays a
 * detached end effect and destroys it a second later.
 */
namespace JalmeDex
{
	public class Ui_3dWorld_Progress : JalmeDex.Ui_3dWorld_Cell
	{
		[UnityEngine.HeaderAttribute("------")]
		[UnityEngine.SerializeField]
		private UnityEngine.Transform _parTrans;
		[UnityEngine.SerializeField]
		private float _parStartAngle;
		[UnityEngine.SerializeField]
		private UnityEngine.ParticleSystem _parEnd;
		[UnityEngine.SerializeField]
		private float _parDisToCenter = 1.5f;
		private float _lastRate;
		public override object onMsg(params object[] rawData)
		{
			string msgName = CommonCode.Ex.getVal<string>(rawData, 0, "");
			switch (msgName)
			{
				case "msg_setProgress":
					float rate = CommonCode.Ex.getVal<float>(rawData, 1, 1f);
					rate = UnityEngine.Mathf.Clamp(rate, 0f, 1f);
					UnityEngine.Vector3 offset = new UnityEngine.Vector3(_parDisToCenter, 0f);
					// The angle falls by 360 degrees over a full rate; with a start angle of 90,
					// rate 0.25 gives 0 and rate 1 gives -270.
					offset = CommonCode.Ex.rotateY(offset, -360f * rate + _parStartAngle);
					_parTrans.position = rTrans.position + offset;
					_lastRate = rate;
					break;
				case "ok":
					if (_parEnd.transform.parent == rTrans)
					{
						// Detached so the effect stays in place even if the cell moves or is
						// destroyed.
						_parEnd.transform.SetParent(null);
					}
					CommonCode.Ex_GameObject.to(_parEnd.gameObject, true);
					_parEnd.Play(true);
					CommonCode.Ex.delayCallLite(1f, () =>
					{
						if (_parEnd != null)
						{
							CommonCode.Ex_GameObject.safeDestory(_parEnd.gameObject);
						}
					});
					break;
			}
			return null;
		}
	}
}
