using Spine.Unity;
using UnityEngine;

/// <summary>
/// Keeps a skeleton's Spine event hook across a data-asset swap: Initialize(true) builds a new
/// AnimationState, so the hook is taken off the old state before the swap and put on the new one
/// after it. The hook plays the sound effect named by each Spine event (unknown names play nothing).
/// </summary>
public static class SpineAnimationEventHandler
{
    public static void PrepareToSwitch(GameObject skeletonObject)
    {
        // A skeleton that was never initialised has no state yet.
        Spine.AnimationState state = skeletonObject.GetComponent<SkeletonAnimation>().AnimationState;
        if (state != null)
            state.Event -= PlayEventSound;
    }

    public static void AfterSwitch(GameObject skeletonObject)
    {
        skeletonObject.GetComponent<SkeletonAnimation>().AnimationState.Event += PlayEventSound;
    }

    static void PlayEventSound(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        SoundManager.instance.PlaySoundEffect(e.Data.Name);
    }
}
