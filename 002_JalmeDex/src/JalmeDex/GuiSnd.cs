/*
 * Plays FMOD events on a UI object's lifecycle and pointer events. Each Unity callback passes its
 * serialized event path to fmod_play as a keyless sound, so the PlayerPrefs switches apply and
 * nothing is tracked for stopping.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;

namespace JalmeDex {
	public class GuiSnd : MonoBehaviour
		, IPointerClickHandler
		, IPointerDownHandler
		, IBeginDragHandler
		, IEndDragHandler
		, IPointerUpHandler
		, IDropHandler
	{
		/// <summary>
		/// Event paths chosen in the inspector; an empty path makes SndMgr_Fmod.play return without
		/// sound.
		/// </summary>
		[SerializeField] [FMODUnity.EventRef] private string _sndClick;
		[SerializeField] [FMODUnity.EventRef] private string _sndDown;
		[SerializeField] [FMODUnity.EventRef] private string _sndUp;
		[SerializeField] [FMODUnity.EventRef] private string _sndDragStart;
		[SerializeField] [FMODUnity.EventRef] private string _sndDragEnd;
		[SerializeField] [FMODUnity.EventRef] private string _sndDrop;

		[Header("------")] 
		
		
		[SerializeField] [FMODUnity.EventRef] private string _sndStart;
		[SerializeField] [FMODUnity.EventRef] private string _sndDestroy;
		[SerializeField] [FMODUnity.EventRef] private string _sndEnable;

		void Start ()
		{
			"".fmod_play(_sndStart);
		}

		private void OnDestroy()
		{
			"".fmod_play(_sndDestroy);
		}

		/// <summary>
		/// Runs on every enable, while Start runs only once per object.
		/// </summary>
		private void OnEnable()
		{
			"".fmod_play(_sndEnable);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			"".fmod_play(_sndClick);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			"".fmod_play(_sndDown);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			"".fmod_play(_sndUp);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			"".fmod_play(_sndDragStart);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			"".fmod_play(_sndDragEnd);
		}

		public void OnDrop(PointerEventData eventData)
		{
			"".fmod_play(_sndDrop);
		}
	}
}
