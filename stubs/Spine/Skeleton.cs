// Stand-in for the Spine runtime (Spine Skeleton, SkeletonData, SpineAnimation, Bone, Skin, ExposedList): the art is not in the sources, so bones and animations are made on demand.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : List<T>
    {
    }

    // Spine's animation class; not named Animation, which would clash with UnityEngine.Animation.
    public class SpineAnimation
    {
        // Public here; the game reads this field, which the real runtime keeps internal.
        public float duration;

        public SpineAnimation(string name, float duration)
        {
            Name = name;
            this.duration = duration;
        }

        public string Name { get; }
    }

    public class SkeletonData
    {
        // Length given to an animation that the data does not list (the exported art is not in the sources).
        public const float DefaultDuration = 1f;

        public ExposedList<SpineAnimation> Animations { get; } = new ExposedList<SpineAnimation>();

        public SpineAnimation FindAnimation(string animationName)
        {
            SpineAnimation found = Animations.Find(a => a.Name == animationName);
            return found ?? new SpineAnimation(animationName, DefaultDuration);
        }
    }

    public class Skin
    {
        public Skin(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Bone
    {
        public float X, Y, WorldX, WorldY;

        public float Rotation { get; set; }

        // The bone's world transform turned by its rotation (no scale or shear in the stand-in).
        public void LocalToWorld(float localX, float localY, out float worldX, out float worldY)
        {
            double r = Rotation * Math.PI / 180.0;
            worldX = (float)(localX * Math.Cos(r) - localY * Math.Sin(r)) + WorldX;
            worldY = (float)(localX * Math.Sin(r) + localY * Math.Cos(r)) + WorldY;
        }
    }

    public class Skeleton
    {
        private readonly Dictionary<string, Bone> bones = new Dictionary<string, Bone>();

        public Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; }

        public Skin Skin { get; private set; }

        public Bone FindBone(string boneName)
        {
            Bone bone;
            if (!bones.TryGetValue(boneName, out bone))
                bones[boneName] = bone = new Bone();
            return bone;
        }

        public void SetSkin(string skinName)
        {
            Skin = new Skin(skinName);
        }
    }
}
