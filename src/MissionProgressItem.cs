/*
 * Plays one pet emoji in a mission progress entry and then removes the entry.
 */
using UnityEngine;
using Spine.Unity;

public class MissionProgressItem : MVCElement
{
    [SerializeField] private SkeletonAnimation m_skeletonAnimation;
    private Animator m_animator;

    private void OnEnable()
    {
        m_animator = GetComponent<Animator>();
        // The delay argument is the number of children under the parent, so an entry added to a
        // longer list waits longer before its ShowItem trigger fires.
        this.ExecuteDelayed(m_animator.SetTrigger, "ShowItem", transform.parent.childCount);
    }

    public void Setup(PetType petType, bool isCompleted)
    {
        AssetsManager.instance.AssignEmoji(petType, m_skeletonAnimation, "Normal", () =>
        {
            m_skeletonAnimation.Initialize(true);
            if (isCompleted)
            {
                m_skeletonAnimation.AnimationState.SetAnimation(0, "star", true);
            }
            else
            {
                m_skeletonAnimation.AnimationState.SetAnimation(0, "laugh", true);
            }
            // Update(0) applies the newly set animation right away, before the next frame.
            m_skeletonAnimation.Update(0);

            // The object is destroyed after one play length of the looping animation that was just
            // started.
            this.ExecuteDelayed<GameObject>(Destroy, gameObject, m_skeletonAnimation.AnimationState.GetCurrent(0).animation.duration);
        });
    }
}
