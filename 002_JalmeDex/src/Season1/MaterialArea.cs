/*
 * Controls one material slot that switches between an empty state and a filled state for the pot
 * identified by PotID. Awake caches the slot's frame Image, its "icon", "Added" and "Text"
 * children and an optional "ArrowShadow" child. It reads both frame colours from ItemMgr and
 * applies whichever state m_bAdded currently holds. PutMatInto, SetIcon and RemoveMat each run
 * Awake themselves if it has not run yet, so callers can use the slot before it is activated. fade
 * tweens the slot's alpha through a CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;

namespace Season1
{
	public class MaterialArea : MonoBehaviour
	{
		private Transform m_trfSelf;
		private Image m_imgFrame;
		private Image m_imgAdded;
		private Text m_txtAddMaterial;
		private GameObject m_goArrowShadow;
		private Color m_colorEmpty = Color.white;
		private Color m_colorItem = Color.white;
		private bool m_bAdded;
		private int m_nPotID;
		private Image m_icon;
		/// <summary>
		/// Set only at the end of Awake. Unity does not call Awake on an inactive object, so the
		/// public methods check this flag and call Awake lazily.
		/// </summary>
		private bool isAwake;
		public bool IsAdded { get { return m_bAdded; } }
		public int PotID { get => m_nPotID; set => m_nPotID = value; }
		private void Awake()
		{
			m_trfSelf = transform;
			m_imgFrame = m_trfSelf.GetComponent<Image>();
			m_icon = m_imgFrame.uiImage("icon");
			m_imgAdded = m_trfSelf.Find("Added").GetComponent<Image>();
			m_txtAddMaterial = m_trfSelf.Find("Text").GetComponent<Text>();
			// ArrowShadow is optional: when Find returns null, reading .gameObject throws, the
			// empty catch absorbs it and the field stays null, which later code checks.
			try
			{
				m_goArrowShadow = m_trfSelf.Find("ArrowShadow").gameObject;
			}
			catch { }

			// The key is "Pot" plus the id, for example PotID 3 gives "Pot3". PotID must therefore
			// be assigned before Awake runs, or both colours come from the "Pot0" entry.
			m_colorEmpty = SingletonUnity<ItemMgr>.Instance.EmptyColor.find<Color>("Pot" + m_nPotID.ToString());
			m_colorItem = SingletonUnity<ItemMgr>.Instance.ItemColor.find<Color>("Pot" + m_nPotID.ToString());
			// Restores whichever state was set before Awake ran. On a fresh slot m_bAdded is
			// false, so the empty colour is used.
			if (m_bAdded)
			{
				m_txtAddMaterial.gameObject.to(false);
				m_imgFrame.color = m_colorItem;
				if (m_goArrowShadow != null)
				{
					m_goArrowShadow.to(false);
				}
			}
			else
			{
				m_imgAdded.gameObject.to(false);
				m_imgFrame.color = m_colorEmpty;
			}
			isAwake = true;
		}

		/// <summary>
		/// 加入材料
		/// </summary>
		public void PutMatInto()
		{
			if (isAwake == false)
			{
				Awake();
			}
			// Repeated calls on an already filled slot change nothing.
			if (m_bAdded == false)
			{
				m_bAdded = true;

				if (m_imgFrame == null)
				{
					Awake();
				}

                m_imgFrame.color = m_colorItem;
				m_imgAdded.gameObject.to(true);
				m_txtAddMaterial.gameObject.to(false);
				if (m_goArrowShadow != null)
				{
					m_goArrowShadow.to(false);
				}
			}
		}
		/// <summary>
		/// A null or destroyed sprite (Unity's implicit bool check) clears the icon. Otherwise the
		/// sprite is shown and the Image is resized to the sprite's native pixel size.
		/// </summary>
		public void SetIcon(Sprite iconSp= null)
		{
			if (isAwake == false)
			{
				Awake();
			}
			if (iconSp)
			{
				m_icon.gameObject.to(true);
				m_icon.sprite = iconSp;
				m_icon.SetNativeSize();
			}
			else
			{
				m_icon.gameObject.to(false);
			}
			
		}
		/// <summary>
		/// 移除材料
		/// </summary>
		public void RemoveMat()
		{
			if (isAwake == false)
			{
				Awake();
			}
			// A filled slot is returned fully to the empty look, including the arrow shadow and
			// icon. An already empty slot only has its icon cleared through SetIcon with no
			// argument.
			if (m_bAdded == true)
			{
				m_bAdded = false;
				m_imgFrame.color = m_colorEmpty;
                m_imgAdded.gameObject.to(false);
				m_txtAddMaterial.gameObject.to(true);
				if (m_goArrowShadow != null)
				{
					m_goArrowShadow.to(true);
				}
				m_icon.gameObject.to(false);
			}
			else
			{
				SetIcon();
			}
		}

		public void fade(float endVal,float duration)
		{
		  
			// The CanvasGroup is added on first use and then reused.
			CanvasGroup btn_cg = gameObject.GetComponent<CanvasGroup>();
			if (btn_cg == null)
			{
				btn_cg = gameObject.AddComponent<CanvasGroup>();
			}
			// Kills any earlier fade on this group so two fades never run at once. SetUpdate(true)
			// makes the fade ignore Time.timeScale.
			btn_cg.DOKill();
			btn_cg.DOFade(endVal, duration).SetUpdate(true);
		}
	}
}
