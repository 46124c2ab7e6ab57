/*
 * An interaction manager that withholds gestures below GAMEPLAY_DEFAULT status and does nothing on
 * the back button.
 */
using UnityEngine;

public class TutorialInteractionManager : InteractionManager
{
    public override void EnableGestures(){
        if (app.gameStatus >= GameStatus.GAMEPLAY_DEFAULT)
            base.EnableGestures();
    }

    public override void BackButton()
    {

    }
}
