using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// The pet version of SpineAnimationEventHandler: a Spine event named after a PetSounds member
/// plays that pet's voice line through PlayPetSound. The hook holds the pet type, so it is kept per
/// skeleton object to be taken off the old state at the next swap.
/// </summary>
public static class PetSpineEventHandler
{
    static Dictionary<GameObject, Spine.AnimationState.TrackEntryEventDelegate> s_hooks = new Dictionary<GameObject, Spine.AnimationState.TrackEntryEventDelegate>();

    public static void PrepareToSwitch(GameObject skeletonObject, PetType petType)
    {
        Spine.AnimationState.TrackEntryEventDelegate hook;
        Spine.AnimationState state = skeletonObject.GetComponent<SkeletonAnimation>().AnimationState;
        if (state != null && s_hooks.TryGetValue(skeletonObject, out hook))
            state.Event -= hook;

        s_hooks[skeletonObject] = (trackEntry, e) =>
        {
            PetSounds petSound;
            if (Enum.TryParse(e.Data.Name, out petSound))
                petType.PlayPetSound(petSound);
        };
    }

    public static void AfterSwitch(GameObject skeletonObject)
    {
        skeletonObject.GetComponent<SkeletonAnimation>().AnimationState.Event += s_hooks[skeletonObject];
    }
}
