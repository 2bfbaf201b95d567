/*
 * Slides a RectTransform along Z between 0 and half of its authored Z. Awake records the authored
 * X, Y and Z, then flattens Z to 0. The forward and backward calls tween to half the initial Z or
 * back to 0 after a delay, killing any sequence still running first.
 */
using DG.Tweening;
using UnityEngine;

namespace Season1
{
	public class MoveZ : MonoBehaviour
	{
		private RectTransform m_rtSelf;
		private Vector2 m_vecPosXY = Vector2.zero;
		[SerializeField] private float m_fDuration = 0.01f;
		private Sequence m_seqPlay;
		private float m_fInitZ;
		private void Awake()
		{
			m_rtSelf = transform.GetComponent<RectTransform>();
			m_vecPosXY = m_rtSelf.anchoredPosition;
			m_fInitZ = m_rtSelf.anchoredPosition3D.z;
			m_rtSelf.anchoredPosition3D = new Vector3(m_vecPosXY.x, m_vecPosXY.y, 0);
		}

		public void PlayForwardMoveZ(float fDelay)
		{
			PlayMoveZ(m_fInitZ, fDelay);
		}
		public void PlayBackwardsMoveZ(float fDelay)
		{
			PlayMoveZ(0, fDelay);
		}
		private void PlayMoveZ(float fTargetZ, float fDelay)
		{
			// Halving applies to both directions. For example, an authored Z of 100 moves forward
			// to 50, and 0 stays 0.
			fTargetZ /= 2;
			if (m_seqPlay != null)
			{
				m_seqPlay.Kill();
				m_seqPlay = null;
			}
			m_seqPlay = DOTween.Sequence();
			m_seqPlay.AppendInterval(fDelay);
			m_seqPlay.Append(m_rtSelf.DOAnchorPos3D(new Vector3(m_vecPosXY.x, m_vecPosXY.y, fTargetZ), m_fDuration).SetEase(Ease.InOutQuad));
			// The sequence ignores Time.timeScale, so it also plays while the game is paused.
			m_seqPlay.SetUpdate(true);
		}
	}
}
