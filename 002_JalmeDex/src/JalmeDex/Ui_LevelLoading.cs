/*
 * Plays a Spine loading animation on its own canvas. ui_init sets the canvas and skeleton sort
 * order and whether the raycaster blocks input. ui_show starts a clip on track 0 and reports its
 * length. While the time scale is near zero, Update advances the skeleton with unscaled time, so
 * the animation keeps moving during a pause.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using FMODUnity;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex{
	public class Ui_LevelLoading : Ui_Generic, IPointerDownHandler{
		[SerializeField] SkeletonAnimation _ani;
		bool _hasStart;

		void Start(){
			_hasStart = true;
		}

		public void ui_init(int sortOrder, bool blockInteract = true){
			GetComponent<Canvas>().sortingOrder = sortOrder;
			GetComponent<GraphicRaycaster>().enabled = blockInteract;
			_ani.GetComponent<Renderer>().sortingOrder = sortOrder;
		}

		/// <summary>
		/// Returns -1 for a looping clip, since it has no end, otherwise the clip length in
		/// seconds.
		/// </summary>
		public float ui_show(string aniIn, bool loop = false){
			var entry = _ani.state.SetAnimation(0, aniIn, loop);
			//解决spine动画第一帧有拖影
			if(!_hasStart){
				DelayEnableRenderer(_ani);
			}
			if(loop)
				return -1;
			return entry.Animation.Duration;
		}

		IEnumerator DelayEnable(MeshRenderer render){
			yield return null;
			render.enabled = true;
			yield break;
		}

		void DelayEnableRenderer(SkeletonAnimation ski){
			var render = ski.GetComponent<MeshRenderer>();
			render.enabled = false;
			ski.StartCoroutine(DelayEnable(render));
		}

		void Update(){
			if(Time.timeScale < 0.01f){
				_ani.Update(Time.unscaledDeltaTime);
			}
		}

		public void OnPointerDown(PointerEventData eventData){
		}
	}
}
