// Stand-in for Spine's Unity runtime: SkeletonRenderer (builds the Skeleton from its data asset, draws nothing) and SkeletonAnimation (advances its AnimationState each frame).
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public interface ISkeletonComponent
    {
    }

    public interface IAnimationStateComponent
    {
    }

    public interface ISkeletonAnimation
    {
    }

    // The project's script execution order runs Spine's components before the game's scripts, whose Awake reads the skeleton.
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer)), DefaultExecutionOrder(-1)]
    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
    {
        public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);

        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [System.NonSerialized] public bool valid;
        [System.NonSerialized] public Skeleton skeleton;

        /// <summary>
        /// Entries are only stored here. Spine's renderer swaps each key material for its value
        /// when it draws, which this stub never does.
        /// </summary>
        readonly Dictionary<Material, Material> customMaterialOverride = new Dictionary<Material, Material>();

        public event SkeletonRendererDelegate OnRebuild;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
        public Dictionary<Material, Material> CustomMaterialOverride => customMaterialOverride;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public virtual void Awake() => Initialize(false);

        public virtual void ClearState()
        {
            valid = false;
            skeleton = null;
        }

        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            ClearState();
            if (skeletonDataAsset == null) return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            valid = true;
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            skeleton.UpdateWorldTransform();
            OnRebuild?.Invoke(this);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation, IAnimationStateComponent
    {
        [System.NonSerialized] public AnimationState state;
        [SerializeField] protected string _animationName;
        public bool loop;
        public float timeScale = 1;
        public bool unscaledTime;

        public event UpdateBonesDelegate UpdateLocal;
        public event UpdateBonesDelegate UpdateWorld;
        public event UpdateBonesDelegate UpdateComplete;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        // Setting a name starts it on track 0 (an unknown name is ignored); null or "" clears the track.
        public string AnimationName
        {
            get
            {
                if (!valid) return _animationName;
                var entry = state.GetCurrent(0);
                return entry?.Animation.Name;
            }
            set
            {
                if (_animationName == value && valid)
                {
                    var entry = state.GetCurrent(0);
                    if (entry != null && entry.Loop == loop) return;
                }
                _animationName = value;
                if (!valid) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else
                {
                    var animation = skeletonDataAsset.GetSkeletonData(false).FindAnimation(value);
                    if (animation != null) state.SetAnimation(0, animation, loop);
                }
            }
        }

        public override void ClearState()
        {
            base.ClearState();
            state?.ClearTracks();
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite);
            if (!valid) return;
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(_animationName))
            {
                var animation = skeletonDataAsset.GetSkeletonData(false).FindAnimation(_animationName);
                if (animation != null) state.SetAnimation(0, animation, loop);
            }
        }

        public void Update() => Update(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime, false);

        public void Update(float deltaTime) => Update(deltaTime, true);

        // force: steps the state even while the component is disabled (the game steps paused UI by hand this way).
        public void Update(float deltaTime, bool force)
        {
            if (!valid || state == null) return;
            // Spine's SkeletonAnimation has no such check. Here, a call to Update() or Update(dt,
            // false) on a disabled or inactive component does nothing, while Update(dt) still
            // steps it.
            if (!force && !isActiveAndEnabled) return;
            deltaTime *= timeScale;
            skeleton.Update(deltaTime);
            state.Update(deltaTime);
            state.Apply(skeleton);
            UpdateLocal?.Invoke(this);
            skeleton.UpdateWorldTransform();
            if (UpdateWorld != null)
            {
                UpdateWorld(this);
                skeleton.UpdateWorldTransform();
            }
            UpdateComplete?.Invoke(this);
        }
    }
}
