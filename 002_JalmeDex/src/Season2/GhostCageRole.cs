/*
 * Shows a ghost sprite for one CavalierEntity and plays its capture sequence. SetGhotEntity must
 * run first, because Select, SuccessSave and flyToPack all read the entity's special flag; that
 * flag picks between the normal and special colour sets and flight clips. Every frame, Update
 * advances the ghost clip by hand using unscaled time. SuccessSave detaches the ghost, shows a
 * tail and hands off to flyToPack. flyToPack parents the ghost to the main camera, plays a flight
 * clip, lights the group's screen effect just before the clip ends, and finally runs the callback
 * and destroys the ghost.
 */
using System;
using UnityEngine;

namespace Season2
{
    public class GhostCageRole : MonoBehaviour
    {
        private GhostCageGroup _cageGroup;
        /// <summary>
        /// Excluded from serialization, so it always starts at 1 and only code changes it; it
        /// multiplies the real time fed to the ghost clip.
        /// </summary>
        [NonSerialized]
        public float timeScale = 1f;
        public SpriteRenderer sRender;
        public GhostCageRoleColorSet normalColor;
        public GhostCageRoleColorSet specialColor;
        public GhostCageRoleColorSet normalSelectColor;
        public GhostCageRoleColorSet specialSelectColor;

        public Animation flyAni;
        public Animation ghostAni;
        public GameObject ghostTail;
        public GameObject ghostTailHigh;
        public float normalFlyTime = 2f;
        public float specailFlyTime = 4f;

        private CavalierEntity _cavalier;
        public bool debug = false;
        private SpriteRenderMatColorHelp _matColorHelp;
        /// <summary>
        /// Looks up the helper on the sprite's object on first use and caches it; vertex colour and
        /// material colour are always set together through sRender and this helper.
        /// </summary>
        private SpriteRenderMatColorHelp matColorHelp
        {
            get
            {
                if (_matColorHelp == null)
                {
                    _matColorHelp = sRender.GetComponent<SpriteRenderMatColorHelp>();
                }
                return _matColorHelp;
            }
        }

        public void SetCageGroup(GhostCageGroup cageGroup)
        {
            _cageGroup = cageGroup;
        }

        void Start()
        {
            // Both tails start hidden, and the flight Animation starts disabled, until SuccessSave
            // or flyToPack turns them on.
            ghostTail.SetActive(false);
            ghostTailHigh.SetActive(false);
            ghostAni.Play("youling_xh");
            flyAni.enabled = false;
        }

        void Update()
        {
            if (debug)
            {
                // Cleared before the call, so setting the flag in the Inspector triggers exactly
                // one test flight.
                debug = false;
                flyToPack(null);
            }
            UpdateRoleAni();
        }
        private float progressTime = 0f;
        void OnEnable()
        {
            // Resets the clip clock each time the object is re-enabled; switching clips with Play
            // does not reset it.
            progressTime = 0f;
        }
        /// <summary>
        /// Drives whichever clip ghostAni currently holds by setting its normalized time and
        /// sampling, so the ghost keeps moving when Time.timeScale is 0. With timeScale 0.5, a 2 s
        /// clip takes 4 s of real time. After EnterSaving swaps clips, the new clip starts at the
        /// accumulated progress divided by its own length.
        /// </summary>
        private void UpdateRoleAni()
        {
            var clipName = ghostAni.clip.name;
            var state = ghostAni[clipName];
            progressTime += Time.unscaledDeltaTime*timeScale;
            state.normalizedTime = progressTime / state.length;
            ghostAni.Sample();
        }
        public void Select(bool value)
        {
            if (value)
            {
                if (!_cavalier.special)
                {                    
                    sRender.color = normalSelectColor.vert;
                    matColorHelp.color = normalSelectColor.mat;
                }
                else
                {                    
                    sRender.color = specialSelectColor.vert;
                    matColorHelp.color = specialSelectColor.mat;
                }
            }
            else
            {
                if (!_cavalier.special)
                {                    
                    sRender.color = normalColor.vert;
                    matColorHelp.color = normalColor.mat;
                }
                else
                {                    
                    sRender.color = specialColor.vert;
                    matColorHelp.color = specialColor.mat;
                }
            }
        }

        /// <summary>
        /// Loads the icon from the season config by icon index and the name set's mainP. If none is
        /// found, the existing sprite stays, but the unselected colours are still applied.
        /// </summary>
        public void SetGhotEntity(CavalierEntity cavalier)
        {
            _cavalier = cavalier;
            var sprite = SingletonConfig<Season2Config>.instance.GetGhostIcon(cavalier.iconIndex, cavalier.nameSet.mainP);
            if (sprite != null)
            {
                sRender.sprite = sprite;
            }
            if (!cavalier.special)
            {                
                sRender.color = normalColor.vert;
                matColorHelp.color = normalColor.mat;
            }
            else
            {                
                sRender.color = specialColor.vert;
                matColorHelp.color = specialColor.mat;
            }
        }

        public void EnterSaving()
        {
            ghostAni.Play("youling_xh2");
        }

        public void SuccessSave(Action onFinish)
        {
            ghostAni.Play("youling_xh");
            // Detaches from the cage first; flyToPack then reparents the ghost under the main
            // camera.
            transform.SetParent(null);
            if (_cavalier.special)
            {
                ghostTailHigh.SetActive(true);
            }
            else
            {
                ghostTail.SetActive(true);
            }
            flyToPack(() =>
            {
                onFinish?.Invoke();
                // The callback runs before the ghost is destroyed.
                Destroy(this.gameObject);
            });
        }

        private void flyToPack(Action onFinish)
        {
            // Under the camera, the flight clip's positions are relative to the view, so the ghost
            // flies to the same screen spot wherever the camera is.
            transform.SetParent(Camera.main.transform);
            flyAni.enabled = true;
            string animationName;
            if (_cavalier.special)
            {
                // The integer Range excludes its upper bound, so special ghosts pick one of two
                // clips with equal odds; normal ghosts always use the third.
                var num = UnityEngine.Random.Range(0, 2);
                if (num == 0)
                {
                    animationName = "youling_jianmgli";
                }
                else
                {
                    animationName = "youling_jianmgli 1";
                }
            }
            else
            {
                animationName = "youling_jianmgli 2";
            }
            var clip = flyAni.GetClip(animationName);
            var time = clip.length;
            flyAni.Play(animationName);
            JalmeDex.Ex.fmod_play("", "event:/ghost/collect_ghost");
            // Scheduled 0.3 s before the clip ends; the screen effect only appears when
            // SetCageGroup has supplied a group.
            CommonCode.Ex.delayCall(this, time - 0.3f, () =>
            {
                if (_cageGroup != null)
                {
                    _cageGroup.savedFinishScreenEffect.SetActive(true);
                }
            });
            CommonCode.Ex.delayCall(this, time, onFinish);
        }
    }
}
