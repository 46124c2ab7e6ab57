using UnityEngine;

/// <summary>
/// Drives the deck's cannon during an attack (aim, shot, reload) and puts the deck back when an
/// attack or a steal ends. DeckView does the animation; IslandsController does the damage.
/// </summary>
public class DeckController : InGamePlayNotifiable
{
    public override void MVCStart()
    {
    }

    public override void OnInGamePlayNotification(string action, UnityEngine.Object target, params object[] data)
    {
        switch (action)
        {
            case "damage.building":
                // IslandsController.TryToDamageTarget sends the hit base as the target. The ball
                // flies to the base's first-stage building, where CannonBallHitBuilding plays the
                // hit effect.
                BuildingBase buildingBase = (BuildingBase)target;
                Vector3 buildingPosition = buildingBase.Buildings[0].transform.position;
                app.view.deckView.SetCannonRotationForDamagingBuilding(GetCannonRotation(buildingPosition), buildingPosition);
                break;

            case "hit.shield":
                // Sent with the shielded island as the target. DeckView aims a shield shot at
                // rotation 0 and the attacked island whatever it is given, so the same values are
                // passed.
                Island island = (Island)target;
                app.view.deckView.SetCannonRotationForHittingShield(0f, island.transform.position);
                break;

            case "cannon.attack":
                // DeckView sends this once the barrel has turned, for a building and for a shield
                // alike: the deck plays the shot (the power-shot one while that mode is on).
                app.view.deckView.SetCannonToShoot();
                break;

            case "shoot.to.damage":
            case "shoot.to.damage.shield":
                // DeckView pairs each of these with "cannon.attack", which fires the shot; nothing
                // on the deck differs between a building and a shield at this point.
                break;

            case "end.attack.process":
                // The ball has landed. The next shot (a x2 attack gives two) starts from the
                // ball's position and the barrel's rotation, so both go back to the muzzle and to
                // 0.
                app.view.deckView.ResetCannonBall();
                break;

            case "back.attack":
                // Undoes SetDeckToAttackMode from AttackStartProcess: the cannon goes and the spin
                // button and multiplier come back.
                app.view.deckView.SetDeckBackFromAttack();
                break;

            case "back.steal":
                // Undoes StartStealProcess, which turned the deck to the scope, switched its
                // renderer off and hid it.
                app.view.deckView.ShowDeck(true);
                app.view.deckView.EnableDeckRenderer(true);
                app.view.deckView.SetDeckBackFromSteal();
                break;

            case "deck.travel":
                app.view.deckView.SetDeckToTravelBack();
                break;
        }
    }

    /// <summary>
    /// Barrel rotation, in degrees counter-clockwise, that points the cannon at the target. 0
    /// points at the attacked island, as DeckView's shield shot and its return to centre use.
    /// The ball sits at the muzzle, so its position stands for the cannon's.
    /// </summary>
    float GetCannonRotation(Vector3 targetPosition)
    {
        Vector3 cannonPosition = app.view.deckView.cannonBallSpine.transform.position;
        Vector3 islandPosition = app.model.IslandsModel.AttackIsland.transform.position;

        double islandAngle = System.Math.Atan2(islandPosition.y - cannonPosition.y, islandPosition.x - cannonPosition.x);
        double targetAngle = System.Math.Atan2(targetPosition.y - cannonPosition.y, targetPosition.x - cannonPosition.x);
        float rotation = (float)((targetAngle - islandAngle) * 180d / System.Math.PI);

        // Kept within -180 to 180, so the barrel turns the short way.
        if (rotation > 180f)
        {
            rotation -= 360f;
        }
        else if (rotation < -180f)
        {
            rotation += 360f;
        }
        return rotation;
    }
}
