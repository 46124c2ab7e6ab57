/*
 * Drops a star with a bounce to two units below its parent, then after half a second flies it to
 * the pet pop-up's star target, plays a sound and destroys it. The steps are chained through
 * iTween completion callbacks named by string.
 */
using UnityEngine;

public class StarPetMovementBehaviour : MVCElement
{
    Transform target;

	// Use this for initialization
	void Start ()
    {
        // The parent's position is read only once here.
        target = gameObject.transform.parent;

        iTween.MoveTo(gameObject, iTween.Hash(
            "position", target.position - (Vector3.up*2),
            "time", 1.0f,
            "easeType", iTween.EaseType.easeOutBounce,
            "oncompletetarget", gameObject,
            "oncomplete", "OnCompleteMovement"
         ));
	}

    void OnCompleteMovement()
    {
        // The target position is captured once, when the bounce finishes.
        var target = app.hudManager.popUpsHandler.petPopup.m_starTarget;
        Vector3 targetPosition = target.transform.position;

        iTween.MoveTo(gameObject, iTween.Hash(
           "position", targetPosition,
           "time", 0.75f,
           "easeType", iTween.EaseType.easeInSine,
           "delay", 0.5f,
           "oncompletetarget", gameObject,
           "oncomplete", "OnStarReachTarget"
        ));
    }
    
    void OnStarReachTarget()
    {
        SoundManager.instance.PlaySoundEffect("Build_StarHud");
        Destroy(gameObject);
    }
    
}
