// Stand-in for Spine's Unity runtime: SkeletonGraphic, the UI Graphic that holds a Skeleton and advances its AnimationState each frame; it draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic, ISkeletonComponent, IAnimationStateComponent, ISkeletonAnimation
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool unscaledTime;

        Mesh mesh;
        protected Skeleton skeleton;
        protected AnimationState state;

        public event UpdateBonesDelegate UpdateLocal;
        public event UpdateBonesDelegate UpdateWorld;
        public event UpdateBonesDelegate UpdateComplete;

        public bool IsValid => skeleton != null;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
            set => skeleton = value;
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        // The texture drawn: the texture of the atlas asset's first material.
        public override Texture mainTexture
        {
            get
            {
                var atlases = skeletonDataAsset != null ? skeletonDataAsset.atlasAssets : null;
                if (atlases == null || atlases.Length == 0 || atlases[0] == null || atlases[0].materials.Length == 0 || atlases[0].materials[0] == null) return null;
                return atlases[0].materials[0].mainTexture;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (!IsValid) Initialize(false);
        }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite) return;
            if (skeletonDataAsset == null) return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            skeleton = new Skeleton(data);
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            skeleton.UpdateWorldTransform();
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                var animation = data.FindAnimation(startingAnimation);
                if (animation != null) state.SetAnimation(0, animation, startingLoop);
            }
        }

        public virtual void Update()
        {
            Update(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        public virtual void Update(float deltaTime)
        {
            if (!IsValid) return;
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

        /// <summary>
        /// Nothing is drawn: this mesh is created empty and never filled, unlike Spine's
        /// SkeletonGraphic, which builds its mesh from the skeleton when it rebuilds.
        /// </summary>
        public Mesh GetLastMesh() => mesh ??= new Mesh();
    }
}
