/*
 * Runs the magic book screen as a global singleton. onInit instantiates the book from a referenced
 * prefab and hides it. Init then wires the page-change and previous/next button handlers while
 * isInit is false, and shows the book. Page changes fade the previous/next buttons out on the
 * first and last pages. The open methods refuse while the backpack is blocked; otherwise they hide
 * the book and instantiate another screen. ui_destroy restores the menu or the battle UI, the time
 * scales and music volume, and saves if auto save is allowed.
 */
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using Season1;
using Sirenix.OdinInspector;
using Spine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using AnimationState = Spine.AnimationState;

namespace JalmeDex{
	public class Ui_MagicBook : Ui_Generic_ex{
		public static Ui_MagicBook Inst { get { return Glb<Ui_MagicBook>.Inst; } }
		public static bool hasInst { get { return Glb<Ui_MagicBook>.hasInst; } }
		[SerializeField] RefGameObject m_rgoMagicBook;
		[SerializeField] Button m_btnPre;
		[SerializeField] Button m_btnNext;

		private MagicBookUI m_magicBook = null;
		private bool isHidePre = false;  //是否隐藏上一页
		private bool isHideNext = false; //是否隐藏下一页
		private bool isInit = false;
		protected override void onInit(){
			Glb<Ui_MagicBook>.Inst = this;
			var go = Glb.glbInst(m_rgoMagicBook.loaded);
			m_magicBook = go.GetComponent<MagicBookUI>();
			IsOpen(false);
			// Clearing isInit lets Init attach the listeners and show the screen on the next
			// enable.
			isInit = false;
			Game_SaveLoad.SetFunctionNewUnlockState(eMenuFunctionType.magicBook.ToString(), false);
		}

		private void Init(){
			if(!isInit){
				if(m_magicBook == null){ m_magicBook = Glb.glbInst(m_rgoMagicBook.loaded).GetComponent<MagicBookUI>(); }

				m_magicBook.OnPageChange += (isFirst, isEnd) => {
					// The flags hold the last faded state, so a fade runs only when first/last
					// actually changes. A null button leaves its flag as it was.
					if(isHidePre != isFirst){
						if(m_btnPre != null){
							hideBtn(m_btnPre.gameObject, isFirst);
							isHidePre = isFirst;
						}
					}

					if(isHideNext != isEnd){
						if(m_btnNext != null){
							hideBtn(m_btnNext.gameObject, isEnd);
							isHideNext = isEnd;
						}
					}
				};

				m_btnPre.onClick.AddListener(() => {
					// isFlipTarget is cleared before each manual page turn.
					m_magicBook.isFlipTarget = false;
					m_magicBook.PrePage();
				});
				m_btnNext.onClick.AddListener(() => {
					m_magicBook.isFlipTarget = false;
					m_magicBook.NextPage();
				});
				Ex_GameObject.to(m_magicBook.gameObject.gameObject, true);
				isInit = true;
				IsOpen(true);
			}
		}

		void OnEnable(){
			// If the book was never created, onInit runs here. It hides the screen, and on the
			// first pass Init shows it again.
			if(m_magicBook == null){
				onInit();
			}

			Init();
			// DOTween is set back to normal speed. The button fades use SetUpdate(true), so they
			// run on unscaled time.
			DOTween.timeScale = 1f;
			Ex_GameObject.to(m_magicBook.gameObject, true);
		}

		//隐藏按钮
		private void hideBtn(GameObject btn, bool isHide){
			// A CanvasGroup is added on first use. Only its alpha is tweened.
			var cg = btn.GetComponent<CanvasGroup>();
			if(cg == null){
				cg = btn.AddComponent<CanvasGroup>();
			}

			// Killing the running fade first lets a new state win at once.
			cg.DOKill();
			cg.DOFade(isHide ? 0 : 1, 0.3f).SetUpdate(true);
		}

		public void ui_openUiEquipChange(){
			// This backpack check repeats in all three open methods, each showing the same
			// localized red tip.
			if(Check.isCantOpenBackpack()){
				Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default(Color));
				return;
			}

			IsOpen(false);
			var go = Glb.glbInst(Vals.Inst._ui_refs._uiEquipChange.loaded);
			Ex_GameObject.to(go, true);
		}

		public void ui_openUiForge(){
			if(Check.isCantOpenBackpack()){
				Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default(Color));
				return;
			}

			IsOpen(false);
			var go = Glb.glbInst(Vals.Inst._ui_refs._uiForge.loaded);
			Ex_GameObject.to(go, true);
		}

		public void ui_openUiPerks(){
			if(Check.isCantOpenBackpack()){
				Ex.showTip(CommonCode.Ex.local("hint_saCantBackpack"), Color.red, true, false, default(Color));
				return;
			}

			IsOpen(false);
			var go = Glb.glbInst(Vals.Inst._ui_refs._uiPerks.loaded);
			Ex_GameObject.to(go, true);
		}

		public override void ui_destroy(){
			IsOpen(false);
			// The menu takes priority. Only the battle branch restores music volume, game time
			// scale and DOTween speed to 1 and refreshes the battle UI.
			Glb<Game_CamMgr>.Inst.setCull(true);
			if(Glb<Ui_Menu>.hasInst){
				Glb<Ui_Menu>.Inst.gameObject.SetActive(true);
			} else if(Glb<Ui_Battle>.hasInst){
				Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
				Glb<Ui_Battle>.Inst.slowUpdate();
				Ex.fmod_volume("bgm", 1);
				Game_ExFunc.timeScaleSet(1);
				DOTween.timeScale = 1;
			}

			if(CommonCode.SaveLoad._allowAutoSave){
				Game_SaveLoad.save();
			}

			// Clears the global flag _gStopLootTimeCost on every close.
			Game_GlbRtData._gStopLootTimeCost = false;
		}

		/// <summary>
		/// isBoos only hides the top nav bar; this method never shows it again.
		/// </summary>
		public void IsOpen(bool isOpen, bool isBoos = false){
			Ex_GameObject.to(gameObject, isOpen);
			if(m_magicBook)
				Ex_GameObject.to(m_magicBook.gameObject, isOpen);
			if(isBoos && Glb<Ui_TopNavBar>.hasInst){
				Ex_GameObject.to(Glb<Ui_TopNavBar>.Inst.gameObject, false);
			}
		}
	}
}
