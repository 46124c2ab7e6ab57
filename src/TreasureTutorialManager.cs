/*
 * Runs the treasure tutorial. It blocks the back button, sets the key timer to its limit and shows
 * three messages. It then places a tutorial hand on the key claim button of the
 * TreasuresHUDHandler found in the scene. Tapping the hand claims the keys, ends the tutorial and
 * records it in UserDB.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TreasureTutorialManager : MVCElement
{
    public TutorialMessageHUD treasureTutorialMessageHUD;
    public TutorialHandManager treasureTutorialHandManager;
    
    public void StartTreasureTutorial()
    {
        app.hudManager.interactionManager.BlockBackButton = true;
        // SecondsToKey is set to TotalSecondsLimit before the messages, so that value is already
        // in place when the claim step runs.
        app.model.TreasuresModel.SecondsToKey = app.model.TreasuresModel.TotalSecondsLimit;
        SetupMessageHUD();
    }

    public void SetupMessageHUD()
    {
        List<string> _textList = new List<string>();
        _textList.Add(Localization.Instance.GetText("tutorial_treasure_1a"));
        _textList.Add(Localization.Instance.GetText("tutorial_treasure_1b"));
        _textList.Add(Localization.Instance.GetText("tutorial_treasure_1c"));

        SoundManager.instance.PlaySoundEffect("Play_Turtle_Tutorial");
        // Stops the looping sleeping sound half a second after the tutorial sound starts;
        // OnTutorialMessagesOver plays it again once the messages end.
        this.ExecuteDelayed(SoundManager.instance.StopLoopingFX, "Play_Turtle_Sleeping", 0.5f);
        treasureTutorialMessageHUD.OpenTutorialMessage(_textList, OnTutorialMessagesOver);
    }

    private void OnTutorialMessagesOver()
    {
        var treasureHUD = FindObjectOfType<TreasuresHUDHandler>();

        app.hudManager.interactionManager.DisableAllTouches();
        treasureTutorialHandManager._currentHandAction = ClaimKeys;
        treasureTutorialHandManager.SetHandTapGesture();
        treasureTutorialHandManager.SetHandPosition(treasureHUD.keyClaimButton.position);
        treasureTutorialHandManager.EnableHand();
        SoundManager.instance.PlaySoundEffect("Play_Turtle_Sleeping");
    }

    private void ClaimKeys()
    {
        var treasureHUD = FindObjectOfType<TreasuresHUDHandler>();
        treasureHUD.ClaimKeys();

        // Destroy is deferred to the end of the frame, so the lines below still run.
        Destroy(this.gameObject);
        app.hudManager.interactionManager.EnableAllTouches();
        app.hudManager.interactionManager.DisableGestures();
        app.hudManager.interactionManager.BlockBackButton = false;

        UserDB.UpdateInGameTutorial(DBData.InGamePlayTutorial.TreasureScreen);
    }
}
