/*
 * Runs the idle-screen tutorial: StartIdleTutorial opens the message HUD with four localized lines
 * and plays a sound. It then records the idle tutorial as done in UserDB at once, without waiting
 * for the messages to close.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class IdleTutorialManager : MVCElement
{
    public TutorialMessageHUD idleTutorialMessageHUD;

    public void StartIdleTutorial()
    {
        SetupMessageHUD();
    }

    /// <summary>
    /// Turns every touch back on whenever this component is disabled, however far the tutorial got.
    /// </summary>
    void OnDisable()
    {
        app.hudManager.interactionManager.EnableAllTouches();
    }

    public void SetupMessageHUD()
    {
        List<string> _textList = new List<string>();
        _textList.Add(Localization.Instance.GetText("tutorial_idle_1a"));
        _textList.Add(Localization.Instance.GetText("tutorial_idle_1b"));
        _textList.Add(Localization.Instance.GetText("tutorial_idle_1c"));
        _textList.Add(Localization.Instance.GetText("tutorial_idle_1c"));

        SoundManager.instance.PlaySoundEffect("Play_Cat_Tutorial");
        idleTutorialMessageHUD.OpenTutorialMessage(_textList);

        UserDB.UpdateInGameTutorial(DBData.InGamePlayTutorial.IdleScreen);  
    }
}
