/*
 * Holds a Spine SkeletonAnimation reference and offers three public methods, each taking an
 * animation name, that perform no action.
 */
using UnityEngine;
using Spine.Unity;

public class UnityAnimationEventHandler : MonoBehaviour
{
    public SkeletonAnimation skeletonAnimation;

    public void PlayOnceSpineAnimation(string animationName)
    {
    }

    public void PlayOnceSpineAfterAnimation(string animationName)
    {
    }

    public void PlayLoopSpineAnimation(string animationName)
    {
    }
}
