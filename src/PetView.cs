/*
 * Plays the pet's Spine clips on track 0 and shows or hides the pet together with its reaction
 * button. SetPetAnimation plays a clip and queues a looping Idle after it. The steal clip detaches
 * the pet from its BoneFollower, and ResetPetFromSteal reattaches it.
 */
using UnityEngine;
using Spine.Unity;
using UnityEngine.UI;
using Spine.Unity.Examples;

public class PetView : MVCElement {
    #region "MEMBERS"
    public Slider m_progressBar;
    public SkeletonAnimation petSpine;
    public Button petReactionButton;
    #endregion

    public void UpdateProgression (float percentage)
    {
        m_progressBar.value = percentage;
    }

    public void SetPetLoopAnimation(string animationName, int delay = 0)
    {
        petSpine.Initialize(false);
        petSpine.AnimationState.SetAnimation(0, animationName, true);
        petSpine.Update(0);
    }

    public void SetPetAnimation(string animationName, int delay = 0, string followAnimation = "")
    {
        petSpine.Initialize(false);
        // The clip plays once, then the optional followAnimation, then Idle loops. delay is the
        // queue delay for each queued clip; DeckView passes 2 with Greet.
        petSpine.AnimationState.SetAnimation(0, animationName, false);
        if (followAnimation != string.Empty)
            petSpine.AnimationState.AddAnimation(0, followAnimation, false, delay);
        petSpine.AnimationState.AddAnimation(0, "Idle", true, delay);
        petSpine.Update(0);
    }

    public void SetPetPreStealAnimation()
    {
        petSpine.AnimationState.SetAnimation(0, "Steal_Pre", false);
        petSpine.Update(0);
    }

    public void SetPetStealAnimation(Vector3 pos)
    {
        // Moves the pet to pos but keeps its own z. BoneFollower is disabled so it no longer
        // overrides that position.
        petSpine.transform.position = new Vector3(pos.x, pos.y, petSpine.transform.position.z);
        petSpine.Initialize(false);
        petSpine.GetComponent<BoneFollower>().enabled = false;
        petSpine.AnimationState.SetAnimation(0, "Steal_Swing", false);
        petSpine.AnimationState.Update(0);
    }

    public void ResetPetFromSteal()
    {
        petSpine.Initialize(false);
        petSpine.GetComponent<BoneFollower>().enabled = true;
    }

    public void DeactivatePet()
    {
        petReactionButton.gameObject.Deactivate();
        petSpine.gameObject.SetActive(false);
    }
    public void ActivatePet()
    {
        petReactionButton.gameObject.Activate();
        petSpine.gameObject.SetActive(true);
    }

    public void PetReactionButton()
    {
        if (app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Roulette)
        {
            // The check applies only on the Roulette screen and only when Laugh is not already
            // playing, so repeated taps neither restart the clip nor add quest progress.
            if (petSpine.AnimationName != "Laugh")
            {
                SetPetAnimation("Laugh");
                app.controller.questController.EventProgress(QuestType.ClickAction, QuestSources.Pet, "Any", 1);
            }
        }
    }
}
