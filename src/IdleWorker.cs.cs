/*
 * Plays a worker's Spine loop in idle mode and keeps its coin particle effect in step with it.
 * ActivateWorker falls back to the skeleton's starting animation when no name is set. If the piggy
 * bank has reached its limit, it plays the idle animation with the coins off; otherwise it plays
 * the working animation with the coins on. EnableCoinFX toggles the coins only while the working
 * animation is on track 0.
 */
using Spine.Unity;
using UnityEngine;

public class IdleWorker : MVCElement
{
    public SkeletonGraphic workerSpine;

    public string animationName;
    public ParticleSystem coinFxObj;

    [SerializeField]
    WorkersIdleAnimations idleAnimation;
    [HideInInspector]
    public int index;

    public void ActivateWorker()
    {
        workerSpine.Initialize(false);
        FillAnimationName();
        if (IsPiggyBankFull())
        {
            SetWorkerSleeping();
        }
        else
        {
            SetWorkingAnimation();
        }
        gameObject.SetActive(true);
    }

    public void OnDisable()
    {
        coinFxObj.gameObject.Deactivate();
    }

    public void OnEnable()
    {
       coinFxObj.Play();
    }

    public void SetWorkerSleeping()
    {
        workerSpine.AnimationState.SetAnimation(0, idleAnimation.ToString(), true);
        coinFxObj.gameObject.Deactivate();
    }

    public void SetWorkingAnimation()
    {
        workerSpine.AnimationState.SetAnimation(0, animationName, true);
        coinFxObj.gameObject.Activate();
        coinFxObj.Play();
    }

    void FillAnimationName()
    {
        if (animationName.Length == 0)
        {
            animationName = workerSpine.startingAnimation.ToString();
        }
    }

    bool IsPiggyBankFull()
    {
        float piggyBankCoins = (float)app.model.IslandsIdleModel.PiggyBankAmount;
        float piggyBankLimit = app.model.IslandsIdleModel.GetTotalPiggyBankLimit();

        // The worker counts as full only when the amount, converted to float, equals the limit
        // exactly.
        return piggyBankCoins == piggyBankLimit;
    }

    public void EnableCoinFX(bool active)
    {
        // Requires an active skeleton playing the working animation on track 0, so a sleeping
        // worker's coins stay off.
        if (workerSpine != null && workerSpine.gameObject.activeInHierarchy && workerSpine.AnimationState.GetCurrent(0).animation.Name == animationName)
        {
            if(coinFxObj != null)
            {
                coinFxObj.gameObject.SetActive(active);

                if (active)
                {
                    coinFxObj.Play();
                }
            }
        }
    }
}
