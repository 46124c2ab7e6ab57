// Stand-in for spine-unity (Spine.Unity SkeletonDataAsset, AtlasAssetBase, SkeletonExtensions): the exported skeleton files are not in the sources, so the data starts empty.
using UnityEngine;

namespace Spine.Unity
{
    public abstract class AtlasAssetBase : ScriptableObject
    {
        // No atlas is ever loaded in the stand-in, so there is nothing to drop.
        public virtual void Clear()
        {
        }
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAssetBase[] atlasAssets = new AtlasAssetBase[0];

        [System.NonSerialized] private SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null)
                skeletonData = new SkeletonData();
            return skeletonData;
        }

        public void Clear()
        {
            skeletonData = null;
        }
    }

    public static class SkeletonExtensions
    {
        public static Vector2 GetLocalPosition(this Bone bone)
        {
            return new Vector2(bone.X, bone.Y);
        }

        public static Vector3 GetWorldPosition(this Bone bone, Transform spineGameObjectTransform)
        {
            return spineGameObjectTransform.position + new Vector3(bone.WorldX, bone.WorldY, 0f);
        }
    }
}
