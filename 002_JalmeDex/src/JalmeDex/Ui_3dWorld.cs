/*
 * Keeps one world-space UI canvas alive across scene loads and exposes it through a static
 * instance; the first copy to wake keeps the role, and later copies destroy their own GameObject.
 * Cells read rRect_imgs from it as their parent, so it must have woken before any cell does.
 */
namespace JalmeDex
{
	public class Ui_3dWorld : UnityEngine.MonoBehaviour
	{
		private static JalmeDex.Ui_3dWorld _inst;
		public static JalmeDex.Ui_3dWorld Inst
		{
			get
			{
				return _inst;
			}
		}
		private void Awake()
		{
			if (_inst != null)
			{
				CommonCode.Ex_GameObject.safeDestory(gameObject);
				return;
			}
			_inst = this;
			UnityEngine.Canvas canvas = GetComponent<UnityEngine.Canvas>();
			canvas.worldCamera = UnityEngine.Camera.main;
			canvas.planeDistance = 1f;
			_rectTrans = transform as UnityEngine.RectTransform;
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}
		private UnityEngine.RectTransform _rectTrans;
		public UnityEngine.RectTransform rRectTrans
		{
			get
			{
				return _rectTrans;
			}
		}
		[UnityEngine.SerializeField]
		private UnityEngine.RectTransform _rect_imgs;
		public UnityEngine.RectTransform rRect_imgs
		{
			get
			{
				return _rect_imgs;
			}
		}
		[UnityEngine.SerializeField]
		private UnityEngine.RectTransform _rect_texts;
		public UnityEngine.RectTransform rRect_texts
		{
			get
			{
				return _rect_texts;
			}
		}
	}
}
