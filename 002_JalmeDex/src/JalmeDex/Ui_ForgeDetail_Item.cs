/*
 * Shows one property row whose frame and shadow images can switch between two saved layouts. Each
 * layout is a Ui_ForgeDetail_ItemTransData snapshot of a RectTransform's position, size and
 * rotation. saveInitLayout and saveChangeLayout copy the current transforms into the snapshots.
 * useInitLayout and useChangeLayout write them back, so the row can jump between the two poses.
 * Awake hides _icMax, _hintIcon and _btnOk; ShowArrow and SetColor change the rest of the look.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

namespace JalmeDex
{
    /// <summary>
    /// Snapshot of one RectTransform: _pos holds anchoredPosition3D, _size holds sizeDelta and
    /// _angles holds localEulerAngles.
    /// </summary>
    [Serializable]
    public class Ui_ForgeDetail_ItemTransData
	{
        public Vector3 _pos;
        public Vector2 _size;
        public Vector3 _angles;
    }

    /// <summary>
    /// Colour pair for a row: bg goes to the frame image and txt to the description text.
    /// </summary>
    [Serializable]
    public class Ui_ForgeDetail_ItemColor
    {
        public Color bg;
        public Color txt;
    }

    /// <summary>
    /// 装备洗练，装备属性项
    /// </summary>
    public class Ui_ForgeDetail_Item : MonoBehaviour
    {
        public GameObject arrow;
        public Image _frame;
        public Image _frameShadow;
        public Text _desc;
        public GameObject _icMax;
        public Image _hintIcon;
        public GameObject _btnOk;

        /// <summary>
        /// Caller-owned payload for this row; nothing in this class reads or writes it.
        /// </summary>
        public object _userdata;

        /// <summary>
        /// Starts the row with the max icon, hint icon and _btnOk hidden; callers show them later
        /// as needed.
        /// </summary>
        void Awake()
        {
            CommonCode.Ex_GameObject.to(_icMax.gameObject, false);
            CommonCode.Ex_GameObject.to(_hintIcon.gameObject, false);
            CommonCode.Ex_GameObject.to(_btnOk, false);
        }

		/// <summary>
		/// The four snapshots are serialized, so they can be set in the inspector. The save methods
		/// overwrite the same objects the r* getters return, so anyone holding one of those
		/// references sees the new values.
		/// </summary>
		[Header("------")]
        [SerializeField]
        Ui_ForgeDetail_ItemTransData _frameInit;        
        public Ui_ForgeDetail_ItemTransData rFrameInit
        { get { return _frameInit; } }

        [SerializeField]
        Ui_ForgeDetail_ItemTransData _frameChange;
        public Ui_ForgeDetail_ItemTransData rFrameChange
        { get { return _frameChange; } }

        [SerializeField]
        Ui_ForgeDetail_ItemTransData _shadowInit;
        public Ui_ForgeDetail_ItemTransData rShadowInit
        { get { return _shadowInit; } }

        [SerializeField]
        Ui_ForgeDetail_ItemTransData _shadowChange;
        public Ui_ForgeDetail_ItemTransData rShadowChange
        { get { return _shadowChange; } }

        public void ShowArrow(bool value)
        {
            arrow.SetActive(value);
        }

        public void SetColor(Ui_ForgeDetail_ItemColor colorSet)
        {
            _frame.color = colorSet.bg;
            _desc.color = colorSet.txt;
        }

        /// <summary>
        /// Records the frame and shadow transforms as the initial pose. A later useInitLayout
        /// restores them exactly.
        /// </summary>
        public void saveInitLayout()
        {
            _frameInit._pos = _frame.rectTransform.anchoredPosition3D;
            _frameInit._size = _frame.rectTransform.sizeDelta;
            _frameInit._angles = _frame.rectTransform.localEulerAngles;
            _shadowInit._pos = _frameShadow.rectTransform.anchoredPosition3D;
            _shadowInit._size = _frameShadow.rectTransform.sizeDelta;
            _shadowInit._angles = _frameShadow.rectTransform.localEulerAngles;
        }

        /// <summary>
        /// Records the current frame and shadow transforms as the changed pose that useChangeLayout
        /// applies.
        /// </summary>
        public void saveChangeLayout()
        {
            _frameChange._pos = _frame.rectTransform.anchoredPosition3D;
            _frameChange._size = _frame.rectTransform.sizeDelta;
            _frameChange._angles = _frame.rectTransform.localEulerAngles;
            _shadowChange._pos = _frameShadow.rectTransform.anchoredPosition3D;
            _shadowChange._size = _frameShadow.rectTransform.sizeDelta;
            _shadowChange._angles = _frameShadow.rectTransform.localEulerAngles;
        }

        /// <summary>
        /// Puts the frame and shadow back to the initial snapshots. If no save ran, these are
        /// whatever values were serialized.
        /// </summary>
        public void useInitLayout()
        {
            _frame.rectTransform.anchoredPosition3D = _frameInit._pos;
            _frame.rectTransform.sizeDelta = _frameInit._size;
            _frame.rectTransform.localEulerAngles = _frameInit._angles;
            _frameShadow.rectTransform.anchoredPosition3D = _shadowInit._pos;
            _frameShadow.rectTransform.sizeDelta = _shadowInit._size;
            _frameShadow.rectTransform.localEulerAngles = _shadowInit._angles;
        }
        /// <summary>
        /// Applies the changed snapshots to the frame and shadow, the counterpart of useInitLayout.
        /// </summary>
        public void useChangeLayout()
        {
            _frame.rectTransform.anchoredPosition3D = _frameChange._pos;
            _frame.rectTransform.sizeDelta = _frameChange._size;
            _frame.rectTransform.localEulerAngles = _frameChange._angles;
            _frameShadow.rectTransform.anchoredPosition3D = _shadowChange._pos;
            _frameShadow.rectTransform.sizeDelta = _shadowChange._size;
            _frameShadow.rectTransform.localEulerAngles = _shadowChange._angles;
        }

    }
}
