/*
 * Shows an orb flying from one of three preset local points into the player, followed by a burst.
 * Create clones the cached prefab as a child of the player at local zero and calls Play. Play
 * tweens flyRoot along a curved path; when the tween completes, it shows boomEffect and can
 * destroy the object after a delay.
 */
using DG.Tweening;
using UnityEngine;
using CommonCode;
using Sirenix.OdinInspector;
using JalmeDex;

namespace SCTrial {
public class SCTrialGetAffixEffect : MonoBehaviour
{
    static SCTrialGetAffixEffect _effectPre;
    static SCTrialGetAffixEffect effectPre {
        get {
            if (_effectPre == null)
            {
                _effectPre = ResLoader.Load<SCTrialGetAffixEffect>("Effect_SCTrial/getAffixEffect");
            }
            return _effectPre;
        }
    }
    public static SCTrialGetAffixEffect Create(int posIndex)
    {
        var effect = MonoBehaviour.Instantiate(effectPre, Game_Level.rwInst.rPlayer.transform);
        effect.transform.localScale= Vector3.one;
        effect.transform.localPosition = Vector3.zero;
        effect.Play(posIndex);
        return effect;
    }

    public Transform flyRoot;
    public GameObject boomEffect;
    public int testPosIndex;

    void Test()
    {
        // autoDestroy is false here, so the object stays alive and can be played again.
        Play(testPosIndex,false);
    }

    public void Play(int posIndex, bool autoDestroy = true)
    {
        boomEffect.SetActive(false);
        // posIndex 1 picks midPos and 2 picks rightPos; every other value, 0 included, keeps
        // leftPos.
        var centerPos = leftPos;
        if (posIndex == 1)
        {
            centerPos = midPos;
        }
        if(posIndex == 2)
        {
            centerPos = rightPos;
        }
        // The control point sits halfway to the player, raised by midY: rightPos (2,0,0) with midY
        // 2 gives the path (2,0,0), (1,2,0), (0,0,0).
        var pathMidPos = centerPos*0.5f;
        pathMidPos.y += midY;
        var lastPos = Vector3.zero;

        Vector3[] mPoints = new Vector3[]
        {
            centerPos,
            pathMidPos,
            lastPos,
        };
        flyRoot.localPosition = centerPos;
        flyRoot.gameObject.SetActive(true);
        flyRoot.DOLocalPath(mPoints, 0.3f, PathType.CatmullRom, PathMode.Full3D, 10).OnComplete(() => {
            boomEffect.SetActive(true);
            if (autoDestroy)
            {
                this.delayCall(1, () =>
                {
                    Destroy(gameObject);
                });
            }
        });
    }

    public Vector3 leftPos = new Vector3(-2, 0, 0);
    public Vector3 midPos = new Vector3(0, 0, 2);
    public Vector3 rightPos = new Vector3(2, 0, 0);
    public float midY = 2;
}
}
