/*
 * Shows a boss character in the wheel disc contest UI and plays its reactions to hits, misses,
 * death, healing and fire. A Spine skeleton carries the body animations, and an Animator drives
 * the HP-number animation. Several particle systems each play one effect. Callers choose which
 * reaction to trigger, and each one-shot body animation hands control back to the looping idle
 * through its completion callback. The skin can be swapped at runtime from a serialized table that
 * maps a skin type to a Spine skin name.
 */
using System;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_Boss : MonoBehaviour
    {
        [SerializeField]
        private SkeletonGraphic _ani;
        [SerializeField]
        private Animator _aniHp;
        [SerializeField]
        private Text _hpText;
        [SerializeField]
        private Text _powerText;
        [SerializeField]
        private GameObject critical;
        [SerializeField]
        private GameObject _killText;
        [SerializeField]
        private RectTransform _hitPos;
        [SerializeField]
        private ParticleSystem _fxHit;
        [SerializeField]
        private ParticleSystem _fxMiss;
        [SerializeField]
        private ParticleSystem _fxHp;
        [SerializeField]
        private ParticleSystem _fxFire;
        [SerializeField]
        private ParticleSystem _fxFireAtk;
        /// <summary>
        /// Lookup table for ChangeSkin, matched on _skinType; with duplicate types, whichever entry
        /// find returns is used.
        /// </summary>
        [SerializeField]
        private SpineSkinData[] _spineSkin;

        /// <summary>
        /// World position of the hit anchor, read by callers to aim effects at the boss.
        /// </summary>
        public Vector3 rHitPos { get { return _hitPos.transform.position; } }

        /// <summary>
        /// Every effect and the HP text start hidden each time the boss is enabled, so effects left
        /// over from an earlier activation do not stay visible.
        /// </summary>
        private void OnEnable()
        {
            _fxHit.gameObject.SetActive(false);
            _fxMiss.gameObject.SetActive(false);
            _fxHp.gameObject.SetActive(false);
            _fxFire.gameObject.SetActive(false);
            _hpText.gameObject.SetActive(false);
            _fxFireAtk.gameObject.SetActive(false);
        }

        public void ChangeSkin(eWheelDiscContestUiSkin skinType)
        {
            // If no entry matches, the method returns and the current skin stays as it is.
            SpineSkinData skinData = _spineSkin.find((val) => { return val._skinType == skinType; });
            if (skinData == null)
            {
                return;
            }
            _ani.initialSkinName = skinData._skinName;
			// Setting initialSkinName alone does not change the visible skin; Initialize(true)
			// rebuilds the skeleton so that the new skin takes effect.
			_ani.Initialize(true);
        }

        public void AniIdle()
        {
            _ani.PlayAnimation("huxi", true);
        }

        public void AniMiss()
        {
            // The miss animation plays once, and on completion the boss falls back to the looping
            // idle.
            _ani.PlayAnimation("miss", false, () =>
            {
                AniIdle();
            });
        }

        public void AniBeAtk(int damage, bool isCritical, float atkPower, bool isFireAtk = false)
        {
            // Power text is blank for a multiplier of 1 or less; for example, atkPower 2.5 shows
            // "X2.5".
            _powerText.textSet(atkPower <= 1 ? "" : "X" + atkPower.ToString());
            // Critical is cleared first so that a miss never keeps the marker from an earlier
            // critical hit.
            critical.gameObject.SetActive(false);
            // A damage of zero or less counts as a miss: only the miss animation, miss effect and
            // sound play, and the HP text keeps its previous value.
            if (damage <= 0)
            {
                AniMiss();
                // Play with normalized time 0 on layer 0 restarts the state from its start even if
                // it is already playing, so repeated hits replay the animation.
                _aniHp.Play("miss", 0, 0);
                _fxMiss.gameObject.SetActive(true);
                _fxMiss.Play();
                "".fmod_eventPlay("UI/ui_monopoly_boss_miss");
                return;
            }
            critical.gameObject.SetActive(isCritical);
            _ani.PlayAnimation("shouji", false, () =>
            {
                AniIdle();
            });
            _hpText.textSet(damage.ToString());
            if (isCritical)
            {
                _aniHp.Play("beAtk_critical", 0, 0);
                "".fmod_eventPlay("UI/ui_monopoly_boss_hit_01");
            }
            else
            {
                _aniHp.Play("beAtk", 0, 0);
                "".fmod_eventPlay("UI/ui_monopoly_boss_hit");
            }
            // Fire attacks replace the normal hit effect rather than adding to it, so exactly one
            // of the two effects plays per hit.
            if (isFireAtk)
            {
                _fxFireAtk.gameObject.SetActive(true);
                _fxFireAtk.Play();
                "".fmod_eventPlay("UI/ui_monopoly_boss_firehit");
            }
            else
            {
                _fxHit.gameObject.SetActive(true);
                _fxHit.Play();
            }
        }

        public void AniDie()
        {
            // The death animation plays once and has no callback, so the boss stays on its final
            // pose and does not return to idle.
            _ani.PlayAnimation("si", false);
            "".fmod_eventPlay("UI/ui_monopoly_boss_die");
        }

        public void ShowKillText(bool isShow)
        {
            _killText.SetActive(isShow);
        }

        public void PlayFxHp(int hpVal)
        {
            // Heal display: the HP text gets a "+" prefix, for example 25 becomes "+25", and the
            // power text and critical marker are cleared so that nothing from a previous hit stays
            // visible.
            _hpText.textSet("+" + hpVal.ToString());
            _powerText.textSet("");
            critical.gameObject.SetActive(false);
            _fxHp.gameObject.SetActive(true);
            _fxHp.Play();
            _aniHp.Play("addHp", 0, 0);
        }

        public void PlayFxFire(bool isOpen)
        {
            // Only toggles the object; whatever is set to play on activation in the particle
            // system runs when it is shown.
            _fxFire.gameObject.SetActive(isOpen);
        }
    }

    /// <summary>
    /// Serializable so that the inspector can fill the boss's skin table with type-to-name pairs.
    /// </summary>
    [Serializable]
    public class SpineSkinData
    {
        public eWheelDiscContestUiSkin _skinType;
        public string _skinName;
    }
}
