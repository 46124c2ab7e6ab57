// Stand-in for spine-unity (Spine.Unity SkeletonRenderer, SkeletonAnimation, SkeletonGraphic, BoneFollower): components that own a Skeleton and an AnimationState and move it on by the frame time in Update.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    // The skeleton and animation state of one component, built from its data asset (or empty data without one).
    internal class SpineInstance
    {
        public Skeleton skeleton;
        public AnimationState state;

        public static SpineInstance Build(SkeletonDataAsset asset, string skinName)
        {
            SkeletonData data = asset != null ? asset.GetSkeletonData(false) : new SkeletonData();
            SpineInstance instance = new SpineInstance();
            instance.skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(skinName))
                instance.skeleton.SetSkin(skinName);
            instance.state = new AnimationState(data);
            return instance;
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "";
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public float timeScale = 1f;

        [System.NonSerialized] private SpineInstance instance;

        public AnimationState AnimationState
        {
            get { Initialize(false); return instance.state; }
        }

        public string AnimationName
        {
            get
            {
                TrackEntry entry = AnimationState.GetCurrent(0);
                return entry == null ? null : entry.animation.Name;
            }
        }

        // Without overwrite an existing skeleton and state are kept.
        public void Initialize(bool overwrite)
        {
            if (instance == null || overwrite)
                instance = SpineInstance.Build(skeletonDataAsset, initialSkinName);
        }

        public void ClearState()
        {
            AnimationState.ClearTracks();
        }

        // Declared before Update(float) so that the engine's lookup by name meets this one first.
        private void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            AnimationState.Update(deltaTime * timeScale);
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "";
        public string startingAnimation = "";
        public bool startingLoop;
        public float timeScale = 1f;

        [System.NonSerialized] private SpineInstance instance;

        public SkeletonDataAsset SkeletonDataAsset
        {
            get { return skeletonDataAsset; }
        }

        public Skeleton Skeleton
        {
            get { Initialize(false); return instance.skeleton; }
        }

        public SkeletonData SkeletonData
        {
            get { return Skeleton.Data; }
        }

        public AnimationState AnimationState
        {
            get { Initialize(false); return instance.state; }
        }

        // Without overwrite an existing skeleton and state are kept; a new state starts the starting animation.
        public void Initialize(bool overwrite)
        {
            if (instance != null && !overwrite)
                return;
            instance = SpineInstance.Build(skeletonDataAsset, initialSkinName);
            if (!string.IsNullOrEmpty(startingAnimation))
                instance.state.SetAnimation(0, startingAnimation, startingLoop);
        }

        // Declared before Update(float) so that the engine's lookup by name meets this one first.
        private void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            AnimationState.Update(deltaTime * timeScale);
        }
    }

    public class BoneFollower : MonoBehaviour
    {
    }
}
