/*
 * Keeps an object's world rotation and world scale, and the anchored positions of its child
 * particle systems, fixed while parents move, rotate or scale. Awake collects every ParticleSystem
 * underneath, inactive ones included, and takes a snapshot for each lock whose flag is set.
 * LateUpdate writes those snapshots back every frame, after Update scripts have moved things. The
 * flags must already be set when Awake runs, because the snapshots are taken only there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class LockElement : MonoBehaviour
{
    // 锁定的参数
    private bool _isDestory = false;

    private bool _isPlaying = false;

    public bool IsLockAngle = false;
    public bool IsLockScale = false;
    [FormerlySerializedAs("IsLockLocalPos")]
    public bool IsLockAnchoredPosition = false;

    private Vector3 _rootAngle = Vector3.one;
    private Vector3 _rootLocalScale = Vector3.one;
    private Vector3 _rootLossyScale = Vector3.one;
    private Vector3 _fixLocalScale = Vector3.one;

    private ParticleSystem[] _lsParticle = null;

    private List<Vector2> _lsAnchoredPosition = new List<Vector2>();

    void Awake()
    {
        _lsParticle = GetComponentsInChildren<ParticleSystem>(true);

        AwakeParticle();

        AwakeLock();

        _isDestory = false;
        _isPlaying = false;
    }

    public void Init()
    {
        _isPlaying = false;
        _isDestory = false;
    }

    void LateUpdate()
    {
        UpdateLock();
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Only resets the two state flags; the GameObject itself is left alive.
    /// </summary>
    public void Destroy()
    {
        _isPlaying = false;
        _isDestory = true;
    }

    private void AwakeLock()
    {
        if (IsLockAngle)
        {
            _rootAngle = this.transform.eulerAngles;
        }

        if (IsLockAnchoredPosition)
        {
            _lsAnchoredPosition.Clear();
            for (int i = 0; i < _lsParticle.Length; i++)
            {
                // Each particle object is expected to carry a RectTransform; list index i matches
                // _lsParticle[i], and UpdateLock relies on that pairing.
                _lsAnchoredPosition.Add(_lsParticle[i].transform.GetComponent<RectTransform>().anchoredPosition);
            }
        }

        if (IsLockScale)
        {
            _rootLocalScale = this.transform.localScale;
            _rootLossyScale = this.transform.lossyScale;
        }
    }

    private void AwakeParticle()
    {
        _lsParticle = GetComponentsInChildren<ParticleSystem>(true);
    }

    private void UpdateLock()
    {
        if (IsLockAnchoredPosition)
        {
            for (int i = 0; i < _lsParticle.Length; i++)
            {
                // Particles are reset every frame to the anchored positions captured in Awake.
                _lsParticle[i].transform.position = Vector3.zero;
                // Position and local position are zeroed before the captured anchored position is
                // written back, so no drift from the last frame carries into this one.
                _lsParticle[i].transform.localPosition = Vector3.zero;
                _lsParticle[i].transform.GetComponent<RectTransform>().anchoredPosition = _lsAnchoredPosition[i];
            }
        }

        if (IsLockAngle)
        {
            this.transform.eulerAngles = _rootAngle;
        }

        if (IsLockScale)
        {
            Vector3 lossyScale = this.transform.lossyScale;

            // Each ratio is the captured world scale over the current one. Example: the parent
            // doubles, so world x goes from 1 to 2 with a root local x of 1; cScaleX is 0.5, and
            // local x becomes 0.5, which brings world x back to 1.
            float cScaleX = _rootLossyScale.x / lossyScale.x;
            float cScaleY = _rootLossyScale.y / lossyScale.y;
            float cScaleZ = _rootLossyScale.z / lossyScale.z;

            // Exact float comparison; the transform is written only when some axis has changed.
            if (cScaleX != 1 || cScaleY != 1 || cScaleZ != 1)
            {
                _fixLocalScale.x = _rootLocalScale.x * cScaleX;
                _fixLocalScale.y = _rootLocalScale.y * cScaleY;
                _fixLocalScale.z = _rootLocalScale.z * cScaleZ;

                this.transform.localScale = _fixLocalScale;
                // The corrected value becomes the base for the next frame's ratio, so each
                // correction builds on the last local scale that was applied.
                _rootLocalScale = _fixLocalScale;
            }
        }
    }
}
