/*
 * Spawns a kill-all effect at the player's position and destroys it after a delay; the prefab is
 * loaded on first use and cached in a static field for every later Create.
 */
using DG.Tweening;
using UnityEngine;
using CommonCode;
using Sirenix.OdinInspector;
using JalmeDex;

namespace SCTrial {
public class SCTKillAllEffect : MonoBehaviour
{
    static SCTKillAllEffect _effectPre;
    static SCTKillAllEffect effectPre {
        get {
            if (_effectPre == null)
            {
                _effectPre = ResLoader.Load<SCTKillAllEffect>("Effect_SCTrial/killAllEffect");
            }
            return _effectPre;
        }
    }

    public static SCTKillAllEffect Create()
    {
        var effect = MonoBehaviour.Instantiate(effectPre);
        effect.transform.localScale = Vector3.one;
        // Set as a world position with no parent, so the effect stays where the player stood when
        // it spawned.
        effect.transform.position = Game_Level.rwInst.rPlayer.transform.position;
        effect.Play();
        return effect;
    }

    public void Play()
    {
        this.delayCall(2, () => {
            Destroy(gameObject);
        });
    }
}
}
