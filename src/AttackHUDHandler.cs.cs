/*
 * Slides the attack island's rect on and off screen with iTween value tweens. Each tween runs on
 * the model's AttackIsland object but sends every update to IslandAttackGo on this component,
 * which writes the interpolated Vector3 into objectRect.localPosition. Awake records the rect's
 * starting position. Hiding sends the rect to that position plus 1800 to the right, and
 * ResetAttackIsland snaps it back there, but only while hidden. isEnabled records whether the
 * island is meant to be shown, and MoveObject uses it to decide which way to toggle.
 */
using UnityEngine;

public class AttackHUDHandler : NavigableHUD
{
    public RectTransform centerTransform;

    Vector3 initialTransform;

    public FXManager attackHitFX;
    public GameObject islandEmptyText;

	void Awake ()
    {
        // Captured once, so later hides and resets use a fixed reference position that the tweens
        // never change.
        initialTransform = objectRect.GetComponent<RectTransform>().localPosition;
    }

    public override void MoveObject()
    {
        if (isEnabled)
        {
            ShowHUDAndButton(false, "EaseInSine");
        }
        else
        {
            ShowHUDAndButton(true, "EaseOutSine");
        }
    }

    /// <summary>
    /// iTween calls this by name through the "onupdate" string, so renaming it silently stops all
    /// three tweens from moving the island.
    /// </summary>
    void IslandAttackGo(Vector3 position)
    {
        objectRect.localPosition = position;
    }


    public override void ShowHUDAndButton(bool canShow, string easeType)
    {
        Vector3 initialPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
        Vector3 finalPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
        if (canShow)
        {
            initialPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
            finalPosition = centerTransform.localPosition;
        }
        else 
        {
            // Hiding always starts from the center, not from the current position. A hide issued
            // during a show tween therefore jumps to the center first.
            initialPosition = centerTransform.localPosition;
            // Example: if Awake recorded (0, 50, 0), the island slides to (1800, 50, 0).
            finalPosition = initialTransform +  Vector3.right * 1800;
            objectButton.Deactivate();
        }

        // Set before the tween runs, so MoveObject toggles on the requested state rather than on
        // animation completion.
        isEnabled = canShow;

        // A 1.8 s tween after a 0.2 s delay.
        iTween.ValueTo(app.model.IslandsModel.AttackIsland.gameObject, iTween.Hash(
            "from", initialPosition,
            "to", finalPosition,
            "time", 1.8f,
            "delay", 0.2f,
            "easeType", easeType, 
            "onupdatetarget", gameObject,
            "onupdate", "IslandAttackGo"));
    }

    public void ResetAttackIsland()
    {
        if(isEnabled == false)
        {
            objectRect.localPosition = initialTransform;
            objectRect.gameObject.Deactivate();
        }
    }

    /// <summary>
    /// Power-shot mode picks a different effect and sound. Both branches pass the same 3f value.
    /// </summary>
    public void PlayAttackHitFX(Vector3 position)
    {
        if(app.view.deckView.isOnPowerShotMode)
        {
            attackHitFX.PlayFXOnce("AttackPowerShotHit", position, 3f);
            SoundManager.instance.PlaySoundEffect("Attack_PowerHitBuilding");
        }
        else 
        {
            attackHitFX.PlayFXOnce("AttackHit", position, 3f);
            SoundManager.instance.PlaySoundEffect(AudioNames.Attack_HitBuilding.ToString());
        }
    }

    public void MoveIslandToCamera()
    {
        Vector3 initialPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
        // Drops the island 1000 units and pulls it to z -1000 over 1 s.
        Vector3 finalPosition = new Vector3(initialPosition.x, initialPosition.y - 1000, -1000);
     
        // Cleared so that ResetAttackIsland will reset the island and the next MoveObject shows it
        // again.
        isEnabled = false;

        iTween.ValueTo(app.model.IslandsModel.AttackIsland.gameObject, iTween.Hash(
        "from", initialPosition,
        "to", finalPosition,
        "time", 1f,
        "easeType", iTween.EaseType.easeInSine, 
        "onupdatetarget", gameObject,
        "onupdate", "IslandAttackGo"));
    }

    public void MoveIslandFromBGToCenter()
    {
        // The "from" value is read back from this, so the tween always starts at (0, 0, 6000),
        // whatever the previous position.
        objectRect.localPosition = Vector3.forward * 6000;
        Vector3 initialPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
        Vector3 finalPosition = centerTransform.localPosition;

        iTween.ValueTo(app.model.IslandsModel.AttackIsland.gameObject, iTween.Hash(
        "from", initialPosition,
        "to", finalPosition,
        "time", 0.75f,
        "easeType", iTween.EaseType.easeOutSine, 
        "onupdatetarget", gameObject,
        "onupdate", "IslandAttackGo"));
    }

    public void ActivateIslandEmptyText(bool canActivate)
    {
        islandEmptyText.SetActive(canActivate);
    }
}
